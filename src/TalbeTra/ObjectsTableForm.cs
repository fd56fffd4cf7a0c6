/*
 * Builds a base window listing model objects in a read-only grid, with a header label above and an
 * OK button below; the constructor makes only the columns, and rows are added through the
 * protected Grid. After the form is first shown, every change of the grid's selection maps the
 * selected cells back to their rows and sends those rows' object ids to the host selection. The
 * ids are read from the column index given to the constructor. A context menu copies the selected
 * cells to the clipboard, and a message is shown if the clipboard cannot be written.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Renga;

namespace TalbeTra
{
    /// <summary>
    /// Base of the plug-in's object lists: a header over a grid of objects, one row an object.
    /// Choosing rows selects those objects in the model; the chosen cells can be copied.
    /// </summary>
    public class ObjectsTableForm : Form
    {
        protected readonly DataGridView Grid = new DataGridView();
        protected readonly Button OkButton = FormStyle.OkButton();
        protected readonly FlowLayoutPanel ButtonsPanel = new FlowLayoutPanel();
        private readonly ISelection m_selection;
        /// <summary>
        /// Index into each row's cells; RowObjectId parses that cell's text as an int, so every row
        /// must hold integer text there or the parse throws.
        /// </summary>
        private readonly int m_idColumn;

        /// <param name="idColumn">The column holding each row's object id.</param>
        protected ObjectsTableForm(string title, string header, string[] columns, int idColumn, ISelection selection)
        {
            m_selection = selection;
            m_idColumn = idColumn;
            FormStyle.Apply(this, title, false);
            ClientSize = new Size(640, 360);

            Grid.Dock = DockStyle.Fill;
            Grid.AllowUserToAddRows = false;
            Grid.AllowUserToDeleteRows = false;
            Grid.RowHeadersVisible = false;
            Grid.BackgroundColor = SystemColors.ButtonHighlight;
            // A click selects every cell of a row, so SelectedCells repeats each chosen row once
            // per column, and SelectChosenObjects reduces them back to distinct rows.
            Grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            Grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            foreach (var column in columns)
                Grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = column, ReadOnly = true, SortMode = DataGridViewColumnSortMode.NotSortable });
            var copyItem = new ToolStripMenuItem("Копировать");
            copyItem.Click += (s, e) => CopySelectedCells();
            Grid.ContextMenuStrip = new ContextMenuStrip();
            Grid.ContextMenuStrip.Items.Add(copyItem);

            // AcceptButton, set below, makes Enter do the same as this click.
            OkButton.Click += (s, e) => Close();
            ButtonsPanel.Dock = DockStyle.Bottom;
            ButtonsPanel.FlowDirection = FlowDirection.RightToLeft;
            ButtonsPanel.AutoSize = true;
            ButtonsPanel.Controls.Add(OkButton);

            // The grid is added first because WinForms lays out docked controls starting from the
            // last one added; the label and button panel take their edges before Fill gives the
            // grid the space left.
            Controls.Add(Grid);
            Controls.Add(ButtonsPanel);
            Controls.Add(new Label { Text = header, Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(6), Font = new Font("Segoe UI", 9.75F) });
            AcceptButton = OkButton;
        }

        /// <summary>
        /// Rows chosen by the user select objects; the grid's own first selection on showing does not.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            // The grid selects a cell by itself when shown; clearing it before the handler is
            // attached keeps that automatic choice out of the model selection.
            Grid.ClearSelection();
            Grid.SelectionChanged += (s, a) => SelectChosenObjects();
            base.OnShown(e);
        }

        /// <summary>
        /// A null cell value throws NullReferenceException and non-numeric text throws
        /// FormatException.
        /// </summary>
        protected int RowObjectId(DataGridViewRow row) => int.Parse(row.Cells[m_idColumn].Value.ToString());

        private void SelectChosenObjects()
        {
            // Example: two full rows in four columns give eight cells, Distinct leaves two rows
            // and two ids are sent; an empty selection sends an empty array.
            var rows = Grid.SelectedCells.Cast<DataGridViewCell>().Select(cell => Grid.Rows[cell.RowIndex]).Distinct();
            m_selection.SetSelectedObjects(rows.Select(RowObjectId).ToArray());
        }

        private void CopySelectedCells()
        {
            // With nothing selected there is nothing to copy, so the clipboard is not touched.
            if (Grid.GetCellCount(DataGridViewElementStates.Selected) == 0)
                return;
            try
            {
                // SetDataObject throws ExternalException when the clipboard cannot be opened, for
                // example while another process holds it; the user then gets a message instead of
                // an unhandled error.
                Clipboard.SetDataObject(Grid.GetClipboardContent());
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                MessageBox.Show("Ошибка копирования в буфер обмена");
            }
        }
    }
}
