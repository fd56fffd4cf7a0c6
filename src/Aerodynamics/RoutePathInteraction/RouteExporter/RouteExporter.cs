/*
 * Exports the duct-route objects lying between two chosen points into a JSON file.
 * ExportRouteAction checks that both end points and the common route are set, stores the route id
 * in a field, and asks the algorithms object for the ids between the points, keeping only allowed
 * types that are not route points. Export then builds one parameter object per handled id, in
 * route order, using an adjacency map of the connected system that holds the first id.
 * SaveParamsInJson serializes those objects and writes them to the file chosen in a shared save
 * dialog. The route id must be stored before collection, because duct parameters read it from the
 * field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using TalbeTra.Modules.Algorithms;
using TalbeTra.Modules.Aerodynamics.RoutePathInteraction.RouteExporter.ExportParams;
using TalbeTra.Modules.PointsInteraction;
using TalbeTra.Modules.Telemetry;

namespace TalbeTra.Modules.Aerodynamics.RoutePathInteraction.RouteExporter
{
    class RouteExporter
    {
        private readonly RouteObjectsParametersGetter m_routeObjectsParametersGetter;
        private readonly Algorithms.Algorithms m_algorithms;
        private readonly Renga.IApplication m_app;

        /// <summary>
        /// Set by ExportRouteAction before each export and read while duct parameters are
        /// collected; the last value stays between calls.
        /// </summary>
        private int m_commonRouteId;

        /// <summary>
        /// One static dialog is shared by all instances, so its folder and settings carry over
        /// between exports in the same process.
        /// </summary>
        private static readonly SaveFileDialog m_saveFileDialog = new SaveFileDialog
        {
            Title = $"{Utils.CompanyName}. Аэродинамика. Сохраните файл для экспорта",
            InitialDirectory = Utils.DownloadsPath,
            Filter = "Json files (*.json)|*.json",
            RestoreDirectory = true,
            DefaultExt = ".json",
            OverwritePrompt = true,
            SupportMultiDottedExtensions = true
        };
        
        /// <summary>
        /// The application is passed by ref to the parameters getter and also kept for fetching the
        /// current model when an export runs.
        /// </summary>
        public RouteExporter(ref Renga.IApplication app, Algorithms.Algorithms algorithms)
        {
            m_routeObjectsParametersGetter = new RouteObjectsParametersGetter(ref app);
            m_algorithms = algorithms;
            m_app = app;
        }

        /// <summary>
        /// Finds the first connected system whose object set contains the first requested id and
        /// returns that system's adjacency map with route nodes removed, both as keys and as
        /// neighbours, and the remaining nodes turned into ids. Returns null when no system
        /// contains the id; an empty list makes First throw.
        /// </summary>
        private Dictionary<int, List<int>> GetObjectsAdjacencyListForSystemInIds(List<int> objectIds)
        {
            var firstObjectId = objectIds.First();
            foreach (var objectsConnectedRoutesAndConnectedRoutes in m_algorithms.GetObjectsOnConnectedRoutesAndConnectedRoutes())
            {
                var objectsOnConnectedRoutesSystem = objectsConnectedRoutesAndConnectedRoutes.Item1;
                var connectedRoutesIds = objectsConnectedRoutesAndConnectedRoutes.Item2;
                if (objectsOnConnectedRoutesSystem.Contains(firstObjectId))
                {
                    // For example, a fitting linked to a route node and to a duct keeps only the
                    // duct's id in its neighbour list.
                    return m_algorithms.GetObjectsAdjacencyListForSystem(connectedRoutesIds).Where(
                        (item) => !item.Key.IsRoute
                    ).ToDictionary(
                        (item) => item.Key.GetId(),
                        (item) => item.Value.Where(
                            (n) => !n.IsRoute).Select((n) => n.GetId()).ToList());
                }
            }
            return null;
        }
        
        /// <summary>
        /// Builds export parameters in the order of objectIds, dispatching on object type. Types
        /// other than the four handled ones are skipped and add no entry, so the result can be
        /// shorter than the input.
        /// </summary>
        private List<IRouteObjectExportParams> CollectRouteObjectsExportParams(List<int> objectIds, Renga.IModelObjectCollection currentModelObjects)
        {
            var exportParams = new List<IRouteObjectExportParams>(objectIds.Count);
            var adjacencyListForSystemInIds = GetObjectsAdjacencyListForSystemInIds(objectIds);
            var currentObjects = objectIds.Select((id) => currentModelObjects.GetById(id));
            foreach (var currentObject in currentObjects)
            {
                // Every id must be a key in the map; a missing key throws KeyNotFoundException,
                // which ExportRouteAction reports in its error box.
                var connectionIds = adjacencyListForSystemInIds[currentObject.Id];
                if (currentObject.ObjectType == Renga.EntityTypes.MechanicalEquipment)
                {
                    exportParams.Add(m_routeObjectsParametersGetter.GetMechanicalEquipmentExportParams(currentObject, connectionIds));
                }
                else if (currentObject.ObjectType == Renga.EntityTypes.DuctAccessory)
                {
                    exportParams.Add(m_routeObjectsParametersGetter.GetDuctAccessoryExportParams(currentObject, connectionIds));
                }
                else if (currentObject.ObjectType == Renga.EntityTypes.DuctFitting)
                {
                    var ductFittingExportParamsValue = m_routeObjectsParametersGetter.GetDuctFittingExportParams(currentObject, connectionIds) as DuctFittingExportParams;
                    // The port closest to the route start is derived from the entry just before
                    // this fitting, when that entry is a duct. For ids [duct 5, fitting 9], the
                    // fitting at position 1 reads exportParams[0]. A fitting that comes first
                    // keeps whatever value the getter set.
                    var indexOfAssemblyForDefineDuct = objectIds.IndexOf(currentObject.Id);
                    if (indexOfAssemblyForDefineDuct != 0)
                    {
                        var indexOfDuct = indexOfAssemblyForDefineDuct - 1;
                        if(exportParams[indexOfDuct] is DuctExportParams ductExportParams)
                        {
                            ductFittingExportParamsValue.ClosestToStartPointPortNumber = m_routeObjectsParametersGetter.CalculateClosestToStartPointPortNumber(currentObject, ductFittingExportParamsValue,ductExportParams);
                        }
                    }
                    exportParams.Add(ductFittingExportParamsValue);
                }
                else if (currentObject.ObjectType == Renga.EntityTypes.Duct)
                {
                    // Ducts take their route parameters from the common route object. The as-cast
                    // yields null if that object is not IRouteParams.
                    var commonRouteParams = currentModelObjects.GetById(m_commonRouteId) as Renga.IRouteParams;
                    exportParams.Add(m_routeObjectsParametersGetter.GetDuctExportParams(currentObject, commonRouteParams));
                }
            }
            
            return exportParams;
        }

        /// <summary>
        /// The anonymous objects shape the JSON: property names come from the member names, and
        /// Guid is written in its string form.
        /// </summary>
        private object GetMechanicalEquipmentJson(MechanicalEquipmentExportParams mechanicalEquipmentExportParams)
        {
            return new
            {
                mechanicalEquipmentExportParams.Category,
                mechanicalEquipmentExportParams.Style,
                Guid = mechanicalEquipmentExportParams.Guid.ToString(),
                mechanicalEquipmentExportParams.Consumption
            };
        }
        
        private object GetDuctAccessoryJson(DuctAccessoryExportParams ductAccessoryExportParams)
        {
            return new
            {
                ductAccessoryExportParams.Style,
                Guid = ductAccessoryExportParams.Guid.ToString(),
                ductAccessoryExportParams.Consumption
            };
        }
        
        /// <summary>
        /// Every port, branch and bend dimension is written, so fittings of any shape share one set
        /// of fields.
        /// </summary>
        private object GetDuctFittingJson(DuctFittingExportParams ductFittingExportParams)
        {
            return new
            {
                ductFittingExportParams.Style,
                ductFittingExportParams.Port1NominalDiameter,
                ductFittingExportParams.Port1NominalWidth,
                ductFittingExportParams.Port1NominalHeight,
                ductFittingExportParams.Port2NominalDiameter,
                ductFittingExportParams.Port2NominalWidth,
                ductFittingExportParams.Port2NominalHeight,
                ductFittingExportParams.ClosestToStartPointPortNumber,
                ductFittingExportParams.DimensionsDeflectionSegmentCount,
                ductFittingExportParams.BranchNominalDiameter,
                ductFittingExportParams.BranchNominalWidth,
                ductFittingExportParams.BranchNominalHeight,
                ductFittingExportParams.DimensionsDeflectionAngle,
                ductFittingExportParams.DimensionsDeflectionType,
                ductFittingExportParams.DimensionsBendRadius,
                ductFittingExportParams.DimensionsNeckType,
                ductFittingExportParams.DimensionsBackType,
                ductFittingExportParams.DimensionsNeckRadius,
                Guid = ductFittingExportParams.Guid.ToString(),
                ductFittingExportParams.Consumption
            };
        }

        private object GetDuctJson(DuctExportParams ductExportParams)
        {
            return new
            {
                Guid = ductExportParams.Guid.ToString(),
                ductExportParams.Style,
                ductExportParams.StyleNominalDiameter,
                ductExportParams.StyleNominalHeight,
                ductExportParams.StyleNominalWidth,
                ductExportParams.NominalLength,
                ductExportParams.StyleMaterial,
                ductExportParams.SystemListCategory,
                ductExportParams.Consumption
            };
        }
        
        /// <summary>
        /// Each array element has all four keys, and only the one matching the object type is
        /// filled; the others are null, which the serializer writes by default. Serialization runs
        /// before the dialog opens, so cancelling discards the JSON and returns null.
        /// </summary>
        private string SaveParamsInJson(List<IRouteObjectExportParams> routeObjectsExportParams)
        {
            string json = JsonConvert.SerializeObject(new
            {
                routeObjects = routeObjectsExportParams.Select(routeObjectExportParams => new
                {
                    mechanicalEquipment = routeObjectExportParams.ObjectType == Renga.EntityTypes.MechanicalEquipment ? GetMechanicalEquipmentJson(routeObjectExportParams as MechanicalEquipmentExportParams) : null,
                    ductAccessory = routeObjectExportParams.ObjectType == Renga.EntityTypes.DuctAccessory ? GetDuctAccessoryJson(routeObjectExportParams as DuctAccessoryExportParams) : null,
                    ductFitting = routeObjectExportParams.ObjectType == Renga.EntityTypes.DuctFitting ? GetDuctFittingJson(routeObjectExportParams as DuctFittingExportParams) : null,
                    duct = routeObjectExportParams.ObjectType == Renga.EntityTypes.Duct ? GetDuctJson(routeObjectExportParams as DuctExportParams) : null
                }).ToArray()
            }, Formatting.Indented);
            
            // The default name holds the current local time in yyyyMMdd_HHmmss form, so two
            // exports get distinct names unless they fall within the same second.
            m_saveFileDialog.FileName = $"aerodynamics_data_{DateTime.Now:yyyyMMdd_HHmmss}";
            if (m_saveFileDialog.ShowDialog(Utils.OwnerFormForFileDialogForms) != DialogResult.OK)
                return null;
            // Cleared after a confirmed save, so later dialogs no longer force the downloads
            // folder as their start folder.
            m_saveFileDialog.InitialDirectory = "";
            
            // OverwritePrompt has already asked before an existing file is replaced; WriteAllText
            // overwrites it.
            File.WriteAllText(m_saveFileDialog.FileName, json);
            return m_saveFileDialog.FileName;
        }
        
        /// <summary>
        /// The ref model collection is handed on by value to the collection step.
        /// </summary>
        private string Export(List<int> objectIdsToExport, ref Renga.IModelObjectCollection currentModelObjects)
        {
            var routeObjectsExportParams = CollectRouteObjectsExportParams(objectIdsToExport, currentModelObjects);
            return SaveParamsInJson(routeObjectsExportParams);
        }

        /// <summary>
        /// Entry point of the export command. It reports a missing end point or route and otherwise
        /// shows either the saved path or the error message.
        /// </summary>
        public void ExportRouteAction(int? startObjectId, int? endObjectId, int? commonRouteId)
        {
            if (!startObjectId.HasValue || !endObjectId.HasValue || !commonRouteId.HasValue)
            {
                Utils.ShowMessageBox("Одна из точек не назначена.", MessageBoxIcon.Exclamation);
                return;
            }

            // Stored before Export runs, since CollectRouteObjectsExportParams reads the route id
            // from this field rather than from a parameter.
            m_commonRouteId = commonRouteId.Value;
            var currentModelObjects = Utils.getCurrentModel(m_app).GetObjects();
            // Ids keep the order that GetObjectIdsBetween returns, and a fitting relies on that
            // order when it looks at the entry before it. Route points and types outside
            // PointsInteractor.AllowedPointTypes are dropped.
            var objectIdsToExport = m_algorithms
                .GetObjectIdsBetween(startObjectId.Value, endObjectId.Value)
                .Where(id =>
                {
                    var objectType = currentModelObjects.GetById(id).ObjectType;
                    if (objectType == Renga.EntityTypes.RoutePoint)
                        return false;
                    return PointsInteractor.AllowedPointTypes.Contains(objectType);
                })
                .ToList();
            
            // Any exception from collection, serialization or file writing is shown in an error
            // box instead of propagating to the caller.
            try
            {
                var exportedFilePath = Export(objectIdsToExport, ref currentModelObjects);
                // Null means the dialog was cancelled, so nothing is reported and no event is
                // sent.
                if (exportedFilePath == null)
                    return;
                // The analytics event is started without being awaited, so sending it does not
                // delay the success message.
                YandexMetrikaEventSender.SendExportAerodynamicsEventAsync().FireAndForget();
                Utils.ShowMessageBox($"Данные успешно экспортированы в файл\n{exportedFilePath}", MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Utils.ShowMessageBox($"Ошибка экспорта: {ex.Message}", MessageBoxIcon.Error);
            }
        }
    }
}
