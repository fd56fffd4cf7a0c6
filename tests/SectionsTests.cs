using System;
using System.Linq;
using System.Windows.Forms;
using Renga.StandIn;
using Xunit;
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;
using TalbeTra.Modules.SectionsSelection.SectionSelector;
using Properties = TalbeTra.Modules.ConsumptionsSumming.Properties;

namespace TalbeTra.Tests
{
    public class SectionsTests
    {
        private static Renga.IModelObject DuctWithAirflow(double airflow)
        {
            Run.Open("sample.json");
            Run.Property(60, Properties.Consumption.Guid).SetDoubleValue(airflow);
            return Run.Object(60);
        }

        [Fact]
        public void ARectangleTallerThanTheMaximumHeightGetsTheOtherSideFromTheArea()
        {
            var duct = DuctWithAirflow(800);
            var selector = new RectSectionSelector(new Renga.Application(), 6, 14 / 3.0, 100, 2000);
            var (dimension, speed) = selector.Select(duct, null);
            var rect = (RectDimension)dimension;
            Assert.Equal((100.0, 500.0), (rect.Height, rect.Width));
            Assert.Equal(800 / 3600.0 / 0.05, speed, 9);
        }
    }
}
