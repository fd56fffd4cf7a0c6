/*
 * Adds three heat-inflow commands to Renga: show a compass, assign a cardinal orientation to
 * windows, and export rooms with their windows to JSON. The constructor builds one compass form,
 * one orientation setter and one exporter. It also hooks RegisterCustomProperties to project open
 * or create, so windows carry the orientation and double-glazing properties that the other two
 * commands use. Each Create*Action method makes a UI action and adds its event source to the
 * shared list. The handler runs through SafeCallAction. The orientation command reads the
 * true-north angle from the same compass form the compass command shows.
 */
using TalbeTra.Modules.HeatInflows.Compass;
using TalbeTra.Modules.ParameterReplacer;
using TalbeTra.Modules.Telemetry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Renga;

using static TalbeTra.Utils;


namespace TalbeTra.Modules.HeatInflows
{
    internal class HeatInflowsModule
    {
        public static readonly string ModuleName = "Теплопритоки";
        private readonly CompassForm m_compassForm;
        private readonly ObjectsOrientationSetter m_objectsOrientationSetter;
        private readonly Exporter m_exporter;
        private readonly Renga.IApplication m_app;
        private readonly List<Renga.ActionEventSource> m_eventSources;
        /// <summary>
        /// Fixed camera applied only while the compass dialog is open. Its two points both lie on
        /// the Z axis.
        /// </summary>
        private static readonly CameraState VerticalCameraState = new CameraState(
            new FloatPoint3D { X = 0f, Y = 0f, Z = 0f },
            new FloatPoint3D { X = 0f, Y = 0f, Z = 50000f },
            new FloatVector3D { X = 0f, Y = -1f, Z = 0f });

        /// <summary>
        /// Properties are registered later, whenever a project is opened or created, rather than in
        /// the constructor itself.
        /// </summary>
        public HeatInflowsModule(ref Renga.IApplication app, ref List<Renga.ActionEventSource> eventSources, ref Renga.ApplicationEventSource applicationEventSource)
        {
            m_compassForm = new CompassForm();
            m_objectsOrientationSetter = new ObjectsOrientationSetter(ref app);
            m_exporter = new Exporter(ref app);
            m_app = app;
            m_eventSources = eventSources;
            OnProjectOpenedOrCreated(ref applicationEventSource, RegisterCustomProperties);

        }

        /// <summary>
        /// All registrations happen inside one operation, which is started before the first change
        /// and applied at the end. The orientation property is an enumeration built from
        /// CardinalPointsOrientation's items. Both properties are assigned to the Window type.
        /// </summary>
        private void RegisterCustomProperties()
        {
            IProject project = m_app.Project;
            IOperation operation = project.CreateOperation();
            operation.Start();
            IPropertyManager propertyManager = project.PropertyManager;
            EnumProperty createdProperty = Properties.CardinalPointsOrientation;
            IPropertyDescription propertyDescription =
                propertyManager.CreatePropertyDescription(createdProperty.Description.Name, createdProperty.Description.Type);
            propertyDescription.SetEnumerationItems(createdProperty.EnumerationItems);
            propertyManager.RegisterProperty2(createdProperty.Guid, propertyDescription);
            propertyManager.AssignPropertyToType(createdProperty.Guid, EntityTypes.Window);

            propertyManager.RegisterProperty(Properties.DoubleGlazing.Guid, Properties.DoubleGlazing.Description);
            propertyManager.AssignPropertyToType(Properties.DoubleGlazing.Guid, EntityTypes.Window);

            operation.Apply();
        }

        public IAction CreateOpenCompassAction()
        {
            IAction openCompassAction = m_app.UI.CreateAction();
            openCompassAction.DisplayName = $"{ModuleName}. Компас";
            openCompassAction.Icon = CreateIcon(m_app.UI, "15_compass.png");

            // The event source goes into the shared list so the Triggered subscription stays
            // referenced after this method returns.
            var eventSource = new ActionEventSource(openCompassAction);
            eventSource.Triggered += (s, e) => SafeCallAction(OpenCompassAction);
            m_eventSources.Add(eventSource);

            return openCompassAction;
        }

        /// <summary>
        /// Only 3D views have a camera to turn. Other views get a warning and nothing changes.
        /// </summary>
        private void OpenCompassAction()
        {
            IView activeView = m_app.ActiveView;
            if (activeView.Type != ViewType.eViewType3D)
            {
                ShowMessageBox("Установка компаса возможна только в 3д-виде", icon: MessageBoxIcon.Exclamation);
                return;
            }
            ShowCompassAbove3DView(activeView as IView3DParams);
        }
        /// <summary>
        /// The camera state is saved, replaced with the vertical state, and restored once the modal
        /// compass dialog closes. The user's view therefore comes back as it was.
        /// </summary>
        private void ShowCompassAbove3DView(IView3DParams viewParams)
        {
            ICamera3D camera = viewParams.Camera;

            var prevState = CameraState.FromCamera(camera);
            VerticalCameraState.ToCamera(camera);

            m_compassForm.ShowDialog();

            prevState.ToCamera(camera);
        }

        public IAction CreateSetWindowsOrientationAction()
        {
            IAction setWindowsOrientationAction = m_app.UI.CreateAction();
            setWindowsOrientationAction.DisplayName = $"{ModuleName}. Назначить ориентацию окнам";
            setWindowsOrientationAction.Icon = CreateIcon(m_app.UI, "16_orient_okon.png");

            var eventSource = new ActionEventSource(setWindowsOrientationAction);
            eventSource.Triggered += (s, e) => SafeCallAction(SetWindowsOrientationAction);
            m_eventSources.Add(eventSource);

            return setWindowsOrientationAction;
        }


        /// <summary>
        /// With no selection, every window in the model is processed. With a selection, non-window
        /// objects are dropped. An empty result throws in either case. The returned list comes from
        /// the orientation setter.
        /// </summary>
        private List<IModelObject> SetWindowsOrientationImpl(double trueNorthAngle)
        {
            IModelObjectCollection currentModelObjects = m_app.getCurrentModel().GetObjects();
            int[] selectedObjectIds = m_app.Selection.GetSelectedObjects();

            List<IModelObject> windows;
            if (selectedObjectIds.Length == 0)
            {
                // установить во всех окнах
                windows = GetAllObjectsOfType(currentModelObjects, EntityTypes.Window);
                if (windows.Count == 0)
                {
                    throw new Exception("Для назначения ориентации в модели должно быть хотя бы одно Окно.");
                }
                return m_objectsOrientationSetter.SetOrientationPropertyForWindows(windows, trueNorthAngle);
            }
            else
            {
                // применить только к выделенным окнам
                windows = selectedObjectIds.Select(id => currentModelObjects.GetById(id))
                   .Where(obj => obj.ObjectType == EntityTypes.Window)
                   .ToList();
                if (windows.Count == 0)
                {
                    throw new Exception("Среди выделенных объектов должно быть хотя бы одно Окно.");
                }
                return m_objectsOrientationSetter.SetOrientationPropertyForWindows(windows, trueNorthAngle);
            }
        }

        /// <summary>
        /// The angle is read from the compass form before any windows are touched. An empty result
        /// means plain success. A non-empty result opens SetWindowOrientationForm with those
        /// windows.
        /// </summary>
        private void SetWindowsOrientationAction()
        {
            double trueNorthAngle = m_compassForm.GetTrueNorthAngle();
            try
            {
                var combinedWindows = SetWindowsOrientationImpl(trueNorthAngle);
                if (combinedWindows.Count == 0)
                {
                    ShowMessageBox("Ориентация окон успешно назначена", icon: MessageBoxIcon.Asterisk);
                }
                else
                {
                    SetWindowOrientationForm conflictsForm = new SetWindowOrientationForm(m_app, combinedWindows);
                    conflictsForm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox(ex.Message, icon: MessageBoxIcon.Exclamation);
            }
        }

        public IAction CreateExportAction(Func<RoomReplaceParameters> roomReplaceParametersGetter)
        {
            IAction exportAction = m_app.UI.CreateAction();
            exportAction.DisplayName = $"{ModuleName}. Экспорт в {CompanyName}";
            exportAction.Icon = CreateIcon(m_app.UI, "17_teplo_export.png");

            var eventSource = new ActionEventSource(exportAction);
            // The parameters getter is invoked on every trigger, so each export uses the room
            // replace parameters current at that moment.
            eventSource.Triggered += (s, e) => SafeCallAction(() => ExportAction(roomReplaceParametersGetter.Invoke()));
            m_eventSources.Add(eventSource);

            return exportAction;
        }

        /// <summary>
        /// A null path means the save dialog was cancelled, so neither telemetry nor a message is
        /// produced. The telemetry event is sent without waiting, and only after a file is written.
        /// Collection errors are shown with an export-error prefix.
        /// </summary>
        private void ExportAction(RoomReplaceParameters roomReplaceParameters)
        {
            try
            {
                var filePath = m_exporter.Export(roomReplaceParameters);
                if (filePath == null)
                {
                    return;
                }

                YandexMetrikaEventSender.SendExportHeatInflowsEventAsync().FireAndForget();

                ShowMessageBox($"Данные успешно экспортированы в файл\n{filePath}", icon: MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                ShowMessageBox($"Ошибка экспорта: {ex.Message}", icon: MessageBoxIcon.Error);
            }
        }
    }
}
