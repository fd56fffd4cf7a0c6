/*
 * A top-most, non-modal window where the user types or pastes unique identifiers, one per line,
 * and then selects the matching objects in the current model. A static field remembers the last
 * opened instance, and each new form closes that one before registering itself. On the button
 * click, the text is split into lines, empty lines are dropped, and each line is parsed as a Guid
 * and looked up. Found objects become the selection, and ids that were not found are listed in a
 * warning.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Renga;
using Color = System.Drawing.Color;

namespace TalbeTra.Modules.GUIDInterraction
{
    public partial class InputGUIDForm : Form
    {
        private IApplication m_app;

        private static InputGUIDForm m_currentInstance;

        /// <summary>
        /// The IsDisposed check avoids calling Close on a form that has already been closed and
        /// disposed.
        /// </summary>
        public static void CloseCurrentInstance()
        {
            if (m_currentInstance != null && !m_currentInstance.IsDisposed)
                m_currentInstance.Close();
        }

        public InputGUIDForm(IApplication app)
        {
            m_app = app;
            
            InitializeComponent();

            TopMost = true;
            Text = Utils.CompanyName + ". Найти объект по «Уникальный идентификатор»";
            Icon = Utils.PngToIcon(Utils.MainIconPath);

            button1.BackColor = Utils.CyanBlue;
            button1.ForeColor = Color.White;
            button1.FlatAppearance.MouseOverBackColor = Utils.Cyan;
            button1.FlatAppearance.MouseDownBackColor = Utils.Blue;
            button1.FlatAppearance.BorderColor = Utils.CyanBlue;
            button1.FlatAppearance.BorderSize = 0;

            // Items are bound by index: Items[0] is Копировать and Items[1] is Вставить, in the
            // designer's order. Reordering the menu would swap the handlers.
            contextMenuStrip1.Items[0].Click += Copy;
            contextMenuStrip1.Items[1].Click += Paste;

            // This must run before m_currentInstance is reassigned, or the new form would close
            // itself.
            CloseCurrentInstance();
            m_currentInstance = this;
        }

        private void Copy(object sender, EventArgs e)
        {
            // The clipboard takes no empty text, so copying is skipped when nothing is selected.
            if (richTextBox1.SelectionLength == 0)
                return;
            try
            {
                Clipboard.SetText(richTextBox1.SelectedText);
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                MessageBox.Show("Ошибка копирования в буфер обмена");
            }
        }

        private void Paste(object sender, EventArgs e)
        {
            try
            {
                // Paste replaces the whole text rather than inserting at the caret.
                richTextBox1.Text = Clipboard.GetText();
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                MessageBox.Show("Ошибка копирования из буфера обмена");
            }
        }

        public string inputedGUID => richTextBox1.Text;
        
        private void button1_Click(object sender, System.EventArgs e)
        {
            Utils.SafeCallAction(() =>
            {
                // Text that is empty or made only of newlines is rejected. Text with spaces passes
                // this check and fails later at Guid parsing.
                if (inputedGUID == "" || inputedGUID.All(c => c == '\n'))
                {
    	            Utils.ShowMessageBox("Введите уникальный идентификатор объекта для его поиска", MessageBoxIcon.Warning);
                    return;
                }

                // Dropping empty lines keeps the indices aligned with the lookup results. For
                // example, "a\n\nb\n" gives ["a","b"].
                var guidStrs = inputedGUID.Split('\n').Where(s => s != "").ToArray();
                IModelObjectCollection currentModelObjects = m_app.getCurrentModel().GetObjects();
                IModelObject[] all;

                try
                {
                    // ToArray forces the parsing inside the try. One malformed line aborts the
                    // whole search and leaves the selection unchanged.
                    all = guidStrs.Select(guidStr => currentModelObjects.GetByUniqueId(new System.Guid(guidStr))).ToArray();
                }
                catch (FormatException exception)
                {
    	            Utils.ShowMessageBox(exception.Message, MessageBoxIcon.Warning);
                    return;
                }

                string absentGuids = "";
                // Entries that came back null are reported by their original text, one per line.
                for (int i = 0; i < all.Length; i++)
                {
                    if (all[i] == null)
                        absentGuids += guidStrs[i] + '\n';
                }

                
    
                // Replaces the current selection with the found objects only. If none were found,
                // an empty array is passed.
                m_app.Selection.SetSelectedObjects(all
                    .Where(obj => obj != null)
                    .Select(obj => obj.Id)
                    .ToArray());
                
                
                if (absentGuids.Length != 0)
                {
    	            Utils.ShowMessageBox("Объекты со следующими идентификаторами не найдены:\n" + absentGuids, MessageBoxIcon.Warning);
                }
            });
        }
    }
}
