/*
 * Walks a duct system's route graph from one leaf, finds mechanical equipment whose neighbours are
 * all ducts, and checks each one against the style of its surrounding duct, collecting error
 * messages. UpdateDuctEquipments drives the flow: FindDuctEquipmentsToUpdate runs a depth-first
 * search that fills a map from equipment id to neighbouring points, then TryUpdateDuctEquipment
 * passes each entry to CanBeUpdated. Each model lookup fetches objects again through
 * Utils.getCurrentModel instead of caching them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalbeTra.Modules.Algorithms;
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;
using Renga;

namespace TalbeTra.Modules.DuctFittingsUpdating
{
    internal class DuctEquipmentsUpdater
    {
        /// <summary>
        /// Used here only to find the leaf where the search starts.
        /// </summary>
        private readonly Algorithms.Algorithms m_algorithms;
        private Renga.IApplication m_app;

        public DuctEquipmentsUpdater(ref IApplication app)
        {
            m_algorithms = new Algorithms.Algorithms(ref app);
            m_app = app;
        }

        // \return Возвращает список оборудований и сообщений об ошибках, возникших при обновлении
        public List<(int ductEquipmentId, string errorMessage)> UpdateDuctEquipments(Dictionary<RoutePoint, List<RoutePoint>> systemAdjacencyList)
        {
            var visited = new HashSet<RoutePoint>();
            var equipmentIdsToUpdate = new Dictionary<int, List<RoutePoint>>();
            // First throws if CollectLeafs yields nothing, and only points reachable from this
            // leaf are searched, so equipment in a disconnected part of the graph is never
            // checked.
            var startingRouteElement = m_algorithms.CollectLeafs(systemAdjacencyList).First();
            FindDuctEquipmentsToUpdate(systemAdjacencyList, startingRouteElement, visited, equipmentIdsToUpdate);

            var errors = new List<(int ductEquipmentId, string errorMessage)>();

            foreach (var pair in equipmentIdsToUpdate)
            {
                var (equipmentId, errorMessage) = TryUpdateDuctEquipment(pair.Key, pair.Value);
                // Equipment whose check leaves the message null is left out of the result, so an
                // empty list means no errors were recorded.
                if (errorMessage != null)
                {
                    errors.Add((equipmentId, errorMessage));
                }
            }

            return errors;
        }

        private IParameterContainer GetDuctStyleParams(int ductId)
        {
            var modelObjects = Utils.getCurrentModel(m_app).GetObjects();
            var ductStyles = m_app.Project.DuctStyles;

            // The duct's DuctStyleId parameter links it to a project style, and the style's
            // parameters are returned; the 'as' cast gives null if the style is not an
            // IParameterContainer.
            var ductStyleId = modelObjects.GetById(ductId).GetParameters().Get(Parameters.DuctStyleId).GetIntValue();
            return ductStyles.GetById(ductStyleId) as IParameterContainer;
        }

        private bool CanBeUpdated(IModelObject ductEquipment, List<RoutePoint> surroundingDucts, out string errorMessage)
        {
            errorMessage = null;
            var modelObjects = Utils.getCurrentModel(m_app).GetObjects();
            // Style parameters are fetched for every surrounding duct, although only the first is
            // read below.
            var surroundingDuctParams = surroundingDucts
                .Select(p => p.GetId())
                .Select(id => GetDuctStyleParams(id))
                .ToList();

            var ductEquipmentWithPorts = ductEquipment as IObjectWithPorts;

            // Only equipment with a single port joined to a single duct is compared; every other
            // shape ends with no message.
            if (surroundingDucts.Count == 1 && ductEquipmentWithPorts.Count == 1)
            {
                var leftPortDims = IDimension.Create(ductEquipmentWithPorts, 0);
                var surrDuctLeftPortDims = IDimension.Create(surroundingDuctParams[0]);

                // The message is set when the port's dimensions differ from the duct style's, for
                // example a round port against a rectangular duct style of a different size.
                if (!leftPortDims.EqualSizes(surrDuctLeftPortDims))
                    errorMessage = "Обновите элемент вручную";

                return false;
            }
            return false;
        }

        // \return Возвращает id обновляемого исходного id оборудования и сообщение об ошибке, если обновить оборудование не удалось
        private (int ductEquipmentCandidateIdToUpdate, string errorMessage) TryUpdateDuctEquipment(int ductEquipmentCandidateIdToUpdate, List<RoutePoint> surroundingDucts)
        {
            var modelObjects = Utils.getCurrentModel(m_app).GetObjects();
            var ductEquipment = modelObjects.GetById(ductEquipmentCandidateIdToUpdate);
            CanBeUpdated(ductEquipment, surroundingDucts, out string errorMessage);

            return (ductEquipmentCandidateIdToUpdate, errorMessage);
        }

        private void FindDuctEquipmentsToUpdate(Dictionary<RoutePoint, List<RoutePoint>> adjacencyList, RoutePoint currentPoint, HashSet<RoutePoint> visited, Dictionary<int, List<RoutePoint>> equipmentIdsToUpdate)
        {
            // The visited set stops cycles in the graph from recursing forever, so each point is
            // handled once.
            if (visited.Contains(currentPoint))
                return;
            visited.Add(currentPoint);

            var neighbors = adjacencyList[currentPoint];
            if (PointIsEquipment(currentPoint) && AllNeighborsAreDuct(neighbors))
            {
                // Dictionary.Add throws if two distinct points report the same id.
                equipmentIdsToUpdate.Add(currentPoint.GetId(), neighbors);
            }
            foreach (var neighbor in neighbors)
            {
                FindDuctEquipmentsToUpdate(adjacencyList, neighbor, visited, equipmentIdsToUpdate);
            }
        }

        private bool AllNeighborsAreDuct(List<RoutePoint> neighbors)
        {
            // Any route-point neighbour disqualifies the equipment before any model lookup is
            // made.
            if (neighbors.Any(neighbor => neighbor.IsRoute))
                return false;

            var currentModelObjects = Utils.getCurrentModel(m_app).GetObjects();
            // All returns true for an empty list, so a point with no neighbours passes this test.
            return neighbors
                .Select(neighbor => neighbor.GetId())
                .Select(id => currentModelObjects.GetById(id))
                .Select(obj => obj.ObjectType)
                .All(objectType => objectType == Renga.EntityTypes.Duct);
        }

        private bool PointIsEquipment(RoutePoint currentPoint)
        {
            // Route points are rejected here before their id is looked up in the model.
            if (currentPoint.IsRoute)
                return false;

            return Utils.getCurrentModel(m_app)
                .GetObjects()
                .GetById(currentPoint.GetId())
                .ObjectType == Renga.EntityTypes.MechanicalEquipment;
        }
    }
}
