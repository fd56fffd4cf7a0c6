/*
 * Tests the heat-inflow actions on heat.json, whose room is object 10 and whose windows are 20 to
 * 25. The compass sets a north angle in the 3D view. The orientation action writes a cardinal
 * direction into each window and asks about corner windows in a grid. The export action writes
 * rooms and their windows to a JSON file. SetNorth runs before each orientation check because the
 * expected directions depend on the north angle.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Renga.StandIn;
using Xunit;
using TalbeTra.Modules.HeatInflows;
using TalbeTra.Modules.HeatInflows.Compass;

namespace TalbeTra.Tests
{
    public class HeatInflowsTests
    {
        /// <summary>
        /// Panel button captions, as found by Run.Click.
        /// </summary>
        private const string Compass = "Теплопритоки. Компас";
        private const string Orientation = "Теплопритоки. Назначить ориентацию окнам";

        /// <summary>
        /// The compass only works in the 3D view, so that view is made active before the dialog is
        /// opened.
        /// </summary>
        private static void SetNorth(string angle)
        {
            Host.ActiveView = Host.View3D;
            Run.Click(Compass, form =>
            {
                Run.Controls<TextBox>(form).Single().Text = angle;
                // Validation parses the typed angle before OK is pressed.
                form.ValidateChildren();
                Run.Controls<Button>(form).Single(b => b.Text == "OK").PerformClick();
            });
        }

        /// <summary>
        /// Joins each window's orientation value with spaces, for example "С В Ю З".
        /// </summary>
        private static string Orientations(params int[] windows) =>
            string.Join(" ", windows.Select(id => Run.Property(id, Properties.CardinalPointsOrientation.Guid).GetEnumerationValue()));

        [Fact]
        public void TheCompassLooksFromAboveWhileOpenAndKeepsTheAngleForTheNextOpening()
        {
            Run.Open("heat.json");
            var camera = Host.View3D.Camera;
            var before = camera.Position;
            SetNorth("30");
            // Once the dialog closes, the camera is back where it was before the compass opened.
            Assert.Equal(before, camera.Position);

            Run.Click(Compass, form =>
            {
                // While the dialog is open, the camera sits at height 50000 and its up vector has
                // Y = -1.
                Assert.Equal((50000f, -1f), (camera.Position.Z, camera.UpVector.Y));
                // The angle set on the previous opening is shown again, compared to 6 decimal
                // places.
                Assert.Equal(30.0, double.Parse(Run.Controls<TextBox>(form).Single().Text), 6);
                // The "СВ" button sets 45 degrees, which the next opening shows.
                Run.Controls<Button>(form).Single(b => b.Text == "СВ").PerformClick();
                Run.Controls<Button>(form).Single(b => b.Text == "OK").PerformClick();
            });
            Run.Click(Compass, form =>
            {
                Assert.Equal(45.0, double.Parse(Run.Controls<TextBox>(form).Single().Text), 6);
                form.Close();
            });

            Host.ActiveView = Host.PlanView;
            // In the plan view no dialog opens; the only output is this message.
            Assert.Equal(new[] { "Установка компаса возможна только в 3д-виде" }, Run.Click(Compass));
            Host.ActiveView = Host.View3D;
        }

        [Fact]
        public void EachWindowGetsTheDirectionItsOutsideFacesAndACornerWindowIsAsked()
        {
            Run.Open("heat.json");
            SetNorth("0");
            // With north at 0, only window 24 needs a choice, so the grid has a single corner row.
            var messages = Run.Click(Orientation, form =>
            {
                var grid = Run.Controls<DataGridView>(form).Single();
                Assert.Equal(new object[] { "Угловое" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
                // Column 3 holds the direction chosen for the corner window.
                grid.Rows[0].Cells[3].Value = "СВ";
                ((Button)form.AcceptButton).PerformClick();
            });
            Assert.Empty(messages);
            // Windows 20 to 23 and 25 get their directions automatically, and 24 gets the "СВ"
            // chosen in the grid.
            Assert.Equal("С В Ю З СВ Ю", Orientations(20, 21, 22, 23, 24, 25));
            Run.Click(Orientation, form =>
            {
                // The drop-down opened and left without a choice keeps the window's direction.
                var grid = Run.Controls<DataGridView>(form).Single();
                grid.CurrentCell = grid.Rows[0].Cells[3];
                grid.BeginEdit(false);
                ((Button)form.AcceptButton).PerformClick();
            });
            Assert.Equal("СВ", Orientations(24));

            SetNorth("90");
            Run.Select(21, 4);
            Assert.Equal(new[] { "Ориентация окон успешно назначена" }, Run.Click(Orientation));
            // Only window 21 changes, from В to С under the 90-degree north. Windows 20 and 22
            // were not selected and keep their values. No corner dialog opens because window 24 is
            // not selected.
            Assert.Equal("С С Ю", Orientations(20, 21, 22));

            Run.Select(4);
            // A selection with no window in it is refused.
            Assert.Equal(new[] { "Среди выделенных объектов должно быть хотя бы одно Окно." }, Run.Click(Orientation));
            // networks.json has no windows at all.
            Run.Open("networks.json");
            Assert.Equal(new[] { "Для назначения ориентации в модели должно быть хотя бы одно Окно." }, Run.Click(Orientation));
        }

        [Fact]
        public void CancelOfTheCornerWindowFormWritesNothing()
        {
            Run.Open("heat.json");
            SetNorth("0");
            Run.Click(Orientation, form =>
            {
                Run.Controls<DataGridView>(form).Single().Rows[0].Cells[3].Value = "В";
                // Cancelling the corner form leaves window 24 with the property's none value.
                form.DialogResult = DialogResult.Cancel;
            });
            Assert.Equal(Properties.NoneOrientation, Orientations(24));
        }

        /// <summary>
        /// Export() with no ids selects nothing. The path is unique per call, and the file dialog
        /// handler types it in. Returns the parsed file.
        /// </summary>
        private static JObject Export(params int[] selection)
        {
            Run.Select(selection);
            var path = Run.TempFile("heat.json");
            Assert.Equal(new[] { $"Данные успешно экспортированы в файл\n{path}" }, Run.Click("Теплопритоки. Экспорт в Климатсофт", Run.FileDialog(path)));
            return JObject.Parse(File.ReadAllText(path));
        }

        [Fact]
        public void ExportWritesEachRoomWithItsWindowsOnce()
        {
            Run.Open("heat.json");
            var file = Export();

            // heat.json exports exactly one room, object 10.
            var room = ((JArray)file["RoomInfos"]).Single();
            Assert.Equal(Run.Object(10).UniqueIdS, (string)room["Guid"]);
            // The floor area is 5.8 × 3.8 = 22.04.
            Assert.Equal(5.8 * 3.8, (double)room["FloorArea"], 6);
            var windows = (JArray)room["global"]["FinishingLayers"];
            // Windows 20 to 24 are listed under global.FinishingLayers. Window 25 is not in any
            // room.
            Assert.Equal(new[] { 20, 21, 22, 23, 24 }.Select(id => Run.Object(id).UniqueIdS), windows.Select(w => (string)w["Guid"]));
            var north = windows[0];
            // Window 20's height, width, KPP and depth, as numbers.
            Assert.Equal((1200.0, 1000.0, 0.8, 200.0), ((double)north["Height"], (double)north["Width"], (double)north["KPP"], (double)north["Depth"]));
            Assert.Equal(("Ю", "Двойной"), ((string)north["Orientation"], (string)north["Type"]));
            // A single window style is written, with lining depth 60.
            Assert.Equal(60.0, (double)file["WindowStyles"].Single()["OpticalLiningDepth"]);
        }

        [Fact]
        public void ASelectedWindowInNoRoomIsReportedAndSelected()
        {
            Run.Open("heat.json");
            // Window 20 lies in a room and 25 does not. The export fails, and only 25 is left
            // selected.
            Run.Select(20, 25);
            Assert.Equal(new[] { "Ошибка экспорта: выделенные окна не могут быть экспортированы, так как не соотносятся к помещениям." },
                Run.Click("Теплопритоки. Экспорт в Климатсофт"));
            Assert.Equal(new[] { 25 }, Run.Selected());
        }

        [Fact]
        public void WindowsAreMatchedToManualAndAutomaticRoomOutlines()
        {
            Run.Open("sample.json");
            var rooms = (JArray)Export()["RoomInfos"];
            // Maps each exported window guid back to its object id, giving one "number: ids" line
            // per room of sample.json.
            Assert.Equal(new[] { "101: 20", "102: 21 22" },
                rooms.Select(r => $"{r["Number"]}: " + string.Join(" ", r["global"]["FinishingLayers"].Select(w => Host.Project.ModelImpl.GetByUniqueId(new Guid((string)w["Guid"])).Id))));
        }

        [Fact]
        public void AFacingIsRoundedToTheNearestOfTheEightDirections()
        {
            Direction Facing(double degrees, double north = 0)
            {
                // A line faces to its left: one running along (cos, -sin) of the angle faces at the angle.
                var radians = degrees * Math.PI / 180;
                // A 1000-long line from the origin, so the tests below turn on the angle alone.
                var end = new Renga.Point2D { X = Math.Cos(radians) * 1000, Y = -Math.Sin(radians) * 1000 };
                // The second argument is the north angle, which shifts every facing.
                return ObjectsOrientationSetter.GetDirection(new Line2D(new Renga.Point2D(), end, 0), north);
            }

            Assert.Equal(Direction.North, Facing(0));
            // The boundary lies between 22 and 23 degrees: the eight directions each cover 45
            // degrees centred on N, NE and so on.
            Assert.Equal(Direction.North, Facing(22));
            Assert.Equal(Direction.NorthEast, Facing(23));
            // 350 degrees is within 22.5 of 0, so it wraps round to North.
            Assert.Equal(Direction.North, Facing(350));
            Assert.Equal(Direction.SouthWest, Facing(225));
            // The north angle is subtracted: 0 − 90 = −90 gives West, and 0 − 45 gives NorthWest.
            Assert.Equal(Direction.West, Facing(0, 90));
            Assert.Equal(Direction.NorthWest, Facing(0, 45));
        }
    }
}
