/*
 * Tests airflow summing over the duct networks of networks.json. With nothing selected, a grid
 * asks which system to sum. With a selection, each network in it is summed, and networks whose
 * ends have no airflow are named in a warning. Airflow and HasAirflow read the Consumption
 * property that the summing writes. Speeds are written alongside, as airflow / 3600 / section
 * area.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using TalbeTra.Modules.ConsumptionsSumming;

namespace TalbeTra.Tests
{
    public class SummingTests
    {
        private const string Sum = "Суммирование расходов";

        private static double Airflow(int duct) => Run.Property(duct, Properties.Consumption.Guid).GetDoubleValue();
        private static bool HasAirflow(int duct) => Run.Property(duct, Properties.Consumption.Guid).HasValue();

        [Fact]
        public void TheChosenNetworkGetsItsAirflowsSummedUpAndItsSpeeds()
        {
            Run.Open("networks.json");
            // With nothing selected, the action opens a system grid first.
            var messages = Run.Click(Sum, form =>
            {
                var grid = Run.Controls<DataGridView>(form).Single();
                // Column 1 lists the systems in order, and the В1 row's column 2 has a red
                // background.
                Assert.Equal(new[] { "П2", "В1", "П3", "П4" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value));
                Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0), grid.Rows[1].Cells[2].Style.BackColor);
                Run.ChooseSystems(0)(form);
            });

            Assert.Equal(new[] { "Суммирование расходов выполнено успешно" }, messages);
            // Duct 220 carries 500, which is the 400 on 221 plus the 100 on 222.
            Assert.Equal(new double[] { 500, 400, 100 }, new[] { 220, 221, 222 }.Select(Airflow));
            // D250: 500 / 3600 / (π/4 × 0.0625) ≈ 2.83 m/s.
            Assert.Equal(500 / 3600.0 / (Math.PI / 4 * 0.25 * 0.25), Run.Property(220, Properties.Speed.Guid).GetDoubleValue(), 9);
            // 400 × 200 mm: 100 / 3600 / 0.08 ≈ 0.347 m/s.
            Assert.Equal(100 / 3600.0 / (0.4 * 0.2), Run.Property(222, Properties.Speed.Guid).GetDoubleValue(), 9);
            // Duct 270 belongs to В1, which was not chosen, so it gets no airflow.
            Assert.False(HasAirflow(270));

            // П4 branches off a chamber on its main route, and its fan also feeds a heating pipe.
            Assert.Equal(new[] { "Суммирование расходов выполнено успешно" }, Run.Click(Sum, Run.ChooseSystems(3)));
            // Row 3 is П4: 500 on duct 420 splits into 300 and 200.
            Assert.Equal(new double[] { 500, 300, 200 }, new[] { 420, 421, 422 }.Select(Airflow));
        }

        [Fact]
        public void ANetworkWithTwoEndsWithoutAirflowIsNamedAndTheOtherSelectedOneIsSummed()
        {
            Run.Open("networks.json");
            Run.Select(221, 270);
            // Only В1, the network of duct 270, is named; the network of duct 221 is summed as
            // well.
            Assert.Equal(new[] { "Суммирование расходов НЕ выполнено для систем:\n• В1\n" }, Run.Click(Sum));
            Assert.Equal(500, Airflow(220));
            Assert.False(HasAirflow(270));
        }

        [Fact]
        public void ASelectionOutsideAnyNetworkWritesNothing()
        {
            Run.Open("networks.json");
            Run.Select(2);
            // Object 2 is in no network, so nothing is written.
            Assert.Equal(new[] { "Суммирование расходов НЕ выполнено: В текущем выборе нет объектов вентиляционной системы" }, Run.Click(Sum));
            Assert.False(HasAirflow(220));
        }

        [Fact]
        public void AirflowThroughALoopIsCountedOnce()
        {
            Run.Open("networks.json");
            Run.Select(283);
            Assert.Equal(new[] { "Суммирование расходов выполнено успешно" }, Run.Click(Sum));
            Assert.Equal(100, Airflow(290));
            // The 100 entering the loop is split between ducts 291 and 292 and not counted twice.
            Assert.Equal(100, Airflow(291) + Airflow(292));
        }
    }
}
