/*
 * Finds duct fittings in one connected duct system and gives each one a new style sized to the
 * ducts around it. UpdateDuctFittings starts a depth-first walk from the first leaf of the
 * adjacency list. The walk collects every fitting whose neighbours are all ducts. For each
 * collected fitting, CanBeUpdated picks the port sizes by fitting category, and
 * TryUpdateDuctFitting assigns the resulting style inside an undoable operation. Fittings that
 * fail, or that were updated but with a size mismatch, come back as (id, message) pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalbeTra.Modules.Algorithms;
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;
using TalbeTra.Modules.DuctFittingsUpdating.DuctFittingStyle;
using Renga;

namespace TalbeTra.Modules.DuctFittingsUpdating
{
    /// <summary>
    /// Holds the application and the shared Algorithms helper, and reads the current model again on
    /// each call instead of caching it.
    /// </summary>
    internal class DuctFittingsUpdater
    {
        private readonly Algorithms.Algorithms m_algorithms;
        /// <summary>
        /// Kept as a non-readonly field because TryUpdateDuctFitting passes it by ref to
        /// DuctFittingStyleManager.
        /// </summary>
        private IApplication m_app;


        public DuctFittingsUpdater(ref IApplication app)
        {
            this.m_algorithms = new Algorithms.Algorithms(ref app);
            this.m_app = app;
        }

        /// <summary>
        /// Returns only the fittings that have a message, so an empty list means every collected
        /// fitting was updated cleanly. A fitting updated with a size mismatch is still listed.
        /// </summary>
        public List<(int, string)> UpdateDuctFittings(Dictionary<RoutePoint, List<RoutePoint>> systemAdjacencyList)
        {
            HashSet<RoutePoint> visited = new HashSet<RoutePoint>();
            Dictionary<int, List<RoutePoint>> ductFittingIdsToUpdate =
                new Dictionary<int, List<RoutePoint>>();

            // First() throws when CollectLeafs finds no leaf, so the adjacency list must contain
            // at least one. Only points connected to this leaf are visited.
            RoutePoint leaf = (m_algorithms.CollectLeafs(systemAdjacencyList)).First();
            FindDuctFittingsToUpdate(systemAdjacencyList, leaf, visited, ductFittingIdsToUpdate);

            List<(int, string)> updateResult = new List<(int, string)>();
            foreach (KeyValuePair<int, List<RoutePoint>> kvp in ductFittingIdsToUpdate)
            {
                var (fittingId, errorMsg) = TryUpdateDuctFitting(kvp.Key, kvp.Value);
                // A null message means a clean update; any other message is reported, even when
                // the style was applied.
                if (errorMsg != null)
                    updateResult.Add((fittingId, errorMsg));
            }

            return updateResult;
        }

        /// <summary>
        /// A baseline counts as vertical when its Z extent matches its length within 0.1. For
        /// example, a 3.0 long baseline rising from Z=0 to Z=3.0 gives |3.0-3.0| = 0, which is
        /// below 0.1.
        /// </summary>
        private bool AnyVerticalDuct(List<RoutePoint> surroundingDucts)
        {
            var ductIds = surroundingDucts.Select(p => p.GetId()).ToHashSet();
            var baselines = this.m_algorithms.GetDuctBaselines(ductIds);
            return baselines.Any(bl => Math.Abs(Math.Abs(bl.GetBeginPoint().Z - bl.GetEndPoint().Z) - bl.GetLength()) < 0.1);
        }


        /// <summary>
        /// Looks up the duct by id in the current model, reads its style id, and returns that duct
        /// style's parameters from the project.
        /// </summary>
        private IParameterContainer GetDuctStyleParams(int ductId)
        {
            IModelObjectCollection ductsCollection = Utils.getCurrentModel(m_app).GetObjects();
            IEntityCollection styles = m_app.Project.DuctStyles;

            var styleId = ductsCollection.GetById(ductId).GetParameters().Get(Parameters.DuctStyleId).GetIntValue();
            return styles.GetById(styleId) as IParameterContainer;
        }

        /// <summary>
        /// Splits a tee's three ducts or a cross's four ducts into the first pair found on one
        /// route and the rest. Pairs are tried in a fixed order, (0,1), (0,2), (0,3), (1,2), (1,3),
        /// (2,3), so the lowest-indexed matching pair wins. Any other count, or no matching pair,
        /// throws.
        /// </summary>
        private (IModelObject[], IModelObject[]) GetDuctsFromSameAndOtherRoute(IModelObject[] ducts)
        {
            if (ducts.Length != 3 && ducts.Length != 4)
                throw new Exception($"Размер {ducts.Length} должен быть равен 3 или 4");

            if (ducts.Length == 3)
            {
                if (m_algorithms.ObjectsBelongsToSameRoute(ducts[0], ducts[1]) != null)
                    return (new[] { ducts[0], ducts[1] }, new[] { ducts[2] });
                if (m_algorithms.ObjectsBelongsToSameRoute(ducts[0], ducts[2]) != null)
                    return (new[] { ducts[0], ducts[2] }, new[] { ducts[1] });
                if (m_algorithms.ObjectsBelongsToSameRoute(ducts[1], ducts[2]) != null)
                    return (new[] { ducts[1], ducts[2] }, new[] { ducts[0] });
                else
                    throw new Exception("Не найдено воздуховодов принадлежаих одной трассе");
            }

            if (m_algorithms.ObjectsBelongsToSameRoute(ducts[0], ducts[1]) != null)
                return (new[] { ducts[0], ducts[1] }, new[] { ducts[2], ducts[3] });
            if (m_algorithms.ObjectsBelongsToSameRoute(ducts[0], ducts[2]) != null)
                return (new[] { ducts[0], ducts[2] }, new[] { ducts[1], ducts[3] });
            if (m_algorithms.ObjectsBelongsToSameRoute(ducts[0], ducts[3]) != null)
                return (new[] { ducts[0], ducts[3] }, new[] { ducts[1], ducts[2] });
            if (m_algorithms.ObjectsBelongsToSameRoute(ducts[1], ducts[2]) != null)
                return (new[] { ducts[1], ducts[2] }, new[] { ducts[0], ducts[3] });
            if (m_algorithms.ObjectsBelongsToSameRoute(ducts[1], ducts[3]) != null)
                return (new[] { ducts[1], ducts[3] }, new[] { ducts[0], ducts[2] });
            if (m_algorithms.ObjectsBelongsToSameRoute(ducts[2], ducts[3]) != null)
                return (new[] { ducts[2], ducts[3] }, new[] { ducts[0], ducts[1] });
            else
                throw new Exception("Не найдено воздуховодов принадлежаих одной трассе");
        }

        /// <summary>
        /// Returns true with a style built when the ducts fit the category's rules, and false with
        /// a message otherwise. A true result can still carry a message, which marks a size
        /// mismatch that callers report.
        /// </summary>
        private bool CanBeUpdated(
            IModelObject ductFitting,
            int ductFittingStyleId,
            List<RoutePoint> surroundingDucts,
            Guid ductFittingCategoryGuid,
            Utils.DuctFittingCategory ductFittingCategory,
            out IDuctFittingStyle ductFittingStyle,
            out string errorMessage)
        {
            errorMessage = null;
            ductFittingStyle = null;

            IModelObjectCollection currentModelObjects = Utils.getCurrentModel(m_app).GetObjects();


            // Holds one style-parameter container per neighbouring duct, in the same order as
            // surroundingDucts. The category cases index into it by that order.
            List<IParameterContainer> surroundingDuctsStyleParams = surroundingDucts
                .Select(p => p.GetId()).Select(GetDuctStyleParams).ToList();

            switch (ductFittingCategory)
            {
                case Utils.DuctFittingCategory.AntiVibrationConnector:
                case Utils.DuctFittingCategory.Cap:
                    // && binds tighter than ||, so this reads as: all ducts round with one shared
                    // diameter, or all rectangular with one shared height and one shared width.
                    // With no ducts, Distinct().Count() is 0, so the check fails.
                    if (
                        surroundingDuctsStyleParams.All(p => p.Get(Parameters.NominalDuctDiameter).HasValue)
                        && surroundingDuctsStyleParams.Select(p => p.Get(Parameters.NominalDuctDiameter).GetDoubleValue()).Distinct().Count() == 1
                        ||
                        surroundingDuctsStyleParams.All(p =>
                            p.Get(Parameters.DuctHeight).HasValue && p.Get(Parameters.DuctWidth).HasValue)
                        && surroundingDuctsStyleParams
                            .Select(p => p.Get(Parameters.DuctHeight).GetDoubleValue()).Distinct().Count() == 1
                        && surroundingDuctsStyleParams
                            .Select(p => p.Get(Parameters.DuctWidth).GetDoubleValue()).Distinct().Count() == 1)
                    {
                        // Every duct has the same size at this point, so the first duct's
                        // parameters stand for all of them.
                        IDimension dimension =
                            IDimension.Create(surroundingDuctsStyleParams.First());
                        ductFittingStyle = new OnePortStyle(ductFittingCategoryGuid, -1, dimension);

                        return true;
                    }

                    errorMessage = "Не удалось обновить элемент";
                    return false;
                case Utils.DuctFittingCategory.Elbow:
                    // Elbows accept ducts of different sizes as long as all are round or all are
                    // rectangular; both ports take the larger size and the mismatch is reported.
                    // An elbow with a port left open is not updated.
                    if (surroundingDuctsStyleParams.Count != 2)
                        goto default;
                    if (
                        surroundingDuctsStyleParams.All(p => p.Get(Parameters.NominalDuctDiameter).HasValue)
                        ||
                        surroundingDuctsStyleParams.All(p =>
                            p.Get(Parameters.DuctHeight).HasValue && p.Get(Parameters.DuctWidth).HasValue))
                    {
                        IDimension fPort = IDimension.Create(surroundingDuctsStyleParams[0]);
                        IDimension lPort = IDimension.Create(surroundingDuctsStyleParams[1]);
                        // When any neighbouring duct runs vertically, the height and width of both
                        // rectangular ports are swapped in place. The larger-port choice and the
                        // EqualSizes check below then use the swapped values.
                        if (fPort is RectDimension fRectPort && lPort is RectDimension lRectPort)
                            if (AnyVerticalDuct(surroundingDucts))
                            {
                                Utils.Swap(ref fRectPort.Height, ref fRectPort.Width);
                                Utils.Swap(ref lRectPort.Height, ref lRectPort.Width);
                            }

                        var dimension =
                            GetLargerPort(fPort, lPort);

                        // The elbow is still updated to the larger size, but this message is
                        // returned so the mismatch gets reported.
                        if (!fPort.EqualSizes(lPort))
                            errorMessage = "Добавьте переход";
                        // The angle is copied from the fitting's current style through its elbow
                        // parameter, so the new style keeps the existing bend.
                        double angle =
                            Utils.GetParameterByName(
                                m_app.Project.DuctFittingStyles.GetById(ductFittingStyleId) as
                                IParameterContainer, DimensionParams.ElbowDimensionParams.ElbowParamName)
                                .GetDoubleValue();

                        ductFittingStyle = new ElbowStyle(ductFittingCategoryGuid, -1, dimension, dimension, angle);
                        return true;
                    }

                    errorMessage = "Не удалось обновить элемент";
                    return false;
                case Utils.DuctFittingCategory.Coupling:
                    // Couplings are only updated between round ducts that all share one diameter;
                    // rectangular ducts fall through to the failure message.
                    if (surroundingDuctsStyleParams.All(p => p.Get(Parameters.NominalDuctDiameter).HasValue))
                        if (
                            surroundingDuctsStyleParams.Select(p => p.Get(Parameters.NominalDuctDiameter).GetDoubleValue())
                                .Distinct().Count() == 1)
                        {
                            CircleDimension cDimension =
                                IDimension.Create(surroundingDuctsStyleParams.First()) as CircleDimension;
                            ductFittingStyle = new CouplingStyle(ductFittingCategoryGuid, -1, cDimension);
                            return true;
                        }

                    errorMessage = "Не удалось обновить элемент";
                    return false;
                case Utils.DuctFittingCategory.Cross:
                    // The two ducts on the main route become the through ports, while the two on
                    // the other route become the branch ports in the order returned. A cross with
                    // a port left open is not updated.
                    if (surroundingDucts.Count != 4)
                        goto default;
                    // The ducts are resolved to model objects because route membership is checked
                    // on objects, not on route points.
                    var surroundingDuctsObjects = surroundingDucts.Select(p => p.GetId())
                        .Select(id => currentModelObjects.GetById(id)).ToArray();
                    var (routeDucts, nRouteDucts) = GetDuctsFromSameAndOtherRoute(surroundingDuctsObjects);
                    var routeDuctsStyleParams = routeDucts.Select(d => d.Id).Select(GetDuctStyleParams).ToList();
                    var nRouteDuctsStyleParams = nRouteDucts.Select(d => d.Id).Select(GetDuctStyleParams).ToList();

                    // Only the two through-route ducts must share a shape. The branch ports take
                    // whatever shape their own ducts have.
                    if (
                        routeDuctsStyleParams.All(p => p.Get(Parameters.NominalDuctDiameter).HasValue)
                        ||
                        routeDuctsStyleParams.All(p =>
                            p.Get(Parameters.DuctHeight).HasValue && p.Get(Parameters.DuctWidth).HasValue))
                    {
                        IDimension fPort = IDimension.Create(routeDuctsStyleParams[0]);
                        IDimension lPort = IDimension.Create(routeDuctsStyleParams[1]);

                        if (fPort is RectDimension fRectPort && lPort is RectDimension lRectPort)
                            if (AnyVerticalDuct(surroundingDucts))
                            {
                                Utils.Swap(ref fRectPort.Height, ref fRectPort.Width);
                                Utils.Swap(ref lRectPort.Height, ref lRectPort.Width);
                            }

                        var dimension =
                            GetLargerPort(fPort, lPort);

                        // Branch ports keep their own duct sizes in the order
                        // GetDuctsFromSameAndOtherRoute returned them, and are not resized to
                        // match.
                        IDimension fDimension = IDimension.Create(nRouteDuctsStyleParams[0]);
                        IDimension lDimension = IDimension.Create(nRouteDuctsStyleParams[1]);

                        if (!fPort.EqualSizes(lPort))
                            errorMessage = "Добавьте переход";

                        ductFittingStyle =
                            new CrossStyle(ductFittingCategoryGuid, -1, dimension, dimension, fDimension, lDimension);
                        return true;
                    }

                    errorMessage = "Не удалось обновить элемент";
                    return false;
                case Utils.DuctFittingCategory.Reducer:
                    // Reducers are never updated automatically and are always reported for manual
                    // handling.
                    errorMessage = "Обновите элемент вручную";
                    return false;
                case Utils.DuctFittingCategory.Tee:
                    // A tee with a port left open is not updated.
                    if (surroundingDucts.Count != 3)
                        goto default;
                    var surroundingDuctsObjectsTee = surroundingDucts.Select(p => p.GetId())
                        .Select(id => currentModelObjects.GetById(id)).ToArray();
                    var (routeDucts1, nRouteDucts1) = GetDuctsFromSameAndOtherRoute(surroundingDuctsObjectsTee);
                    var routeDuctsStyleParams1 = routeDucts1.Select(d => d.Id).Select(GetDuctStyleParams).ToList();
                    var nRouteDuctsStyleParams1 = nRouteDucts1.Select(d => d.Id).Select(GetDuctStyleParams).ToList();

                    if (
                        routeDuctsStyleParams1.All(p => p.Get(Parameters.NominalDuctDiameter).HasValue)
                        ||
                        routeDuctsStyleParams1.All(p =>
                            p.Get(Parameters.DuctHeight).HasValue && p.Get(Parameters.DuctWidth).HasValue))
                    {
                        IDimension fPort = IDimension.Create(routeDuctsStyleParams1[0]);
                        IDimension lPort = IDimension.Create(routeDuctsStyleParams1[1]);
                        if (fPort is RectDimension fRectPort && lPort is RectDimension lRectPort)
                            if (AnyVerticalDuct(surroundingDucts))
                            {
                                Utils.Swap(ref fRectPort.Height, ref fRectPort.Width);
                                Utils.Swap(ref lRectPort.Height, ref lRectPort.Width);
                            }

                        var dimension =
                            GetLargerPort(fPort, lPort);

                        // The branch port takes the size of the single duct that is not on the
                        // through route.
                        IDimension centralDimension = IDimension.Create(nRouteDuctsStyleParams1[0]);

                        if (!fPort.EqualSizes(lPort))
                            errorMessage = "Добавьте переход";
                        ductFittingStyle =
                            new TeeStyle(ductFittingCategoryGuid, -1, dimension, dimension, centralDimension);
                        return true;
                    }

                    errorMessage = "Не удалось обновить элемент";
                    return false;
                default:
                    errorMessage = "Не удалось обновить элемент";
                    return false;
            }
        }

        /// <summary>
        /// Compares diameters for round ports and Square for rectangular ports, and a tie returns
        /// the first port. For example, diameters 200 and 250 return the second port. Mixing a
        /// round port with a rectangular one throws.
        /// </summary>
        private IDimension GetLargerPort(IDimension port1Info, IDimension port2Info)
        {
            if (port1Info is CircleDimension c1 && port2Info is CircleDimension c2)
                return c1.Diameter >= c2.Diameter ? port1Info : port2Info;


            if (port1Info is RectDimension r1 && port2Info is RectDimension r2)
                return r1.Square >= r2.Square ? port1Info : port2Info;

            throw new Exception($"{port1Info} и {port2Info} имеют разные сечения");
        }

        private (int, string) TryUpdateDuctFitting(int ductFittingCandidateIdToUpdate,
            List<RoutePoint> surroundingDucts)
        {
            IModelObject ductFitting = Utils.getCurrentModel(m_app).GetObjects().GetById(ductFittingCandidateIdToUpdate);
            DuctFittingStyleManager ductFittingStyleManager = new DuctFittingStyleManager(ref m_app);

            IParameterContainer ductFittingParams = ductFitting.GetParameters();
            IParameter styleParam = ductFittingParams.Get(Parameters.DuctFittingStyleId);
            int styleId = styleParam.GetIntValue();

            // The category GUID comes from the fitting's CategoryId string, and new Guid throws
            // when that string is not in a valid GUID format.
            Guid categoryGuid = new Guid(ductFittingParams.Get(Parameters.CategoryId).GetStringValue());
            Utils.DuctFittingCategory category = Utils.GetDuctFittingCategory(ductFittingParams.Get(Parameters.Category).GetStringValue());


            // The check runs before any model change, so a rejected fitting leaves the model
            // untouched and only returns its message.
            if (!CanBeUpdated(
                    ductFitting,
                    styleId,
                    surroundingDucts,
                    categoryGuid,
                    category,
                    out IDuctFittingStyle ductFittingStyle,
                    out var errorMessage))
            {
                return (ductFittingCandidateIdToUpdate, errorMessage);
            }

            // The old style id is passed along with the newly built style, and the manager returns
            // the style entity to assign.
            IEntity styleEntity = ductFittingStyleManager.GetOrCreateStyleEntity(ductFittingStyle, styleId, category);

            // The parameter write is wrapped in an undoable operation on the current model. Start
            // must come before SetIntValue and Apply after it.
            IOperation operation = this.m_app.Project.CreateOperationWithUndo(Utils.getCurrentModel(m_app).Id);
            operation.Start();

            styleParam.SetIntValue(styleEntity.Id);

            operation.Apply();
            return (ductFittingCandidateIdToUpdate, errorMessage);
        }

        /// <summary>
        /// Recursive depth-first walk over the adjacency list. The visited set prevents loops in a
        /// cyclic graph, and every neighbour must itself be a key, or the indexer throws. A point
        /// is recorded with its neighbour list, which later serves as the fitting's surrounding
        /// ducts.
        /// </summary>
        private void FindDuctFittingsToUpdate(Dictionary<RoutePoint, List<RoutePoint>> adjacencyList,
            RoutePoint currentPoint, HashSet<RoutePoint> visited, Dictionary<int, List<RoutePoint>> fittingIdsToUpdate)
        {
            if (visited.Contains(currentPoint))
                return;
            visited.Add(currentPoint);

            List<RoutePoint> children = adjacencyList[currentPoint];
            if (PointIsFitting(currentPoint) && AllNeighborsAreDuct(children))
                fittingIdsToUpdate.Add(currentPoint.GetId(), children);
            foreach (var child in children)
                FindDuctFittingsToUpdate(adjacencyList, child, visited, fittingIdsToUpdate);
        }

        /// <summary>
        /// A route point among the neighbours rejects the fitting at once. An empty neighbour list
        /// passes, because All is true on an empty sequence.
        /// </summary>
        private bool AllNeighborsAreDuct(List<RoutePoint> neighbors)
        {
            if (neighbors.Any(neighbor => neighbor.IsRoute)) return false;


            var currentModelObjects = Utils.getCurrentModel(m_app).GetObjects();
            return neighbors
                .Select(neighbor => neighbor.GetId())
                .Select(id => currentModelObjects.GetById(id))
                .Select(obj => obj.ObjectType)
                .All(objectType => objectType == EntityTypes.Duct);
        }

        /// <summary>
        /// Route points are never fittings, so the model lookup only runs for points that stand for
        /// model objects.
        /// </summary>
        private bool PointIsFitting(RoutePoint currentPoint)
        {
            if (currentPoint.IsRoute) return false;
            return Utils.getCurrentModel(m_app).GetObjects().GetById(currentPoint.GetId())
                       .ObjectType == EntityTypes.DuctFitting;
        }
    }
}
