/*
 * Lets the user choose which source entry the export reads for each of seven room fields: level,
 * number, name, area, height, volume and block number. The constructor builds a two-column table
 * of labels beside read-only drop-downs. InitWithReplacements must run before the form is shown,
 * to fill each list and preselect the current entries. GetReplaceParameters then reads the
 * selections back into a new RoomReplaceParameters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TalbeTra.Modules.ParameterReplacer
{
    /// <summary>
    /// One labelled drop-down per exported room field, listing where the field can be read from.
    /// OK returns the choice; Cancel leaves the caller's parameters as they were.
    /// </summary>
    public class ParameterReplacementForm : Form
    {
        /// <summary>
        /// There is one drop-down per field. The order of the constructor's array sets the order of
        /// the rows on screen.
        /// </summary>
        private readonly ComboBox m_level = new ComboBox(), m_number = new ComboBox(), m_name = new ComboBox(),
            m_square = new ComboBox(), m_height = new ComboBox(), m_volume = new ComboBox(), m_blockNumber = new ComboBox();

        public ParameterReplacementForm()
        {
            FormStyle.Apply(this, "Замена параметров экспорта", true);

            var layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, Padding = new Padding(12), Dock = DockStyle.Fill };
            // Each pair adds a label and then its box, and the two-column table puts them side by
            // side in one row.
            foreach (var (label, comboBox) in new[] {
                ("Этаж", m_level), ("Номер", m_number), ("Имя", m_name), ("Площадь, м²", m_square),
                ("Высота, м", m_height), ("Объём, м³", m_volume), ("Корпус/Отсек", m_blockNumber) })
            {
                // DropDownList stops free typing, so SelectedItem is either one of the listed
                // entries or null.
                comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                comboBox.Width = 260;
                // The items are ReplacementEntry objects, and each box shows their Name.
                comboBox.DisplayMember = nameof(ReplacementEntry.Name);
                layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
                layout.Controls.Add(comboBox);
            }

            var buttons = new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right };
            var cancelButton = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Size = new Size(75, 23) };
            var okButton = FormStyle.OkButton();
            buttons.Controls.Add(okButton);
            buttons.Controls.Add(cancelButton);
            layout.Controls.Add(buttons);
            // Spanning both columns lets the right anchor put OK and Cancel at the table's right
            // edge.
            layout.SetColumnSpan(buttons, 2);
            Controls.Add(layout);
            AcceptButton = okButton;
            // Enter presses OK and Esc presses Cancel, and each closes the dialog with its own
            // DialogResult.
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Area and volume read the room's own quantities by default, so their "default" item is
        /// that quantity entry.
        /// </summary>
        public void InitWithReplacements(List<ReplacementEntry> entries, RoomReplaceParameters current)
        {
            // Only the block number can be left out of the export; the other fields need a source.
            var sources = entries.Where(entry => !entry.Equals(ReplacementEntry.NoneEntry)).ToList();
            // Level, number, name and height get the list without the none entry.
            Fill(m_level, sources, current.LevelEntry);
            Fill(m_number, sources, current.NumberEntry);
            Fill(m_name, sources, current.NameEntry);
            // For area, the generic default item is replaced in place by the area quantity entry;
            // volume below does the same with its own entry.
            Fill(m_square, WithDefault(sources, ReplacementEntry.DefaultAreaEntry), current.SquareEntry);
            Fill(m_height, sources, current.HeightEntry);
            Fill(m_volume, WithDefault(sources, ReplacementEntry.DefaultVolumeEntry), current.VolumeEntry);
            // The block number gets the full list, none entry included, so it alone can be left
            // out.
            Fill(m_blockNumber, entries, current.BlockNumberEntry);
        }

        /// <summary>
        /// Swaps each item equal to DefaultEntry for the given entry and keeps the rest in order. A
        /// list without DefaultEntry comes back unchanged.
        /// </summary>
        private static List<ReplacementEntry> WithDefault(List<ReplacementEntry> entries, ReplacementEntry defaultEntry) =>
            entries.Select(entry => entry.Equals(ReplacementEntry.DefaultEntry) ? defaultEntry : entry).ToList();

        private static void Fill(ComboBox comboBox, List<ReplacementEntry> entries, ReplacementEntry current)
        {
            // Clearing first lets the method be called again without doubling the items.
            comboBox.Items.Clear();
            comboBox.Items.AddRange(entries.ToArray());
            // The current entry is matched against the items by their Equals. If none matches,
            // nothing is selected, and that field comes back null from GetReplaceParameters.
            comboBox.SelectedItem = current;
        }

        public RoomReplaceParameters GetReplaceParameters()
        {
            // A box left with no selection casts to null here.
            return new RoomReplaceParameters
            {
                LevelEntry = (ReplacementEntry)m_level.SelectedItem,
                NumberEntry = (ReplacementEntry)m_number.SelectedItem,
                NameEntry = (ReplacementEntry)m_name.SelectedItem,
                SquareEntry = (ReplacementEntry)m_square.SelectedItem,
                HeightEntry = (ReplacementEntry)m_height.SelectedItem,
                VolumeEntry = (ReplacementEntry)m_volume.SelectedItem,
                BlockNumberEntry = (ReplacementEntry)m_blockNumber.SelectedItem,
            };
        }
    }
}
