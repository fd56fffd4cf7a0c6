/*
 * Lists the windows whose facing is ambiguous, each with a drop-down of the eight directions, and
 * writes the chosen values only when the dialog closes with OK. Each row holds the window name,
 * its unique id, a hidden id column and the added orientation column. OnFormClosed reads each
 * row's choice and writes it with ObjectsOrientationSetter.SetOrientation, all inside one project
 * operation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Renga;

namespace TalbeTra.Modules.HeatInflows
{
    /// <summary>
    /// The windows whose lines face different directions, each with a choice of direction. OK
    /// writes the chosen directions, a row left without one keeps its window's; Cancel writes nothing.
    /// </summary>
    public class SetWindowOrientationForm : ObjectsTableForm
    {
        private readonly IApplication m_app;

        public SetWindowOrientationForm(IApplication app, List<IModelObject> windows)
            : base("Ориентация окон", "Окна с несколькими сторонами света: выберите ориентацию каждого окна",
                  new[] { "Окно", "Уникальный идентификатор", "Идентификатор" }, 2, app.Selection)
        {
            m_app = app;
            var orientationColumn = new DataGridViewComboBoxColumn { HeaderText = "Ориентация" };
            // Skipping the first item leaves out the no-orientation text, so it cannot be chosen
            // here.
            orientationColumn.Items.AddRange(Properties.CardinalPointsOrientation.EnumerationItems.Skip(1).ToArray());
            Grid.Columns.Add(orientationColumn);
            // Column 2 holds the object id that the base was told to use, and it is kept but
            // hidden.
            Grid.Columns[2].Visible = false;
            foreach (var window in windows)
                Grid.Rows.Add(window.Name, window.UniqueIdS, window.Id);

            // Cancel is given the OK button's size so that the two buttons match.
            var cancelButton = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Size = OkButton.Size };
            ButtonsPanel.Controls.Add(cancelButton);
            CancelButton = cancelButton;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                // EndEdit commits a combo box that is still being edited, so a choice made just
                // before pressing OK is kept.
                Grid.EndEdit();
                var objects = m_app.getCurrentModel().GetObjects();
                var operation = m_app.Project.CreateOperation();
                operation.Start();
                // Cell 3 is the orientation column. An untouched cell is not a string and fails
                // the pattern, so its window's stored value stays.
                foreach (DataGridViewRow row in Grid.Rows)
                    if (row.Cells[3].Value is string orientation && orientation != "")
                        ObjectsOrientationSetter.SetOrientation(objects.GetById(RowObjectId(row)), orientation);
                operation.Apply();
            }
            // The base close handling runs after the writes, whichever way the dialog closed.
            base.OnFormClosed(e);
        }
    }
}
