/*
 * Connects consumption summing to the host application. On every project open or create, it
 * registers the consumption and speed properties. It builds the toolbar action, and when the
 * action is triggered it validates and sums the systems in the current selection, then reports the
 * results in message boxes. Properties holds the GUIDs and descriptions used both here and by
 * ConsumptionSummer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Renga;
using TalbeTra.Modules.Algorithms;
using TalbeTra.Modules.Telemetry;
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;

namespace TalbeTra.Modules.ConsumptionsSumming
{
    internal class ConsumptionsSummingModule
    {
        private readonly Algorithms.Algorithms m_algorithms;
        private readonly ConsumptionSummer m_consumptionSummer;

        private IApplication m_app;
        /// <summary>
        /// This is the caller's list, so every action event source created here is also held by the
        /// caller.
        /// </summary>
        private readonly List<ActionEventSource> m_eventSources;

        public ConsumptionsSummingModule(ref IApplication app,
                                         ref List<ActionEventSource> eventSources,
                                         ref ApplicationEventSource applicationEventSource)
        {
            m_algorithms          = new Algorithms.Algorithms(ref app);
            m_consumptionSummer   = new ConsumptionSummer(ref app);

            m_app                 = app;
            m_eventSources        = eventSources;

            // Properties belong to a project, so registration is repeated each time a project is
            // opened or created rather than done once here.
            Utils.OnProjectOpenedOrCreated(ref applicationEventSource, RegisterCustomProperties);
        }

        /// <summary>
        /// All registrations run inside one operation. Consumption is assigned to mechanical
        /// equipment, ducts and route points, because leaves and intermediate points can carry it.
        /// Speed is assigned to ducts only.
        /// </summary>
        private void RegisterCustomProperties()
        {
            var project         = m_app.Project;
            var operation       = project.CreateOperation();

                                  operation.Start();

            var propertyManager = project.PropertyManager;

                                  propertyManager.RegisterProperty(Properties.Consumption.Guid, Properties.Consumption.Description);
                                  propertyManager.AssignPropertyToType(Properties.Consumption.Guid, EntityTypes.MechanicalEquipment);
                                  propertyManager.AssignPropertyToType(Properties.Consumption.Guid, EntityTypes.Duct);
                                  propertyManager.AssignPropertyToType(Properties.Consumption.Guid, EntityTypes.RoutePoint);

                                  propertyManager.RegisterProperty(Properties.Speed.Guid, Properties.Speed.Description);
                                  propertyManager.AssignPropertyToType(Properties.Speed.Guid, EntityTypes.Duct);

                                  operation.Apply();
        }

        /// <summary>
        /// Each call creates a new action and event source, and the handler runs through
        /// SafeCallAction.
        /// </summary>
        public IAction CreateSumUpConsumptionsAction()
        {
            IAction action = m_app.UI.CreateAction();
            action.DisplayName = "Суммирование расходов";
            action.Icon = Utils.CreateIcon(m_app.UI, "12_summa_rashodov.png");

            ActionEventSource actionEventSource = new ActionEventSource(action);
            actionEventSource.Triggered += (s, e) => Utils.SafeCallAction(SumUpConsumptionsAction);

            m_eventSources.Add(actionEventSource);

            return action;
        }

        private void SumUpConsumptionsAction()
        {
            // The callback receives the selected system indexes, the per-system objects and
            // routes, the system descriptions and the form, and it runs validation before
            // summation.
            Utils.DoWithSelectedSystemIndexes<ConsumptionsSummingForm>(m_app, m_algorithms, (systemIndexes, objectsOnConnectedRoutesIdsAndConnectedRoutes, systemDescriptions, form) =>
            {
                if (systemIndexes.Count == 0)
                {
                    Utils.ShowMessageBox("Суммирование расходов НЕ выполнено: В текущем выборе нет объектов вентиляционной системы", MessageBoxIcon.Warning);
                    return;
                }

                var systemsValidationResult = m_consumptionSummer.ValidateSystems(systemIndexes, objectsOnConnectedRoutesIdsAndConnectedRoutes);

                // Each accepted system is deconstructed into its adjacency list and root. Its
                // SystemIndex is not needed for summation.
                foreach (var (correctSystemAdjacencyList, rootPoint) in systemsValidationResult.CorrectSystems)
                    m_consumptionSummer.SumUpConsumptions(correctSystemAdjacencyList, rootPoint);

                // Telemetry is sent without being awaited, after summation, even when some systems
                // were rejected.
                YandexMetrikaEventSender.SendSumConsumptionsEventAsync().FireAndForget();

                // If any system was rejected, this warning replaces the success message. Systems
                // that were accepted have already been changed.
                if (systemsValidationResult.UncorrectSystems.Count > 0)
                {
                    string warningMessageBoxText = "Суммирование расходов НЕ выполнено для систем:\n";
                    
                    foreach (var systemIndex in systemsValidationResult.UncorrectSystems)
                        warningMessageBoxText += $"• {systemDescriptions[systemIndex].Name}\n";

                    Utils.ShowMessageBox(warningMessageBoxText, MessageBoxIcon.Warning);

                    return;
                }
                
                Utils.ShowMessageBox("Суммирование расходов выполнено успешно", MessageBoxIcon.Information);
            });
        }
    }

    /// <summary>
    /// The fixed GUIDs identify the two double-valued properties (consumption in m³/h, speed in
    /// m/s) in every project where they are registered.
    /// </summary>
    public static class Properties
    {
        internal static readonly Utils.Property Consumption =
            new Utils.Property
            {
                Guid        = new Guid("f01a2ebb-d73d-40e6-966c-420c33f9756e"),
                Description = new PropertyDescription() { Name = "AE. Расход вентиляции (м³/ч)",
                                                          Type = PropertyType.PropertyType_Double }
            };

        internal static readonly Utils.Property Speed =
            new Utils.Property
            {
                Guid        = new Guid("93bbafb5-1a69-47db-aad7-3b88c59a0208"),
                Description = new PropertyDescription() { Name = "AE. Скорость (м/с)",
                                                          Type = PropertyType.PropertyType_Double }
            };
    }
}
