/*
 * A dialog where the user sets the model's true north angle by rotating a CompassControl, typing
 * degrees, or pressing one of eight direction buttons. The text box and the control stay in step:
 * RotationAngleChanged rewrites the text, while Enter or validation parses the text back into the
 * control. The angle is copied into m_trueNorthAngle only when OK is clicked, and callers read it
 * afterwards through GetTrueNorthAngle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalbeTra.Modules.HeatInflows.Compass
{
    // Модальная форма для настройки компаса
    public class CompassForm : Form
    {
        /// <summary>
        /// Angle confirmed by the last OK click; it starts at 0 and is pushed back into the control
        /// each time the form is shown.
        /// </summary>
        private float m_trueNorthAngle;

        private System.ComponentModel.IContainer components = null;
        private CompassControl compassControl1;
        private Label label1;
        private TextBox angleTextBox;
        private Button Nbutton;
        private Button NEbutton;
        private Button Ebutton;
        private Button SEbutton;
        private Button NWbutton;
        private Button Wbutton;
        private Button SWbutton;
        private Label label2;
        private Button okButton;
        private Button Sbutton;

        public CompassForm()
        {
            // Must run first, because the settings below override designer values such as the form
            // title "Compas" and the OK button colours.
            InitializeComponent();

            // Поверх всех окон
            TopMost = true;
            Text = Utils.CompanyName + ". Компас";
            Icon = Utils.PngToIcon(Utils.MainIconPath);

            // Стилизация кнопки OK
            okButton.BackColor = Utils.CyanBlue;
            okButton.ForeColor = Color.White;
            okButton.FlatAppearance.MouseOverBackColor = Utils.Cyan;
            okButton.FlatAppearance.MouseDownBackColor = Utils.Blue;
            okButton.FlatAppearance.BorderColor = Utils.Cyan;
            okButton.FlatAppearance.BorderSize = 0;

            // Подписка на событие изменения угла в контроле
            compassControl1.RotationAngleChanged += CompassControl1_RotationAngleChanged;
            Shown += CompassForm_Shown;
            // Shows the designer's starting angle of 0 until Shown applies the stored angle.
            angleTextBox.Text = compassControl1.RotationAngle.ToString("F1");
            angleTextBox.KeyDown += AngleTextBox_KeyDown;
            angleTextBox.Validating += AngleTextBox_Validating;
        }

        /// <summary>
        /// Widens the stored float to double; it is 0 if OK was never clicked.
        /// </summary>
        public double GetTrueNorthAngle()
        {
            return m_trueNorthAngle;
        }

        private void AngleTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Keeps the Enter key from being passed on to the text box once it has been
                // handled.
                e.SuppressKeyPress = true;
                ApplyAngleFromTextBox();
            }
        }

        private void AngleTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ApplyAngleFromTextBox();
        }

        private void ApplyAngleFromTextBox()
        {
            // float.TryParse follows the current culture, so the decimal separator depends on it.
            if (float.TryParse(angleTextBox.Text, out float angle))
            {
                // Wraps into [0, 360): -30 gives -30 % 360 = -30, then +360 = 330; 725 gives 5.
                angle = angle % 360f;
                if (angle < 0f) angle += 360f;
                compassControl1.RotationAngle = angle;
                angleTextBox.Text = angle.ToString("F1");
            }
            else
            {
                // Text that does not parse is replaced with the control's current angle.
                angleTextBox.Text = compassControl1.RotationAngle.ToString("F1");
            }
        }

        private void CompassForm_Shown(object sender, EventArgs e)
        {
            // Reopening the same form instance therefore starts from the last confirmed angle.
            compassControl1.RotationAngle = m_trueNorthAngle;
        }

        private void CompassControl1_RotationAngleChanged(object sender, EventArgs e)
        {
            angleTextBox.Text = compassControl1.RotationAngle.ToString("F1");
        }

        // Обработка нажатия кнопки OK
        private void okButton_Click(object sender, EventArgs e)
        {
            // Сохраняем текущий угол из элемента управления
            m_trueNorthAngle = compassControl1.RotationAngle;

            // Устанавливаем результат диалога и закрываем форму
            DialogResult = DialogResult.OK;
            // okButton also has DialogResult OK set in the designer, so the result is set twice.
            Close();
        }

        // Обработчики кликов на кнопки сторон света
        private void Nbutton_Click(object sender, EventArgs e)
        {
            compassControl1.SetDirection(Direction.North);
        }

        private void NEbutton_Click(object sender, EventArgs e)
        {
            compassControl1.SetDirection(Direction.NorthEast);
        }

        private void Ebutton_Click(object sender, EventArgs e)
        {
            compassControl1.SetDirection(Direction.East);
        }

        private void SEbutton_Click(object sender, EventArgs e)
        {
            compassControl1.SetDirection(Direction.SouthEast);
        }

        private void Sbutton_Click(object sender, EventArgs e)
        {
            compassControl1.SetDirection(Direction.South);
        }

        private void SWbutton_Click(object sender, EventArgs e)
        {
            compassControl1.SetDirection(Direction.SouthWest);
        }

        private void Wbutton_Click(object sender, EventArgs e)
        {
            compassControl1.SetDirection(Direction.West);
        }

        private void NWbutton_Click(object sender, EventArgs e)
        {
            compassControl1.SetDirection(Direction.NorthWest);
        }

        /// <summary>
        /// The South button's Click event is wired to this handler in InitializeComponent.
        /// </summary>
        private void Sbutton_Click_1(object sender, EventArgs e)
        {
            compassControl1.SetDirection(Direction.South);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes designer-owned components only during explicit disposal, not from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: direction buttons sit around the 460×460 compass, and each Click is
        /// wired to its handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.angleTextBox = new TextBox();
            this.Nbutton = new Button();
            this.NEbutton = new Button();
            this.Ebutton = new Button();
            this.SEbutton = new Button();
            this.NWbutton = new Button();
            this.Wbutton = new Button();
            this.SWbutton = new Button();
            this.label2 = new Label();
            this.okButton = new Button();
            this.Sbutton = new Button();
            this.compassControl1 = new CompassControl();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new Point(13, 13);
            this.label1.Name = "label1";
            this.label1.Size = new Size(340, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "Установите направление истинного севера для модели";
            // 
            // angleTextBox
            // 
            this.angleTextBox.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.angleTextBox.Location = new Point(418, 54);
            this.angleTextBox.Name = "angleTextBox";
            this.angleTextBox.Size = new Size(86, 23);
            this.angleTextBox.TabIndex = 2;
            // 
            // Nbutton
            // 
            this.Nbutton.Cursor = Cursors.Hand;
            this.Nbutton.FlatAppearance.BorderColor = Color.Black;
            this.Nbutton.FlatStyle = FlatStyle.Flat;
            this.Nbutton.Font = new Font("Consolas", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.Nbutton.Location = new Point(245, 47);
            this.Nbutton.Margin = new Padding(0);
            this.Nbutton.Name = "Nbutton";
            this.Nbutton.Size = new Size(33, 33);
            this.Nbutton.TabIndex = 3;
            this.Nbutton.Text = "С";
            this.Nbutton.UseVisualStyleBackColor = true;
            this.Nbutton.Click += new EventHandler(this.Nbutton_Click);
            // 
            // NEbutton
            // 
            this.NEbutton.Cursor = Cursors.Hand;
            this.NEbutton.FlatAppearance.BorderColor = Color.Black;
            this.NEbutton.FlatStyle = FlatStyle.Flat;
            this.NEbutton.Font = new Font("Consolas", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.NEbutton.Location = new Point(410, 114);
            this.NEbutton.Name = "NEbutton";
            this.NEbutton.Size = new Size(33, 33);
            this.NEbutton.TabIndex = 4;
            this.NEbutton.Text = "СВ";
            this.NEbutton.UseVisualStyleBackColor = true;
            this.NEbutton.Click += new EventHandler(this.NEbutton_Click);
            // 
            // Ebutton
            // 
            this.Ebutton.Cursor = Cursors.Hand;
            this.Ebutton.FlatAppearance.BorderColor = Color.Black;
            this.Ebutton.FlatStyle = FlatStyle.Flat;
            this.Ebutton.Font = new Font("Consolas", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.Ebutton.Location = new Point(472, 276);
            this.Ebutton.Name = "Ebutton";
            this.Ebutton.Size = new Size(33, 33);
            this.Ebutton.TabIndex = 5;
            this.Ebutton.Text = "В";
            this.Ebutton.UseVisualStyleBackColor = true;
            this.Ebutton.Click += new EventHandler(this.Ebutton_Click);
            // 
            // SEbutton
            // 
            this.SEbutton.Cursor = Cursors.Hand;
            this.SEbutton.FlatAppearance.BorderColor = Color.Black;
            this.SEbutton.FlatStyle = FlatStyle.Flat;
            this.SEbutton.Font = new Font("Consolas", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.SEbutton.Location = new Point(410, 446);
            this.SEbutton.Name = "SEbutton";
            this.SEbutton.Size = new Size(33, 33);
            this.SEbutton.TabIndex = 6;
            this.SEbutton.Text = "ЮВ";
            this.SEbutton.UseVisualStyleBackColor = true;
            this.SEbutton.Click += new EventHandler(this.SEbutton_Click);
            // 
            // NWbutton
            // 
            this.NWbutton.Cursor = Cursors.Hand;
            this.NWbutton.FlatAppearance.BorderColor = Color.Black;
            this.NWbutton.FlatStyle = FlatStyle.Flat;
            this.NWbutton.Font = new Font("Consolas", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.NWbutton.Location = new Point(75, 114);
            this.NWbutton.Name = "NWbutton";
            this.NWbutton.Size = new Size(33, 33);
            this.NWbutton.TabIndex = 10;
            this.NWbutton.Text = "СЗ";
            this.NWbutton.UseVisualStyleBackColor = true;
            this.NWbutton.Click += new EventHandler(this.NWbutton_Click);
            // 
            // Wbutton
            // 
            this.Wbutton.Cursor = Cursors.Hand;
            this.Wbutton.FlatAppearance.BorderColor = Color.Black;
            this.Wbutton.FlatStyle = FlatStyle.Flat;
            this.Wbutton.Font = new Font("Consolas", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.Wbutton.Location = new Point(16, 276);
            this.Wbutton.Name = "Wbutton";
            this.Wbutton.Size = new Size(33, 33);
            this.Wbutton.TabIndex = 9;
            this.Wbutton.Text = "З";
            this.Wbutton.UseVisualStyleBackColor = true;
            this.Wbutton.Click += new EventHandler(this.Wbutton_Click);
            // 
            // SWbutton
            // 
            this.SWbutton.Cursor = Cursors.Hand;
            this.SWbutton.FlatAppearance.BorderColor = Color.Black;
            this.SWbutton.FlatStyle = FlatStyle.Flat;
            this.SWbutton.Font = new Font("Consolas", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.SWbutton.Location = new Point(75, 446);
            this.SWbutton.Name = "SWbutton";
            this.SWbutton.Size = new Size(33, 33);
            this.SWbutton.TabIndex = 8;
            this.SWbutton.Text = "ЮЗ";
            this.SWbutton.UseVisualStyleBackColor = true;
            this.SWbutton.Click += new EventHandler(this.SWbutton_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label2.Location = new Point(380, 56);
            this.label2.Name = "label2";
            this.label2.Size = new Size(36, 15);
            this.label2.TabIndex = 11;
            this.label2.Text = "Угол:";
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom;
            this.okButton.Cursor = Cursors.Hand;
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.FlatAppearance.BorderSize = 0;
            this.okButton.FlatStyle = FlatStyle.Flat;
            this.okButton.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.okButton.Location = new Point(223, 567);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 12;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = false;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // Sbutton
            // 
            this.Sbutton.Cursor = Cursors.Hand;
            this.Sbutton.FlatAppearance.BorderColor = Color.Black;
            this.Sbutton.FlatStyle = FlatStyle.Flat;
            this.Sbutton.Font = new Font("Consolas", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.Sbutton.Location = new Point(245, 510);
            this.Sbutton.Name = "Sbutton";
            this.Sbutton.Size = new Size(33, 33);
            this.Sbutton.TabIndex = 13;
            this.Sbutton.Text = "Ю";
            this.Sbutton.UseVisualStyleBackColor = true;
            this.Sbutton.Click += new EventHandler(this.Sbutton_Click_1);
            // 
            // compassControl1
            // 
            this.compassControl1.Anchor = AnchorStyles.None;
            this.compassControl1.Cursor = Cursors.Hand;
            this.compassControl1.Location = new Point(29, 65);
            this.compassControl1.Name = "compassControl1";
            this.compassControl1.RotationAngle = 0F;
            this.compassControl1.Size = new Size(460, 460);
            this.compassControl1.TabIndex = 0;
            // 
            // CompassForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(516, 597);
            this.Controls.Add(this.Sbutton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.NWbutton);
            this.Controls.Add(this.Wbutton);
            this.Controls.Add(this.SWbutton);
            this.Controls.Add(this.SEbutton);
            this.Controls.Add(this.Ebutton);
            this.Controls.Add(this.NEbutton);
            this.Controls.Add(this.Nbutton);
            this.Controls.Add(this.angleTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.compassControl1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CompassForm";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Compas";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
