/*
 * Builds a fixed-size modal window that shows a message beside the system icon for the given
 * MessageBoxIcon, with one OK button centred below. The constructor fills a two-column table. Row
 * 0 holds the icon in column 0 and the text in column 1, and row 1 holds the button across both
 * columns. GetSystemIcon picks the icon, and an icon kind it does not map gets no picture.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalbeTra.CustomMessageBox
{
    /// <summary>
    /// The plug-in's modal message: the text, the system icon of the message kind and an OK button.
    /// </summary>
    public class CustomMessageBox : Form
    {
        public CustomMessageBox(string message, MessageBoxIcon icon)
        {
            // A null title leaves only the company name in the caption.
            FormStyle.Apply(this, null, true);
            Padding = new Padding(12);

            var layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, Dock = DockStyle.Fill };
            var systemIcon = GetSystemIcon(icon);
            if (systemIcon != null)
                layout.Controls.Add(new PictureBox { Image = systemIcon.ToBitmap(), Size = systemIcon.Size, Margin = new Padding(0, 0, 12, 0) }, 0, 0);
            // With a 520-pixel maximum width and a zero maximum height, long messages wrap onto
            // more lines instead of widening the window.
            layout.Controls.Add(new Label
            {
                Text = message,
                AutoSize = true,
                MaximumSize = new Size(520, 0),
                Font = new Font("Segoe UI", 9.75F),
            }, 1, 0);

            var okButton = FormStyle.OkButton();
            okButton.Anchor = AnchorStyles.None;
            okButton.Margin = new Padding(0, 12, 0, 0);
            layout.Controls.Add(okButton, 0, 1);
            layout.SetColumnSpan(okButton, 2);

            Controls.Add(layout);
            // Enter then presses OK, whose DialogResult closes the modal window.
            AcceptButton = okButton;
        }

        private static Icon GetSystemIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error: return SystemIcons.Error;
                case MessageBoxIcon.Warning: return SystemIcons.Warning;
                case MessageBoxIcon.Information: return SystemIcons.Information;
                case MessageBoxIcon.Question: return SystemIcons.Question;
                default: return null;
            }
        }
    }
}
