/*
 * Walks a duct system graph depth-first from one leaf and collects each duct accessory whose
 * neighbours are all ducts and not route points. For each collected accessory, it checks the
 * neighbouring ducts' style sizes to decide whether a one-port accessory style can be assigned.
 * When it can, DuctAccessoryStyleManager returns an existing style with equal sizes or creates a
 * new one, and the accessory's style id is rewritten inside an undoable operation. Problems are
 * returned as (id, message) pairs, and the adjacency list must hold an entry for every point
 * reachable from the start leaf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalbeTra.Modules.Algorithms;
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;
using TalbeTra.Modules.DuctFittingsUpdating.DuctFittingStyle;

namespace TalbeTra.Modules.DuctFittingsUpdating
{
    internal class DuctAccessoriesUpdater
    {
        /// <summary>
        /// Used here only to pick the start leaf of the system graph.
        /// </summary>
        private readonly Algorithms.Algorithms m_algorithms;
        private Renga.IApplication m_app;

        public DuctAccessoriesUpdater(ref Renga.IApplication app)
        {
            m_algorithms = new Algorithms.Algorithms(ref app);
            m_app = app;
        }

        /// <summary>
        /// Only entries with a non-null message are returned. Example: of three collected
        /// accessories, one is updated, one already matches (null message) and one has an
        /// unsupported category, so the list holds one pair.
        /// </summary>
        public List<(int, string)> UpdateDuctAccessories(Dictionary<RoutePoint, List<RoutePoint>> systemAdjacencyList)
        {
            var visited = new HashSet<RoutePoint>();
            var ductAccessoriesToUpdate = new Dictionary<int, List<RoutePoint>>();

            // First() throws if CollectLeafs yields nothing. The traversal reaches only points
            // connected to this leaf, so accessories in a disconnected part of the dictionary are
            // not visited.
            RoutePoint startRoutePoint = m_algorithms.CollectLeafs(systemAdjacencyList).First();
            FindDuctAccessoriesToUpdate(systemAdjacencyList, startRoutePoint, visited, ductAccessoriesToUpdate);

            List<(int, string)> errors = new List<(int, string)>();
            // Keys are accessory ids, so each accessory is tried once.
            foreach (var pair in ductAccessoriesToUpdate)
            {
                var (id, error) = TryUpdateDuctAccessory(pair.Key, pair.Value);
                if (error != null)
                {
                    errors.Add((id, error));
                }
            }
            return errors;
        }

        /// <summary>
        /// Reads the duct's DuctStyleId parameter and returns that duct style as a parameter
        /// container; the `as` cast gives null if the style is not one.
        /// </summary>
        private Renga.IParameterContainer GetDuctStyleParams(int ductId)
        {
            var objects = Utils.getCurrentModel(m_app).GetObjects();
            var ductStyles = m_app.Project.DuctStyles;
            var ductObject = objects.GetById(ductId);
            var parameters = ductObject.GetParameters();
            var styleId = parameters.Get(Renga.Parameters.DuctStyleId).GetIntValue();
            var ductStyle = ductStyles.GetById(styleId);
            
            return ductStyle as Renga.IParameterContainer;
        }

        private bool CanBeUpdated(Renga.IModelObject ductAccessory, int ductAccessoryStyleId, List<RoutePoint> surroundingDucts, Guid ductAccessoryCategoryGuid, Utils.DuctAccessoryCategory ductAccessoryCategory, out IDuctFittingStyle ductAccessoryStyle, out string errorMessage)
        {
            errorMessage = null;
            ductAccessoryStyle = null;
            var objects = Utils.getCurrentModel(m_app).GetObjects();
            // Holds one style container per neighbouring duct, in neighbour order.
            List<Renga.IParameterContainer> surroundingDuctsParams = surroundingDucts.Select(p => p.GetId()) // list of surrounding ducts ids
                                                             .Select(id => GetDuctStyleParams(id)) // list of duct style parameters
                                                             .ToList();
            switch (ductAccessoryCategory)
            {
                case Utils.DuctAccessoryCategory.ControlDamper:
                case Utils.DuctAccessoryCategory.NonReturnDamper:
                    // Because && binds tighter than ||, this passes either when every neighbour
                    // has a nominal diameter and all diameters are equal, or when every neighbour
                    // has height and width and each is uniform. Example: round ducts 200 and 200
                    // give one distinct value and pass; 200 and 250 give two and fall through to
                    // the rectangular test. An empty list fails both tests because the distinct
                    // count is 0.
                    if (surroundingDuctsParams.All(p => p.Get(Renga.Parameters.NominalDuctDiameter).HasValue) && surroundingDuctsParams.Select(p => p.Get(Renga.Parameters.NominalDuctDiameter).GetDoubleValue()).Distinct().Count() == 1 ||
                        surroundingDuctsParams.All(p => p.Get(Renga.Parameters.DuctHeight).HasValue && p.Get(Renga.Parameters.DuctWidth).HasValue) && surroundingDuctsParams.Select(p => p.Get(Renga.Parameters.DuctHeight).GetDoubleValue()).Distinct().Count() == 1 && surroundingDuctsParams.Select(p => p.Get(Renga.Parameters.DuctWidth).GetDoubleValue()).Distinct().Count() == 1)
                    {
                        // Any neighbour works because all sizes are equal; -1 stands for a style
                        // that has no entity yet.
                        var dimension = IDimension.Create(surroundingDuctsParams.First());
                        ductAccessoryStyle = new OnePortStyle(ductAccessoryCategoryGuid, -1, dimension);
                        return true;
                    } else
                    {
                        errorMessage = "Не удалось обновить элемент";
                        return false;
                    }
                case Utils.DuctAccessoryCategory.DuctCooler:
                case Utils.DuctAccessoryCategory.DuctHeater:
                case Utils.DuctAccessoryCategory.DuctSilencer:
                case Utils.DuctAccessoryCategory.Filter:
                case Utils.DuctAccessoryCategory.FireDamper:
                case Utils.DuctAccessoryCategory.InLineDuctFan:
                case Utils.DuctAccessoryCategory.SmokeDamper:
                    // Uses the same equal-size test as the damper branch above.
                    if (surroundingDuctsParams.All(p => p.Get(Renga.Parameters.NominalDuctDiameter).HasValue) && surroundingDuctsParams.Select(p => p.Get(Renga.Parameters.NominalDuctDiameter).GetDoubleValue()).Distinct().Count() == 1 || 
                        surroundingDuctsParams.All(p => p.Get(Renga.Parameters.DuctHeight).HasValue && p.Get(Renga.Parameters.DuctWidth).HasValue) && surroundingDuctsParams.Select(p => p.Get(Renga.Parameters.DuctHeight).GetDoubleValue()).Distinct().Count() == 1 && surroundingDuctsParams.Select(p => p.Get(Renga.Parameters.DuctWidth).GetDoubleValue()).Distinct().Count() == 1)
                    {
                        var dimension = IDimension.Create(surroundingDuctsParams[0]);
                        var objwithports = (ductAccessory as Renga.IObjectWithPorts);
                        // Reads the accessory's own sizes at ports 0 and 1.
                        var port0dimension = IDimension.Create(objwithports, 0);
                        var port1dimension = IDimension.Create(objwithports, 1);
                        // If both ports already match the ducts, it returns false with a null
                        // message, so nothing changes and no error is reported. Otherwise it sets
                        // a message asking for a manual update.
                        if (dimension.EqualSizes(port0dimension) && dimension.EqualSizes(port1dimension))
                        {
                            return false;
                        } else
                        {
                            errorMessage = "Обновите элемент вручную";
                        }
                    }
                    // This branch is also reached when the neighbouring ducts differ in size, and
                    // then errorMessage stays null.
                    return false;
                // Any other category yields the generic failure message.
                default:
                    errorMessage = "Не удалось обновить элемент";
                    return false;
            }
        }


        /// <summary>
        /// Returns the id with a message, or with null when the accessory was updated or left
        /// unchanged without complaint.
        /// </summary>
        private (int, string) TryUpdateDuctAccessory(int ductAccessoryCandidateIdToUpdate, List<RoutePoint> surroundingDucts)
        {
            var objects = Utils.getCurrentModel(m_app).GetObjects();
            var ductAccessory = objects.GetById(ductAccessoryCandidateIdToUpdate);
            var ductAccessoryStyleManager = new DuctAccessoryStyleManager(ref m_app);

            var parameters = ductAccessory.GetParameters();
            var styleIdParam = parameters.Get(Renga.Parameters.DuctAccessoryStyleId);
            var ductAccessoryStyleId = styleIdParam.GetIntValue();
            // The Guid constructor throws FormatException if the category id string is not a GUID.
            var ductAccessoryCategoryGuid = new Guid(parameters.Get(Renga.Parameters.CategoryId).GetStringValue());
            var ductAccessoryCategory = Utils.GetDuctAccessoryCategory(parameters.Get(Renga.Parameters.Category).GetStringValue());
            if (!CanBeUpdated(ductAccessory, ductAccessoryStyleId, surroundingDucts, ductAccessoryCategoryGuid, ductAccessoryCategory, out IDuctFittingStyle ductAccessoryStyle, out string errorMessage))
            {
                return (ductAccessoryCandidateIdToUpdate, errorMessage);
            }

            // May create a new style entity in its own operations before the undoable change
            // below.
            Renga.IEntity newStyleEntity = ductAccessoryStyleManager.GetOrCreateStyleEntity(ductAccessoryStyle, ductAccessoryStyleId, ductAccessoryCategory);
            
            // The style-id change is the only step wrapped in an undo operation on the current
            // model, and it must happen between Start and Apply.
            Renga.IOperation operation = m_app.Project.CreateOperationWithUndo(Utils.getCurrentModel(m_app).Id);
            operation.Start();
            styleIdParam.SetIntValue(newStyleEntity.Id);
            operation.Apply();
            return (ductAccessoryCandidateIdToUpdate, errorMessage);
        }

        /// <summary>
        /// A point is marked visited before its neighbours are recursed into, so cycles terminate.
        /// Recursion depth grows with path length. Add throws if two distinct accessory points
        /// share one id.
        /// </summary>
        private void FindDuctAccessoriesToUpdate(Dictionary<RoutePoint, List<RoutePoint>> adjacencyList, 
                                                RoutePoint currentPoint, 
                                                HashSet<RoutePoint> visited, 
                                                Dictionary<int, List<RoutePoint>> accessoryIdsToUpdate)
        {
            if (visited.Contains(currentPoint))
                return;

            visited.Add(currentPoint);

            // The indexer throws KeyNotFoundException for a point missing from the adjacency list.
            var neighbors = adjacencyList[currentPoint];

            if (PointIsAccessory(currentPoint))
            {
                // Non-accessory points and rejected accessories are still passed through, so the
                // search continues beyond them.
                if (AllNeighborsAreDuct(neighbors))
                {
                    accessoryIdsToUpdate.Add(currentPoint.GetId(), neighbors);
                }
            }

            foreach (var neighbor in neighbors)
            {
                FindDuctAccessoriesToUpdate(adjacencyList, neighbor, visited, accessoryIdsToUpdate);
            }
        }

        /// <summary>
        /// Returns true for an empty list, because Any is false and All over nothing is true.
        /// </summary>
        private bool AllNeighborsAreDuct(List<RoutePoint> neighbors)
        {
            // если хотя бы один сосед с маршрутом, не обновляем
            bool hasAnyNeighborWithRoutePoint = neighbors.Any(neighbor => neighbor.IsRoute);
            if (hasAnyNeighborWithRoutePoint)
            {
                return false;
            }

            // Each neighbour id is looked up in the current model, and every one must be a Duct
            // object.
            var currentModelObjects = Utils.getCurrentModel(m_app).GetObjects();
            return neighbors.Select(neighbor => neighbor.GetId())
                            .Select(id => currentModelObjects.GetById(id))
                            .Select(obj => obj.ObjectType)
                            .All(objectType => objectType == Renga.EntityTypes.Duct);
        }

        private bool PointIsAccessory(RoutePoint currentPoint)
        {
            // Route points have no accessory object behind them, so they are rejected before any
            // model lookup.
            if (currentPoint.IsRoute)
            {
                return false;
            }
            var objectId = currentPoint.GetId();
            var modelObject = Utils.getCurrentModel(m_app).GetObjects().GetById(objectId);
            return modelObject.ObjectType == Renga.EntityTypes.DuctAccessory;
        }
    }
}
