/*
 * Treats the routes of the current model as a graph and answers two questions about a pair of
 * model objects: whether they lie in the same connected group of routes, and which objects lie
 * between them along the fewest routes. Both public methods rebuild the graph from the live model
 * on every call. Each route id maps to the other routes it meets through joints, through port
 * connections of its end objects, or through objects placed on it. A breadth-first walk then
 * either sweeps whole groups, gathering the object ids on their routes, or finds a shortest chain
 * of routes whose contours are cut between junction points to list the objects in travel order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Linq;
using TalbeTra.Modules.Aerodynamics;
using TalbeTra.Modules.Aerodynamics.Commands;
using TalbeTra.Modules.Aerodynamics.Panels;
using Newtonsoft.Json;
using Renga;
using UIModuleAero;


namespace TalbeTra.Modules.Aerodynamics.Algorithms
{
    /// <summary>
    /// Holds no graph between calls. Each public method reads the model's objects afresh from the
    /// application handle stored here.
    /// </summary>
    internal class Algorithms
    {
        private readonly IApplication m_app;

        public Algorithms(ref IApplication app) => m_app = app;

        /// <summary>
        /// Returns the ids of routes that touch the given route, without the route's own id. The
        /// set can still hold ids of end objects that are not routes; the caller removes them by
        /// intersecting with the set of route ids.
        /// </summary>
        private HashSet<int> GetConnectedRouteIds(
            IRouteParams routeParams,
            ref IModelObjectCollection currentModelObjects
        )
        {
            // The capacity is only a size hint: one entry per joint plus two per object on the
            // route. The set grows past it if needed.
            var connectedRouteIds = new HashSet<int>(
                routeParams.GetJointCount() + routeParams.GetObjectOnRouteCount() * 2
            );
            // Adds the route id behind every port of the object that is connected to a route. One
            // of these is usually the current route itself, which is removed at the end.
            void collectPortConnectedRouteIds(IObjectWithPorts objectWithPorts)
            {
                for (int portIndex = 0; portIndex < objectWithPorts.Count; portIndex++)
                {
                    var commonPort = objectWithPorts.GetByIndex(portIndex);
                    if (commonPort.HasConnectionWithRoute())
                        connectedRouteIds.Add(commonPort.ConnectedRouteId());
                }
            }
            // jointsData
            for (int jointIndex = 0; jointIndex < routeParams.GetJointCount(); jointIndex++)
            {
                // Each joint records the id of the route it attaches to, so that route is a direct
                // neighbour.
                var SMPlacementData = routeParams.GetJointParams(jointIndex);
                var SMConnectedRouteId = SMPlacementData.routeId;
                connectedRouteIds.Add(SMConnectedRouteId);
            }
            // route source and target
            var source = currentModelObjects.GetById(routeParams.SourceModelObjectId) as IObjectWithPorts;
            // An end object without ports contributes its own id. That id survives as a neighbour
            // only if it is itself a route, for example when this route ends directly on another
            // route.
            if (source is not null)
                collectPortConnectedRouteIds(source);
            else
                connectedRouteIds.Add(routeParams.SourceModelObjectId);
            // either traps or pumps
            for (int objIndex = 0; objIndex < routeParams.GetObjectOnRouteCount(); objIndex++)
            {
                // Objects placed along the route are looked up by id, and their port connections
                // are followed as for the end objects.
                var objId = routeParams.GetObjectOnRoutePlacement(objIndex).Id;
                var objectWithPorts = currentModelObjects.GetById(objId) as IObjectWithPorts;
                collectPortConnectedRouteIds(objectWithPorts);
            }
            var target = currentModelObjects.GetById(routeParams.TargetModelObjectId) as IObjectWithPorts;
            if (target is not null)
                collectPortConnectedRouteIds(target);
            else
                connectedRouteIds.Add(routeParams.TargetModelObjectId);

            // The route's own id comes back through its own ports and joints, so it is dropped
            // here to keep self-loops out of the graph.
            connectedRouteIds.Remove((routeParams as IModelObject).Id);
            return connectedRouteIds;
        }

        /// <summary>
        /// Despite the parameter name, this adds object ids, not route ids: the source, every
        /// object on the route, every flow segment and the target. The set is shared, so repeated
        /// calls accumulate the objects of several routes.
        /// </summary>
        private void CollectObjectOnRouteIds(
            IRouteParams route,
            ref HashSet<int> connectedRoutesIds
        )
        {
            connectedRoutesIds.Add(route.SourceModelObjectId);
            // either Traps or Pumps
            for (int objIndex = 0; objIndex < route.GetObjectOnRouteCount(); objIndex++)
            {
                var objId = route.GetObjectOnRoutePlacement(objIndex).Id;
                connectedRoutesIds.Add(objId);
            }
            // FlowSegments
            for (int objIndex = 0; objIndex < route.GetFlowSegmentCount(); objIndex++)
            {
                var objId = route.GetFlowSegmentPlacement(objIndex).Id;
                connectedRoutesIds.Add(objId);
            }
            // route target
            connectedRoutesIds.Add(route.TargetModelObjectId);
        }

        /// <summary>
        /// Walks one connected group of routes starting from startNodeId and returns the ids of all
        /// objects on all routes in that group. The visited set is owned by the caller and keeps
        /// growing across calls, which lets the caller enumerate each group exactly once.
        /// </summary>
        private HashSet<int> BFS(
            Dictionary<int, HashSet<int>> adjacencyList,
            int startNodeId,
            ref HashSet<int> visited,
            ref IModelObjectCollection currentModelObjects
        )
        {
            var queue = new Queue<int>();
            queue.Enqueue(startNodeId);
            // Marking on enqueue rather than on dequeue keeps a route from entering the queue
            // twice when several neighbours point to it.
            visited.Add(startNodeId);

            var connectedRoutesIds = new HashSet<int>();
            while (queue.Count > 0)
            {
                var currentRouteId = queue.Dequeue();
                var route = currentModelObjects.GetById(currentRouteId) as IRouteParams;
                // The objects of each dequeued route are merged into the one set for the whole
                // group.
                CollectObjectOnRouteIds(route, ref connectedRoutesIds);

                // Every id reached here is a key of the adjacency list, so a route.
                foreach (var adjacentRouteId in adjacencyList[currentRouteId])
                {
                    if (!visited.Contains(adjacentRouteId))
                    {
                        visited.Add(adjacentRouteId);
                        queue.Enqueue(adjacentRouteId);
                    }
                }
            }
            return connectedRoutesIds;
        }
        /// <summary>
        /// Builds an undirected-in-practice adjacency list keyed by every route id in the model.
        /// Symmetry depends on both routes reporting each other through ports or joints; nothing
        /// here adds reverse edges.
        /// </summary>
        private Dictionary<int, HashSet<int>> FormRouteAdjacencyList(
            IModelObjectCollection currentModelObjects
        )
        {
            var routeIds = Utils.GetAllObjectsOfType(currentModelObjects, ObjectTypes.Route)
                .Select(obj => obj.Id)
                .ToList();
            var adjacencyList = new Dictionary<int, HashSet<int>>();

            foreach (var routeId in routeIds)
            {
                var route = currentModelObjects.GetById(routeId) as IRouteParams;
                adjacencyList.Add(routeId, GetConnectedRouteIds(route, ref currentModelObjects));
            }
            // An end object that is not a route is no neighbour.
            foreach (var connectedRouteIds in adjacencyList.Values)
                connectedRouteIds.IntersectWith(adjacencyList.Keys);
            // After the intersection every neighbour is also a key, which BFS and FindPathBFS rely
            // on when indexing the dictionary.
            return adjacencyList;
        }
        /// <summary>
        /// Returns the id of the route that seeded the first connected group holding both objects,
        /// or null if no group holds both. That route need not contain either object itself; it is
        /// only the first route of the group in key order.
        /// </summary>
        public int? ObjectsBelongsToSameRoute(IModelObject obj1, IModelObject obj2)
        {
            var currentModelObjects = Utils.getCurrentModel(m_app).GetObjects();
            var routeAdjacencyList = FormRouteAdjacencyList(currentModelObjects);

            // Shared across all BFS calls, so a route already swept into an earlier group is
            // skipped as a seed. Each group is therefore searched once.
            HashSet<int> visited = new HashSet<int>();
            foreach (var routeId in routeAdjacencyList.Keys)
            {
                if (!visited.Contains(routeId))
                {
                    var cluster = BFS(routeAdjacencyList, routeId, ref visited, ref currentModelObjects);
                    bool containsObj1 = cluster.Contains(obj1.Id);
                    bool containsObj2 = cluster.Contains(obj2.Id);
                    // Both objects must be found in the same group. Finding them in two different
                    // groups leaves the search going and, in the end, returns null.
                    if (containsObj1 & containsObj2)
                        return routeId;
                }
            }
            return null;
        }
        /// <summary>
        /// Поиск оптимального пути между маршрутами через BFS алгоритм.
        /// </summary>
        /// <param name="adjacencyList">Список смежности</param>
        /// <param name="startRouteId">Начальный маршрут</param>
        /// <param name="endRouteId">Конечный маршрут </param>
        /// <returns>Оптимальный путь</returns>
        private List<int> FindPathBFS(
            ref Dictionary<int, HashSet<int>> adjacencyList,
            int startRouteId,
            int endRouteId,
            ref IModelObjectCollection currentModelObjects
        )
        {
            // An id that is not a route key, such as the 0 left by GetStartEndRouteIds when no
            // route holds an object, yields an empty path.
            if (!adjacencyList.ContainsKey(startRouteId) || !adjacencyList.ContainsKey(endRouteId))
            {
                return new List<int>();
            }
            Queue<int> queue = new Queue<int>();
            queue.Enqueue(startRouteId);

            Dictionary<int, int> predecessors = new Dictionary<int, int>();
            // -1 marks the start of the chain for the backtracking loop below, so the walk stops
            // there. For start equal to end, the path is just [start].
            predecessors[startRouteId] = -1;

            HashSet<int> visited = new HashSet<int>();
            visited.Add(startRouteId);

            bool routeFound = false;

            // Plain breadth-first order gives a path with the fewest routes, not the shortest
            // length in the model.
            while (queue.Count > 0 && !routeFound)
            {
                int currentRouteId = queue.Dequeue();

                if (currentRouteId == endRouteId)
                {
                    routeFound = true;
                    break;
                }

                foreach (int adjacentId in adjacencyList[currentRouteId])
                {
                    if (!visited.Contains(adjacentId))
                    {
                        visited.Add(adjacentId);
                        predecessors[adjacentId] = currentRouteId;
                        queue.Enqueue(adjacentId);
                    }
                }
            }

            if (!routeFound)
            {
                return new List<int>();
            }

            List<int> routePath = new List<int>();
            int tempRoute = endRouteId;
            // Follows predecessors back from the end. For a chain A→B→C this collects C, B, A,
            // which the Reverse below turns into A, B, C.
            while (tempRoute != -1)
            {
                routePath.Add(tempRoute);
                tempRoute = predecessors[tempRoute];
            }

            routePath.Reverse();

            return routePath;
        }
        /// <summary>
        /// Returns the point where two consecutive routes meet. Tests run in a fixed order: a
        /// shared end object first, then a route ending directly on the other route, then an end
        /// object placed on the other route. The first match wins.
        /// </summary>
        Point3D FindCommonPoint(
            IRouteParams route1,
            IRouteParams route2,
            ref IModelObjectCollection currentModelObjects
        )
        {
            // A shared end object sits at the matching end of route1's contour: MinParameter for
            // its source and MaxParameter for its target.
            if (route1.SourceModelObjectId == route2.SourceModelObjectId)
                return Utils.PointOn(route1, route1.GetContour().MinParameter);

            if (route1.SourceModelObjectId == route2.TargetModelObjectId)
                return Utils.PointOn(route1, route1.GetContour().MinParameter);

            if (route1.TargetModelObjectId == route2.TargetModelObjectId)
                return Utils.PointOn(route1, route1.GetContour().MaxParameter);

            if (route1.TargetModelObjectId == route2.SourceModelObjectId)
                return Utils.PointOn(route1, route1.GetContour().MaxParameter);

            var route1Id = (route1 as IModelObject).Id;
            var route2Id = (route2 as IModelObject).Id;

            // Otherwise one route may end directly on the other route; the point is the end of
            // whichever route references the other. Failing that, one route may start or end at
            // an object placed on the other. With no match an empty Point3D is returned.
            if (route1.SourceModelObjectId == route2Id)
                return Utils.PointOn(route1, route1.GetContour().MinParameter);

            if (route1.TargetModelObjectId == route2Id)
                return Utils.PointOn(route1, route1.GetContour().MaxParameter);

            if (route2.SourceModelObjectId == route1Id)
                return Utils.PointOn(route2, route2.GetContour().MinParameter);

            if (route2.TargetModelObjectId == route1Id)
                return Utils.PointOn(route2, route2.GetContour().MaxParameter);

            // Here the junction is an object placed along route1 at its own parameter, and it is
            // one of route2's end objects.
            for (int index = 0; index < route1.GetObjectOnRouteCount(); index++)
                if (route1.GetObjectOnRoutePlacement(index).Id == route2.SourceModelObjectId || route1.GetObjectOnRoutePlacement(index).Id == route2.TargetModelObjectId)
                    return Utils.PointOn(route1, route1.GetObjectOnRoutePlacement(index).parameter);

            for (int index = 0; index < route2.GetObjectOnRouteCount(); index++)
                if (route2.GetObjectOnRoutePlacement(index).Id == route1.SourceModelObjectId || route2.GetObjectOnRoutePlacement(index).Id == route1.TargetModelObjectId)
                    return Utils.PointOn(route2, route2.GetObjectOnRoutePlacement(index).parameter);

            // With no match a default point is returned, and downstream projections then use that
            // default position.
            return new Point3D();
        }

        /// <summary>
        /// Locates an object on one route: its source or target at the contour ends, an object
        /// placed on the route at its placement parameter, or a flow segment at the midpoint of its
        /// baseline's parameter range.
        /// </summary>
        Point3D FindObjectPoint(IRouteParams route, int objectId)
        {
            if (route.SourceModelObjectId == objectId)

                return Utils.PointOn(route, route.GetContour().MinParameter);

            for (int index = 0; index < route.GetObjectOnRouteCount(); index++)
            {
                var item = route.GetObjectOnRoutePlacement(index);
                if (item.Id == objectId)

                    return Utils.PointOn(route, item.parameter);
            }

            for (int index = 0; index < route.GetFlowSegmentCount(); index++)
            {
                var item = route.GetFlowSegmentPlacement(index);
                if (item.Id == objectId)
                {
                    var curve = item.GetBaseline();
                    // For a baseline with parameters 0 to 4 the point is taken at 2, the middle of
                    // the segment.
                    var param = (curve.MinParameter + curve.MaxParameter) / 2;
                    return curve.GetPointOn(param);
                }
            }

            if (route.TargetModelObjectId == objectId)

                return Utils.PointOn(route, route.GetContour().MaxParameter);

            // An object not found on the route yields a default point, as in FindCommonPoint.
            return new Point3D();
        }

        /// <summary>
        /// Turns a chain of route ids into RouteItems carrying the entry and exit point on each
        /// route. The first route starts at the start object and the last ends at the end object.
        /// Each neighbouring pair shares one common point as exit of the first and entry of the
        /// second. A single-route path gets both points from FindObjectPoint on that route.
        /// </summary>
        private List<RouteItem> BuildRouteItemPath(
            ref List<int> routePath,
            int startObjectId,
            int endObjectId,
            IModelObjectCollection currentModelObjects
        )
        {
            if (routePath.Count == 0)
                return new List<RouteItem>();
            var path = routePath.Select(id => new RouteItem(id)).ToList();
            var routePathParams = routePath.Select(
                id => currentModelObjects.GetById(id) as IRouteParams
            )
                .ToList();
            // extract start point
            path.First().StartPoint = FindObjectPoint(routePathParams.First(), startObjectId);
            // traverse pairs
            for (int i = 0; i < routePathParams.Count() - 1; i++)
            {
                // For a path [A, B, C] the loop runs for i = 0 and 1, setting A.End = B.Start and
                // B.End = C.Start.
                var commonPoint = FindCommonPoint(routePathParams[i], routePathParams[i+1], ref currentModelObjects);
                path[i].EndPoint = commonPoint;
                path[i+1].StartPoint = commonPoint;
            }
            // extract end point
            path.Last().EndPoint = FindObjectPoint(routePathParams.Last(), endObjectId);
            return path;
        }

        /// <summary>
        /// Scans every route and picks one that holds each object. If several routes hold an
        /// object, the last route in key order wins. If none holds it, its id stays 0.
        /// </summary>
        private (int startRouteId, int endRouteId) GetStartEndRouteIds(
            ref Dictionary<int, HashSet<int>> routeAdjacencyList,
            int startObjectId,
            int endObjectId,
            ref IModelObjectCollection currentModelObjects
            )
        {
            int startRouteId = 0, endRouteId = 0;
            foreach (var routeId in routeAdjacencyList.Keys)
            {
                var objectIds = new HashSet<int>();
                var route = currentModelObjects.GetById(routeId) as IRouteParams;
                CollectObjectOnRouteIds(route, ref objectIds);
                // Both checks run on every route, so one route can be both the start and the end
                // route.
                if (objectIds.Contains(startObjectId))
                    startRouteId = routeId;
                if (objectIds.Contains(endObjectId))
                    endRouteId = routeId;
            }
            return (startRouteId, endRouteId);
        }
        /// <summary>
        /// Lists every object of the route with a point on it, in the same order and with the same
        /// placement rules as FindObjectPoint. This lets the caller sort objects by where they
        /// project onto the contour.
        /// </summary>
        private List<(int objectId, Point3D point)> CollectRouteObjectPoints(IRouteParams route)
        {
            var objectLocationPairs = new List<(int ObjectId, Point3D Location)>();

            objectLocationPairs.Add((route.SourceModelObjectId, Utils.PointOn(route, route.GetContour().MinParameter)));

            for (int i = 0; i < route.GetObjectOnRouteCount(); i++)
            {
                var item = route.GetObjectOnRoutePlacement(i);
                objectLocationPairs.Add((item.Id, Utils.PointOn(route, item.parameter)));
            }

            for (int i = 0; i < route.GetFlowSegmentCount(); i++)
            {
                var item = route.GetFlowSegmentPlacement(i);
                var curve = item.GetBaseline();
                var param = (curve.MinParameter + curve.MaxParameter) / 2;
                objectLocationPairs.Add(((item.Id, curve.GetPointOn(param))));
            }
            
            objectLocationPairs.Add((route.TargetModelObjectId, Utils.PointOn(route, route.GetContour().MaxParameter)));
            return objectLocationPairs;
        }
        
        /// <summary>
        /// Returns the ids of objects met when travelling from the start object to the end object
        /// over the fewest routes, in travel order. Each endpoint object is included when it lies
        /// in the span of its route. An empty list comes back when either object is on no route or
        /// no chain connects their routes.
        /// </summary>
        public List<int> GetObjectIdsBetween(int startObjectId, int endObjectId)
        {
            // формирование списка смежности
            var currentModelObjects = Utils.getCurrentModel(m_app).GetObjects();
            var routeAdjacencyList = FormRouteAdjacencyList(currentModelObjects);
           
            // поиск маршрутов
            var (startRouteId, endRouteId) = GetStartEndRouteIds(
                ref routeAdjacencyList, 
                startObjectId, 
                endObjectId, 
                ref currentModelObjects
            );
            // поиск пути
            var routePath = FindPathBFS(ref routeAdjacencyList, startRouteId, endRouteId, ref currentModelObjects);
            var routePathItems = BuildRouteItemPath(ref routePath, startObjectId, endObjectId, currentModelObjects);
            List<int> objectIds = new List<int>();

            // Uses RouteItem.Deconstruct to unpack each item into its route id and entry and exit
            // points.
            foreach (var (routeId, startPoint, endPoint) in routePathItems)
            {
                var route = currentModelObjects.GetById(routeId) as IRouteParams;
                var objectPointPairs = CollectRouteObjectPoints(route);
                var startPointValue = startPoint;
                // The entry and exit points are turned into contour parameters so that objects can
                // be compared by position along the route.
                double startParam = route.GetContour().PointProjection(ref startPointValue);
                var endPointValue = endPoint;
                double endParam = route.GetContour().PointProjection(ref endPointValue);

                // With entry at parameter 2 and exit at 8, objects at 1, 3, 5 and 9 give 3 then 5.
                // With entry at 8 and exit at 2 the same span is taken and then reversed, giving 5
                // then 3.
                if (startParam < endParam)
                {
                    // Every object is projected onto the contour again for both bounds and for the
                    // sort, so an object lies in the span only by its projected parameter. The
                    // bounds are inclusive, which keeps junction objects at the ends.
                    objectPointPairs = objectPointPairs
                        .Where(pair => route.GetContour().PointProjection(ref pair.point) >= startParam
                                    && route.GetContour().PointProjection(ref pair.point) <= endParam)
                        .OrderBy(pair => route.GetContour().PointProjection(ref pair.point))
                        .ToList();
                    objectIds.AddRange(objectPointPairs.Select(pair => pair.objectId));

                }
                else if (endParam <= startParam)
                {
                    // This branch also covers equal parameters, where only objects projecting
                    // exactly onto that point are kept.
                    objectPointPairs = objectPointPairs
                        .Where(pair => route.GetContour().PointProjection(ref pair.point) >= endParam
                                    && route.GetContour().PointProjection(ref pair.point) <= startParam)
                        .OrderBy(pair => route.GetContour().PointProjection(ref pair.point))
                        .ToList();
                    // Ids are reversed after the ascending sort so that they follow the direction
                    // of travel from exit back toward entry on this route.
                    objectIds.AddRange(objectPointPairs.Select(pair => pair.objectId).Reverse());
                }
            }
            // A junction object is added by both routes it joins. Distinct keeps its first
            // occurrence, so the travel order is kept.
            return objectIds.Distinct().ToList();
        }
    }

    /// <summary>
    /// One step of a route path: the route's id and the points where the path enters and leaves it.
    /// Both points stay at their default value until BuildRouteItemPath fills them.
    /// </summary>
    internal class RouteItem
    {
        public int RouteId;
        public Point3D StartPoint;
        public Point3D EndPoint;
        public RouteItem(int RouteId) => this.RouteId = RouteId;
        /// <summary>
        /// Lets a foreach take a RouteItem apart as (routeId, startPoint, endPoint), as
        /// GetObjectIdsBetween does.
        /// </summary>
        public void Deconstruct(out int routeId, out Point3D startPoint, out Point3D endPoint)
        {
            routeId = RouteId;
            startPoint = StartPoint;
            endPoint = EndPoint;
        }
    }
}
