/*
 * A Windows Forms dialog that collects duct section-selection settings: profile shape (circle or
 * rectangle), size limits, an air speed range and whether to update fittings. The constructor
 * builds the controls, fills the diameter list in ascending order, then restores the values last
 * confirmed in this process from a static UserParameters record. The public properties parse
 * control text on every read. The OK handler reads them inside a try, so bad input shows an error
 * and keeps the form open; only on success does it set DialogResult, save the values into the
 * static record and close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Renga;
using Color = System.Drawing.Color;

namespace TalbeTra.Modules.SectionsSelection
{
    public class ParametersForm : Form
    {
        /// <summary>
        /// Returned by MaxWidth and MaxHeight when their checkbox is cleared, meaning the user gave
        /// no limit on that side.
        /// </summary>
        private static readonly double MaxSize = 2000;
        /// <summary>
        /// Static, so it outlives each form instance: the next ParametersForm opened in the same
        /// process starts from these values. It stays null until OK is first accepted.
        /// </summary>
        private static UserParameters m_userParameters = null;
        /// <summary>
        /// Each list holds the controls shown for only one profile;
        /// circleRadioButton_CheckedChanged toggles Visible and TabStop over both lists.
        /// </summary>
        private readonly List<Control> m_circleControls;
        private readonly List<Control> m_rectControls;

        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBox1;
        private RadioButton circleRadioButton;
        private RadioButton rectRadioButton;
        private GroupBox groupBox2;
        private Label circleLabel3;
        private Label circleLabel2;
        private Label circleLabel1;
        private ComboBox maxDiameterComboBox;
        private TextBox minDiameterTextBox;
        private CheckBox rectCheckBoxWidth;
        private TextBox rectTextBoxHeight;
        private TextBox rectTextBoxWidth;
        private CheckBox rectCheckBoxHeight;
        private GroupBox groupBox3;
        private Label label3;
        private Label label4;
        private TextBox maxSpeedTextBox;
        private TextBox minSpeedTextBox;
        private Button button1;
        private CheckBox fittingsUpdatingCheckBox;
        private Label label1;
        
        public ParametersForm()
        {
            InitializeComponent();
            TopMost = true;
            Text = $"{Utils.CompanyName}. Параметры подбора сечений";
            Icon = Utils.PngToIcon( Utils.MainIconPath );

	        button1.BackColor = Utils.CyanBlue;
	        button1.ForeColor = Color.White;
	        button1.FlatAppearance.MouseOverBackColor = Utils.Cyan;
	        button1.FlatAppearance.MouseDownBackColor = Utils.Blue;
	        button1.FlatAppearance.BorderColor = Utils.CyanBlue;
	        button1.FlatAppearance.BorderSize = 0;
            
            // Diameters are boxed to object because Items.AddRange takes object[]; selecting the
            // last index makes the largest diameter the default maximum.
            var orderedDiameters = SectionSelector.CircleSectionSelector.Diameters.OrderBy( d => d ).Select( v => (object)v ).ToArray();
            maxDiameterComboBox.Items.AddRange( orderedDiameters );
            maxDiameterComboBox.SelectedIndex = maxDiameterComboBox.Items.Count - 1;
            // Setting Checked raises the CheckedChanged handlers, which enable the matching text
            // boxes.
            rectCheckBoxHeight.Checked = true;
            rectCheckBoxWidth.Checked = true;
            
            m_circleControls = new List<Control>() { circleLabel1, circleLabel2, circleLabel3, minDiameterTextBox, maxDiameterComboBox,  };
            m_rectControls = new List<Control>() { rectCheckBoxHeight, rectCheckBoxWidth, rectTextBoxHeight, rectTextBoxWidth  };
            // This must come after both lists are built: the radio button starts unchecked, so
            // setting it raises CheckedChanged, whose handler iterates m_circleControls and
            // m_rectControls.
            circleRadioButton.Checked = true;

            InitWithUserParameters();
        }

        /// <summary>
        /// Overwrites the constructor defaults only when an earlier OK has saved parameters.
        /// </summary>
        private void InitWithUserParameters()
        {
            if (m_userParameters == null)
                return;

            if (m_userParameters.DuctProfile == DuctProfile.DuctProfile_Circle)
            {
                circleRadioButton.Checked = true;
            }
            else
            {
                rectRadioButton.Checked = true;
            }

            maxDiameterComboBox.SelectedItem = (int)m_userParameters.MaxDiameter;
            // Width and height come back as (checked, raw text) pairs, so the text is restored
            // even for a side whose checkbox was cleared.
            rectCheckBoxWidth.Checked = m_userParameters.MaxWidth.Item1;
            rectTextBoxWidth.Text = m_userParameters.MaxWidth.Item2;
            rectCheckBoxHeight.Checked = m_userParameters.MaxHeight.Item1;
            rectTextBoxHeight.Text = m_userParameters.MaxHeight.Item2;
            minSpeedTextBox.Text = m_userParameters.MinSpeed.ToString();
            maxSpeedTextBox.Text = m_userParameters.MaxSpeed.ToString();
            fittingsUpdatingCheckBox.Checked = m_userParameters.UpdateFittings;
        }


        public DuctProfile DuctProfile => circleRadioButton.Checked ? DuctProfile.DuctProfile_Circle : DuctProfile.DuctProfile_Rectangular;
        /// <summary>
        /// Reads the read-only box preset to "100"; the int result is widened to double.
        /// </summary>
        public double MinDiameter => int.Parse( minDiameterTextBox.Text );
        public double MaxDiameter => int.Parse( maxDiameterComboBox.SelectedItem.ToString() ); 
        /// <summary>
        /// When unchecked, the text box is not parsed at all and MaxSize is returned.
        /// </summary>
        public double MaxWidth => rectCheckBoxWidth.Checked ? double.Parse( rectTextBoxWidth.Text ) : MaxSize;        
        public double MaxHeight => rectCheckBoxHeight.Checked ? double.Parse( rectTextBoxHeight.Text ) : MaxSize; 
        public double MinSpeed => double.Parse( minSpeedTextBox.Text );
        public double MaxSpeed => double.Parse( maxSpeedTextBox.Text );
        public bool UpdateFittings => fittingsUpdatingCheckBox.Checked;

        
        /// <summary>
        /// CheckedChanged fires both when circle is chosen and when it is cleared by choosing
        /// rectangle, so one handler covers both radio buttons.
        /// </summary>
        private void circleRadioButton_CheckedChanged( object sender, EventArgs e )
        {
            foreach (var control in m_circleControls)
            {
                // Chained assignment: TabStop gets the same value as Visible, so hidden controls
                // are skipped by Tab.
                control.Visible = control.TabStop = circleRadioButton.Checked;
            }

            foreach (var control in m_rectControls)
            {
                control.Visible = control.TabStop = !circleRadioButton.Checked;
            }
        }

        private void rectCheckBoxWidth_CheckedChanged( object sender, EventArgs e )
        {
            rectTextBoxWidth.Enabled = rectCheckBoxWidth.Checked;
        }
        private void rectCheckBoxHeight_CheckedChanged( object sender, EventArgs e )
        {
            rectTextBoxHeight.Enabled = rectCheckBoxHeight.Checked;
        }


        /// <summary>
        /// Validation works by reading each property the chosen profile needs; a parse failure or a
        /// broken rule throws, and the catch turns it into a message.
        /// </summary>
        private void button1_Click( object sender, EventArgs e )
        {
            try
            {
                if ( DuctProfile == DuctProfile.DuctProfile_Circle )
                {
                    // Discarded reads force the parse without using the value.
                    _ = MaxDiameter;
                }
                else
                {
                    _ = MaxWidth;
                    _ = MaxHeight;
                    // For example, width 275 passes the >= 100 check but 275 % 50 = 25, so it is
                    // rejected. An unchecked side yields MaxSize 2000, which passes both checks.
                    if ( MaxHeight < 100 || MaxWidth < 100 )
                        throw new Exception( "Значения макс. ширины и высоты должны быть >= 100" );

                    if ( MaxHeight % 50 != 0 || MaxWidth % 50 != 0 )
                        throw new Exception( "Значения макс. ширины и высоты должны быть кратны 50" );
                }

                // Speeds are parsed for both profiles but not range-checked here.
                _ = MinSpeed;
                _ = MaxSpeed;
            }
            catch ( Exception ex )
            {
                Utils.ShowMessageBox( $"Неверно введены параметры:\n{ex.Message}", MessageBoxIcon.Error );
                return;
            }
            
            // DialogResult is set before Close so the caller sees OK.
            DialogResult = DialogResult.OK;
            SaveUserParameters();
            Close();
        }

        /// <summary>
        /// Width and height are kept as checkbox state plus raw text rather than parsed numbers.
        /// MaxDiameter is read in both profile modes.
        /// </summary>
        private void SaveUserParameters()
        {
            m_userParameters = new UserParameters();
            m_userParameters.DuctProfile = DuctProfile;
            m_userParameters.MaxDiameter = MaxDiameter;
            m_userParameters.MaxWidth = ( rectCheckBoxWidth.Checked, rectTextBoxWidth.Text );
            m_userParameters.MaxHeight = (rectCheckBoxHeight.Checked, rectTextBoxHeight.Text  );
            m_userParameters.MinSpeed = MinSpeed;
            m_userParameters.MaxSpeed = MaxSpeed;
            m_userParameters.UpdateFittings = UpdateFittings;
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.groupBox1 = new GroupBox();
            this.rectRadioButton = new RadioButton();
            this.circleRadioButton = new RadioButton();
            this.groupBox2 = new GroupBox();
            this.circleLabel2 = new Label();
            this.circleLabel3 = new Label();
            this.maxDiameterComboBox = new ComboBox();
            this.minDiameterTextBox = new TextBox();
            this.circleLabel1 = new Label();
            this.rectTextBoxWidth = new TextBox();
            this.rectTextBoxHeight = new TextBox();
            this.rectCheckBoxWidth = new CheckBox();
            this.rectCheckBoxHeight = new CheckBox();
            this.groupBox3 = new GroupBox();
            this.label3 = new Label();
            this.label4 = new Label();
            this.maxSpeedTextBox = new TextBox();
            this.minSpeedTextBox = new TextBox();
            this.button1 = new Button();
            this.fittingsUpdatingCheckBox = new CheckBox();
            this.label1 = new Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add( this.rectRadioButton );
            this.groupBox1.Controls.Add( this.circleRadioButton );
            this.groupBox1.Font = new Font( "Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.groupBox1.Location = new Point( 2, 34 );
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size( 340, 72 );
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Тип воздуховода";
            // 
            // rectRadioButton
            // 
            this.rectRadioButton.AutoSize = true;
            this.rectRadioButton.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.rectRadioButton.Location = new Point( 12, 45 );
            this.rectRadioButton.Name = "rectRadioButton";
            this.rectRadioButton.Size = new Size( 123, 21 );
            this.rectRadioButton.TabIndex = 1;
            this.rectRadioButton.TabStop = true;
            this.rectRadioButton.Text = "Прямоугольный";
            this.rectRadioButton.UseVisualStyleBackColor = true;
            // 
            // circleRadioButton
            // 
            this.circleRadioButton.AutoSize = true;
            this.circleRadioButton.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.circleRadioButton.Location = new Point( 12, 20 );
            this.circleRadioButton.Name = "circleRadioButton";
            this.circleRadioButton.Size = new Size( 76, 21 );
            this.circleRadioButton.TabIndex = 0;
            this.circleRadioButton.TabStop = true;
            this.circleRadioButton.Text = "Круглый";
            this.circleRadioButton.UseVisualStyleBackColor = true;
            this.circleRadioButton.CheckedChanged += new EventHandler( this.circleRadioButton_CheckedChanged );
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add( this.circleLabel2 );
            this.groupBox2.Controls.Add( this.circleLabel3 );
            this.groupBox2.Controls.Add( this.maxDiameterComboBox );
            this.groupBox2.Controls.Add( this.minDiameterTextBox );
            this.groupBox2.Controls.Add( this.circleLabel1 );
            this.groupBox2.Controls.Add( this.rectTextBoxWidth );
            this.groupBox2.Controls.Add( this.rectTextBoxHeight );
            this.groupBox2.Controls.Add( this.rectCheckBoxWidth );
            this.groupBox2.Controls.Add( this.rectCheckBoxHeight );
            this.groupBox2.Font = new Font( "Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.groupBox2.Location = new Point( 2, 112 );
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size( 340, 84 );
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Диапазон размеров";
            // 
            // circleLabel2
            // 
            this.circleLabel2.AutoSize = true;
            this.circleLabel2.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.circleLabel2.Location = new Point( 169, 21 );
            this.circleLabel2.Name = "circleLabel2";
            this.circleLabel2.Size = new Size( 121, 17 );
            this.circleLabel2.TabIndex = 3;
            this.circleLabel2.Text = "Макс. диаметр, мм";
            // 
            // circleLabel3
            // 
            this.circleLabel3.AutoSize = true;
            this.circleLabel3.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.circleLabel3.Location = new Point( 143, 47 );
            this.circleLabel3.Name = "circleLabel3";
            this.circleLabel3.Size = new Size( 21, 17 );
            this.circleLabel3.TabIndex = 4;
            this.circleLabel3.Text = "—";
            // 
            // maxDiameterComboBox
            // 
            this.maxDiameterComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.maxDiameterComboBox.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.maxDiameterComboBox.FormattingEnabled = true;
            this.maxDiameterComboBox.Location = new Point( 172, 44 );
            this.maxDiameterComboBox.MaxDropDownItems = 15;
            this.maxDiameterComboBox.Name = "maxDiameterComboBox";
            this.maxDiameterComboBox.Size = new Size( 121, 25 );
            this.maxDiameterComboBox.TabIndex = 0;
            // 
            // minDiameterTextBox
            // 
            this.minDiameterTextBox.Cursor = Cursors.Default;
            this.minDiameterTextBox.Enabled = false;
            this.minDiameterTextBox.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.minDiameterTextBox.Location = new Point( 12, 44 );
            this.minDiameterTextBox.Name = "minDiameterTextBox";
            this.minDiameterTextBox.ReadOnly = true;
            this.minDiameterTextBox.Size = new Size( 121, 25 );
            this.minDiameterTextBox.TabIndex = 0;
            this.minDiameterTextBox.TabStop = false;
            this.minDiameterTextBox.Text = "100";
            // 
            // circleLabel1
            // 
            this.circleLabel1.AutoSize = true;
            this.circleLabel1.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.circleLabel1.Location = new Point( 9, 23 );
            this.circleLabel1.Name = "circleLabel1";
            this.circleLabel1.Size = new Size( 116, 17 );
            this.circleLabel1.TabIndex = 2;
            this.circleLabel1.Text = "Мин. диаметр, мм";
            // 
            // rectTextBoxWidth
            // 
            this.rectTextBoxWidth.Cursor = Cursors.IBeam;
            this.rectTextBoxWidth.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.rectTextBoxWidth.Location = new Point( 150, 20 );
            this.rectTextBoxWidth.Name = "rectTextBoxWidth";
            this.rectTextBoxWidth.Size = new Size( 123, 25 );
            this.rectTextBoxWidth.TabIndex = 2;
            // 
            // rectTextBoxHeight
            // 
            this.rectTextBoxHeight.Cursor = Cursors.IBeam;
            this.rectTextBoxHeight.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.rectTextBoxHeight.Location = new Point( 150, 47 );
            this.rectTextBoxHeight.Name = "rectTextBoxHeight";
            this.rectTextBoxHeight.Size = new Size( 123, 25 );
            this.rectTextBoxHeight.TabIndex = 4;
            // 
            // rectCheckBoxWidth
            // 
            this.rectCheckBoxWidth.AutoSize = true;
            this.rectCheckBoxWidth.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.rectCheckBoxWidth.Location = new Point( 12, 20 );
            this.rectCheckBoxWidth.Name = "rectCheckBoxWidth";
            this.rectCheckBoxWidth.Size = new Size( 137, 21 );
            this.rectCheckBoxWidth.TabIndex = 1;
            this.rectCheckBoxWidth.Text = "Макс. ширина, мм";
            this.rectCheckBoxWidth.UseVisualStyleBackColor = true;
            this.rectCheckBoxWidth.CheckedChanged += new EventHandler( this.rectCheckBoxWidth_CheckedChanged );
            // 
            // rectCheckBoxHeight
            // 
            this.rectCheckBoxHeight.AutoSize = true;
            this.rectCheckBoxHeight.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.rectCheckBoxHeight.Location = new Point( 12, 49 );
            this.rectCheckBoxHeight.Name = "rectCheckBoxHeight";
            this.rectCheckBoxHeight.Size = new Size( 132, 21 );
            this.rectCheckBoxHeight.TabIndex = 3;
            this.rectCheckBoxHeight.Text = "Макс. высота, мм";
            this.rectCheckBoxHeight.UseVisualStyleBackColor = true;
            this.rectCheckBoxHeight.CheckedChanged += new EventHandler( this.rectCheckBoxHeight_CheckedChanged );
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add( this.label3 );
            this.groupBox3.Controls.Add( this.label4 );
            this.groupBox3.Controls.Add( this.maxSpeedTextBox );
            this.groupBox3.Controls.Add( this.minSpeedTextBox );
            this.groupBox3.Font = new Font( "Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.groupBox3.Location = new Point( 2, 202 );
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size( 340, 84 );
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Скорость в воздуховоде";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.label3.Location = new Point( 11, 50 );
            this.label3.Name = "label3";
            this.label3.Size = new Size( 127, 17 );
            this.label3.TabIndex = 16;
            this.label3.Text = "Макс. скорость, м/с";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.label4.Location = new Point( 11, 23 );
            this.label4.Name = "label4";
            this.label4.Size = new Size( 122, 17 );
            this.label4.TabIndex = 15;
            this.label4.Text = "Мин. скорость, м/с";
            // 
            // maxSpeedTextBox
            // 
            this.maxSpeedTextBox.Cursor = Cursors.IBeam;
            this.maxSpeedTextBox.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.maxSpeedTextBox.Location = new Point( 150, 47 );
            this.maxSpeedTextBox.Name = "maxSpeedTextBox";
            this.maxSpeedTextBox.Size = new Size( 123, 25 );
            this.maxSpeedTextBox.TabIndex = 1;
            // 
            // minSpeedTextBox
            // 
            this.minSpeedTextBox.Cursor = Cursors.IBeam;
            this.minSpeedTextBox.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.minSpeedTextBox.Location = new Point( 150, 20 );
            this.minSpeedTextBox.Name = "minSpeedTextBox";
            this.minSpeedTextBox.Size = new Size( 123, 25 );
            this.minSpeedTextBox.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.Anchor = AnchorStyles.Bottom;
            this.button1.Cursor = Cursors.Hand;
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Font = new Font( "Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.button1.Location = new Point( 135, 314 );
            this.button1.Name = "button1";
            this.button1.Size = new Size( 75, 23 );
            this.button1.TabIndex = 8;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new EventHandler( this.button1_Click );
            // 
            // fittingsUpdatingCheckBox
            // 
            this.fittingsUpdatingCheckBox.AutoSize = true;
            this.fittingsUpdatingCheckBox.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.fittingsUpdatingCheckBox.Location = new Point( 14, 286 );
            this.fittingsUpdatingCheckBox.Name = "fittingsUpdatingCheckBox";
            this.fittingsUpdatingCheckBox.Size = new Size( 202, 21 );
            this.fittingsUpdatingCheckBox.TabIndex = 3;
            this.fittingsUpdatingCheckBox.Text = "Обновить фасонные изделия";
            this.fittingsUpdatingCheckBox.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font( "Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)204 );
            this.label1.Location = new Point( 8, 13 );
            this.label1.Name = "label1";
            this.label1.Size = new Size( 250, 17 );
            this.label1.TabIndex = 17;
            this.label1.Text = "Заполните параметры подбора сечений";
            // 
            // ParametersForm
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new SizeF( 6F, 13F );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size( 347, 345 );
            this.Controls.Add( this.label1 );
            this.Controls.Add( this.fittingsUpdatingCheckBox );
            this.Controls.Add( this.button1 );
            this.Controls.Add( this.groupBox3 );
            this.Controls.Add( this.groupBox2 );
            this.Controls.Add( this.groupBox1 );
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ParametersForm";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ParametersForm";
            this.groupBox1.ResumeLayout( false );
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout( false );
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout( false );
            this.groupBox3.PerformLayout();
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Snapshot of the dialog values, held in ParametersForm's static field and replayed by
    /// InitWithUserParameters.
    /// </summary>
    public class UserParameters
    {
        public Renga.DuctProfile DuctProfile;
        public double MaxDiameter;
        public (bool,string) MaxWidth;
        public (bool,string) MaxHeight;
        public double MinSpeed;
        public double MaxSpeed;
        public bool UpdateFittings;
    }
}
