/*
 * Collects the windows of the current model, groups them under the rooms whose boundary they lie
 * on, and writes the result as an indented JSON file at a path the user chooses in a save dialog.
 * Export first calls WindowExportParametersCollector for a room-to-windows map. That map covers
 * every window when nothing is selected, or only the selected windows otherwise. SaveParamsInJson
 * then shapes the map into deduplicated window styles and per-room records. The collector takes
 * room boundary curves, keeps windows that overlap a room vertically and whose projection lies on
 * one of those curves, and reads each window's style, size, glazing ratio and custom properties.
 * Failures are thrown as exceptions whose messages are meant for the user.
 */
using TalbeTra.Modules.AirExchange;
using TalbeTra.Modules.ParameterReplacer;
using System;
using System.Collections.Generic;
using System.Linq;
using TalbeTra.Modules.Telemetry;

using Newtonsoft.Json;

using Renga;

using static TalbeTra.Utils;


namespace TalbeTra.Modules.HeatInflows
{
    /// <summary>
    /// Drives one export: choosing windows from the selection, collecting the data and saving the
    /// file.
    /// </summary>
    internal class Exporter
    {
        private Renga.IApplication m_app;

        public Exporter(ref Renga.IApplication app)
        {
            m_app = app;
        }

        private bool IsWindow(IModelObject modelObject)
        {
            return modelObject.ObjectType == EntityTypes.Window;
        }

        /// <summary>
        /// An empty selection exports every window found on a room boundary. Otherwise non-window
        /// objects are dropped from the selection and only the remaining window ids are passed on.
        /// The collector then checks that each of them belongs to some room.
        /// </summary>
        private Dictionary<RoomExportParams, List<WindowExportParams>> CollectOwningRoomByWindowsExportParams(RoomReplaceParameters roomReplaceParameters)
        {
            IModelObjectCollection currentModelObjects = m_app.getCurrentModel().GetObjects();
            WindowExportParametersCollector windowExportParametersCollector = new WindowExportParametersCollector(ref m_app, ref currentModelObjects, roomReplaceParameters);
            int[] selectedObjectIds = m_app.Selection.GetSelectedObjects();
            if (selectedObjectIds.Length == 0)
            {
                // включить в выгрузку все окна
                return windowExportParametersCollector.CollectOwningRoomByWindowsExportParams();
            }
            else
            {
                // защита от неправильного выделения
                HashSet<int> selectedIds = selectedObjectIds.Where(id => IsWindow(currentModelObjects.GetById(id))).ToHashSet();
                // A selection made only of non-window objects is rejected here, rather than
                // falling back to exporting every window.
                if (selectedIds.Count == 0)
                {
                    throw new Exception("cреди выделенных объектов должно быть хотя бы одно Окно.");
                }
                return windowExportParametersCollector.CollectOwningRoomByWindowsExportParams(selectedIds);
            }
        }

        /// <summary>
        /// Static, so one dialog instance and its FileName and InitialDirectory are shared by every
        /// Exporter for the life of the process. RestoreDirectory puts the process's current
        /// directory back after the dialog closes.
        /// </summary>
        private static readonly System.Windows.Forms.SaveFileDialog m_saveFileDialog = new System.Windows.Forms.SaveFileDialog()
        {
            Title = $"{TalbeTra.Utils.CompanyName}. {HeatInflowsModule.ModuleName}. Сохраните файл для экспорта",
            InitialDirectory = DownloadsPath,
            Filter = "Json files (*.json)|*.json",
            RestoreDirectory = true,
            DefaultExt = ".json",
            OverwritePrompt = true, // запрашивать подтверждение, если выбранный файл уже существует.
            SupportMultiDottedExtensions = true // поддержка многоточечных расширений
        };

        private string SaveParamsInJson(Dictionary<RoomExportParams, List<WindowExportParams>> owningRoomByWindowsExportParams)
        {
            // The anonymous type's member names become the JSON keys when Newtonsoft serializes
            // it. WindowStyles keeps the first window seen for each StyleGuid. Because unstyled
            // windows all carry Guid.Empty, they collapse into a single style entry. Values the
            // model does not supply are written as null or as fixed defaults such as 0 and 1. Each
            // room's windows go into global.FinishingLayers, one element per window, each with
            // Quantity 1.
            var jsonObject = new
            {
                WindowStyles = owningRoomByWindowsExportParams.SelectMany(kv => kv.Value)
                                .GroupBy(p => p.StyleGuid)
                                .Select(g => g.First())
                                .Select(windowExportParams => new
                                {
                                    Guid = windowExportParams.StyleGuid.ToString(),
                                    StyleName = windowExportParams.StyleName,
                                    UValue = (int?)null,
                                    OpticalLiningDepth = windowExportParams.StyleLiningDepth
                                })
                                .ToArray(),
                RoomInfos = owningRoomByWindowsExportParams
                    .Select(kv => new
                    {
                        Guid = kv.Key.Guid.ToString(),
                        BlockNumber = kv.Key.BlockNumber,
                        Level = kv.Key.LevelName,
                        Number = kv.Key.Number,
                        Name = kv.Key.Name,
                        FloorArea = kv.Key.Area,
                        RoomHeight = kv.Key.Height,
                        RoomVolume = kv.Key.Volume,
                        TheTemperatureDifference = 0,
                        VentilationMin = (int?)null,
                        HeatTechnological = (object)null,
                        HeatFromPeople = (object)null,
                        AirVelocity = (object)null,
                        AirTemperature = (object)null,
                        global = new
                        {
                            tg20_necessaryViewingPct = (int?)null,
                            tg20_Md = (int?)null,
                            TheTypicalDayOfTheMonth = (int[])null,
                            TheMonth = (int?)null,
                            FinishingLayers = kv.Value.Select(windowExportParams =>
                                new
                                {
                                    Guid = windowExportParams.Guid.ToString(),
                                    Quantity = 1,
                                    WindowStyleGuid = windowExportParams.StyleGuid.ToString(),
                                    Height = windowExportParams.Height,
                                    Width = windowExportParams.Width,
                                    KPP = windowExportParams.KPP,
                                    Orientation = windowExportParams.Orientation == Properties.NoneOrientation ? "Ю" : windowExportParams.Orientation,
                                    Depth = windowExportParams.Depth,
                                    Type = windowExportParams.DoubleGlazing,

                                    Kop = 1,
                                    Kla = 1,
                                    IndoorAirVelocity = (string)null,
                                    SolarProtectionKind = (int?)null,
                                    SolarProtectionIsOn = (int?)null,
                                    OtherProtectionType = (int?)null,
                                    Y01 = (int?)null,
                                    Comment = (string)null,
                                }
                             ).ToArray(),
                            CalculationType = (string)null,
                        },
                        ClimateData = (object)null,
                        HotPeriod = new
                        {
                            VentilationMin14_17 = 0,
                            VentilationMin18_20 = 0,
                            AirVelocity14_17 = 0,
                        },
                    })
                    .ToArray()
            };

            // Default name built from the local time in yyyyMMdd_HHmmss form. DefaultExt adds
            // .json if the user leaves the extension off.
            m_saveFileDialog.FileName = $"heat_inflows_data_{DateTime.Now:yyyyMMdd_HHmmss}";
            // A cancelled dialog returns null before anything is written. ExportAction treats null
            // as a silent abort.
            if (m_saveFileDialog.ShowDialog(TalbeTra.Utils.OwnerFormForFileDialogForms) != System.Windows.Forms.DialogResult.OK)
            {
                return null;
            }
            // Only reached after a confirmed save, so the first dialog opens in DownloadsPath and
            // later ones no longer force it.
            m_saveFileDialog.InitialDirectory = ""; // запомнить папку до окончание сессии
            // WriteAllText replaces any existing file. The user has already confirmed the
            // overwrite through OverwritePrompt.
            System.IO.File.WriteAllText(m_saveFileDialog.FileName, JsonConvert.SerializeObject(jsonObject, Formatting.Indented));
            return m_saveFileDialog.FileName;
        }

        /// <summary>
        /// Exceptions from collection propagate unchanged to the caller. The return value is the
        /// saved path, or null when the user cancelled.
        /// </summary>
        public string Export(RoomReplaceParameters roomReplaceParameters)
        {
            Dictionary<RoomExportParams, List<WindowExportParams>> owningRoomByWindowsExportParams = CollectOwningRoomByWindowsExportParams(roomReplaceParameters);

            return SaveParamsInJson(owningRoomByWindowsExportParams);
        }
    }

    /// <summary>
    /// Extends RoomExportParametersCollector, whose GetRoomExportParams supplies the room half of
    /// each map entry. This class finds each room's windows and builds their export parameters.
    /// </summary>
    internal class WindowExportParametersCollector : RoomExportParametersCollector
    {
        private readonly IModelObjectCollection m_currentModelObjects;
        private readonly Renga.IApplication m_app;

        public WindowExportParametersCollector(ref Renga.IApplication app, ref IModelObjectCollection currentModelObjects, RoomReplaceParameters roomReplaceParameters) : base(ref currentModelObjects, roomReplaceParameters)
        {
            m_app = app;
            m_currentModelObjects = currentModelObjects;
        }

        /// <summary>
        /// CalculateRegion at the room's control point yields region contours whose segments carry
        /// tracking ids. GetObjectId maps each tracking id back to the model object that produced
        /// the segment. Only segments produced by walls are kept, so boundary parts coming from
        /// other objects cannot match a window.
        /// </summary>
        private List<ICurve2D> CollectCurvesFromAutoRoom(IRoom room)
        {
            var result = new List<ICurve2D>();
            var regionDescription = room.CalculateRegion(room.ControlPoint);
            var region = regionDescription.Region;
            for (int i = 0; i < region.GetContourCount(); i++)
            {
                var polyCurve = region.GetContour(i) as IPolyCurve2D;
                for (int j = 0; j < polyCurve.GetSegmentCount(); j++)
                {
                    var segment = polyCurve.GetSegment(j);
                    int id = regionDescription.GetObjectId(segment.TrackingId);
                    if (m_currentModelObjects.GetById(id).ObjectType == EntityTypes.Wall)
                    {
                        result.Add(segment);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Manual rooms use their baseline, taken in a placement with origin (0,0) and X axis
        /// (1,0). A polycurve is split into its segments so each can be tested against window
        /// projections on its own. Any other curve type is kept whole. Unlike automatic rooms, no
        /// wall filter is applied here.
        /// </summary>
        private List<ICurve2D> CollectCurvesFromManualRoom(IRoom room)
        {
            var result = new List<ICurve2D>();
            var baseline = room as IBaseline2DObject;
            var ownPlacement = new Placement2D()
            {
                Origin = new Point2D { X = 0.0, Y = 0.0 },
                xAxis = new Vector2D { X = 1.0, Y = 0.0 }
            };
            var ownPlacementCurve = baseline.GetBaselineInCS(ownPlacement);
            if (ownPlacementCurve.Curve2DType == Curve2DType.PolyCurve2D)
            {
                var polyCurve = ownPlacementCurve as IPolyCurve2D;
                for (var j = 0; j < polyCurve.GetSegmentCount(); j++)
                {
                    var segment = polyCurve.GetSegment(j);
                    result.Add(segment);
                }
            }
            else
            {
                result.Add(ownPlacementCurve);
            }
            return result;
        }

        private List<ICurve2D> CollectCurvesFromRoom(IRoom room)
        {
            if (!room.Automatic)
            {
                return CollectCurvesFromManualRoom(room);
            }
            return CollectCurvesFromAutoRoom(room);
        }

        /// <summary>
        /// Each window in the model is first tested for vertical overlap with the room. Touching
        /// counts as overlap: for a room spanning 0 to 3000 and a window spanning 3000 to 4500,
        /// neither skip condition is true, so the window is kept. A kept window's plan projection
        /// is then tested against each room curve, using the host wall thickness as tolerance.
        /// </summary>
        private List<int> CollectDependentWindowIdsFromRoomCurves(List<ICurve2D> roomCurves, double roomBottomZ, double roomTopZ)
        {
            IEnumerable<IWindowParams> windows = Utils.GetAllObjectsOfType(m_currentModelObjects, EntityTypes.Window).Cast<IWindowParams>();
            List<int> result = new List<int>();
            foreach (var window in windows)
            {
                var windowAsModelObject = window as IModelObject;
                var windowBottomZ = Utils.GetGlobalBottomZ(windowAsModelObject, m_currentModelObjects);
                var windowTopZ = Utils.GetGlobalTopZ(windowAsModelObject, m_currentModelObjects, Parameters.WindowHeight);
                if (windowTopZ < roomBottomZ || windowBottomZ > roomTopZ)
                {
                    continue;
                }
                double windowThickness = GetWindowThickness(window);
                foreach (var roomCurve in roomCurves)
                {
                    if (Utils.IsCurveOnCurve(window.CalculateProjection(), roomCurve, windowThickness))
                    {
                        // The break adds each window at most once per room. Every room runs its
                        // own pass, so a window on a wall shared by two rooms is listed under
                        // both.
                        result.Add(windowAsModelObject.Id);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Tolerance is the largest WallThickness among the walls the window affects. If none of
        /// them is a wall, Max on the empty sequence throws InvalidOperationException.
        /// </summary>
        private double GetWindowThickness(IWindowParams window)
        {
            return ((int[])window.GetAffectedObjectIds())
                .Select(id => m_currentModelObjects.GetById(id))
                .Where(obj => obj.ObjectType == EntityTypes.Wall)
                .Select(wall => wall.GetParameters().Get(Parameters.WallThickness).GetDoubleValue())
                .Max();
        }

        /// <summary>
        /// создает набор id помещений вместе с id принадлежащих им окон
        /// </summary>
        private Dictionary<IModelObject, List<int>> CollectOwningRoomByWindowIds()
        {

            // Keyed by the room's model object. Every room gets an entry, including rooms with no
            // windows, which get an empty list.
            var owningRoomsByWindowIds = new Dictionary<IModelObject, List<int>>();
            var rooms = Utils.GetAllObjectsOfType(m_currentModelObjects, EntityTypes.Room);
            foreach (var modelObject in rooms)
            {
                var room = modelObject as IRoom;
                List<ICurve2D> roomCurves = CollectCurvesFromRoom(room);

                var roomBottomZ = Utils.GetGlobalBottomZ(modelObject, m_currentModelObjects);
                var roomTopZ = Utils.GetGlobalTopZ(modelObject, m_currentModelObjects, Parameters.RoomHeight);
                var windowIds = CollectDependentWindowIdsFromRoomCurves(roomCurves, roomBottomZ, roomTopZ);

                owningRoomsByWindowIds[modelObject] = windowIds;
            }
            return owningRoomsByWindowIds;
        }

        /// <summary>
        /// With a null selection, every window found on a room boundary is exported. With a
        /// selection, each room's windows are intersected with it. Map entries are created only
        /// when a window is added, so rooms left with no windows do not appear in the result.
        /// </summary>
        public Dictionary<RoomExportParams, List<WindowExportParams>> CollectOwningRoomByWindowsExportParams(HashSet<int> selectedWindowIds = null)
        {
            var owningRoomsByWindowIds = new Dictionary<RoomExportParams, List<WindowExportParams>>();
            var allOwningRoomByWindowIds = CollectOwningRoomByWindowIds();
            // All on an empty dictionary is true, so a model with no rooms also lands on this
            // exception.
            if (allOwningRoomByWindowIds.All(kv => kv.Value.Count == 0))
            {
                throw new Exception("для экспорта в модели должно быть хотя бы одно Помещение с окнами.");
            }

            // Records every window that was matched to a room. A window shared by two rooms
            // appears twice, which the Except below tolerates.
            var convertedWindowIds = new List<int>();
            foreach ((var room, var windowIds) in allOwningRoomByWindowIds)
            {
                RoomExportParams roomExportParams = GetRoomExportParams(room);
                var selectedOwningWindowIds = selectedWindowIds == null ? windowIds : windowIds.Intersect(selectedWindowIds);
                convertedWindowIds.AddRange(selectedOwningWindowIds);
                foreach (var owningWindowId in selectedOwningWindowIds)
                {
                    if (selectedWindowIds != null && !selectedWindowIds.Contains(owningWindowId))
                    {
                        continue;
                    }

                    var window = m_currentModelObjects.GetById(owningWindowId);
                    var windowParams = window.GetParameters();
                    var windowProperties = window.GetProperties();
                    var windowQuantities = window.GetQuantities();
                    // The parameter, property and quantity containers are read once and passed to
                    // the per-field getters below.
                    var windowExportParams = new WindowExportParams
                    {
                        StyleName = GetWindowStyleName(windowParams),
                        StyleGuid = GetWindowStyleGuid(windowParams),
                        Height = GetWindowHeight(windowParams),
                        Width = GetWindowWidth(windowParams),
                        KPP = CalculateKPP(windowParams, windowQuantities),
                        Orientation = GetWindowOrientation(windowProperties),
                        Depth = GetWindowDepth(windowParams),
                        StyleLiningDepth = GetWindowStyleLiningDepth(windowParams),
                        DoubleGlazing = GetWindowDoubleGlazing(windowProperties),
                        Guid = window.UniqueId,
                    };

                    // Creates the room's list on its first window, so each room key maps to a
                    // single list.
                    if (!owningRoomsByWindowIds.TryGetValue(roomExportParams, out _))
                    {
                        owningRoomsByWindowIds[roomExportParams] = new List<WindowExportParams>();
                    }

                    owningRoomsByWindowIds[roomExportParams].Add(windowExportParams);
                }
            }
            // Selected windows that matched no room end the whole export with nothing written.
            // They are first made the active selection so the user can find them. For example, if
            // windows 5 and 7 are selected and only 5 lies on a room boundary, the selection
            // becomes just 7 and the exception follows.
            if (selectedWindowIds != null)
            {
                // выделенные окна могут быть те, которые не принадлежат помещениям. Их необходимо выделить
                int[] extraWindowIds = selectedWindowIds.Except(convertedWindowIds).ToArray();
                if (extraWindowIds.Length > 0)
                {
                    m_app.Selection.SetSelectedObjects(extraWindowIds);

                    throw new Exception("выделенные окна не могут быть экспортированы, так как не соотносятся к помещениям.");
                }
            }
            return owningRoomsByWindowIds;
        }

        /// <summary>
        /// A window with no style (NoneStyleId) gets the literal name "(нет)". Otherwise the name
        /// is looked up in the project's window styles.
        /// </summary>
        private string GetWindowStyleName(IParameterContainer windowParameters)
        {
            var styleId = windowParameters.Get(Parameters.WindowStyleId).GetIntValue();
            if (styleId == NoneStyleId)
            {
                return "(нет)";
            }
            return m_app.Project.WindowStyles.GetById(styleId).Name;
        }

        /// <summary>
        /// Unstyled windows get Guid.Empty, which groups them together in the JSON WindowStyles
        /// list.
        /// </summary>
        private Guid GetWindowStyleGuid(IParameterContainer windowParameters)
        {
            var styleId = windowParameters.Get(Parameters.WindowStyleId).GetIntValue();
            if (styleId == NoneStyleId)
            {
                return Guid.Empty;
            }
            return m_app.Project.WindowStyles.GetById(styleId).UniqueId;
        }

        private double GetWindowHeight(IParameterContainer windowParameters)
        {
            return windowParameters.Get(Parameters.WindowHeight).GetDoubleValue();
        }

        private double GetWindowWidth(IParameterContainer windowParameters)
        {
            return windowParameters.Get(Parameters.WindowWidth).GetDoubleValue();
        }

        /// <summary>
        /// Ratio of the window's Area quantity, in square millimetres, to height times width. For
        /// example, an area of 1,800,000 with a 1500 by 1500 window gives 0.8. A zero height or
        /// width gives a floating-point division result of Infinity or NaN rather than an
        /// exception.
        /// </summary>
        private double CalculateKPP(IParameterContainer windowParameters, IQuantityContainer windowQuantities)
        {
            double height = GetWindowHeight(windowParameters);
            double width = GetWindowWidth(windowParameters);

            return windowQuantities.Get(Quantities.Area).AsArea(AreaUnit.eAreaUnitMillimeterSquared) / (height * width);
        }

        /// <summary>
        /// Reads the enumeration property that HeatInflowsModule registers on windows. The
        /// orientation setter action fills it in.
        /// </summary>
        private string GetWindowOrientation(IPropertyContainer windowProperties)
        {
            return windowProperties.Get(Properties.CardinalPointsOrientation.Guid).GetEnumerationValue();
        }

        private double GetWindowDepth(IParameterContainer windowParameters)
        {
            return windowParameters.Get(Parameters.WindowDepth).GetDoubleValue();
        }

        /// <summary>
        /// Read from the window style's own parameters rather than the window's. Null without a
        /// style, which becomes a JSON null.
        /// </summary>
        private double? GetWindowStyleLiningDepth(IParameterContainer windowParameters)
        {
            var styleId = windowParameters.Get(Parameters.WindowStyleId).GetIntValue();
            if (styleId == NoneStyleId)
            {
                return null;
            }
            return (m_app.Project.WindowStyles.GetById(styleId) as IParameterContainer)
                .Get(Parameters.WindowLiningDepth)
                .GetDoubleValue();
        }

        /// <summary>
        /// Null when the property has no value on the window, so the JSON Type field becomes null.
        /// </summary>
        private string GetWindowDoubleGlazing(IPropertyContainer windowProperties)
        {
            IProperty doubleGlazingProperty = windowProperties.Get(Properties.DoubleGlazing.Guid);
            if (!doubleGlazingProperty.HasValue())
            {
                return null;
            }

            return doubleGlazingProperty.GetStringValue();
        }
    }
}
