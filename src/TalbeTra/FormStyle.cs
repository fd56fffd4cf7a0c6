/*
 * Gives the plug-in's forms a shared look. Apply sets the caption, icon, always-on-top, centred
 * placement and font, and it can also give the form a fixed-size dialog frame. OkButton makes a
 * flat OK button in the plug-in's colours, whose DialogResult closes a modal form with OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalbeTra
{
    /// <summary>
    /// The look the plug-in's windows share: the company name in the title, the plug-in's icon, on
    /// top of Renga, and the OK button in the plug-in's colours.
    /// </summary>
    internal static class FormStyle
    {
        public static void Apply(Form form, string title, bool fixedSize)
        {
            // A null title gives only the company name; otherwise the title follows the name after
            // a full stop.
            form.Text = title == null ? Utils.CompanyName : $"{Utils.CompanyName}. {title}";
            form.Icon = Utils.PngToIcon(Utils.MainIconPath);
            form.TopMost = true;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Font = new Font("Segoe UI", 9F);
            if (fixedSize)
            {
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = false;
                form.MinimizeBox = false;
                // GrowAndShrink fits the window to its content, so the size of the inner layout
                // sets the size of the window.
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            }
        }

        public static Button OkButton()
        {
            var button = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                FlatStyle = FlatStyle.Flat,
                BackColor = Utils.CyanBlue,
                ForeColor = Color.White,
                Size = new Size(75, 23),
            };
            button.FlatAppearance.MouseOverBackColor = Utils.Cyan;
            button.FlatAppearance.MouseDownBackColor = Utils.Blue;
            button.FlatAppearance.BorderColor = Utils.CyanBlue;
            // With no border, the button shows its hover and press only through the changing
            // background colour.
            button.FlatAppearance.BorderSize = 0;
            return button;
        }
    }
}
