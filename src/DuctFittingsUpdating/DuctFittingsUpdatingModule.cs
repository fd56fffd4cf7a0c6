/*
 * Adds a Renga UI action that updates duct fittings, accessories and equipment in the ventilation
 * systems the user picks, plus the dialog used to pick them. When the action fires, the callback
 * passed to Utils.DoWithSelectedSystemIndexes receives the chosen system indexes. For each index
 * it builds that system's route adjacency list and runs the three updaters in a fixed order,
 * collecting their errors. If there are errors, a ManualUpdateForm opens; if there are none, any
 * open ManualUpdateForm is closed and a success message is shown. The dialog shows one row per
 * system, and selecting rows selects that system's objects and routes in the model and records the
 * row indexes.
 */
using Renga;
using TalbeTra.Modules.Algorithms;
using System.Collections.Generic;
using TalbeTra.Modules.ConsumptionsSumming;
using System.Windows.Forms;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System;
using Color = System.Drawing.Color;
using TalbeTra.Modules.Telemetry;

namespace TalbeTra.Modules.DuctFittingsUpdating
{
    class DuctFittingsUpdatingModule
    {
        private readonly Algorithms.Algorithms m_algorithms;
        private readonly DuctFittingsUpdater m_ductFittingsUpdater;
        private readonly DuctAccessoriesUpdater m_ductAccessoriesUpdater;
        private readonly DuctEquipmentsUpdater m_ductEquipmentsUpdater;
        /// <summary>
        /// The list belongs to the caller. Each event source created here is appended to it,
        /// keeping it referenced by that list.
        /// </summary>
        private readonly List<ActionEventSource> m_eventSources;
        private IApplication m_app;

        public DuctFittingsUpdatingModule(ref IApplication app, ref List<ActionEventSource> eventSources)
        {
            m_algorithms = new Algorithms.Algorithms(ref app);
            m_ductFittingsUpdater = new DuctFittingsUpdater(ref app);
            m_ductAccessoriesUpdater = new DuctAccessoriesUpdater(ref app);
            m_ductEquipmentsUpdater = new DuctEquipmentsUpdater(ref app);
            m_eventSources = eventSources;
            m_app = app;
        }

        public IAction CreateUpdateDuctFittingsAction()
        {
            IAction action = m_app.UI.CreateAction();
            action.DisplayName = "Обновление фасонных изделий";
            action.Icon = Utils.CreateIcon(m_app.UI, "14_obnov_fittingov.png");
            ActionEventSource eventsource = new ActionEventSource(action);
            // The handler runs through Utils.SafeCallAction rather than calling
            // UpdateDuctFittingsAction directly.
            eventsource.Triggered += (s, e) => Utils.SafeCallAction(UpdateDuctFittingsAction);
            m_eventSources.Add(eventsource);
            return action;
        }

        /// <summary>
        /// Errors are concatenated in order: fittings, then accessories, then equipment. Each entry
        /// pairs a model object id with its message.
        /// </summary>
        public List<(int modelObjId, string errMsg)> UpdateDuctObjects(Dictionary<RoutePoint, List<RoutePoint>> systemRouteAdjacencyList)
        {
            var errors = new List<(int modelObjId, string errMsg)>();
            errors.AddRange(m_ductFittingsUpdater.UpdateDuctFittings(systemRouteAdjacencyList));
            errors.AddRange(m_ductAccessoriesUpdater.UpdateDuctAccessories(systemRouteAdjacencyList));
            errors.AddRange(m_ductEquipmentsUpdater.UpdateDuctEquipments(systemRouteAdjacencyList));
            return errors;
        }

        private void UpdateDuctFittingsAction()
        {
            Utils.DoWithSelectedSystemIndexes<FittingsUpdatingForm>(
                m_app,
                m_algorithms,
                (systemIndexes, objectsOnConnectedRoutesIdsAndConnectedRoutes, systemDescriptions, _dlg) =>
                {
                    // With nothing selected, the update and the telemetry event are both skipped.
                    if (systemIndexes.Count == 0)
                    {
                        Utils.ShowMessageBox(
                            "Обновление фасонных изделий НЕ выполнено: " +
                            "В текущем выборе нет объектов вентиляционной системы", 
                            MessageBoxIcon.Exclamation);
                        return;
                    }

                    var errors = new List<(int modelObjId, string errMsg)>();
                    // Item2 of each selected system's entry feeds
                    // GetObjectsAdjacencyListForSystem. There is one adjacency list per system,
                    // and errors from all systems build up in one list.
                    foreach (var objectsOnRoutesIds in systemIndexes.Select(
                        idx => objectsOnConnectedRoutesIdsAndConnectedRoutes[idx].Item2))
                    {
                        Dictionary<RoutePoint, List<RoutePoint>> systemRouteAdjacencyList =
                            m_algorithms.GetObjectsAdjacencyListForSystem(objectsOnRoutesIds);

                        errors.AddRange(UpdateDuctObjects(systemRouteAdjacencyList));
                    }

                    // Sent once, after all systems are processed, whether or not errors occurred.
                    // The result is not awaited.
                    YandexMetrikaEventSender.SendUpdateFittingsEventAsync().FireAndForget();

                    if (errors.Count != 0)
                    {
                        // Shown non-modally, so the user can work in the model while handling the
                        // listed objects.
                        ManualUpdateForm manualUpdateForm = new ManualUpdateForm(errors, ref m_app);
                        manualUpdateForm.Show();
                    }
                    else
                    {
                        // Closes any ManualUpdateForm still open, so its older error list is not
                        // left on screen after a clean run.
                        ManualUpdateForm.CloseCurrentInstance();
                        Utils.ShowMessageBox("Обновление фасонных изделий выполнено успешно", MessageBoxIcon.Information);
                    }
                    return;
                });
        }
    }

    /// <summary>
    /// Implements the selection contract through GetSelectedSystemIndexes. The grid's row indexes
    /// match positions in systemDescriptions.
    /// </summary>
    public class FittingsUpdatingForm : Form, Utils.ISystemSelectionForm
    {
        private readonly IApplication m_app;
        private IContainer components;
        private DataGridView dataGridView1;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column3;
        private DataGridViewTextBoxColumn Column2;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem копироватьToolStripMenuItem;
        protected RichTextBox richTextBox1;
        private Button button1;
        /// <summary>
        /// SelectionChanged is skipped until the form is shown. This keeps the grid's automatic
        /// initial selection (raised once, or twice under Mono) from replacing the model selection
        /// or the chosen rows.
        /// </summary>
        private bool m_firstOpen = true;
        /// <summary>
        /// Holds distinct row indexes sorted ascending. It stays empty until the user changes the
        /// selection after the form is shown.
        /// </summary>
        private List<int> m_selectedRowIndexes = new List<int>();

        /// <summary>
        /// Both lists must be parallel: a row index taken from systemDescriptions is used directly
        /// to index objectsOnConnectedRoutesAndConnectedRoutes.
        /// </summary>
        public FittingsUpdatingForm(List<(HashSet<int> objectsOnConnectedRoutes, HashSet<int> connectedRoutes)> objectsOnConnectedRoutesAndConnectedRoutes, List<SystemDescription> systemDescriptions, IApplication app)
        {
            InitializeComponent();
            m_app = app;
            TopMost = true;
            Text = Utils.CompanyName + ". Обновление фасонных изделий";
            Icon = Utils.PngToIcon(Utils.MainIconPath);

            button1.BackColor = Utils.CyanBlue;
            button1.ForeColor = Color.White;
            button1.FlatAppearance.MouseOverBackColor = Utils.Cyan;
            button1.FlatAppearance.MouseDownBackColor = Utils.Blue;
            button1.FlatAppearance.BorderColor = Utils.CyanBlue;
            button1.FlatAppearance.BorderSize = 0;

            InitDataGridView(objectsOnConnectedRoutesAndConnectedRoutes, systemDescriptions);
            // Ends the suppression described on m_firstOpen once the form has appeared.
            Shown += (s, e) => m_firstOpen = false;
        }

        public List<int> GetSelectedSystemIndexes()
        {
            // Returns the current list instance. Each selection change replaces it with a new
            // list.
            return m_selectedRowIndexes;
        }

        private void InitDataGridView(List<(HashSet<int> objectsOnConnectedRoutes, HashSet<int> connectedRoutes)> objectsOnConnectedRoutesAndConnectedRoutes, List<SystemDescription> systemDescriptions)
        {
            dataGridView1.ScrollBars = ScrollBars.Vertical;
            contextMenuStrip1.Items[0].Click += new EventHandler(this.CopySelectedCells);

            foreach (var (i, v) in systemDescriptions.Select((v, i) => (i, v)))
            {
                // Row i shows number i + 1 and the system name. The colour cell gets no text, only
                // a background.
                dataGridView1.Rows.Add(string.Format("{0}", i + 1), v.Name);

                if (v.Color.HasValue)
                {
                    // Index 2 is the "Цвет" column, because the columns are added in the order
                    // Column1, Column3, Column2.
                    var cell = dataGridView1.Rows[i].Cells[2];
                    cell.Style.BackColor = Utils.RengaColorToColor(v.Color.Value);
                }
            }

            dataGridView1.SelectionChanged += (s, e) =>
            {
                if (m_firstOpen)
                {
                    return;
                }

                // Any selected cell counts toward its row. For example, cells in rows 2, 0 and 2
                // give [0, 2].
                m_selectedRowIndexes =
                    dataGridView1.SelectedCells.Cast<DataGridViewCell>()
                    .Select(cell => cell.RowIndex).Distinct().ToList();
                m_selectedRowIndexes.Sort();

                var selectedObjectsIds = new HashSet<int>();
                foreach (var (objectsOnConnectedRoutes, connectedRoutes) in
                    m_selectedRowIndexes.Select(idx => objectsOnConnectedRoutesAndConnectedRoutes[idx]))
                {
                    // The union merges objects and routes, so an id shared by several systems
                    // appears once.
                    selectedObjectsIds.UnionWith(objectsOnConnectedRoutes.Concat(connectedRoutes));
                }
                
                // Replaces the model selection. Selecting no rows clears it.
                m_app.Selection.SetSelectedObjects(selectedObjectsIds.ToArray());
            };
        }

        private void CopySelectedCells(object sender, EventArgs e)
        {
            // Copies only when at least one cell is selected. An ExternalException from the
            // clipboard produces a message instead of propagating.
            if (dataGridView1.GetCellCount(DataGridViewElementStates.Selected) > 0)
            {
                try
                {
                    // Add the selection to the clipboard.
                    Clipboard.SetDataObject(dataGridView1.GetClipboardContent());
                }
                catch (System.Runtime.InteropServices.ExternalException)
                {
                    MessageBox.Show("Ошибка копирования в буфер обмена");
                }
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Clears the model selection. Because the button's DialogResult is OK, clicking it
            // also ends the dialog with OK.
            m_app.Selection.SetSelectedObjects(new int[0]);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a read-only grid with columns №, Система and Цвет, a copy context
        /// menu, an explanatory text box and an OK button that is also the AcceptButton.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DataGridViewCellStyle headerCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
            this.dataGridView1 = new DataGridView();
            this.Column1 = new DataGridViewTextBoxColumn();
            this.Column3 = new DataGridViewTextBoxColumn();
            this.Column2 = new DataGridViewTextBoxColumn();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.копироватьToolStripMenuItem = new ToolStripMenuItem();
            this.richTextBox1 = new RichTextBox();
            this.button1 = new Button();
            ((ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.dataGridView1.BackgroundColor = SystemColors.ButtonHighlight;
            headerCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            headerCellStyle.BackColor = SystemColors.Control;
            headerCellStyle.Font = new System.Drawing.Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            headerCellStyle.ForeColor = SystemColors.WindowText;
            headerCellStyle.SelectionBackColor = SystemColors.Highlight;
            headerCellStyle.SelectionForeColor = SystemColors.HighlightText;
            headerCellStyle.WrapMode = DataGridViewTriState.True;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = headerCellStyle;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] {
            this.Column1,
            this.Column3,
            this.Column2});
            this.dataGridView1.ContextMenuStrip = this.contextMenuStrip1;
            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            defaultCellStyle.BackColor = SystemColors.Window;
            defaultCellStyle.Font = new System.Drawing.Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            defaultCellStyle.ForeColor = SystemColors.ControlText;
            defaultCellStyle.SelectionBackColor = SystemColors.Highlight;
            defaultCellStyle.SelectionForeColor = SystemColors.HighlightText;
            defaultCellStyle.WrapMode = DataGridViewTriState.False;
            this.dataGridView1.DefaultCellStyle = defaultCellStyle;
            this.dataGridView1.Location = new System.Drawing.Point(15, 90);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.Size = new System.Drawing.Size(512, 262);
            this.dataGridView1.TabIndex = 5;
            // 
            // Column1
            // 
            this.Column1.FillWeight = 15.91356F;
            this.Column1.HeaderText = "№";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            this.Column1.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.Column1.Width = 27;
            // 
            // Column3
            // 
            this.Column3.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.Column3.HeaderText = "Система";
            this.Column3.Name = "Column3";
            this.Column3.ReadOnly = true;
            // 
            // Column2
            // 
            this.Column2.HeaderText = "Цвет";
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            this.Column2.Width = 50;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
            this.копироватьToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(140, 26);
            // 
            // копироватьToolStripMenuItem
            // 
            this.копироватьToolStripMenuItem.Name = "копироватьToolStripMenuItem";
            this.копироватьToolStripMenuItem.Size = new System.Drawing.Size(139, 22);
            this.копироватьToolStripMenuItem.Text = "Копировать";
            // 
            // richTextBox1
            // 
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox1.Cursor = Cursors.Default;
            this.richTextBox1.Font = new System.Drawing.Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.richTextBox1.Location = new System.Drawing.Point(13, 13);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.ScrollBars = RichTextBoxScrollBars.None;
            this.richTextBox1.Size = new System.Drawing.Size(512, 80);
            this.richTextBox1.TabIndex = 8;
            this.richTextBox1.Text = "Обновление фасонных изделий запускается для тех объектов системы, которые находятся между воздуховодами равных размеров\n\nВыберите систему(-ы), в которой(-ых) нужно обновить фасонные изделия:";
            // 
            // button1
            // 
            this.button1.Anchor = AnchorStyles.Bottom;
            this.button1.Cursor = Cursors.Hand;
            this.button1.DialogResult = DialogResult.OK;
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Font = new System.Drawing.Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.button1.Location = new System.Drawing.Point(234, 357);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 10;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // FittingsUpdatingForm
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(543, 386);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.richTextBox1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FittingsUpdatingForm";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ConsumptionsSummingForm";
            ((ISupportInitialize)(this.dataGridView1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
