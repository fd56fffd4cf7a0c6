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
            Text = Utils.CompanyName;
            Icon = Utils.PngToIcon(Utils.MainIconPath);
            TopMost = true;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(12);

            var layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, Dock = DockStyle.Fill };
            var systemIcon = GetSystemIcon(icon);
            if (systemIcon != null)
                layout.Controls.Add(new PictureBox { Image = systemIcon.ToBitmap(), Size = systemIcon.Size, Margin = new Padding(0, 0, 12, 0) }, 0, 0);
            layout.Controls.Add(new Label
            {
                Text = message,
                AutoSize = true,
                MaximumSize = new Size(520, 0),
                Font = new Font("Segoe UI", 9.75F),
            }, 1, 0);

            var okButton = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                FlatStyle = FlatStyle.Flat,
                BackColor = Utils.CyanBlue,
                ForeColor = Color.White,
                Size = new Size(75, 23),
                Anchor = AnchorStyles.None,
                Margin = new Padding(0, 12, 0, 0),
            };
            okButton.FlatAppearance.MouseOverBackColor = Utils.Cyan;
            okButton.FlatAppearance.MouseDownBackColor = Utils.Blue;
            okButton.FlatAppearance.BorderColor = Utils.CyanBlue;
            okButton.FlatAppearance.BorderSize = 0;
            layout.Controls.Add(okButton, 0, 1);
            layout.SetColumnSpan(okButton, 2);

            Controls.Add(layout);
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
