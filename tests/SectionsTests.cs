/*
 * Tests duct section selection by air speed. Some tests go through the panel action, its system
 * grid and its parameter form. Others call CircleSectionSelector, RectSectionSelector and
 * DuctStyleManager directly. The sample's ducts are 60 to 65. Airflows are either summed first by
 * the summing action or written straight into duct 60. The expected speeds follow airflow / 3600 /
 * area, with sizes in millimetres turned into metres.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Renga;
using Renga.StandIn;
using Xunit;
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;
using TalbeTra.Modules.SectionsSelection.SectionSelector;
using Properties = TalbeTra.Modules.ConsumptionsSumming.Properties;

namespace TalbeTra.Tests
{
    public class SectionsTests
    {
        /// <summary>
        /// Writes the airflow of duct 60 directly, so the selector tests do not depend on the
        /// summing action.
        /// </summary>
        private static Renga.IModelObject DuctWithAirflow(double airflow)
        {
            Run.Open("sample.json");
            Run.Property(60, Properties.Consumption.Guid).SetDoubleValue(airflow);
            return Run.Object(60);
        }

        private const string Select = "Подбор сечений по скорости";

        /// <summary>
        /// Fills the parameter form by control name. A positive maxDiameter picks round sections;
        /// otherwise rectangular sections are used. A null limit clears its checkbox. button1
        /// submits the form.
        /// </summary>
        private static Action<Form> Parameters(string minSpeed, string maxSpeed, int maxDiameter = 0, string maxHeight = null, string maxWidth = null, bool updateFittings = false) => form =>
        {
            T Control<T>(string name) where T : Control => Run.Controls<T>(form).Single(c => c.Name == name);
            Control<RadioButton>(maxDiameter > 0 ? "circleRadioButton" : "rectRadioButton").Checked = true;
            if (maxDiameter > 0)
                Control<ComboBox>("maxDiameterComboBox").SelectedItem = maxDiameter;
            Control<CheckBox>("rectCheckBoxHeight").Checked = maxHeight != null;
            Control<TextBox>("rectTextBoxHeight").Text = maxHeight;
            Control<CheckBox>("rectCheckBoxWidth").Checked = maxWidth != null;
            Control<TextBox>("rectTextBoxWidth").Text = maxWidth;
            Control<TextBox>("minSpeedTextBox").Text = minSpeed;
            Control<TextBox>("maxSpeedTextBox").Text = maxSpeed;
            Control<CheckBox>("fittingsUpdatingCheckBox").Checked = updateFittings;
            Control<Button>("button1").PerformClick();
        };

        private static int Style(int duct) => Run.Object(duct).GetParameters().Get(Renga.Parameters.DuctStyleId).GetIntValue();

        private static void OpenSummedSample()
        {
            Run.Open("sample.json");
            // Sums airflows on system row 0 so that the ducts have airflows to size.
            Run.Click("Суммирование расходов", Run.ChooseSystems(0));
        }

        [Fact]
        public void RoundSectionsFitTheSpeedNeverGrowAlongThePathAndTheFittingsFollow()
        {
            OpenSummedSample();
            // Two dialogs open in turn, the system grid and then the parameter form, and each gets
            // its own handler.
            Assert.Equal(new[] { "Подбор сечений выполнен успешно" }, Run.Click(Select, Run.ChooseSystems(0), Parameters("2", "6", 630, updateFittings: true)));

            // Ducts 60 to 64 end with style 2 and duct 65 with style 3.
            Assert.Equal(new[] { 2, 2, 2, 2, 2, 3 }, new[] { 60, 61, 62, 63, 64, 65 }.Select(Style));
            // For D200, 500 / 3600 / (π/4 × 0.04) ≈ 4.42 m/s, which lies between 2 and 6.
            Assert.Equal(500 / 3600.0 / (Math.PI / 4 * 0.2 * 0.2), Run.Property(60, Properties.Speed.Guid).GetDoubleValue(), 9);
            // With fitting updates on, tee 50 takes the style that matches its new D200, D200 and
            // D160 ducts.
            Assert.Equal("АЕ. Тройник D200-D200-D160", Host.Project.DuctFittingStyles.GetById(Run.Object(50).GetParameters().Get(Renga.Parameters.DuctFittingStyleId).GetIntValue()).Name);
            var list = System.Windows.Forms.Application.OpenForms.OfType<TalbeTra.Modules.DuctFittingsUpdating.ManualUpdateForm>().Single();
            // A modeless ManualUpdateForm stays open, and column 2 of its grid lists 53 and 30.
            Assert.Equal(new object[] { 53, 30 }, Run.Controls<DataGridView>(list).Single().Rows.Cast<DataGridViewRow>().Select(r => r.Cells[2].Value));
        }

        [Fact]
        public void RectangularSizesWithoutStylesStopTheRunUntilTheStylesAreMade()
        {
            OpenSummedSample();
            // A height limit of 200 with rectangular sections gives a single message.
            var message = Run.Click(Select, Run.ChooseSystems(0), Parameters("2", "6", maxHeight: "200")).Single();

            const string header = "Выполнение алгоритма приостановлено.\nИз-за технических ограничений создайте вручную стили воздуховода с размерами:\n";
            Assert.StartsWith(header, message);
            // After the stopped run the ducts read styles 1, 1, 1, 2, 2 and 3.
            Assert.Equal(new[] { 1, 1, 1, 2, 2, 3 }, new[] { 60, 61, 62, 63, 64, 65 }.Select(Style));

            // Each line after the header is "width x height", for example "250x200", and is parsed
            // into two numbers.
            var sizes = message.Substring(header.Length).Split('\n').Select(size => size.Split('x').Select(double.Parse).ToArray()).ToList();
            Assert.All(sizes, size => Assert.True(size[1] <= 200));
            foreach (var size in sizes)
            {
                // New styles take the next ids after the existing count, with width and height
                // from the message.
                var style = Host.Project.DuctStyles.Add(Host.Project.DuctStyles.Count + 1, Guid.NewGuid(), $"{size[0]}x{size[1]}", 0);
                ((Parameter)style.Get(Renga.Parameters.DuctWidth)).SetDoubleValue(size[0]);
                ((Parameter)style.Get(Renga.Parameters.DuctHeight)).SetDoubleValue(size[1]);
            }
            Assert.Equal(new[] { "Подбор сечений выполнен успешно" }, Run.Click(Select, Run.ChooseSystems(0), Parameters("2", "6", maxHeight: "200")));
            // Every duct now uses one of the styles added above, whose ids are greater than 4.
            Assert.All(new[] { 60, 61, 62, 63, 64, 65 }, duct => Assert.True(Style(duct) > 4));
        }

        [Fact]
        public void ANetworkWithoutAirflowsIsNamedInTheWarning()
        {
            Run.Open("networks.json");
            Run.Select(270);
            // Duct 270 is selected, so no system grid opens. Only the parameter form is answered,
            // and network В1 is named.
            Assert.Equal(new[] { "Подбор сечений НЕ выполнен для систем:\n• В1\n" }, Run.Click(Select, Parameters("2", "6", 630)));
        }

        [Fact]
        public void WrongParametersAreReportedAndTheDialogStaysOpen()
        {
            Run.Open("sample.json");
            Run.Select(60);
            var messages = Run.Click(Select, form =>
            {
                // A minimum speed that is not a number is rejected, and the form stays open.
                Parameters("abc", "6", 630)(form);
                Assert.True(form.Visible);
                // A width limit of 75 is rejected with a message that ends with the 100 minimum.
                Parameters("2", "6", maxWidth: "75")(form);
                Assert.True(form.Visible);
                form.DialogResult = DialogResult.Cancel;
            });
            Assert.Equal(2, messages.Count);
            Assert.All(messages, m => Assert.StartsWith("Неверно введены параметры:\n", m));
            Assert.EndsWith("должны быть >= 100", messages[1]);
        }

        [Fact]
        public void ACircleKeepsThePreviousDiameterWhileItsSpeedFitsElseTakesTheSmallestLimit()
        {
            var duct = DuctWithAirflow(500);
            // Airflow 500: D160 gives about 6.91 m/s, D200 about 4.42, D250 about 2.83 and D315
            // about 1.78.
            var selector = new CircleSectionSelector(new Renga.Application(), 6, 4, 630);
            double Diameter(IDimension previous) => ((CircleDimension)selector.Select(duct, previous).Item1).Diameter;

            Assert.Equal(200, Diameter(null));
            Assert.Equal(200, Diameter(new CircleDimension(200)));
            Assert.Equal(250, Diameter(new CircleDimension(315)));
            Assert.Equal(250, Diameter(new CircleDimension(160)));
            // With a diameter limit of 160, D160 is returned even though its speed of about 6.91
            // is above 6.
            Assert.Equal(160, ((CircleDimension)new CircleSectionSelector(new Renga.Application(), 6, 4, 160).Select(duct, null).Item1).Diameter);
        }

        [Fact]
        public void ARectangleStaysWithinTheLimitsAndThePreviousSection()
        {
            var duct = DuctWithAirflow(800);
            (double, double) Size(double maxHeight, double maxWidth, IDimension previous = null)
            {
                // The selector gets 6 and 14/3 ≈ 4.67 as speeds, followed by the height and width
                // limits.
                var (dimension, _) = new RectSectionSelector(new Renga.Application(), 6, 14 / 3.0, maxHeight, maxWidth).Select(duct, previous);
                return (((RectDimension)dimension).Height, ((RectDimension)dimension).Width);
            }

            // 150 × 250 mm is 0.0375 m², and 800 / 3600 / 0.0375 ≈ 5.93 m/s.
            Assert.Equal((150.0, 250.0), Size(2000, 2000));
            // A height limit of 100 widens the section to 500: 0.05 m² gives about 4.44 m/s.
            Assert.Equal((100.0, 500.0), Size(100, 2000));
            Assert.Equal((250.0, 200.0), Size(2000, 200));
            // With both limits tight, 100 × 200 is returned, even though 0.02 m² gives about 11.1
            // m/s.
            Assert.Equal((100.0, 200.0), Size(100, 200));
            Assert.Equal((100.0, 250.0), Size(100, 250));
            // Previous section 200 × 400: the result 200 × 250 keeps the previous height and a
            // width within it.
            Assert.Equal((200.0, 250.0), Size(2000, 2000, new RectDimension(200, 400)));

            // An off-grid section chosen again for another airflow gets that airflow's speed.
            var selector = new RectSectionSelector(new Renga.Application(), 6, 14 / 3.0, 100, 2000);
            selector.Select(duct, null);
            Run.Property(60, Properties.Consumption.Guid).SetDoubleValue(850);
            var (section, speed) = selector.Select(duct, null);
            Assert.Equal(500, ((RectDimension)section).Width);
            // The area is 100 × 500 mm, 0.05 m², so 850 / 3600 / 0.05 ≈ 4.72 m/s.
            Assert.Equal(850 / 3600.0 / 0.05, speed, 9);
        }

        [Fact]
        public void TheStyleManagerReusesASectionMakesAMissingCircleAndLeavesRectanglesToTheUser()
        {
            Run.Open("sample.json");
            IApplication app = new Renga.Application();
            // The manager takes the application by reference.
            var manager = new DuctStyleManager(ref app);

            // D200 already exists in the sample as style 2.
            Assert.Equal(2, manager.GetOrCreateStyleEntity(new DuctStyle(new CircleDimension(200), -1), 1).Id);
            var created = (IParameterContainer)manager.GetOrCreateStyleEntity(new DuctStyle(new CircleDimension(125), -1), 1);
            Assert.Equal("АЕ. Воздуховод D125", ((IEntity)created).Name);
            // The created D125 style has material id 1, the same value as the second argument.
            Assert.Equal((125.0, 1), (created.Get(Renga.Parameters.NominalDuctDiameter).GetDoubleValue(), created.Get(Renga.Parameters.MaterialId).GetIntValue()));
            // A round style has no height value.
            Assert.False(created.Get(Renga.Parameters.DuctHeight).HasValue);
            // A missing rectangular size is not created; the manager returns null.
            Assert.Null(manager.GetOrCreateStyleEntity(new DuctStyle(new RectDimension(100, 500), -1), 4));
        }
    }
}
