/*
 * Reuses FittingsUpdatingForm's system-choice grid for consumption summing. Only the window title
 * and the instruction text above the grid differ.
 */
using System.Collections.Generic;
using Renga;
using TalbeTra.Modules.DuctFittingsUpdating;

namespace TalbeTra.Modules.ConsumptionsSumming
{
    /// <summary>
    /// The system grid of FittingsUpdatingForm, with the summing title and text.
    /// </summary>
    public class ConsumptionsSummingForm : FittingsUpdatingForm
    {
        public ConsumptionsSummingForm(List<(HashSet<int>, HashSet<int>)> objectsOnConnectedRoutesAndConnectedRoutes, List<SystemDescription> systemDescriptions, IApplication app)
            : base(objectsOnConnectedRoutesAndConnectedRoutes, systemDescriptions, app)
        {
            Text = Utils.CompanyName + ". Суммирование расходов";
            // The text tells the user the summing runs from air terminals with a filled
            // consumption towards the single system end that has none.
            richTextBox1.Text = "Суммирование расходов идёт от воздухораспределителей с заполненным расходом к единственному концу системы без расхода\n\nВыберите систему(-ы), в которой(-ых) нужно просуммировать расходы:";
        }
    }
}
