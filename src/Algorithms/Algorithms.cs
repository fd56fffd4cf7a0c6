/*
 * Treats the duct-system routes of the current model as a graph whose nodes are route ids and
 * whose edges come from joints and from the ports of objects at route ends or placed on routes,
 * and answers connectivity questions over that graph. Each public query rebuilds the route
 * adjacency list from the model through FormDuctSystemRouteAdjacencyList and then runs a
 * breadth-first walk. That walk either splits the routes into connected components, or finds a
 * shortest chain of routes whose start and end points are used to pick, by contour projection, the
 * objects lying between two given objects. GetObjectsAdjacencyListForSystem instead builds a graph
 * of RoutePoint nodes by ordering each route's object points along its contour and linking
 * neighbours; the leaf and consumption checks read that graph together with the Consumption
 * property. The only state held is the application reference, so nothing is cached between calls.
 */
using static TalbeTra.Modules.ConsumptionsSumming.Properties;
using Renga;

using System;
using System.Collections.Generic;
using System.Linq;

namespace TalbeTra.Modules.Algorithms
{

    /// <summary>
    /// Набор алгоритмов над объектами модели
    /// </summary>
    internal class Algorithms
    {
        /// <summary>
        /// Every public query fetches the current model's objects anew through this reference, so
        /// results reflect the model at call time.
        /// </summary>
        private readonly IApplication m_app;

        /// <summary>
        /// Only the reference is kept; no model data is read until a query runs.
        /// </summary>
        public Algorithms(ref IApplication app)
        {
            m_app = app;
        }

        /// <summary>
        /// Список идентификаторов воздуховодов вокруг переданного
        /// </summary>
        /// <param name="routeParams">Объект воздуховод у которого необходимо найти соседей</param>
        /// <param name="currentModelObjects">Коллекция моделей</param>
        /// <returns></returns>
        /// <exception cref="ZeroLengthRouteException"></exception>
        private HashSet<int> GetConnectedRouteIds(IRouteParams routeParams, ref IModelObjectCollection currentModelObjects)
        {
            // Neighbours of one route come from three sources: joints to other routes, ports of
            // the source and target objects, and ports of objects placed on the route. A contour
            // whose length is within 1e-10 of zero throws ZeroLengthRouteException with the
            // route's UniqueId. Since FormDuctSystemRouteAdjacencyList calls this for every duct
            // route, one such route makes the whole adjacency build throw, along with every public
            // query that uses it.
            if (Math.Abs(routeParams.GetContour().GetLength()) < 1e-10)
                throw new ZeroLengthRouteException((routeParams as IModelObject).UniqueId);

            // The capacity is only a starting size of one per joint plus two per placed object;
            // the set grows past it if more ports report routes, and duplicates collapse.
            HashSet<int> connectedRouteIds = new HashSet<int>(capacity: routeParams.GetJointCount() + routeParams.GetObjectOnRouteCount() * 2);

            // The local function closes over connectedRouteIds and adds the route id of each port
            // that has a route attached. An object with three connected routes therefore
            // contributes all three, possibly including the current route, which is removed at the
            // end.
            void collectPortConnectedRouteIds(IObjectWithPorts objectWithPorts)
            {
                for (int i = 0; i < objectWithPorts.Count; ++i)
                {
                    var p = objectWithPorts.GetByIndex(i);
                    if (p.HasConnectionWithRoute())
                        connectedRouteIds.Add(p.ConnectedRouteId());
                }
            }

            // Each joint names another route directly, so its routeId is a neighbour without any
            // lookup.
            for (int i = 0; i < routeParams.GetJointCount(); ++i)
            {
                int id = routeParams.GetJointParams(i).routeId;
                connectedRouteIds.Add(id);
            }

            IObjectWithPorts sourceModelObject = currentModelObjects.GetById(routeParams.SourceModelObjectId) as IObjectWithPorts;
            // When the source end is not an object with ports, its id is added as a neighbour
            // directly. An end that is itself a route links the two routes; any other id, such as
            // a route point, is dropped when the adjacency list is formed.
            if (sourceModelObject is not null)
                collectPortConnectedRouteIds(sourceModelObject);
            else
                connectedRouteIds.Add(routeParams.SourceModelObjectId);

            // Objects placed along the route are looked up by id and their ported routes are
            // added, which links routes that leave from an object in the middle of this route.
            for (int i = 0; i < routeParams.GetObjectOnRouteCount(); ++i)
            {
                int id = routeParams.GetObjectOnRoutePlacement(i).Id;
                collectPortConnectedRouteIds(currentModelObjects.GetById(id) as IObjectWithPorts);
            }

            IObjectWithPorts targetModelObject = currentModelObjects.GetById(routeParams.TargetModelObjectId) as IObjectWithPorts;
            if (targetModelObject is not null)
                collectPortConnectedRouteIds(targetModelObject);
            else
                connectedRouteIds.Add(routeParams.TargetModelObjectId);

            // Ports of the end and placed objects can report this route too, so its own id is
            // removed to keep it from being its own neighbour.
            connectedRouteIds.Remove((routeParams as IModelObject).Id);
            return connectedRouteIds;
        }

        /// <summary>
        /// обход в ширину
        /// </summary>
        private (HashSet<int> bfsIds, HashSet<int> bfsRouteIds) BFS(
            Dictionary<int, HashSet<int>> adjacencyList,
            int startNodeId,
            ref HashSet<int> visited,
            ref IModelObjectCollection currentModelObjects)
        {
            // Walks one connected component of the route graph from startNodeId. visited belongs
            // to the caller and is extended in place, so when callers loop over all keys, each
            // call starts only in an untouched component and each route lands in one result. It
            // returns the ids of objects on the reached routes (ends, placed objects and flow
            // segments) and the ids of the reached routes, start included.
            Queue<int> queue = new Queue<int>();
            queue.Enqueue(startNodeId);
            visited.Add(startNodeId);

            HashSet<int> bfsIds = new HashSet<int>();
            HashSet<int> bfsRouteIds = new HashSet<int>() { startNodeId };

            while (queue.Count > 0)
            {
                int current = queue.Dequeue();

                // Every node reached is a key of the adjacency list, so a duct route.
                IRouteParams currentRouteParams = currentModelObjects.GetById(current) as IRouteParams;
                // The objects of all reached routes go into one set, so an end object shared by
                // two routes appears once.
                CollectObjectOnRouteIds(currentRouteParams, ref bfsIds);

                // Indexing cannot miss, because neighbour sets were trimmed to keys of this same
                // dictionary.
                foreach (int neighbor in adjacencyList[current])
                {
                    if (!visited.Contains(neighbor))
                    {
                        // Marking on enqueue rather than on dequeue keeps a route reachable along
                        // two paths from being queued twice.
                        visited.Add(neighbor);
                        queue.Enqueue(neighbor);

                        bfsRouteIds.Add(neighbor);
                    }
                }
            }

            return (bfsIds, bfsRouteIds);
        }

        /// <summary>
        /// Создает список смежности для воздуховодных сетей модели
        /// </summary>
        /// <param name="concreteSystemRouteIds"> Конкретная воздуховодная сеть модели, для которой необходимо сформировать лист смежности. null - если для всей модели.</param>
        /// <returns>Словарь: id трассы (начало воздуховодной сети (source nodeId)) - список id трасс или воздуховодов, входящих в эту сеть</returns>
        private Dictionary<int, HashSet<int>> FormDuctSystemRouteAdjacencyList(IModelObjectCollection currentModelObjects, HashSet<int> concreteSystemRouteIds = null)
        {
            // When concreteSystemRouteIds is null, the ?? true keeps every route of the model;
            // otherwise only listed ids that are model routes survive, and other ids in the set
            // are ignored.
            List<int> routeIds = Utils.GetAllObjectsOfType(currentModelObjects, EntityTypes.Route)
                .Select(obj => obj.Id)
                .Where(id => concreteSystemRouteIds?.Contains(id) ?? true)
                .ToList();

            Dictionary<int, HashSet<int>> result = new();
            foreach (int id in routeIds)
            {
                IRouteParams route = currentModelObjects.GetById(id) as IRouteParams;

                // The route's system style decides membership: only routes whose category is a key
                // of Utils.DuctSystemCategories become keys, even when they are listed in
                // concreteSystemRouteIds.
                var systemStyle = m_app.Project.SystemStyleManager.GetSystemStyle(route.SystemStyleId);

                if (Utils.DuctSystemCategories.ContainsKey(systemStyle.SystemCategory))
                    result.Add(id, GetConnectedRouteIds(route, ref currentModelObjects));
            }
            // Neighbours that are not keys (end objects that are not routes, routes of other
            // systems or outside the given ones) are dropped, so every neighbour is a key.
            foreach (HashSet<int> connectedRouteIds in result.Values)
                connectedRouteIds.IntersectWith(result.Keys);
            // The list is not made symmetric: B lists A only if B's own joints or ports report A.
            return result;
        }

        /// <summary>
        /// Tests whether two objects lie on the same connected duct network by walking components
        /// one at a time in key enumeration order. The first component whose object set holds both
        /// ids yields the key its walk started from, which is simply the first key not yet visited.
        /// Null means that no component holds both ids.
        /// </summary>
        public int? ObjectsBelongsToSameRoute(IModelObject obj1, IModelObject obj2)
        {
            IModelObjectCollection currentModelObjects = Utils.getCurrentModel(m_app).GetObjects();
            Dictionary<int, HashSet<int>> routeAdjacencyList = FormDuctSystemRouteAdjacencyList(currentModelObjects);
            HashSet<int> visited = new HashSet<int>();

            foreach (int current in routeAdjacencyList.Keys)
            {
                if (!visited.Contains(current))
                {
                    HashSet<int> bfsResult = BFS(routeAdjacencyList, current, ref visited, ref currentModelObjects).bfsIds;

                    bool containsFirstObj = bfsResult.Contains(obj1.Id);
                    bool containsSecondObj = bfsResult.Contains(obj2.Id);

                    if (containsFirstObj && containsSecondObj)
                        return current; // идентификатор начальной трассы для сети воздуховодных сегментов, которые включают переданные объекты
                }
            }
            return null; // такой воздуховодной сети нет, в которой находятся переданные объекты моделт
        }

        /// <summary>
        /// Кратчайший путь от одной точки к другой (volume каждой трассы считается 1)
        /// </summary>
        private List<int> FindPathBFS(ref Dictionary<int, HashSet<int>> adjacencyList, int startRouteId, int endRouteId, ref IModelObjectCollection currentModelObjects)
        {
            // Each edge counts as 1, so the result has the fewest routes, not the shortest length.
            // Both ids must be keys; the id 0 that GetStartEndRouteIds gives for an object on no
            // duct route ends here with an empty list.
            if (!adjacencyList.ContainsKey(startRouteId) || !adjacencyList.ContainsKey(endRouteId))
                return new List<int>();

            // -1 marks the start's parent, so the reconstruction stops after adding the start;
            // this relies on no route having the id -1.
            const int invalidId = -1;

            Queue<int> queue = new Queue<int>();
            queue.Enqueue(startRouteId);
            var parentMap = new Dictionary<int, int> { [startRouteId] = invalidId };

            var visited = new HashSet<int>() { startRouteId };
            var found = false;

            while (queue.Count > 0 && !found)
            {
                int current = queue.Dequeue();

                // The goal is tested on dequeue; when start equals end, the loop stops at once and
                // the path is just [start].
                if (current == endRouteId)
                {
                    found = true;
                    break;
                }

                foreach (var neighbor in adjacencyList[current])
                {
                    if (!visited.Contains(neighbor))
                    {
                        visited.Add(neighbor);
                        parentMap[neighbor] = current;
                        queue.Enqueue(neighbor);
                    }
                }
            }

            if (!found)
                return new List<int>();

            // Walks parents back from the end and reverses the result. With parentMap {A:-1, B:A,
            // C:B}, v goes C, B, A, giving [C,B,A] and then [A,B,C].
            var path = new List<int>();
            int v = endRouteId;
            while (v != invalidId)
            {
                path.Add(v);
                v = parentMap[v];
            }

            path.Reverse();
            return path;
        }

        private Point3D FindCommonPoint(IRouteParams route1, IRouteParams route2)
        {
            // The checks run in a fixed order and the first match wins. Shared end objects are
            // tested first and answer with route1's own start or end point. Next comes one route
            // ending on the other route itself, which answers with the end of the route that names
            // the other.
            if (route1.SourceModelObjectId == route2.SourceModelObjectId)
                return Utils.PointOn(route1, route1.GetContour().MinParameter);

            if (route1.SourceModelObjectId == route2.TargetModelObjectId)
                return Utils.PointOn(route1, route1.GetContour().MinParameter);

            if (route1.TargetModelObjectId == route2.TargetModelObjectId)
                return Utils.PointOn(route1, route1.GetContour().MaxParameter);

            if (route1.TargetModelObjectId == route2.SourceModelObjectId)
                return Utils.PointOn(route1, route1.GetContour().MaxParameter);


            int firstId = (route1 as IModelObject).Id;
            int secondId = (route2 as IModelObject).Id;

            if (route1.SourceModelObjectId == secondId)
                return Utils.PointOn(route1, route1.GetContour().MinParameter);

            if (route1.TargetModelObjectId == secondId)
                return Utils.PointOn(route1, route1.GetContour().MaxParameter);

            if (route2.SourceModelObjectId == firstId)
                return Utils.PointOn(route2, route2.GetContour().MinParameter);

            if (route2.TargetModelObjectId == firstId)
                return Utils.PointOn(route2, route2.GetContour().MaxParameter);

            // Otherwise one route may start or end at an object placed on the other route, as a
            // branch from a port of equipment on the route does.
            for (int i = 0; i < route1.GetObjectOnRouteCount(); ++i)
                if (route1.GetObjectOnRoutePlacement(i).Id == route2.SourceModelObjectId || route1.GetObjectOnRoutePlacement(i).Id == route2.TargetModelObjectId)
                    return Utils.PointOn(route1, route1.GetObjectOnRoutePlacement(i).parameter);

            for (int i = 0; i < route2.GetObjectOnRouteCount(); ++i)
                if (route2.GetObjectOnRoutePlacement(i).Id == route1.SourceModelObjectId || route2.GetObjectOnRoutePlacement(i).Id == route1.TargetModelObjectId)
                    return Utils.PointOn(route2, route2.GetObjectOnRoutePlacement(i).parameter);

            // When no relation is found, a default-constructed Point3D is returned instead of an
            // error.
            return new Point3D();
        }



        /// <summary>
        /// Собирает все объекты (id) на одной трассе
        /// </summary>
        private void CollectObjectOnRouteIds(IRouteParams route, ref HashSet<int> connectedRoutesIds)
        {
            // Adds the source end, every placed object, every flow segment and the target end into
            // the caller's set, which accumulates across calls. The end ids may be routes or route
            // points as well as objects with ports.
            connectedRoutesIds.Add(route.SourceModelObjectId);

            for (int i = 0; i < route.GetObjectOnRouteCount(); ++i)
            {
                int id = route.GetObjectOnRoutePlacement(i).Id;
                connectedRoutesIds.Add(id);
            }

            for (int i = 0; i < route.GetFlowSegmentCount(); ++i)
            {
                int id = route.GetFlowSegmentPlacement(i).Id;
                connectedRoutesIds.Add(id);
            }

            connectedRoutesIds.Add(route.TargetModelObjectId);
        }

        /// <summary>
        /// Необходимо преобразовать тем способом, чтобы соседние демонстрировали точки соединения трасс
        /// </summary>
        private List<RouteItem> BuildRouteItemPath(ref List<int> routePath, int startObjectId, int endObjectId, IModelObjectCollection currentModelObjects)
        {
            // routePath is only read. An empty path, as FindPathBFS returns when no path exists,
            // gives an empty list.
            if (routePath.Count == 0)
                return new List<RouteItem>();

            var result = routePath.Select(id => new RouteItem(id)).ToList();
            var routes = routePath.Select(id => currentModelObjects.GetById(id) as IRouteParams).ToList();

            // The first route starts at the start object's own position, not at the route's end.
            result.First().StartPoint = FindObjectPoint(routes.First(), startObjectId);

            // Consecutive routes get the point from FindCommonPoint, so each item ends where the
            // next one begins. With [R1,R2], R1 runs from the start object to the R1–R2 junction,
            // and R2 runs from that junction to the end object.
            for (int i = 0; i < routes.Count - 1; ++i)
            {
                Point3D sharedPoint = FindCommonPoint(routes[i], routes[i + 1]);
                result[i].EndPoint = sharedPoint;
                result[i + 1].StartPoint = sharedPoint;
            }


            // With a single route, the same item takes its start and its end from the two objects.
            result.Last().EndPoint = FindObjectPoint(routes.Last(), endObjectId);
            return result;
        }

        private (int, int) GetStartEndRouteIds(ref Dictionary<int, HashSet<int>> routeAdjacencyList, int startObjectId, int endObjectId, ref IModelObjectCollection currentModelObjects)
        {
            // 0 stays when no duct route carries the object. Every key is checked and later
            // matches overwrite earlier ones, so an object on several routes, such as a shared end
            // object, is assigned to the last such route in enumeration order.
            int startRouteId = 0;
            int endRouteId = 0;
            foreach (var id in routeAdjacencyList.Keys)
            {
                HashSet<int> objsOnRoute = new HashSet<int>();
                IRouteParams route = currentModelObjects.GetById(id) as IRouteParams;
                CollectObjectOnRouteIds(route, ref objsOnRoute);

                if (objsOnRoute.Contains(startObjectId))
                    startRouteId = id;

                if (objsOnRoute.Contains(endObjectId))
                    endRouteId = id;
            }

            return (startRouteId, endRouteId);
        }

        /// <summary>
        /// Находит точку объекта в трассе
        /// </summary>
        /// <param name="route"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        private Point3D FindObjectPoint(IRouteParams route, int objectId)
        {
            // находим точку соединения
            if (route.SourceModelObjectId == objectId)
                return Utils.PointOn(route, route.GetContour().MinParameter);

            // The source end is checked first, then placed objects at their parameter, flow
            // segments at the middle of their baseline, and the target end; an id not on the route
            // gives a default Point3D.
            for (int j = 0; j < route.GetObjectOnRouteCount(); j++)
            {
                var placement = route.GetObjectOnRoutePlacement(j);
                var id = placement.Id;
                if (id == objectId)
                    return Utils.PointOn(route, placement.parameter);
            }

            for (int k = 0; k < route.GetFlowSegmentCount(); k++)
            {
                var placement = route.GetFlowSegmentPlacement(k);
                var id = placement.Id;
                if (id == objectId)
                    return placement.GetBaseline().GetPointOn((placement.GetBaseline().MaxParameter + placement.GetBaseline().MinParameter) / 2);
            }

            if (route.TargetModelObjectId == objectId)
                return Utils.PointOn(route, route.GetContour().MaxParameter);

            return new Point3D();
        }

        /// <summary>
        /// Собирает объекты трассы (id) вместе с их точками на трассе
        /// </summary>
        /// <exception cref="GapException"></exception>
        public List<(int, Point3D)> CollectRouteObjectPoints(IRouteParams route)
        {
            // Entries come in group order (source, placed objects, flow segments, target), not
            // sorted along the route; callers that need order sort by contour projection.
            List<(int, Point3D)> result = new List<(int, Point3D)>();
            result.Add((route.SourceModelObjectId, Utils.PointOn(route, route.GetContour().MinParameter)));

            for (int i = 0; i < route.GetObjectOnRouteCount(); ++i)
            {
                IObjectOnRoutePlacement placement = route.GetObjectOnRoutePlacement(i);
                result.Add((placement.Id, Utils.PointOn(route, placement.parameter)));
            }

            for (int i = 0; i < route.GetFlowSegmentCount(); ++i)
            {
                IFlowSegmentPlacement placement = route.GetFlowSegmentPlacement(i);
                ICurve3D baseline = placement.GetBaseline();
                // A flow segment without a baseline aborts the whole collection with GapException,
                // which is not caught here or in GetObjectIdsBetween or
                // GetObjectsAdjacencyListForSystem.
                if (baseline is null)
                    throw new GapException();

                result.Add((placement.Id, baseline.GetPointOn((baseline.MinParameter + baseline.MaxParameter) / 2)));
            }

            result.Add((route.TargetModelObjectId, Utils.PointOn(route, route.GetContour().MaxParameter)));
            return result;
        }

        /// <summary>
        /// Возвращает объекты на трассах
        /// ВНИМАНИЕ: возвращаемые объекты - оборудование, воздухораспределители, трубопроводы и т.п. (то, что можно соединить с портом)
        /// </summary>
        public List<int> GetObjectIdsBetween(int startObjectId, int endObjectId)
        {
            // The adjacency list is rebuilt on every call from the current model.
            IModelObjectCollection currentModelObjects = Utils.getCurrentModel(m_app).GetObjects();

            Dictionary<int, HashSet<int>> routeAdjacencyList = FormDuctSystemRouteAdjacencyList(currentModelObjects);

            (int startRouteId, int endRouteId) = GetStartEndRouteIds(ref routeAdjacencyList, startObjectId, endObjectId, ref currentModelObjects);

            // алгоритм - найти кратчайший путь, построить список объектов, собранных на пути
            List<int> routePath = FindPathBFS(ref routeAdjacencyList, startRouteId, endRouteId, ref currentModelObjects);
            /// Полученный путь из трасс - преобразовать в полноценный путь с точками начала и конца каждой трассы
            List<RouteItem> routeItemPath = BuildRouteItemPath(ref routePath, startObjectId, endObjectId, currentModelObjects);

            List<int> objectIds = new List<int>();

            // Each route's object points are projected onto its contour and kept when they fall
            // between the projections of the item's start and end points, both bounds included.
            // Since those points are computed the same way as the object points, the start and end
            // objects themselves are kept.
            foreach (var (id, startPoint, endPoint) in routeItemPath)
            {
                IRouteParams route = currentModelObjects.GetById(id) as IRouteParams;
                var routeObjectPoints = CollectRouteObjectPoints(route);
                var contour = route.GetContour();
                var startParam = contour.PointProjection(startPoint);
                var endParam = contour.PointProjection(endPoint);

                // The direction of travel decides the order. Suppose start projects to 2, end to
                // 8, and objects lie at 1, 3, 5 and 9: the objects at 3 and 5 are kept as [3,5].
                // With start 8 and end 2, the same two are kept and emitted as [5,3], so the list
                // runs from the start object toward the end object.
                if (startParam < endParam)
                {
                    routeObjectPoints = routeObjectPoints.Where(pair => contour.PointProjection(pair.Item2) >= startParam && contour.PointProjection(pair.Item2) <= endParam).OrderBy(pair => contour.PointProjection(pair.Item2)).ToList();
                    objectIds.AddRange(routeObjectPoints.Select(pair => pair.Item1));
                }
                else if (endParam <= startParam)
                {
                    routeObjectPoints = routeObjectPoints.Where(pair => contour.PointProjection(pair.Item2) >= endParam && contour.PointProjection(pair.Item2) <= startParam).OrderBy(pair => contour.PointProjection(pair.Item2)).ToList();
                    objectIds.AddRange(routeObjectPoints.Select(pair => pair.Item1).Reverse());
                }
            }

            // Junction objects appear at the end of one route and at the start of the next, and
            // Distinct drops the repeat. The list is empty when no path was found.
            return objectIds.Distinct().ToList();
        }

        #region GetObjectsOnConnectedRoutesAndConnectedRoutes
        public List<(HashSet<int> objects, HashSet<int> connectedRoutes)> GetObjectsOnConnectedRoutesAndConnectedRoutes()
        {
            // Gives one entry per connected component of the duct route graph: the object ids on
            // its routes and the route ids themselves. The shared visited set puts each route into
            // one entry.
            List<(HashSet<int>, HashSet<int>)> result = new List<(HashSet<int>, HashSet<int>)>();

            IModelObjectCollection currentModelObjects = Utils.getCurrentModel(m_app).GetObjects();

            Dictionary<int, HashSet<int>> routeAdjacencyList = FormDuctSystemRouteAdjacencyList(currentModelObjects);

            HashSet<int> visited = new HashSet<int>();

            foreach (int node in routeAdjacencyList.Keys)
            {
                if (!visited.Contains(node))
                {
                    (HashSet<int> bfsObjResult, HashSet<int> bfsRouteResult) = BFS(routeAdjacencyList, node, ref visited, ref currentModelObjects);

                    result.Add((bfsObjResult, bfsRouteResult));
                }
            }

            return result;
        }
        #endregion

        #region GetConnectedRoutesAdjacencyList
        public Dictionary<RoutePoint, List<RoutePoint>> GetObjectsAdjacencyListForSystem(HashSet<int> concreteSystemRouteIds)
        {
            // Unlike FormDuctSystemRouteAdjacencyList, this method needs a non-null
            // concreteSystemRouteIds, because its Count is read for a capacity below.
            IModelObjectCollection currentModelObjects = Utils.getCurrentModel(m_app).GetObjects();
            Dictionary<int, HashSet<int>> connectedRoutesAdjacencyList = FormDuctSystemRouteAdjacencyList(currentModelObjects, concreteSystemRouteIds);

            /// смежность химер (которые выступают точками соединения трасс и символом объектов на трассах) - списков смежности трасс
            Dictionary<RoutePoint, List<RoutePoint>> objectsFakeAdjacencyList = new();

            // Holds an ordered list of RoutePoint per route. Each list starts with the route's
            // objects and their positions; end objects that are routes are dropped by the type
            // filter.
            Dictionary<int, List<RoutePoint>> chimerasAdjacencyListForRoute = new(concreteSystemRouteIds.Count);
            foreach ((int id, IRouteParams route) in connectedRoutesAdjacencyList.Keys.Select(id => (id, currentModelObjects.GetById(id) as IRouteParams)))
            {
                List<RoutePoint> routePoints =
                    CollectRouteObjectPoints(route)
                    .Where(pair => currentModelObjects.GetById(pair.Item1).ObjectType != EntityTypes.Route)
                    .Select(pair => new RoutePoint(pair.Item1, pair.Item2))
                    .ToList();
                chimerasAdjacencyListForRoute.Add(id, routePoints);
            }

            foreach ((int id, IRouteParams route) in connectedRoutesAdjacencyList.Keys.Select(id => (id, currentModelObjects.GetById(id) as IRouteParams)))
            {
                HashSet<int> connectedRoutesIds = connectedRoutesAdjacencyList[id];
                foreach ((int connectedRouteId, IRouteParams connectedRoute) in connectedRoutesIds.Select(id => (id, currentModelObjects.GetById(id) as IRouteParams)))
                {
                    // Points flagged IsRoute are left out, so only object points of the two routes
                    // are matched; how two RoutePoints count as equal rests on the RoutePoint
                    // type.
                    IEnumerable<RoutePoint> routeCrosses = chimerasAdjacencyListForRoute[id].Where(routePoint => !routePoint.IsRoute);
                    IEnumerable<RoutePoint> connectedRouteCrosses = chimerasAdjacencyListForRoute[connectedRouteId].Where(routePoint => !routePoint.IsRoute);
                    List<RoutePoint> commonPoints = routeCrosses.Intersect(connectedRouteCrosses).ToList();

                    // With no shared object, a point made from both route ids and the
                    // FindCommonPoint position is added. Route-point objects within 0.01 of it are
                    // removed from this route's list, so the junction point stands in for them.
                    if (commonPoints.Count == 0)
                    {
                        var commonPoint = FindCommonPoint(route, connectedRoute);
                        chimerasAdjacencyListForRoute[id].Add(new RoutePoint(id, connectedRouteId, commonPoint));
                        chimerasAdjacencyListForRoute[id].RemoveAll(p => !p.IsRoute && Utils.ComparePoints(p.Point, commonPoint, 0.01) && currentModelObjects.GetById(p.GetId()).ObjectType == EntityTypes.RoutePoint);
                        continue;
                    }

                    // When the routes share an object that is not a route point, route-point
                    // objects at the same spot (within 0.01) are removed from both lists, so the
                    // shared object alone links the two chains.
                    foreach (var intersectedPoint in commonPoints.Where(p => currentModelObjects.GetById(p.GetId()).ObjectType != EntityTypes.RoutePoint)) // точка пересечения является объектом?
                    {
                        chimerasAdjacencyListForRoute[id].RemoveAll(p => !p.IsRoute && p.GetId() != intersectedPoint.GetId() && Utils.ComparePoints(p.Point, intersectedPoint.Point, 0.01) && currentModelObjects.GetById(p.GetId()).ObjectType == EntityTypes.RoutePoint);
                        chimerasAdjacencyListForRoute[connectedRouteId].RemoveAll(p => !p.IsRoute && p.GetId() != intersectedPoint.GetId() && Utils.ComparePoints(p.Point, intersectedPoint.Point, 0.01) && currentModelObjects.GetById(p.GetId()).ObjectType == EntityTypes.RoutePoint);
                    }
                }

                // The list is sorted by projection onto this route's contour only after all
                // neighbours are handled, and repeats are dropped; this order defines the
                // adjacency built below.
                chimerasAdjacencyListForRoute[id] = chimerasAdjacencyListForRoute[id].OrderBy(routePoint => route.GetContour().PointProjection(routePoint.Point)).Distinct().ToList();
            }

            foreach (int routeId in connectedRoutesAdjacencyList.Keys)
            {
                var routeObjectPoints = chimerasAdjacencyListForRoute[routeId];

                // Consecutive points are linked both ways: [P1,P2,P3] gives P1–P2 and P2–P3, so
                // the ends of one route get one neighbour and inner points get two before other
                // routes add theirs.
                for (int i = 0; i < routeObjectPoints.Count - 1; ++i)
                {
                    RoutePoint leftObject = routeObjectPoints[i];
                    RoutePoint rightObject = routeObjectPoints[i + 1];
                    /// Так как сейчас у химер нет идентификаторов, есть только точки в трассах, соответсвующие один-к-одному объектам и ближайшим точкам символизирующим границы трасс
                    BidirectionallyAdjoinObjects(ref objectsFakeAdjacencyList, leftObject, rightObject);
                }
            }

            return objectsFakeAdjacencyList;
        }

        private void BidirectionallyAdjoinObjects(ref Dictionary<RoutePoint, List<RoutePoint>> objectsFakeAdjacencyList, RoutePoint leftObject, RoutePoint rightObject)
        {
            // Creates a list the first time a key is seen and appends with no duplicate check, so
            // a pair linked from two routes appears twice in each other's list.
            if (!objectsFakeAdjacencyList.TryGetValue(leftObject, out _))
                objectsFakeAdjacencyList[leftObject] = new List<RoutePoint>();

            objectsFakeAdjacencyList[leftObject].Add(rightObject);


            if (!objectsFakeAdjacencyList.TryGetValue(rightObject, out _))
                objectsFakeAdjacencyList[rightObject] = new List<RoutePoint>();

            objectsFakeAdjacencyList[rightObject].Add(leftObject);
        }

        /// <summary>
        /// Сбор листовых объектов: объектов сети, у которых
        /// только один сосед
        /// </summary>
        /// <param name="adjacencyList">Список смежности сетей</param>
        /// <returns></returns>
        public HashSet<RoutePoint> CollectLeafs(Dictionary<RoutePoint, List<RoutePoint>> adjacencyList)
        {
            // Keeps keys not flagged IsRoute whose list has exactly one entry; in A–B–C, A and C
            // qualify. A neighbour listed twice counts as two entries.
            return adjacencyList
                .Where(keyValue => !keyValue.Key.IsRoute)
                .Where(keyValue => keyValue.Value.Count == 1)
                .Select(keyValue => keyValue.Key)
                .ToHashSet();
        }

        public HashSet<RoutePoint> CollectObjects(Dictionary<RoutePoint, List<RoutePoint>> adjacencyList)
        {
            // Gives every key not flagged IsRoute, whatever its number of neighbours.
            return adjacencyList
                .Where(keyValue => !keyValue.Key.IsRoute)
                .Select(keyValue => keyValue.Key)
                .ToHashSet();
        }

        /// <summary>
        /// Подразумевается, что у root-ов (листовых частей воздуховодной сети) не заполнен отток воздуха, в которое он вложится
        /// </summary>
        public bool SystemWithOnlyOneLeafWithoutFilledConsumptionProperty(
            Dictionary<RoutePoint, List<RoutePoint>> objectsAdjacencyListForSystem,
            out RoutePoint? rootPoint)
        {
            // rootPoint stays null unless the result is true. A leaf lacking the Consumption
            // property entirely gives false at once. True needs exactly one leaf whose property
            // has no value: leaf values {10, empty, 5} make the empty leaf the root, while {empty,
            // empty} or no empty leaf gives false.
            rootPoint = null;
            IModelObjectCollection currentModelObjects = Utils.getCurrentModel(m_app).GetObjects();
            HashSet<RoutePoint> leafs = CollectLeafs(objectsAdjacencyListForSystem);
            List<RoutePoint> leafsWithoutConsumptionProperty = new();
            foreach (var leaf in leafs)
            {
                IPropertyContainer properties = currentModelObjects.GetById(leaf.GetId()).GetProperties();
                if (!properties.Contains(Consumption.Guid))
                    return false;

                if (!properties.Get(Consumption.Guid).HasValue())
                    leafsWithoutConsumptionProperty.Add(leaf);
            }

            if (leafsWithoutConsumptionProperty.Count != 1)
                return false;

            rootPoint = leafsWithoutConsumptionProperty.First();
            return true;
        }

        /// <summary>
        /// Нет воздуховодов в которых нет свойства потребление
        /// </summary>
        public bool SystemWithZeroDuctsWithoutFilledConsumptionProperty(Dictionary<RoutePoint, List<RoutePoint>> objectsAdjacencyListForSystem)
        {
            // Gives true only when every object of type Duct among the graph's points has a
            // Consumption value, and returns false at the first one without. Other object types
            // are not checked, and a graph with no ducts gives true.
            IModelObjectCollection currentModelObjects = Utils.getCurrentModel(m_app).GetObjects();
            HashSet<RoutePoint> allObjects = CollectObjects(objectsAdjacencyListForSystem);
            foreach (var obj in allObjects)
            {
                IModelObject modelObject = currentModelObjects.GetById(obj.GetId());
                if (modelObject.ObjectType == EntityTypes.Duct)
                {
                    IPropertyContainer properties = modelObject.GetProperties();
                    if (!properties.Get(Consumption.Guid).HasValue())
                        return false;
                }
            }

            return true;
        }

        public List<Renga.ICurve3D> GetDuctBaselines(HashSet<int> ductIds)
        {
            // Scans every route of the model, not one system, and adds the baseline of each flow
            // segment whose id is in ductIds. A duct placed on several routes yields one baseline
            // per placement, in route enumeration order; ids not found add nothing.
            List<ICurve3D> result = new();
            IEnumerable<IRouteParams> routes = Utils.GetAllObjectsOfType(Utils.getCurrentModel(m_app).GetObjects(), EntityTypes.Route).Select(obj => obj as IRouteParams);
            foreach (var route in routes)
            {
                for (int i = 0; i < route.GetFlowSegmentCount(); i++)
                {
                    IFlowSegmentPlacement placement = route.GetFlowSegmentPlacement(i);
                    if (ductIds.Contains(placement.Id))
                        result.Add(placement.GetBaseline());
                }

            }
            return result;
        }
        #endregion
    }
}
