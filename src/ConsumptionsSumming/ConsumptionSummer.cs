/*
 * Checks which selected ventilation systems can be summed, then writes the summed consumption and
 * a derived speed onto their ducts using a post-order depth-first walk from a root point.
 * ValidateSystems builds an adjacency list for each selected system from its connected routes and
 * keeps only the systems that the algorithms helper accepts, together with the root point it
 * returns. SumUpConsumptions is then called for each accepted system with that list and root. In
 * the walk, a leaf whose consumption property is set returns that value, and every other point
 * returns the sum of its unvisited neighbours' results, which is written to the point's model
 * object when that object is a duct.
 */
using System;
using System.Collections.Generic;
using Renga;
using TalbeTra.Modules.Algorithms;
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;
using System.Linq;

namespace TalbeTra.Modules.ConsumptionsSumming
{
    internal class ConsumptionSummer
    {
        private readonly Algorithms.Algorithms m_algorithms;
        private IApplication m_app;

        /// <summary>
        /// The algorithms helper and this class share one application object, which both use for
        /// model lookups and this class uses to create operations.
        /// </summary>
        public ConsumptionSummer(ref IApplication app)
        {
            m_algorithms = new Algorithms.Algorithms(ref app);

            m_app        = app;
        }

        /// <summary>
        /// Each selected index is also a position in the per-system list, and only its
        /// connectedRoutes part is read here. Every selected system ends up in exactly one of
        /// CorrectSystems or UncorrectSystems, in selection order.
        /// </summary>
        public Utils.SystemsValidationResult ValidateSystems(List<int> selectedSystemIndexes,
            List<(HashSet<int> objectsOnConnectedRoutesIds, HashSet<int> connectedRoutes)> objectsOnConnectedRoutesIdsAndConnectedRoutes)
        {
            Utils.SystemsValidationResult systemsValidationResult = new Utils.SystemsValidationResult();

            foreach (var selectedSystemIndex in selectedSystemIndexes)
            {
                var connectedRoutes              = objectsOnConnectedRoutesIdsAndConnectedRoutes[selectedSystemIndex].connectedRoutes;

                var systemAdjacencyList          = m_algorithms.GetObjectsAdjacencyListForSystem(connectedRoutes);
                // rootPoint is read only when the check returns true, and the null-forgiving
                // operator below relies on it being set in that case.
                var isSystemWithOnlyOneLeafWithoutFilledAirFlowProperty = m_algorithms.SystemWithOnlyOneLeafWithoutFilledConsumptionProperty(systemAdjacencyList, out RoutePoint? rootPoint);

                if (isSystemWithOnlyOneLeafWithoutFilledAirFlowProperty)
                {
                    systemsValidationResult.CorrectSystems.Add(
                        new()
                        {
                            CorrectSystemAdjacencyList = systemAdjacencyList,
                            RootPoint                  = rootPoint!.Value,
                            SystemIndex                = selectedSystemIndex,
                        });
                        
                    continue;
                }
                
                systemsValidationResult.UncorrectSystems.Add(selectedSystemIndex);
            }

            return systemsValidationResult;
        }

        public void SumUpConsumptions(Dictionary<RoutePoint, List<RoutePoint>> correctSystemAdjacencyList, RoutePoint rootPoint)
        {
            HashSet<RoutePoint> visited = new HashSet<RoutePoint>();
            SumUpConsumptionsPostOrderDFS(correctSystemAdjacencyList, rootPoint, visited);
        }

        /// <summary>
        /// Returns the total consumption of the subtree below currentPoint. The visited set makes a
        /// point reached a second time return 0, so its consumption is counted once. Example: root
        /// R whose neighbours are leaf A (100) and leaf B (250) gets 350 stored and returned.
        /// </summary>
        private double SumUpConsumptionsPostOrderDFS(Dictionary<RoutePoint, List<RoutePoint>> adjacencyList,
                                                RoutePoint currentPoint,
                                                HashSet<RoutePoint> visited)
        {
            if (visited.Contains(currentPoint))
                return 0;

            visited.Add(currentPoint);

            // A leaf without a consumption value does not return here: its only neighbour is
            // already visited, so it sums to 0, and 0 is written to it if it is a duct.
            if (IsLeafWithValue(currentPoint, adjacencyList))
                return GetLeafConsumption(currentPoint);

            double childsSummaryConsumptionValue = 0;

            foreach (var neighbor in adjacencyList[currentPoint])
            {
                if (visited.Contains(neighbor))
                    continue;

                childsSummaryConsumptionValue += SumUpConsumptionsPostOrderDFS(adjacencyList, neighbor, visited);
            }

            // The value is written after all children are summed, so each duct receives the total
            // of everything beyond it in the walk.
            SetPointProperties(currentPoint, childsSummaryConsumptionValue);

            return childsSummaryConsumptionValue;
        }
        private void SetPointProperties(RoutePoint point, double consumptionValue)
        {
            // Route points only pass their sums upward; only ducts get property values.
            if (point.IsRoute)
                return;

            var modelObject = Utils.getCurrentModel(m_app).GetObjects().GetById(point.GetId());

            if (modelObject.ObjectType == EntityTypes.Duct)
            {
                var properties = modelObject.GetProperties();

                IProperty consumptionProperty = properties.Get(Properties.Consumption.Guid);
                IProperty speedProperty       = properties.Get(Properties.Speed.Guid);

                // Each duct is written in its own operation, which is applied after both
                // consumption and speed are set.
                var operation = m_app.Project.CreateOperation();
                                operation.Start();

                consumptionProperty.SetDoubleValue(consumptionValue);
                // Speed is derived from the new consumption and the duct's cross-section area.
                double speedValue = Utils.CalculateDuctSpeed(consumptionValue, CalculateDuctSquare(modelObject));
                speedProperty.SetDoubleValue(speedValue);

                operation.Apply();
            }
        }
        /// <summary>
        /// A circular profile uses its diameter; every other profile is treated as rectangular and
        /// uses height and width.
        /// </summary>
        private double CalculateDuctSquare(IModelObject duct)
        {
            IDimension dimension;

            if (Utils.DuctType(m_app, duct, out dimension) == DuctProfile.DuctProfile_Circle)
            {
                CircleDimension circleDimension = dimension as CircleDimension;
                return Utils.CalculateCircleDuctSquare(circleDimension.Diameter);
            }
            else
            {
                RectDimension rectDimension = dimension as RectDimension;
                return Utils.CalculateRectDuctSquare(rectDimension.Height, rectDimension.Width);
            }
        }
        private double GetLeafConsumption(RoutePoint point)
        {
            return Utils.GetDuctConsumption(Utils.getCurrentModel(m_app).GetObjects().GetById(point.GetId()));
        }

        /// <summary>
        /// The leaves of the whole adjacency list are collected again on every call, so the cost of
        /// each visited point grows with the size of the system.
        /// </summary>
        private bool IsLeafWithValue(RoutePoint point, Dictionary<RoutePoint, List<RoutePoint>> adjacencyList)
        {
            var leafsPointsList = m_algorithms.CollectLeafs(adjacencyList);

            return leafsPointsList.Contains(point) && Utils.getCurrentModel(m_app).GetObjects().GetById(point.GetId()).GetProperties().Get(Properties.Consumption.Guid).HasValue();
        }
    }
}
