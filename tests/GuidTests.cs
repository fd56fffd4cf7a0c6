/*
 * Tests the two unique-id actions. One lists the selected objects' ids in a grid, and choosing a
 * row there reselects that object. The other reads ids typed one per line, selects the objects it
 * finds and reports the ids it cannot find. Each test opens the sample project and drives the
 * action's dialogs through Run.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using TalbeTra.Modules.GUIDInterraction;

namespace TalbeTra.Tests
{
    public class GuidTests
    {
        [Fact]
        public void TheSelectionsIdsAreListedAndChoosingARowSelectsThatObject()
        {
            Run.Open("sample.json");
            Run.Select(10, 20, 30);
            // Click returns the message boxes shown, so Assert.Empty means the listing showed
            // none; the lambda handles the modal listing form.
            Assert.Empty(Run.Click("«Уникальный идентификатор» выделенного объекта", form =>
            {
                Assert.Contains(Run.Controls<Label>(form), l => l.Text == "Количество выделенных объектов: 3");
                var grid = Run.Controls<DataGridView>(form).Single();
                // Row 1 is the second selected object, id 20: its cells hold the position "2", the
                // name, the unique id string and the numeric id.
                Assert.Equal(new[] { "2", "Окно 1 (север)", Run.Object(20).UniqueIdS, "20" }, grid.Rows[1].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
                // The id column must be wide enough to show a whole id without clipping.
                Assert.True(grid.Columns[2].Width >= grid.Rows[1].Cells[2].PreferredSize.Width);
                // Choosing a row replaces the model selection with that one object.
                grid.Rows[1].Selected = true;
                Assert.Equal(new[] { 20 }, Run.Selected());
                form.Close();
            }));
        }

        [Fact]
        public void FindingSelectsTheKnownIdsAndReportsTheRest()
        {
            Run.Open("sample.json");
            Run.Click("Найти объект по «Уникальный идентификатор»");
            // The find form is looked up after Click returns, so it stays open without being
            // modal.
            var form = Application.OpenForms.OfType<InputGUIDForm>().Single();
            var text = Run.Controls<RichTextBox>(form).First();
            var find = Run.Controls<Button>(form).Single();
            var unknown = Guid.NewGuid();

            // The trailing newline leaves an empty last line, which is not reported as an unknown
            // id.
            text.Text = $"{Run.Object(20).UniqueIdS}\n{Run.Object(42).UniqueIdS}\n{unknown}\n";
            Assert.Equal(new[] { $"Объекты со следующими идентификаторами не найдены:\n{unknown}\n" }, Run.Answer(find.PerformClick));
            Assert.Equal(new[] { 20, 42 }, Run.Selected());

            text.Text = "\n\n";
            Assert.Equal(new[] { "Введите уникальный идентификатор объекта для его поиска" }, Run.Answer(find.PerformClick));

            text.Text = $"{Run.Object(10).UniqueIdS}\nне-идентификатор";
            // A line that cannot be parsed gives a single message, and nothing is selected: the
            // selection keeps 20 and 42 even though object 10's id is valid.
            Assert.Single(Run.Answer(find.PerformClick));
            Assert.Equal(new[] { 20, 42 }, Run.Selected());

            // Copy with nothing selected in the text copies nothing.
            text.Select(0, 0);
            text.ContextMenuStrip.Items[0].PerformClick();
            form.Close();
        }
    }
}
