/*
 * Mutable holder of a route id with the route's start and end points.
 */
using Renga;

namespace TalbeTra.Modules.Algorithms
{
	class RouteItem
	{
		public int RouteId;
		public Point3D StartPoint;
		public Point3D EndPoint;
		public RouteItem(int RouteId) { this.RouteId = RouteId; }
		/// <summary>
		/// Enables tuple-style deconstruction, as in var (id, start, end) = item.
		/// </summary>
		public void Deconstruct(out int routeId, out Point3D startPoint, out Point3D endPoint) { routeId = RouteId; startPoint = StartPoint; endPoint = EndPoint; }
	}
}
