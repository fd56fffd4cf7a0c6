/*
 * Registers a set of air-exchange properties on rooms in the Renga project, and creates two UI
 * actions that export and import that data. Properties holds each property's fixed Guid and typed
 * description. AirExchangeModule registers all of them on the Room entity type in one project
 * operation, through the hook given to Utils.OnProjectOpenedOrCreated. The export action passes
 * RoomReplaceParameters to Exporter, and the import action runs Importer, reports the counts and
 * selects the imported rooms. Both actions keep their event sources in a list supplied by the
 * caller, and both report results or exceptions in message boxes.
 */
using TalbeTra.Modules.ParameterReplacer;
using TalbeTra.Modules.Telemetry;
using Renga;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TalbeTra.Modules.AirExchange
{
    /// <summary>
    /// Each entry pairs a fixed Guid with a display name and a value type. The Guid, not the name,
    /// is the key passed to the property manager when registering and assigning.
    /// </summary>
    internal static class Properties
    {
        internal static readonly Utils.Property Block = new Utils.Property()
        {
            Guid = new Guid("096aa714-bdb8-4cca-b9dd-21dce72c3898"),
            Description = new PropertyDescription() { Name = "AE. Корпус/Отсек", Type = PropertyType.PropertyType_String },
        };

        internal static readonly Utils.Property Volume = new Utils.Property()
        {
            Guid = new Guid("fc467a05-bb3b-4972-8a0a-f7f3f0de2b15"),
            Description = new PropertyDescription() { Name = "AE. Объем (м³)", Type = PropertyType.PropertyType_Double },
        };

        /// <summary>
        /// Typed as an integer, unlike the volume, multiplicity and flow entries, which are
        /// doubles.
        /// </summary>
        internal static readonly Utils.Property PeopleCount = new Utils.Property()
        {
            Guid = new Guid("58c4670f-b57d-4a76-8985-543e02845b98"),
            Description = new PropertyDescription() { Name = "AE. Количество людей", Type = PropertyType.PropertyType_Integer },
        };

        internal static readonly Utils.Property MultiplicityInflow = new Utils.Property()
        {
            Guid = new Guid("60c100a9-d378-4eba-b7d6-fd19787043c4"),
            Description = new PropertyDescription() { Name = "AE. Кратность притока воздуха", Type = PropertyType.PropertyType_Double },
        };

        internal static readonly Utils.Property MultiplicityExhaust = new Utils.Property()
        {
            Guid = new Guid("53158c69-1ff8-42d2-8a14-1b2c6023203b"),
            Description = new PropertyDescription() { Name = "AE. Кратность вытяжки воздуха", Type = PropertyType.PropertyType_Double },
        };

        internal static readonly Utils.Property FlowInflow = new Utils.Property()
        {
            Guid = new Guid("5d1b2297-e2ea-43b1-b265-d404d79f18e5"),
            Description = new PropertyDescription() { Name = "AE. Расход воздуха - приток (м³/ч)", Type = PropertyType.PropertyType_Double },
        };

        internal static readonly Utils.Property FlowExhaust = new Utils.Property()
        {
            Guid = new Guid("005ef2ab-72f2-46d1-8cd8-7f3c7c8f230f"),
            Description = new PropertyDescription() { Name = "AE. Расход воздуха - вытяжка (м³/ч)", Type = PropertyType.PropertyType_Double },
        };

        internal static readonly Utils.Property FlowMoInflow = new Utils.Property()
        {
            Guid = new Guid("cdcf7fec-b751-4843-936e-202a0e19b1b4"),
            Description = new PropertyDescription() { Name = "AE. Расход воздуха - МО - приток (м³/ч)", Type = PropertyType.PropertyType_Double },
        };

        internal static readonly Utils.Property FlowMoExhaust = new Utils.Property()
        {
            Guid = new Guid("5a7d713e-bbf5-4193-adf3-d079f06ffde6"),
            Description = new PropertyDescription() { Name = "AE. Расход воздуха - МО - вытяжка (м³/ч)", Type = PropertyType.PropertyType_Double },
        };

        internal static readonly Utils.Property SysInflow = new Utils.Property()
        {
            Guid = new Guid("98644632-a2ad-4c38-827e-6d3f3ef0261a"),
            Description = new PropertyDescription() { Name = "AE. Система вентиляции - приток", Type = PropertyType.PropertyType_String },
        };

        internal static readonly Utils.Property SysExhaust = new Utils.Property()
        {
            Guid = new Guid("3dd5d5e9-8095-4dd2-be59-f2d8a35d0913"),
            Description = new PropertyDescription() { Name = "AE. Система вентиляции - вытяжка", Type = PropertyType.PropertyType_String },
        };

        internal static readonly Utils.Property SysMoInflow = new Utils.Property()
        {
            Guid = new Guid("33111b65-d7c8-43f0-848e-decaa8b038cd"),
            Description = new PropertyDescription() { Name = "AE. Система вентиляции - МО - приток", Type = PropertyType.PropertyType_String },
        };

        internal static readonly Utils.Property SysMoExhaust = new Utils.Property()
        {
            Guid = new Guid("d2dd9ab3-f395-4c05-bf3b-15db8a42274a"),
            Description = new PropertyDescription() { Name = "AE. Система вентиляции - МО - вытяжка", Type = PropertyType.PropertyType_String },
        };

        internal static readonly Utils.Property Note = new Utils.Property()
        {
            Guid = new Guid("f1590348-95dd-4d46-9c6e-75b1b8d74db5"),
            Description = new PropertyDescription() { Name = "AE. Примечание", Type = PropertyType.PropertyType_String },
        };

        /// <summary>
        /// The only Boolean entry. The others are string, double or integer.
        /// </summary>
        internal static readonly Utils.Property NoVentilation = new Utils.Property()
        {
            Guid = new Guid("cb1a9e51-6f00-491e-834e-3fd73ad4c927"),
            Description = new PropertyDescription() { Name = "AE. Вентиляция отсутствует", Type = PropertyType.PropertyType_Boolean },
        };
    }

    /// <summary>
    /// Owns one Exporter and one Importer, both built from the same application reference, and
    /// creates the UI actions that drive them.
    /// </summary>
    internal class AirExchangeModule
    {
        private readonly Exporter m_exporter;
        private readonly Importer m_importer;
        private readonly IApplication m_app;
        /// <summary>
        /// This is the caller's list, not a new one. Every ActionEventSource made by the
        /// Create*Action methods is added to it, so it stays referenced after the method returns.
        /// </summary>
        private readonly List<ActionEventSource> m_eventSources;

        public AirExchangeModule(
            ref IApplication app, 
            ref List<ActionEventSource> eventSources,
            ref ApplicationEventSource applicationEventSource)
        {
            m_exporter = new Exporter(ref app);
            m_importer = new Importer(ref app);
            m_app = app;
            m_eventSources = eventSources;

            // Registration is not done here. RegisterCustomRoomProperties is handed to
            // Utils.OnProjectOpenedOrCreated together with the application event source, and that
            // helper decides when it runs.
            Utils.OnProjectOpenedOrCreated(ref applicationEventSource, RegisterCustomRoomProperties);
        }

        private void RegisterCustomRoomProperties()
        {
            IProject project = m_app.Project;
            // Every RegisterProperty and AssignPropertyToType call falls between StartOperation
            // and the Apply at the end, so they form one project operation.
            IOperation operation = project.StartOperation();

            var propertyManager = project.PropertyManager;

            Utils.Property[] props = new[] {
                Properties.Block,
                Properties.Volume,
                Properties.PeopleCount,
                Properties.MultiplicityInflow,
                Properties.MultiplicityExhaust,
                Properties.FlowInflow,
                Properties.FlowExhaust,
                Properties.FlowMoInflow,
                Properties.FlowMoExhaust,
                Properties.SysInflow,
                Properties.SysExhaust,
                Properties.SysMoInflow,
                Properties.SysMoExhaust,
                Properties.Note,
                Properties.NoVentilation,
            };

            // Each property is registered by its Guid first and then assigned to EntityTypes.Room.
            // The assignment refers to the Guid just registered, so the two calls stay in this
            // order.
            foreach (var prop in props)
            {
                propertyManager.RegisterProperty(prop.Guid, prop.Description);
                propertyManager.AssignPropertyToType(prop.Guid, EntityTypes.Room);
            }

            // Apply is reached only after the loop has handled every entry in props.
            operation.Apply();
        }

        /// <summary>
        /// The getter is captured by the handler and invoked only when the action fires. The export
        /// therefore uses the parameters current at that moment, not those at creation time.
        /// </summary>
        public IAction CreateExportAction(Func<RoomReplaceParameters> roomReplaceParametersGetter)
        {
            IAction result = m_app.UI.CreateAction();
            result.DisplayName = "Воздухообмен. Экспорт в " + Utils.CompanyName;
            result.Icon = Utils.CreateIcon(m_app.UI, "02_export.png");

            var eventSource = new ActionEventSource(result);
            // Utils.SafeCallAction wraps the call, and ExportAction also catches exceptions itself
            // and shows them in a warning box.
            eventSource.Triggered += (s, e) => Utils.SafeCallAction(() => ExportAction(roomReplaceParametersGetter.Invoke()));
            m_eventSources.Add(eventSource);

            return result;
        }

        private void ExportAction(RoomReplaceParameters roomReplaceParameters)
        {
            try
            {
                string exportedFileName = m_exporter.Export(roomReplaceParameters);
                // A null file name ends the export with no message box and no telemetry event.
                if (exportedFileName == null)
                    return;
                // The telemetry send is handed to FireAndForget instead of being awaited. It
                // happens only after an export that returned a file name.
                YandexMetrikaEventSender.SendExportAirExchangeEventAsync().FireAndForget();
                Utils.ShowMessageBox($"Данные успешно экспортированы в файл\n{exportedFileName}", MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Export failures use the Warning icon, while import failures below use the Error
                // icon.
                Utils.ShowMessageBox($"Ошибка экспорта: {ex.Message}", MessageBoxIcon.Warning);
            }
        }

        public IAction CreateImportAction()
        {
            IAction result = m_app.UI.CreateAction();
            result.DisplayName = "Воздухообмен. Импорт из " + Utils.CompanyName;
            result.Icon = Utils.CreateIcon(m_app.UI, "03_import.png");

            var eventSource = new ActionEventSource(result);
            // ImportAction takes no arguments, so it is passed straight through as a method group.
            eventSource.Triggered += (s, e) => Utils.SafeCallAction(ImportAction);
            m_eventSources.Add(eventSource);

            return result;
        }

        private void ImportAction()
        {
            try
            {
                (bool success, List<int> importedObjects, List<Guid> notImportedGuids) = m_importer.Import();

                // When the importer reports failure, nothing is shown, sent or selected.
                if (!success)
                    return;

                // The total is imported plus failed. With 8 rooms imported and 2 Guids failed, the
                // line reads 8 из 10.
                string message =
                    $"Количество успешно импортированных объектов: {importedObjects.Count} из {importedObjects.Count + notImportedGuids.Count}\n";

                if (notImportedGuids.Count > 0)
                {
                    message += "Для следующих идентификаторов произошла ошибка импорта:\n";

                    var i = 1;
                    // Failed Guids are listed with a 1-based counter, giving lines such as 1:
                    // <guid> and 2: <guid>.
                    foreach (var guid in notImportedGuids)                    
                        message += $"{i++}: {guid}\n";                                        
                }

                // Only the success flag gates this event, so it is sent even when some Guids
                // failed.
                YandexMetrikaEventSender.SendImportAirExchangeEventAsync().FireAndForget();

                // Выделяем импортированные помещения, чтобы не искать их в модели вручную
                m_app.Selection.SetSelectedObjects(importedObjects.ToArray());
                // The box is shown after the selection call, so the imported rooms are already
                // selected when it appears.
                Utils.ShowMessageBox(message, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Utils.ShowMessageBox($"Ошибка импорта: {ex.Message}", MessageBoxIcon.Error);
            }
        }
    }
}
