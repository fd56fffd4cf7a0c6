/*
 * Adds a Renga UI action that runs duct section selection on the ventilation systems in the
 * current selection. When triggered, it obtains the selected systems and the settings dialog
 * through Utils.DoWithSelectedSystemIndexes and validates those systems. Each valid system is
 * sized as circular or rectangular ducts within the user's limits and speed range, and
 * fitting-update messages are optionally gathered through the injected callback. It then reports
 * which systems were skipped and shows or closes the manual update window.
 */
using Renga;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TalbeTra.Modules.Algorithms;
using TalbeTra.Modules.ConsumptionsSumming;
using TalbeTra.Modules.DuctFittingsUpdating;
using TalbeTra.Modules.SectionsSelection.SectionSelector;
using TalbeTra.Modules.Telemetry;

namespace TalbeTra.Modules.SectionsSelection
{
    class SectionsSelectionModule
    {
        private readonly Algorithms.Algorithms m_algorithms;
        /// <summary>
        /// Takes one system's duct objects and returns (id, message) pairs that are handed to
        /// ManualUpdateForm.
        /// </summary>
        private readonly Func<Dictionary<RoutePoint, List<RoutePoint>>, List<(int, string)>> m_ductObjectsUpdatingCallback;
        private IApplication m_app;
        private readonly List<ActionEventSource> m_eventSources;

        /// <summary>
        /// The app and event list are passed by ref, but only their current values are stored.
        /// </summary>
        public SectionsSelectionModule( ref IApplication app, ref List<ActionEventSource> eventSources, Func<Dictionary<RoutePoint, List<RoutePoint>>, List<(int, string)>> ductObjectsUpdatingCallback )
        {
            m_algorithms = new Algorithms.Algorithms( ref app );
            m_ductObjectsUpdatingCallback = ductObjectsUpdatingCallback;
            m_app = app;
            m_eventSources = eventSources;
        }

         public Renga.IAction CreateSectionsSelectionAction()
        {
            var action = m_app.UI.CreateAction();
            action.DisplayName = "Подбор сечений по скорости";
            action.Icon = Utils.CreateIcon( m_app.UI, "13_podbor_secheniy.png" );
            var source = new Renga.ActionEventSource( action );
            // The handler is wrapped in Utils.SafeCallAction rather than called directly.
            source.Triggered += (s,e) => Utils.SafeCallAction( SectionsSelectionAction );
            // The source goes into the caller's shared list, which keeps it referenced while that
            // list is.
            m_eventSources.Add( source );
            return action;
        }

        void SectionsSelectionAction()
        {
            // The lambda receives the chosen system indexes, the objects and routes they connect,
            // per-system descriptions, and the SectionsSelectionForm whose ParametersForm holds
            // the settings.
            Utils.DoWithSelectedSystemIndexes<SectionsSelectionForm>(m_app, m_algorithms, (systemIndexes, objectsOnConnectedRoutesIdsAndConnectedRoutes, systemDescriptions, form) =>
            {
                if ( systemIndexes.Count == 0 )
                {
                    Utils.ShowMessageBox( "Подбор сечений НЕ выполнен: В текущем выборе нет объектов вентиляционной системы", MessageBoxIcon.Warning );
                    return;
                }

                ParametersForm parametersForm = form.ParametersForm;

                // One selector per run, built with the speed range and shared by both profile
                // paths.
                SectionsSelector sectionsSelector = new SectionsSelector( ref m_app, parametersForm.MinSpeed,
                    parametersForm.MaxSpeed );
                // Splits systems into CorrectSystems, given as (ductObjects, first route point)
                // pairs, and UncorrectSystems indexes; only the former are resized.
                var validationResult =
                    sectionsSelector.ValidateSystems( systemIndexes, objectsOnConnectedRoutesIdsAndConnectedRoutes );

                List<(int, string)> idsAndMessages = new List<(int, string)>();

                foreach ( var (ductObjects, firstRoutePoint) in validationResult.CorrectSystems )
                {
                    if ( parametersForm.DuctProfile == DuctProfile.DuctProfile_Circle )
                    {
                        sectionsSelector.SelectCircleSections( ductObjects, firstRoutePoint, parametersForm.MinDiameter,
                            parametersForm.MaxDiameter );
                    }

                    else
                    {
                        sectionsSelector.SelectRectSections( ductObjects, firstRoutePoint, parametersForm.MaxWidth,
                            parametersForm.MaxHeight );
                    }

                    if ( parametersForm.UpdateFittings )
                    {
                        // Messages from every system are gathered into one list for a single
                        // ManualUpdateForm.
                        idsAndMessages.AddRange( m_ductObjectsUpdatingCallback( ductObjects ) );
                    }
                }

                YandexMetrikaEventSender.SendSelectSectionsEventAsync().FireAndForget();

                // Skipped indexes are looked up in systemDescriptions for their names; if there
                // are any, the success message is not shown even though the valid systems were
                // resized.
                if ( validationResult.UncorrectSystems.Count > 0 )
                {
                    string msg = "Подбор сечений НЕ выполнен для систем:\n";
                    foreach ( var idx in validationResult.UncorrectSystems )
                        msg += $"• {systemDescriptions[idx].Name}\n";

                    Utils.ShowMessageBox( msg, MessageBoxIcon.Warning );
                }
                else
                {
                    Utils.ShowMessageBox( $"Подбор сечений выполнен успешно", MessageBoxIcon.Information );
                }

                // With updating on but no messages, any open ManualUpdateForm is closed instead of
                // a new one being shown.
                if ( parametersForm.UpdateFittings )
                {
                    if ( idsAndMessages.Count != 0 )
                    {
                        var manualForm = new ManualUpdateForm( idsAndMessages, ref m_app );
                        manualForm.Show();
                    }
                    else
                    {
                        ManualUpdateForm.CloseCurrentInstance();
                    }
                }
            } );
        }
    }
}
