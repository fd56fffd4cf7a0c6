/*
 * Sets shared paths and the file-dialog owner in Utils, then creates one Renga application object
 * and one application event source. Each module is built over the same application, event-source
 * list and, where asked, application event source. Their actions are then added to one panel in a
 * fixed order, and some actions get delegates from other modules. Stop disposes every action event
 * source collected in the shared list, then the application event source and the owner form.
 */
using System.Collections.Generic;
using System.IO;
using Renga;
using TalbeTra.Modules.Aerodynamics;
using TalbeTra.Modules.AirExchange;
using TalbeTra.Modules.ConsumptionsSumming;
using TalbeTra.Modules.DuctFittingsUpdating;
using TalbeTra.Modules.GUIDInterraction;
using TalbeTra.Modules.HeatInflows;
using TalbeTra.Modules.ParameterReplacer;
using TalbeTra.Modules.PointsInteraction;
using TalbeTra.Modules.SectionsSelection;
using TalbeTra.Modules.Telemetry;
using TalbeTra.Modules.UsersGuide;

namespace TalbeTra
{
    /// <summary>
    /// The plug-in's start: Renga creates it, and it puts the modules' actions on Renga's panel.
    /// </summary>
    public class Plugin : IPlugin
    {
        private IApplication m_app;
        private ApplicationEventSource m_applicationEventSource;
        /// <summary>
        /// One list shared by ref with every module; Stop disposes every ActionEventSource in it,
        /// so a source that is not in this list is not released.
        /// </summary>
        private List<ActionEventSource> m_eventSources;

        public bool Initialize(string pluginFolder)
        {
            // These Utils values are set before any module is built, so they are in place whenever
            // module code runs.
            Utils.PluginFolder = pluginFolder;
            Utils.IconsPath = Path.Combine(pluginFolder, "Icons");
            Utils.MainIconPath = Path.Combine(Utils.IconsPath, "main.png");
            Utils.OwnerFormForFileDialogForms = new Utils.COwnerFormForFileDialogForms(Utils.PngToIcon(Utils.MainIconPath));

            // Each module below gets this one object.
            m_app = new Renga.Application();
            m_applicationEventSource = new ApplicationEventSource(m_app);
            m_eventSources = new List<ActionEventSource>();

            // Passing by ref hands each module the plug-in's own fields, so a module that
            // reassigned one would change it for the plug-in as well.
            var usersGuideModule = new UsersGuideModule(ref m_app, ref m_eventSources);
            var airExchangeModule = new AirExchangeModule(ref m_app, ref m_eventSources, ref m_applicationEventSource);
            var pointsInteractionModule = new PointsInteractionModule(ref m_app, ref m_eventSources, ref m_applicationEventSource);
            var aerodynamicsModule = new AerodynamicsModule(ref m_app, ref m_eventSources);
            var guidInterractionModule = new GUIDInterractionModule(ref m_app, ref m_eventSources);
            var parameterReplacerModule = new ParameterReplacerModule(ref m_app, ref m_eventSources);
            var consumptionsSummingModule = new ConsumptionsSummingModule(ref m_app, ref m_eventSources, ref m_applicationEventSource);
            var ductFittingsUpdatingModule = new DuctFittingsUpdatingModule(ref m_app, ref m_eventSources);
            // This call needs ductFittingsUpdatingModule, so that module must be built first; it
            // is passed as a method group and called whenever the sections module invokes it.
            var sectionsSelectionModule = new SectionsSelectionModule(ref m_app, ref m_eventSources, ductFittingsUpdatingModule.UpdateDuctObjects);
            var heatInflowsModule = new HeatInflowsModule(ref m_app, ref m_eventSources, ref m_applicationEventSource);

            // Buttons appear on the panel in the order they are added below.
            var panel = m_app.UI.CreateUIPanelExtension();
            panel.AddToolButton(usersGuideModule.CreateOpenUsersGuideAction());
            // Both export actions (here and the heat-inflow export) take the same method from the
            // parameter replacer, which is called when the export uses it, not now.
            panel.AddToolButton(airExchangeModule.CreateExportAction(parameterReplacerModule.GetRoomReplaceParameters));
            panel.AddToolButton(airExchangeModule.CreateImportAction());
            panel.AddToolButton(pointsInteractionModule.CreateSetStartPointAction());
            panel.AddToolButton(pointsInteractionModule.CreateSetEndPointAction());
            panel.AddToolButton(pointsInteractionModule.CreateResetPointsAction());
            // The point getters are method groups, so the route actions ask the points module for
            // the current ids each time instead of taking ids fixed at start.
            panel.AddToolButton(aerodynamicsModule.CreateSelectRouteAction(pointsInteractionModule.GetStartPointId, pointsInteractionModule.GetEndPointId));
            panel.AddToolButton(aerodynamicsModule.CreateExportRouteAction(pointsInteractionModule.GetStartPointId, pointsInteractionModule.GetEndPointId, pointsInteractionModule.GetCommonRouteId));
            panel.AddToolButton(guidInterractionModule.CreateFindByGUIDAction());
            panel.AddToolButton(guidInterractionModule.CreateSelectedObjectGUIDAction());
            panel.AddToolButton(parameterReplacerModule.CreateParameterReplacementAction());
            panel.AddToolButton(consumptionsSummingModule.CreateSumUpConsumptionsAction());
            panel.AddToolButton(sectionsSelectionModule.CreateSectionsSelectionAction());
            panel.AddToolButton(ductFittingsUpdatingModule.CreateUpdateDuctFittingsAction());
            panel.AddToolButton(heatInflowsModule.CreateOpenCompassAction());
            panel.AddToolButton(heatInflowsModule.CreateSetWindowsOrientationAction());
            panel.AddToolButton(heatInflowsModule.CreateExportAction(parameterReplacerModule.GetRoomReplaceParameters));
            m_app.UI.AddExtensionToPrimaryPanel(panel);

            // The telemetry calls are not awaited; Initialize returns before they finish.
            YandexMetrikaEventSender.SendPluginOpenedEventAsync().FireAndForget();
            YandexMetrikaEventSender.SendPageViewAsync().FireAndForget();
            return true;
        }

        public void Stop()
        {
            // Action sources are disposed first, then the list is cleared so it holds no disposed
            // sources.
            foreach (var eventSource in m_eventSources)
                eventSource.Dispose();
            m_eventSources.Clear();
            m_applicationEventSource.Dispose();
            Utils.OwnerFormForFileDialogForms.Dispose();
        }
    }
}
