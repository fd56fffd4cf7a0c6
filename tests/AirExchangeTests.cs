/*
 * Exercises the air-exchange commands: export of rooms to a JSON table, the dialog that replaces
 * the parameters used by that export, and import of calculated values back into room properties.
 * ExportRooms and Replace are shared helpers, and each test starts by opening rooms.json. The
 * replacement choice is carried from one click to later ones, so the test that changes it puts the
 * defaults back in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using AE = TalbeTra.Modules.AirExchange.Properties;

namespace TalbeTra.Tests
{
    public class AirExchangeTests
    {
        private const string Export = "Воздухообмен. Экспорт в Климатсофт";
        private const string Import = "Воздухообмен. Импорт из Климатсофт";

        /// <summary>
        /// An empty selection makes the export take the whole model, as the first test expects both
        /// rooms back. A non-empty selection restricts it. The exported rows are read from the
        /// file's table array.
        /// </summary>
        private static JArray ExportRooms(params int[] selection)
        {
            Run.Select(selection);
            var path = Run.TempFile("air.json");
            var messages = Run.Click(Export, Run.FileDialog(path));
            Assert.Equal($"Данные успешно экспортированы в файл\n{path}", messages.Single());
            return (JArray)JObject.Parse(File.ReadAllText(path))["table"];
        }

        /// <summary>
        /// Builds a dialog handler that picks entries by name in the combo boxes at the given
        /// positions, then closes the form with OK. First() throws if no entry has that name.
        /// </summary>
        private static Action<Form> Replace(params (int combo, string entry)[] choices) => form =>
        {
            var comboBoxes = Run.Controls<ComboBox>(form).ToList();
            foreach (var (combo, entry) in choices)
                comboBoxes[combo].SelectedItem = comboBoxes[combo].Items.Cast<Modules.ParameterReplacer.ReplacementEntry>().First(e => e.Name == entry);
            form.DialogResult = DialogResult.OK;
        };

        [Fact]
        public void ExportWritesEveryVentilatedRoomWithItsQuantities()
        {
            Run.Open("rooms.json");
            var table = ExportRooms();

            // Only ventilated rooms are exported, in this order. Volume is square times height: 20
            // × 2.5 = 50. Block is null while no replacement is chosen for it.
            Assert.Equal(new[] { "Кабинет", "Коридор" }, table.Select(r => (string)r["name"]));
            var room = table[0];
            Assert.Equal(Run.Object(10).UniqueIdS, (string)room["id"]);
            Assert.Equal("Этаж 1", (string)room["levelName"]);
            Assert.Equal("1", (string)room["number"]);
            Assert.Equal(20.0, (double)room["square"], 6);
            Assert.Equal(2.5, (double)room["height"], 6);
            Assert.Equal(50.0, (double)room["volume"], 6);
            Assert.Equal(JTokenType.Null, room["block"].Type);
        }

        [Fact]
        public void ExportOfASelectionTakesOnlyItsVentilatedRooms()
        {
            Run.Open("rooms.json");
            // From the selection 11 and 2, only the room is exported. Selecting object 2 alone
            // gives the no-room error. Object 12 on its own gives the no-ventilation error,
            // checked only by its start.
            Assert.Equal(new[] { "Коридор" }, ExportRooms(11, 2).Select(r => (string)r["name"]));

            Run.Select(2);
            Assert.Equal(new[] { "Ошибка экспорта: среди выделенных объектов должно быть хотя бы одно Помещение." }, Run.Click(Export));
            Run.Select(12);
            Assert.StartsWith("Ошибка экспорта: во всех экспортируемых помещениях отсутствует вентиляция.", Run.Click(Export).Single());
        }

        [Fact]
        public void TheReplacementDialogsChoiceIsUsedByTheNextExportAndCancelKeepsIt()
        {
            Run.Open("rooms.json");
            try
            {
                Run.Click("Замена параметров экспорта", form =>
                {
                    var comboBoxes = Run.Controls<ComboBox>(form).ToList();
                    // Seven combo boxes are expected. The first six offer the default and then the
                    // "no ventilation" entry. The seventh, for the block, starts with "(нет)" and
                    // shows it as the current choice.
                    Assert.Equal(7, comboBoxes.Count);
                    string[] First(int combo) => comboBoxes[combo].Items.Cast<Modules.ParameterReplacer.ReplacementEntry>().Take(2).Select(e => e.Name).ToArray();
                    Assert.All(Enumerable.Range(0, 6), combo => Assert.Equal(new[] { "По умолчанию", "AE. Вентиляция отсутствует" }, First(combo)));
                    Assert.Equal(new[] { "(нет)", "По умолчанию" }, First(6));
                    Assert.Equal("(нет)", comboBoxes[6].Text);
                    Replace((3, "Площадь по БТИ"), (4, "Высота по проекту"), (6, "Корпус"))(form);
                });
                // The last combo box is changed and the dialog is then cancelled. The blocks А and
                // Б in the export below show that Cancel kept the earlier choice.
                Run.Click("Замена параметров экспорта", form =>
                {
                    Run.Controls<ComboBox>(form).Last().SelectedIndex = 0;
                    form.DialogResult = DialogResult.Cancel;
                });

                var table = ExportRooms();
                Assert.Equal(new[] { "А", "Б" }, table.Select(r => (string)r["block"]));
                // The chosen square and height parameters give 20.5 and 2.65 for the first room
                // and 0 for the second, instead of the 20 and 2.5 of the default parameters.
                Assert.Equal(new[] { 20.5, 0 }, table.Select(r => (double)r["square"]));
                Assert.Equal(new[] { 2.65, 0 }, table.Select(r => (double)r["height"]));
            }
            finally
            {
                // Runs even when an assertion fails, so the defaults and "(нет)" are put back.
                Run.Click("Замена параметров экспорта", Replace((3, "По умолчанию"), (4, "По умолчанию"), (6, "(нет)")));
            }
        }

        [Fact]
        public void ImportWritesTheRoomsPropertiesSelectsThemAndListsUnknownIds()
        {
            Run.Open("rooms.json");
            // A Guid that no object has, placed as row 1 of 0 to 2, must be reported as "1:
            // <guid>", with 2 of the 3 rows imported.
            var unknown = Guid.NewGuid();
            var path = Run.TempFile("import.json");
            JObject Row(Guid id, double flow, string system) => JObject.FromObject(new
            {
                id, block = "А", volume = 50.0, people_count = 3, multiplicity_inflow = 2.0, multiplicity_exhaust = 1.5,
                flow_inflow = flow, flow_exhaust = (double?)null, flow_mo_inflow = 0.0, flow_mo_exhaust = 0.0,
                sys_inflow = system, sys_exhaust = "В1", sys_mo_inflow = "", sys_mo_exhaust = "", note = "расчёт",
            });
            // Rows refer to rooms by UniqueId, and rows 0 and 2 point at objects 10 and 11.
            File.WriteAllText(path, new JObject { ["table"] = new JArray(Row(Run.Object(10).UniqueId, 120, "П1"), Row(unknown, 1, "П9"), Row(Run.Object(11).UniqueId, 80, "П2")) }.ToString());

            var message = Run.Click(Import, Run.FileDialog(path)).Single();

            Assert.Equal($"Количество успешно импортированных объектов: 2 из 3\nДля следующих идентификаторов произошла ошибка импорта:\n1: {unknown}\n", message);
            // The rooms that were imported are left selected.
            Assert.Equal(new[] { 10, 11 }, Run.Selected());
            var properties = Run.Object(11).GetProperties();
            Assert.Equal(80, properties.Get(AE.FlowInflow.Guid).GetDoubleValue());
            Assert.Equal("П2", properties.Get(AE.SysInflow.Guid).GetStringValue());
            Assert.Equal(3, properties.Get(AE.PeopleCount.Guid).GetIntegerValue());
            // flow_exhaust is null in the file and reads back as 0.
            Assert.Equal(0, properties.Get(AE.FlowExhaust.Guid).GetDoubleValue());
            Assert.Equal("расчёт", properties.Get(AE.Note.Guid).GetStringValue());
        }

        [Fact]
        public void ImportOfAFileWithoutTableGivesTheError()
        {
            Run.Open("rooms.json");
            var path = Run.TempFile("empty.json");
            File.WriteAllText(path, "{}");
            // A file without a table array gives only this error message.
            Assert.Equal(new[] { "Ошибка импорта: В файле импорта отсутсвует маcсив table." }, Run.Click(Import, Run.FileDialog(path)));
        }
    }
}
