/*
 * Builds the two aerodynamics toolbar actions of the Renga add-in and connects each one to route
 * handling. The constructor creates one Algorithms.Algorithms instance and shares it between a
 * RouteSelector and a RouteExporter, so both work through the same object. Each Create method
 * makes a UI action and attaches an ActionEventSource whose Triggered handler calls the worker
 * inside Utils.SafeCallAction. It then stores that source in the list the caller passed in.
 */
using System.Collections.Generic;

using Renga;

using TalbeTra.Modules.Algorithms;
using TalbeTra.Modules.Aerodynamics.RoutePathInteraction;
using TalbeTra.Modules.Aerodynamics.RoutePathInteraction.RouteExporter;

namespace TalbeTra.Modules.Aerodynamics
{
    internal class AerodynamicsModule
    {
        private readonly Algorithms.Algorithms m_algorithms;

        private readonly RouteSelector m_routeSelector;

        private readonly RouteExporter m_routeExporter;

        private readonly IApplication m_app;

        /// <summary>
        /// This is the caller's list. Event sources are added to it so they stay referenced for as
        /// long as that list holds them.
        /// </summary>
        private readonly List<ActionEventSource> m_eventSources;

        public AerodynamicsModule(ref IApplication app, ref List<ActionEventSource> eventSources)
        {
            m_algorithms = new Algorithms.Algorithms(ref app);

            m_routeSelector = new RouteSelector(ref app, m_algorithms);

            m_routeExporter = new RouteExporter(ref app, m_algorithms);

            m_app = app;

            m_eventSources = eventSources;
        }

        /// <summary>
        /// The two delegates are called only when the action fires, not when it is built. The
        /// selector therefore gets whichever start and end points are current at click time, and
        /// either may be null.
        /// </summary>
        public Renga.IAction CreateSelectRouteAction(
            System.Func<int?> getStartObjectIdFunc,
            System.Func<int?> getEndObjectIdFunc)
        {
            var action = m_app.UI.CreateAction();
            action.DisplayName = "Аэродинамика. Выделить маршрут";
            action.Icon = Utils.CreateIcon(m_app.UI, "07_vydelit_marshrut.png");

            var eventSource = new ActionEventSource(action);
            eventSource.Triggered += (s, e) =>
            {
                Utils.SafeCallAction(() =>
                {
                    m_routeSelector.SelectRouteAction(getStartObjectIdFunc(), getEndObjectIdFunc());
                });
            };
            m_eventSources.Add(eventSource);
            return action;
        }

        /// <summary>
        /// Works like CreateSelectRouteAction, but also reads a common route id at click time and
        /// passes all three values to the exporter.
        /// </summary>
        public Renga.IAction CreateExportRouteAction(
            System.Func<int?> getStartObjectIdFunc,
            System.Func<int?> getEndObjectIdFunc,
            System.Func<int?> getCommonRouteIdFunc)
        {
            var action = m_app.UI.CreateAction();
            action.DisplayName = $"Аэродинамика. Экспорт в {Utils.CompanyName}";
            action.Icon = Utils.CreateIcon(m_app.UI, "08_export_aerodinamika.png");

            var eventSource = new ActionEventSource(action);
            eventSource.Triggered += (s, e) =>
            {
                Utils.SafeCallAction(() =>
                {
                    m_routeExporter.ExportRouteAction(getStartObjectIdFunc(), getEndObjectIdFunc(), getCommonRouteIdFunc());
                });
            };
            m_eventSources.Add(eventSource);
            return action;
        }

    }
}
