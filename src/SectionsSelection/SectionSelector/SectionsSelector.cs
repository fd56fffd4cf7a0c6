/*
 * Picks new cross-sections for the ducts of a ventilation system and writes them into the model.
 * ValidateSystems keeps the chosen systems whose route graph passes two checks and records each
 * graph's adjacency list and root point. SelectCircleSections and SelectRectSections then walk
 * that graph depth-first from the root. For each duct they ask a circle or rectangle selector for
 * a dimension, given the dimension chosen for the duct before it, and collect the results by duct
 * id. ApplyNewSections resolves a style for every result before changing anything, then writes
 * each duct's style and speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TalbeTra.Modules.Algorithms;
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;
using Renga;

namespace TalbeTra.Modules.SectionsSelection.SectionSelector
{
    public class SectionsSelector
    {
        private readonly TalbeTra.Modules.Algorithms.Algorithms m_algorithms;
        private readonly DuctStyleManager m_ductStyleManager;
        private readonly IApplication m_app;

        private readonly double m_minSpeed;
        private readonly double m_maxSpeed;

        /// <summary>
        /// The circle target speed is the midpoint of the limits. The rectangle target sits a third
        /// of the way from that midpoint to the maximum. With min 4 and max 8, the circle target is
        /// 6 and the rectangle target is 6 + (8 − 6) / 3 ≈ 6.67.
        /// </summary>
        private double AverageSpeedForCircle => (m_minSpeed + m_maxSpeed) / 2;
        private double AverageSpeedForRect => AverageSpeedForCircle + (m_maxSpeed - AverageSpeedForCircle) / 3;


        public SectionsSelector(ref IApplication app, double minSpeed, double maxSpeed)
        {
            m_algorithms = new TalbeTra.Modules.Algorithms.Algorithms(ref app);
            m_ductStyleManager = new DuctStyleManager(ref app);
            m_app = app;
            m_minSpeed = minSpeed;
            m_maxSpeed = maxSpeed;
        }

        /// <summary>
        /// Each selected index must be valid in the route list. A system counts as correct only if
        /// both checks pass; the second check also supplies the root point. Every other index goes
        /// to UncorrectSystems.
        /// </summary>
        internal Utils.SystemsValidationResult ValidateSystems(List<int> selectedSystemIndexes, List<(HashSet<int> ObjectsOnConnectedRoutesIds, HashSet<int> ConnectedRoutesIds)> objectsOnConnectedRoutesIdsAndConnectedRoutes)
        {
            Utils.SystemsValidationResult correctness = new Utils.SystemsValidationResult();
            foreach (int selectedIndex in selectedSystemIndexes)
            {
                HashSet<int> connectedRoutesId = objectsOnConnectedRoutesIdsAndConnectedRoutes[selectedIndex].ConnectedRoutesIds;
                Dictionary<RoutePoint, List<RoutePoint>> objectsAdjacencyListForSystem = m_algorithms.GetObjectsAdjacencyListForSystem(connectedRoutesId);

                if (m_algorithms.SystemWithZeroDuctsWithoutFilledConsumptionProperty(objectsAdjacencyListForSystem))
                {
                    if (m_algorithms.SystemWithOnlyOneLeafWithoutFilledConsumptionProperty(objectsAdjacencyListForSystem, out RoutePoint? rootPoint))
                    {
                        // rootPoint is read only after the second check has returned true.
                        correctness.CorrectSystems.Add(new Utils.CorrectSystem() { CorrectSystemAdjacencyList = objectsAdjacencyListForSystem, RootPoint = rootPoint.Value, SystemIndex = selectedIndex });
                        continue;
                    }
                }

                correctness.UncorrectSystems.Add(selectedIndex);
            }
            return correctness;
        }


        // Это обертка над функцией DoSelectionsActionInOrderDFS, которая гарантирует, что каждая вершина будет посещена не больше одного раза
        private Dictionary<int, (IDimension Dimension, double AverageSpeed)> DoSectionSelectionActionInOrder(
                        Dictionary<RoutePoint, List<RoutePoint>> objectsAdjacencyListForSystem,
                        RoutePoint rootPoint,
                        Func<IModelObject, IDimension, (IDimension Dimension, double AverageSpeed)> selectAction)
        {
            // The visited set is shared by the whole recursion, so a point reachable along two
            // branches is handled only by the first branch that reaches it.
            HashSet<RoutePoint> visited = new HashSet<RoutePoint>();
            Dictionary<int, (IDimension Dimension, double AverageSpeed)> ductIdBySection = new Dictionary<int, (IDimension, double)>();

            DoSectionSelectionActionInOrderDFS(				// Запускам обход в глубину с корня, с начальным размером участка = null
                objectsAdjacencyListForSystem,
                rootPoint,
                null,
                visited,
                ductIdBySection,
                selectAction);

            return ductIdBySection;
        }


        // Обход графа в глубину от корня
        // Каждый воздуховод будет посещён только один раз, так как посещённые вершины запоминаются
        private void DoSectionSelectionActionInOrderDFS(
                    Dictionary<RoutePoint, List<RoutePoint>> adjacencyList,
                    RoutePoint currentPoint,
                    IDimension prevDuctDimension,
                    HashSet<RoutePoint> visited,
                    Dictionary<int, (IDimension Dimension, double AverageSpeed)> ductIdBySection,
                    Func<IModelObject, IDimension, (IDimension Dimension, double AverageSpeed)> selectAction)
        {
            if (visited.Contains(currentPoint))
                return;

            visited.Add(currentPoint);

            IModelObjectCollection currentModelObjects = m_app.getCurrentModel().GetObjects();
            // Route points are never ducts. Other points are looked up by id and checked for the
            // Duct entity type.
            bool IsDuct(RoutePoint p) => !p.IsRoute && currentModelObjects.GetById(p.GetId()).ObjectType == EntityTypes.Duct;

            if (IsDuct(currentPoint))
            {
                IModelObject duct = currentModelObjects.GetById(currentPoint.GetId());
                // The selector receives the dimension of the nearest duct above this one on the
                // path from the root, or null for the first duct. Because prevDuctDimension is a
                // parameter, the new value flows only to this point's descendants. Each sibling
                // gets its parent's value.
                var chosenDimensions = selectAction(duct, prevDuctDimension);
                // Each duct id must arrive here only once, because Dictionary.Add throws on a
                // repeated key.
                ductIdBySection.Add(duct.Id, chosenDimensions);
                prevDuctDimension = chosenDimensions.Dimension;
            }
            
            // Every reachable point must be a key in the adjacency list, or the indexer throws.
            foreach (RoutePoint followPoint in adjacencyList[currentPoint])			// Переход по соседям с актуальной переменной prevDuctDimension
            {
                if (!visited.Contains(followPoint))
                {
                    DoSectionSelectionActionInOrderDFS(
                        adjacencyList,
                        followPoint,
                        prevDuctDimension,
                        visited,
                        ductIdBySection,
                        selectAction);
                }
            }
        }


        private void ApplyNewSection(IModelObject duct, IEntity newStyleEntity, double newSpeed)
        {
            IParameter ductStyleIdParameter = duct.GetParameters().Get(Parameters.DuctStyleId);
            IProperty speedProperty = duct.GetProperties().Get(TalbeTra.Modules.ConsumptionsSumming.Properties.Speed.Guid);

            // Each duct's style and speed change is wrapped in its own undoable operation, so
            // every duct gets a separate undo step.
            var operation = m_app.Project.CreateOperationWithUndo(m_app.getCurrentModel().Id);
            operation.Start();
            ductStyleIdParameter.SetIntValue(newStyleEntity.Id);
            speedProperty.SetDoubleValue(newSpeed);
            operation.Apply();
        }
        
        private IEntity GetStyleByDimension(IModelObject duct, IDimension dimension)
        {
            // The duct's current style id is passed with a prototype that carries only the new
            // dimension. The manager then finds or creates a matching style from the two.
            int ductStyleId = duct.GetParameters().Get(Parameters.DuctStyleId).GetIntValue();
            var prototype = new DuctStyle(dimension, -1);
            return m_ductStyleManager.GetOrCreateStyleEntity(prototype, ductStyleId);
        }


        private void ApplyNewSections(Dictionary<int, (IDimension Dimension, double AverageSpeed)> ductIdBySection)
        {
            IModelObjectCollection currentModelObjects = m_app.getCurrentModel().GetObjects();

            List<IEntity> stylesForProcessing = new List<IEntity>();
            // Missing dimensions are collapsed according to DimensionComparer, so equal dimensions
            // are reported once.
            HashSet<IDimension> notFoundStyles = new HashSet<IDimension>(new DimensionComparer());

            foreach (var ductData in ductIdBySection)
            {
                IModelObject duct = currentModelObjects.GetById(ductData.Key);
                IDimension newDimension = ductData.Value.Dimension;
                IEntity style = GetStyleByDimension(duct, newDimension);

                if (style != null)
                    stylesForProcessing.Add(style);
                else
                {
                    notFoundStyles.Add(newDimension);
                }
            }

            // The exception is raised before any duct is modified, so one missing style leaves
            // every duct unchanged.
            if (notFoundStyles.Count > 0)
            {
                throw new StylesNotFoundException(notFoundStyles);
            }

            // Zip pairs styles with dictionary entries by position. This holds because no style
            // was skipped above and the dictionary is not modified between the two enumerations.
            foreach (var (style, ductId, sectionSpeed) in stylesForProcessing.Zip(ductIdBySection, (style, item) => (style, item.Key, item.Value.AverageSpeed)))
            {
                IModelObject duct = currentModelObjects.GetById(ductId);
                ApplyNewSection(duct, style, sectionSpeed);
            }
        }

        public void SelectCircleSections(Dictionary<RoutePoint, List<RoutePoint>> objectsAdjacencyListForSystem, RoutePoint rootPoint, double minDiameter, double maxDiameter)
        {
            CircleSectionSelector circleSelector = new CircleSectionSelector(m_app, m_maxSpeed, AverageSpeedForCircle, maxDiameter);

            Dictionary<int, (IDimension Dimension, double AverageSpeed)> ductIdBySection =
                DoSectionSelectionActionInOrder(objectsAdjacencyListForSystem, rootPoint, circleSelector.Select);

            ApplyNewSections(ductIdBySection);
        }

        public void SelectRectSections(Dictionary<RoutePoint, List<RoutePoint>> objectsAdjacencyListForSystem, RoutePoint rootPoint, double maxWidth, double maxHeight)
        {
            // The selector's constructor takes maxHeight before maxWidth, the reverse of this
            // method's parameter order.
            RectSectionSelector rectSelector = new RectSectionSelector(m_app, m_maxSpeed, AverageSpeedForRect, maxHeight, maxWidth);

            Dictionary<int, (IDimension Dimension, double AverageSpeed)> ductIdBySection =
                DoSectionSelectionActionInOrder(objectsAdjacencyListForSystem, rootPoint, rectSelector.Select);

            ApplyNewSections(ductIdBySection);
        }
    }
}
