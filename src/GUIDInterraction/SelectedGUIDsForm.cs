using System.Collections.Generic;
using Renga;

namespace TalbeTra.Modules.GUIDInterraction
{
    /// <summary>
    /// Lists the selected objects (№, name, unique id, id); choosing rows selects those objects.
    /// </summary>
    public class SelectedGUIDsForm : ObjectsTableForm
    {
        public SelectedGUIDsForm(string header, List<string[]> rows, ISelection selection)
            : base("«Уникальный идентификатор» выделенного объекта", header,
                  new[] { "№", "Имя", "Уникальный идентификатор", "Идентификатор" }, 3, selection)
        {
            Grid.Columns[2].AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            foreach (var row in rows)
                Grid.Rows.Add(row);
        }
    }
}
