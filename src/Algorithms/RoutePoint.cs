/*
 * Identifies a point in the route network by object ids. A single-id point stands for one object,
 * and a two-id point, flagged by IsRoute, for an intersection of two routes. Equality and hashing
 * use only the id pair, in either order, and ignore Point and IsRoute. So (3, 7) and (7, 3) act as
 * the same key in a dictionary or set.
 */
using Renga;
using System;

namespace TalbeTra.Modules.Algorithms
{
    public readonly struct RoutePoint
    {
        readonly int FirstId;
        readonly int SecondId;
        public readonly Point3D Point;
        public readonly bool IsRoute;

        /// <summary>
        /// Single-object point: SecondId is 0 and IsRoute is false.
        /// </summary>
        public RoutePoint(int id, Point3D point)
        {
            FirstId = id;
            SecondId = 0;
            Point = point;
            IsRoute = false;
        }

        /// <summary>
        /// Intersection point of two routes, identified by both ids.
        /// </summary>
        public RoutePoint(int firstId, int secondId, Point3D point)
        {
            FirstId = firstId;
            SecondId = secondId;
            Point = point;
            IsRoute = true;
        }

        /// <summary>
        /// Only a single-object point has one id; asking an intersection point for it throws.
        /// </summary>
        public int GetId()
        {
            if (IsRoute)
                throw new InvalidOperationException("RoutePoint.GetId() requsted when point is route intersection");
            return FirstId;
        }


        /// <summary>
        /// The pair matches in either order, e.g. (3, 7) equals (7, 3).
        /// </summary>
        public bool Equals(RoutePoint other)
        {
            return ((FirstId == other.FirstId && SecondId == other.SecondId) ||
                 (FirstId == other.SecondId && SecondId == other.FirstId));
        }

        public override bool Equals(object obj)
        {
            if (obj is RoutePoint r)
            {
                return Equals(r);
            }
            return false;
        }

        /// <summary>
        /// Sorts the pair before hashing so that swapped ids hash alike, matching Equals: (7, 3)
        /// and (3, 7) both hash as (3, 7).
        /// </summary>
        public override int GetHashCode()
        {
            int first;
            int second;
            if(FirstId < SecondId)
            {
                first = FirstId;
                second = SecondId;
            } else
            {
                first = SecondId;
                second = FirstId;
            }
            return (first, second).GetHashCode();
        }
    }
}
