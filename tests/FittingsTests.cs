/*
 * Exercises the command that updates duct fittings, dampers and equipment after ducts change size,
 * run on fittings.json with systems chosen in a dialog. The checks read the resulting styles back
 * from the project. They also read the ManualUpdateForm, which stays open and lists the objects
 * the command could not update itself. A separate test parses the size parameters of each fitting
 * category straight from the styles.
 */
using System.Linq;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using Renga;
using Renga.StandIn;
using Xunit;
using TalbeTra.Modules.DuctFittingsUpdating;
using TalbeTra.Modules.DuctFittingsUpdating.DimensionParams;

namespace TalbeTra.Tests
{
    public class FittingsTests
    {
        private const string Update = "Обновление фасонных изделий";

        /// <summary>
        /// Finds a fitting's current style: reads the style id parameter of the object and looks
        /// that id up among the project's duct fitting styles.
        /// </summary>
        private static IEntity FittingStyle(int fitting) =>
            Host.Project.DuctFittingStyles.GetById(Run.Object(fitting).GetParameters().Get(Parameters.DuctFittingStyleId).GetIntValue());

        private static string Parameter(IEntity style, string name) => Utils.GetParameterByName((IParameterContainer)style, name).GetStringValue();

        [Fact]
        public void FittingsDampersAndEquipmentFollowTheirResizedDucts()
        {
            Run.Open("fittings.json");
            // No message is returned here, while the manual-update list is left open. When nothing
            // is left to report, the command returns a success message instead.
            Assert.Empty(Run.Click(Update, Run.ChooseSystems(0, 1)));

            Assert.Equal("АЕ. Муфта D250", FittingStyle(501).Name);
            Assert.Equal("АЕ. Тройник D250-D250-300x200", FittingStyle(502).Name);
            var elbow = FittingStyle(504);
            Assert.Equal("АЕ. Отвод D250-D250", elbow.Name);
            Assert.Equal(("90", "Сегментированный", "3"), (Parameter(elbow, "dimensions.elbow_angle"), Parameter(elbow, "dimensions.elbow_type"), Parameter(elbow, "dimensions.segment_number")));
            Assert.Equal("АЕ. Заглушка D160", FittingStyle(506).Name);
            Assert.Equal("Переход D200-D160", FittingStyle(505).Name);
            Assert.Equal(2, Run.Object(503).GetParameters().Get(Parameters.DuctAccessoryStyleId).GetIntValue());
            Assert.Equal("АЕ. Отвод 200x400-200x400", FittingStyle(701).Name);

            // The form is not closed by the command. Each grid row reads "name: action".
            var list = Application.OpenForms.OfType<ManualUpdateForm>().Single();
            var grid = Run.Controls<DataGridView>(list).Single();
            Assert.Equal(new[] { "Отвод: Добавьте переход", "Переход: Обновите элемент вручную", "Вентилятор: Обновите элемент вручную" },
                grid.Rows.Cast<DataGridViewRow>().Select(r => $"{r.Cells[0].Value}: {r.Cells[1].Value}"));
            // Selecting a row in the list selects the listed object in the model: row 1 is the
            // reducer, 505.
            grid.Rows[1].Selected = true;
            Assert.Equal(new[] { 505 }, Run.Selected());
        }

        [Fact]
        public void AStyleOfTheSameSizesIsReusedAndNothingToReportClosesTheList()
        {
            Run.Open("fittings.json");
            Run.Click(Update, Run.ChooseSystems(0));
            // The style count is taken after the first update. Running system 0 again later must
            // add exactly one more style than this.
            var styles = Host.Project.DuctFittingStyles.Count;
            Assert.Single(Application.OpenForms.OfType<ManualUpdateForm>());

            // An update of system 1 alone has nothing to report, so it gives the success message
            // and closes the open list.
            Assert.Equal(new[] { "Обновление фасонных изделий выполнено успешно" }, Run.Click(Update, Run.ChooseSystems(1)));
            Assert.Empty(Application.OpenForms.OfType<ManualUpdateForm>());
            Run.Click(Update, Run.ChooseSystems(0));
            Assert.Equal(styles + 1, Host.Project.DuctFittingStyles.Count);
        }

        [Fact]
        public void FittingsWithAnOpenPortAreListedForAManualUpdate()
        {
            Run.Open("fittings.json");
            // In system 2 the fittings with an open port are marked as not updated. Fitting 521
            // keeps style 1.
            Assert.Empty(Run.Click(Update, Run.ChooseSystems(2)));

            var grid = Run.Controls<DataGridView>(Application.OpenForms.OfType<ManualUpdateForm>().Single()).Single();
            Assert.Equal(new[] { "Крестовина П3", "Отвод П3", "Тройник П3" },
                grid.Rows.Cast<DataGridViewRow>().Where(r => (string)r.Cells[1].Value == "Не удалось обновить элемент").Select(r => (string)r.Cells[0].Value).OrderBy(n => n));
            Assert.Equal(1, FittingStyle(521).Id);
        }

        [Fact]
        public void NoSystemChosenGivesTheWarning()
        {
            Run.Open("fittings.json");
            var styles = Host.Project.DuctFittingStyles.Count;
            // OK pressed at once: the grid's own first selections choose nothing, in the model or the list.
            Assert.Equal(new[] { "Обновление фасонных изделий НЕ выполнено: В текущем выборе нет объектов вентиляционной системы" },
                Run.Click(Update, form =>
                {
                    // The system dialog opens with nothing selected in the model. It is accepted
                    // at once with the button it names as AcceptButton.
                    Assert.Empty(Run.Selected());
                    ((Button)form.AcceptButton).PerformClick();
                }));
            // The warning path creates no fitting style.
            Assert.Equal(styles, Host.Project.DuctFittingStyles.Count);
            Assert.Equal(new[] { "Обновление фасонных изделий НЕ выполнено: В текущем выборе нет объектов вентиляционной системы" },
                Run.Click(Update, Run.ChooseSystems()));
        }

        [Fact]
        public void EachCategoryReadsItsOwnSizeParameters()
        {
            Run.Open("fittings.json");
            // Parses the size parameters of a fitting style with the id given, read as the
            // category given.
            IDimensionParams Fitting(int style, Utils.DuctFittingCategory category) =>
                IDimensionParams.Parse((IParameterContainer)Host.Project.DuctFittingStyles.GetById(style), category);

            var elbow = Assert.IsType<ElbowDimensionParams>(Fitting(1, Utils.DuctFittingCategory.Elbow));
            Assert.Equal((200.0, 90.0), (elbow.Port2DiameterParam.Item2, elbow.AngleParam.Item2));
            var tee = Assert.IsType<TeeDimensionParams>(Fitting(2, Utils.DuctFittingCategory.Tee));
            Assert.Equal(("Круг", 200.0), (tee.BranchShapeParam.Item2, tee.BranchDiameterParam.Item2));
            // A tee is expected to carry 13 parameter Guids, against 4 for the control damper
            // below.
            Assert.Equal(13, tee.AllGuids().Count);
            var reducer = Assert.IsType<ReducerDimensionParams>(Fitting(3, Utils.DuctFittingCategory.Reducer));
            Assert.Equal((200.0, 160.0, default(System.Guid)), (reducer.Port1DiameterParam.Item2, reducer.Port2DiameterParam.Item2, reducer.AngleParam.Item1));
            Assert.Equal(200.0, Assert.IsType<CapDimensionParams>(Fitting(4, Utils.DuctFittingCategory.Cap)).DiameterParam.Item2);
            // DiameterParam.value is the same tuple element that the other checks read as Item2.
            Assert.Equal(200.0, Assert.IsType<CouplingDimensionParams>(Fitting(5, Utils.DuctFittingCategory.Coupling)).DiameterParam.value);
            var damper = IDimensionParams.Parse((IParameterContainer)Host.Project.DuctAccessoryStyles.GetById(2), Utils.DuctAccessoryCategory.ControlDamper);
            Assert.Equal(250.0, Assert.IsType<ControlDamperDimensionParams>(damper).DiameterParam.Item2);
            Assert.Equal(4, damper.AllGuids().Count);
        }
    }
}
