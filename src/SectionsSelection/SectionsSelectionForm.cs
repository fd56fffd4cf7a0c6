using System.Collections.Generic;
using System.Windows.Forms;
using Renga;
using TalbeTra.Modules.ConsumptionsSumming;
using TalbeTra.Modules.DuctFittingsUpdating;

namespace TalbeTra.Modules.SectionsSelection
{
    /// <summary>
    /// The system grid of FittingsUpdatingForm, with the section selection title and text. Its OK
    /// also asks for the selection parameters, and the form closes with OK only when they are given.
    /// </summary>
    public class SectionsSelectionForm : FittingsUpdatingForm
    {
        public ParametersForm ParametersForm { get; } = new ParametersForm();

        public SectionsSelectionForm(List<(HashSet<int>, HashSet<int>)> objectsOnConnectedRoutesAndConnectedRoutes, List<SystemDescription> systemDescriptions, IApplication app)
            : base(objectsOnConnectedRoutesAndConnectedRoutes, systemDescriptions, app)
        {
            Text = Utils.CompanyName + ". Подбор сечений по скорости";
            richTextBox1.Text = "Подбор сечений идёт от конца системы без расхода по рассчитанным расходам воздуховодов\n\nВыберите систему(-ы), в которой(-ых) нужно подобрать сечения:";
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK && ParametersForm.ShowDialog() != DialogResult.OK)
                DialogResult = DialogResult.Cancel;
            base.OnFormClosing(e);
        }
    }
}
