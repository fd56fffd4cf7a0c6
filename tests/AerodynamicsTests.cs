using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TalbeTra.Tests
{
    public class AerodynamicsTests
    {
        private const string Start = "Аэродинамика. Назначить начальную точку";
        private const string End = "Аэродинамика. Назначить конечную точку";
        private const string SelectRoute = "Аэродинамика. Выделить маршрут";

        /// <summary>
        /// Calling SetPoint with no ids selects nothing, which is how the zero-object check is
        /// reached. Single() also asserts that the click gave exactly one message.
        /// </summary>
        private static string SetPoint(string button, params int[] selection)
        {
            Run.Select(selection);
            return Run.Click(button).Single();
        }

        /// <summary>
        /// Resetting first keeps a point left over from an earlier call from taking part. The route
        /// click must give no message at all. The resulting selection is compared as an ordered
        /// array, so it has to come back in path order, from start to end.
        /// </summary>
        private static int[] Route(int start, int end)
        {
            Run.Click("Аэродинамика. Сбросить точки");
            SetPoint(Start, start);
            SetPoint(End, end);
            Assert.Empty(Run.Click(SelectRoute));
            return Run.Selected();
        }

        [Fact]
        public void PointsAreCheckedBeforeTheyAreSetAndResetClearsThem()
        {
            Run.Open("networks.json");
            // The checks are expected in this order: first the number of selected objects (0, then
            // 2), then whether the object can be a point at all (object 2), then the same object
            // used as both points (220), and then whether both points are on one route (270).
            Assert.Equal("Для назначения начальной точки выделите только один объект.\nОбъектов выделено: 0", SetPoint(Start));
            Assert.Equal("Для назначения конечной точки выделите только один объект.\nОбъектов выделено: 2", SetPoint(End, 200, 220));
            Assert.Equal("Выделенный объект не может быть назначен как начальная точка.", SetPoint(Start, 2));
            Assert.Equal("Начальная точка назначена.", SetPoint(Start, 220));
            Assert.Equal("Объект не может быть начальной и конечной точкой одновременно.", SetPoint(End, 220));
            Assert.Equal("Начальная и конечная точка должны принадлежать одной трассе.", SetPoint(End, 270));
            Assert.Equal("Конечная точка назначена.", SetPoint(End, 212));

            // After the reset, selecting the route reports an unassigned point instead of
            // selecting anything.
            Assert.Equal(new[] { "Точки сброшены." }, Run.Click("Аэродинамика. Сбросить точки"));
            Assert.Equal(new[] { "Одна из точек не назначена." }, Run.Click(SelectRoute));
        }

        [Fact]
        public void TheRouteIsSelectedInPathOrderThroughATeeAJointAndABranchOffAnObjectOnTheRoute()
        {
            Run.Open("sample.json");
            // The reverse route, from 41 to 30, passes through 11 objects and ends with the same
            // 60, 30 tail that the first route starts with, so the order follows the direction
            // from start to end.
            Assert.Equal(new[] { 30, 60, 50, 65, 42 }, Route(30, 42));
            Assert.Equal(new[] { 41, 64, 51, 63, 53, 62, 52, 61, 50, 60, 30 }, Route(41, 30));

            Run.Open("networks.json");
            Assert.Equal(new[] { 200, 220, 222, 212 }, Route(200, 212));
            Assert.Equal(new[] { 212, 222, 221, 211 }, Route(212, 211));
            // П4's branch starts at a chamber placed on its main route; its fan also feeds a heating pipe.
            Assert.Equal(new[] { 400, 420, 401, 422, 403 }, Route(400, 403));
        }

        /// <summary>
        /// The file dialog is answered with a temporary path, and the single message must name that
        /// path. The objects of the route are read back from the file's routeObjects array.
        /// </summary>
        private static JArray ExportRoute(int start, int end)
        {
            Route(start, end);
            var path = Run.TempFile("aerodynamics.json");
            Assert.Equal(new[] { $"Данные успешно экспортированы в файл\n{path}" }, Run.Click("Аэродинамика. Экспорт в Климатсофт", Run.FileDialog(path)));
            return (JArray)JObject.Parse(File.ReadAllText(path))["routeObjects"];
        }

        [Fact]
        public void ExportWritesEachObjectOfThePathWithSizesAndAirflows()
        {
            Run.Open("sample.json");
            // Airflows are summed for the first system before the export, which is where the
            // Consumption values of 500 and 300 asserted below come from.
            Run.Click("Суммирование расходов", Run.ChooseSystems(0));

            var objects = ExportRoute(30, 41);

            // Each entry of routeObjects has exactly one property that is not null, and its name
            // gives the object's kind. Single() fails if an entry has none or more than one.
            Assert.Equal(new[] { "mechanicalEquipment", "duct", "ductFitting", "duct", "ductAccessory", "duct", "ductFitting", "duct", "ductFitting", "duct" },
                objects.Select(o => ((JObject)o).Properties().Single(p => p.Value.Type != JTokenType.Null).Name));
            Assert.Equal(500, (double)objects[0]["mechanicalEquipment"]["Consumption"]);
            Assert.Equal("Вентилятор", (string)objects[0]["mechanicalEquipment"]["Category"]);
            var duct = objects[1]["duct"];
            Assert.Equal("Воздуховод D250", (string)duct["Style"]);
            Assert.Equal(250, (double)duct["StyleNominalDiameter"]);
            Assert.Equal(2.0, (double)duct["NominalLength"], 6);
            Assert.Equal("Оцинкованная сталь", (string)duct["StyleMaterial"]);
            Assert.Equal("Приточная вентиляция", (string)duct["SystemListCategory"]);
            Assert.Equal(500, (double)duct["Consumption"]);
            var tee = objects[2]["ductFitting"];
            Assert.Equal(500, (double)tee["Consumption"]);
            Assert.Equal(160, (double)tee["BranchNominalDiameter"]);
            Assert.Equal(300, (double)objects[4]["ductAccessory"]["Consumption"]);
            var reducer = objects[6]["ductFitting"];
            Assert.Equal(new double[] { 250, 200 }, new[] { (double)reducer["Port1NominalDiameter"], (double)reducer["Port2NominalDiameter"] });
            // The reducer is reached from its wide end on the way from 30 to 41, so the export
            // gives 1. An elbow gets null here instead of a port number.
            Assert.Equal(1, (int)reducer["ClosestToStartPointPortNumber"]);
            var elbow = objects[8]["ductFitting"];
            Assert.Equal(90, (double)elbow["DimensionsDeflectionAngle"]);
            Assert.Equal("Штампованный", (string)elbow["DimensionsDeflectionType"]);
            Assert.Equal(JTokenType.Null, elbow["ClosestToStartPointPortNumber"].Type);
        }

        [Fact]
        public void AReducerReachedFromItsNarrowEndGivesPortTwo()
        {
            Run.Open("sample.json");
            // On the reversed route the same reducer moves from index 6 of 10 objects to 10 − 1 −
            // 6 = 3, and it is now reached from its 200→160 narrow side, so the export gives 2.
            var objects = ExportRoute(41, 30);
            Assert.Equal(2, (int)objects[3]["ductFitting"]["ClosestToStartPointPortNumber"]);
        }
    }
}
