/*
 * Shows a Windows Forms dialog for drawing a water network in plan view: which element kinds to
 * draw, scale and text width factors for two block groups, and flags for 3D drawing and layer
 * properties. On load the controls are filled from nine stored keys read through
 * ClassLicenseToolcaz.GetKeyRegistryWin. The settings button writes the same nine keys back, so
 * names used on load and on save must match. The draw button copies the controls into a
 * ClassSettingsWater and passes it to ClassWater.WaterFloor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Caldaria.Toolcaz. UTILS;

namespace Caldaria.Toolcaz.WATER {
    public class frmWaterFloor : Form {
        private CheckBox chkWPolylines;
        private CheckBox chkWBlocksMid;
        private GroupBox groupBox1;
        private Button btnWaterFloorDraw;
        private Button btnWaterFloorSettings;
        private CheckBox chkWBlocks;
        private CheckBox chkGralSetPropLayer;
        private CheckBox chk3D;
        private GroupBox groupBox2;
        private TextBox txbWBlocks_WidthFactor;
        private Label label2;
        private Label label1;
        private TextBox txbWBlocks_Scale;
        private GroupBox groupBox3;
        private TextBox txbWBlocksMid_WidthFactor;
        private Label label3;
        private Label label4;
        private TextBox txbWBlocksMid_Scale;
        private System.ComponentModel.IContainer components = null;

        #region windows form Code
        public frmWaterFloor() {
            InitializeComponent();
        }
        private void FrmWaterFloor_Load(Object sender, EventArgs e) {
            // The stored text must be one that Convert.ToBoolean accepts, such as the "True" or
            // "False" that Boolean.ToString writes on save.
            chkWBlocks.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("WBlocks"));
            txbWBlocks_Scale.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("WBlocks_Scale"));
            txbWBlocks_WidthFactor.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("WBlocks_WidthFactor"));
            chkWBlocksMid.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("WBlocksMid"));
            txbWBlocksMid_Scale.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("WBlocksMid_Scale"));
            txbWBlocksMid_WidthFactor.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("WBlocksMid_WidthFactor"));
            chkWPolylines.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("WPolylines"));
            chkGralSetPropLayer.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("GralSetPropLayer"));
            chk3D.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("Gral3D"));
        } // FrmWaterFloor_Load

        private void BtnWaterFloorDraw_Click(Object sender, EventArgs e) {
            var sw = new ClassSettingsWater();
            sw.WBlocks = chkWBlocks.Checked;
            sw.WBlocks_Scale = Convert.ToDouble(txbWBlocks_Scale.Text);
            sw.WBlocks_WidthFactor = Convert.ToDouble(txbWBlocks_WidthFactor.Text);
            sw.WBlocksMid = chkWBlocksMid.Checked;
            sw.WBlocksMid_Scale = Convert.ToDouble(txbWBlocksMid_Scale.Text);
            sw.WBlocksMid_WidthFactor = Convert.ToDouble(txbWBlocksMid_WidthFactor.Text);
            sw.WPolylines = chkWPolylines.Checked;
            sw.GralSetPropLayer = chkGralSetPropLayer.Checked;
            sw.Gral3D = chk3D.Checked;
            // Hiding takes the dialog off screen while WaterFloor runs. The form is not closed or
            // disposed here.
            this.Hide();
            new ClassWater().WaterFloor(sw);
        }
        private void BtnWaterFloorSettings_Click(Object sender, EventArgs e) {
            // Booleans are stored as "True"/"False" and numbers as the raw typed text, unparsed.
            // An invalid number is therefore saved and only fails later, when the draw button
            // parses it.
            ClassLicenseToolcaz.SetKeyRegistryWin("WBlocks", chkWBlocks.Checked.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("WBlocks_Scale", txbWBlocks_Scale.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("WBlocks_WidthFactor", txbWBlocks_WidthFactor.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("WBlocksMid", chkWBlocksMid.Checked.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("WBlocksMid_Scale", txbWBlocksMid_Scale.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("WBlocksMid_WidthFactor", txbWBlocksMid_WidthFactor.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("WPolylines", chkWPolylines.Checked.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("GralSetPropLayer", chkGralSetPropLayer.Checked.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("Gral3D", chk3D.Checked.ToString());
            MessageBox.Show("Configuración guardada", "Settings", MessageBoxButtons.OK);
        }
        /// <summary>
        /// Wired to KeyPress of the four numeric text boxes. Setting Handled to true suppresses the
        /// key, so OnlyDecimal's result decides which keystrokes are rejected.
        /// </summary>
        private void ValidateDecimal(object sender, KeyPressEventArgs e) {
            e.Handled = ClassUtility.Utilities.OnlyDecimal(sender, e);
        }

        /// <summary>
        /// Limpar os recursos que estão sendo usados.
        /// </summary>
        /// <param name="disposing">Liberar os recursos gerenciados se for true, caso contrário não.</param>
        protected override void Dispose(bool disposing) {
            // InitializeComponent never assigns components, so it stays null and only the base
            // disposal runs.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        } // dispose

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.   
        // Do not modify it using the code editor.
        private void InitializeComponent() {
            this.chkWBlocks = new System.Windows.Forms.CheckBox();
            this.chkWPolylines = new System.Windows.Forms.CheckBox();
            this.chkWBlocksMid = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.txbWBlocksMid_WidthFactor = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.txbWBlocksMid_Scale = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.txbWBlocks_WidthFactor = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.txbWBlocks_Scale = new System.Windows.Forms.TextBox();
            this.btnWaterFloorDraw = new System.Windows.Forms.Button();
            this.btnWaterFloorSettings = new System.Windows.Forms.Button();
            this.chkGralSetPropLayer = new System.Windows.Forms.CheckBox();
            this.chk3D = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkWBlocks
            // 
            this.chkWBlocks.AutoSize = true;
            this.chkWBlocks.Location = new System.Drawing.Point(8, 23);
            this.chkWBlocks.Margin = new System.Windows.Forms.Padding(4);
            this.chkWBlocks.Name = "chkWBlocks";
            this.chkWBlocks.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkWBlocks.Size = new System.Drawing.Size(276, 21);
            this.chkWBlocks.TabIndex = 1;
            this.chkWBlocks.Text = "BLOQUES -> Hoja [BLOCKS] -> Nodos";
            this.chkWBlocks.UseVisualStyleBackColor = true;
            // 
            // chkWPolylines
            // 
            this.chkWPolylines.AutoSize = true;
            this.chkWPolylines.Location = new System.Drawing.Point(8, 265);
            this.chkWPolylines.Margin = new System.Windows.Forms.Padding(4);
            this.chkWPolylines.Name = "chkWPolylines";
            this.chkWPolylines.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkWPolylines.Size = new System.Drawing.Size(490, 21);
            this.chkWPolylines.TabIndex = 2;
            this.chkWPolylines.Text = "POLILÍNEAS -> Hojas [POLYLINES] / [VERTICES] -> Tramos con vértices";
            this.chkWPolylines.UseVisualStyleBackColor = true;
            // 
            // chkWBlocksMid
            // 
            this.chkWBlocksMid.AutoSize = true;
            this.chkWBlocksMid.Location = new System.Drawing.Point(8, 144);
            this.chkWBlocksMid.Margin = new System.Windows.Forms.Padding(4);
            this.chkWBlocksMid.Name = "chkWBlocksMid";
            this.chkWBlocksMid.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkWBlocksMid.Size = new System.Drawing.Size(568, 21);
            this.chkWBlocksMid.TabIndex = 2;
            this.chkWBlocksMid.Text = "BLOQUES INTERMEDIOS -> Hojas [POLYLINES] / [VERTICES] -> Información tramos";
            this.chkWBlocksMid.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.groupBox3);
            this.groupBox1.Controls.Add(this.groupBox2);
            this.groupBox1.Controls.Add(this.chkWBlocks);
            this.groupBox1.Controls.Add(this.chkWPolylines);
            this.groupBox1.Controls.Add(this.chkWBlocksMid);
            this.groupBox1.Location = new System.Drawing.Point(16, 15);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.groupBox1.Size = new System.Drawing.Size(607, 308);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "ELEMENTOS A DIBUJAR";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.txbWBlocksMid_WidthFactor);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.txbWBlocksMid_Scale);
            this.groupBox3.Location = new System.Drawing.Point(52, 172);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(320, 86);
            this.groupBox3.TabIndex = 4;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Configuración BLOQUES INTERMEDIOS";
            // 
            // txbWBlocksMid_WidthFactor
            // 
            this.txbWBlocksMid_WidthFactor.Location = new System.Drawing.Point(206, 49);
            this.txbWBlocksMid_WidthFactor.Name = "txbWBlocksMid_WidthFactor";
            this.txbWBlocksMid_WidthFactor.Size = new System.Drawing.Size(100, 22);
            this.txbWBlocksMid_WidthFactor.TabIndex = 8;
            this.txbWBlocksMid_WidthFactor.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 54);
            this.label3.Name = "label3";
            this.label3.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.label3.Size = new System.Drawing.Size(193, 17);
            this.label3.TabIndex = 7;
            this.label3.Text = "Factor escala ancho del texto";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(10, 26);
            this.label4.Name = "label4";
            this.label4.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.label4.Size = new System.Drawing.Size(120, 17);
            this.label4.TabIndex = 6;
            this.label4.Text = "Escala del bloque";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbWBlocksMid_Scale
            // 
            this.txbWBlocksMid_Scale.Location = new System.Drawing.Point(206, 21);
            this.txbWBlocksMid_Scale.Name = "txbWBlocksMid_Scale";
            this.txbWBlocksMid_Scale.Size = new System.Drawing.Size(100, 22);
            this.txbWBlocksMid_Scale.TabIndex = 5;
            this.txbWBlocksMid_Scale.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.txbWBlocks_WidthFactor);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.txbWBlocks_Scale);
            this.groupBox2.Location = new System.Drawing.Point(52, 51);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(320, 86);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Configuración BLOQUES";
            // 
            // txbWBlocks_WidthFactor
            // 
            this.txbWBlocks_WidthFactor.Location = new System.Drawing.Point(206, 49);
            this.txbWBlocks_WidthFactor.Name = "txbWBlocks_WidthFactor";
            this.txbWBlocks_WidthFactor.Size = new System.Drawing.Size(100, 22);
            this.txbWBlocks_WidthFactor.TabIndex = 8;
            this.txbWBlocks_WidthFactor.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 49);
            this.label2.Name = "label2";
            this.label2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label2.Size = new System.Drawing.Size(193, 17);
            this.label2.TabIndex = 7;
            this.label2.Text = "Factor escala ancho del texto";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 26);
            this.label1.Name = "label1";
            this.label1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label1.Size = new System.Drawing.Size(120, 17);
            this.label1.TabIndex = 6;
            this.label1.Text = "Escala del bloque";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbWBlocks_Scale
            // 
            this.txbWBlocks_Scale.Location = new System.Drawing.Point(206, 21);
            this.txbWBlocks_Scale.Name = "txbWBlocks_Scale";
            this.txbWBlocks_Scale.Size = new System.Drawing.Size(100, 22);
            this.txbWBlocks_Scale.TabIndex = 5;
            this.txbWBlocks_Scale.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            // 
            // btnWaterFloorDraw
            // 
            this.btnWaterFloorDraw.BackColor = System.Drawing.SystemColors.Control;
            this.btnWaterFloorDraw.Location = new System.Drawing.Point(435, 395);
            this.btnWaterFloorDraw.Margin = new System.Windows.Forms.Padding(4);
            this.btnWaterFloorDraw.Name = "btnWaterFloorDraw";
            this.btnWaterFloorDraw.Size = new System.Drawing.Size(191, 28);
            this.btnWaterFloorDraw.TabIndex = 5;
            this.btnWaterFloorDraw.Text = "Dibujar planta acueducto";
            this.btnWaterFloorDraw.UseVisualStyleBackColor = false;
            this.btnWaterFloorDraw.Click += new System.EventHandler(this.BtnWaterFloorDraw_Click);
            // 
            // btnWaterFloorSettings
            // 
            this.btnWaterFloorSettings.Location = new System.Drawing.Point(288, 395);
            this.btnWaterFloorSettings.Margin = new System.Windows.Forms.Padding(4);
            this.btnWaterFloorSettings.Name = "btnWaterFloorSettings";
            this.btnWaterFloorSettings.Size = new System.Drawing.Size(139, 28);
            this.btnWaterFloorSettings.TabIndex = 5;
            this.btnWaterFloorSettings.Text = "Guardar settings";
            this.btnWaterFloorSettings.UseVisualStyleBackColor = true;
            this.btnWaterFloorSettings.Click += new System.EventHandler(this.BtnWaterFloorSettings_Click);
            // 
            // chkGralSetPropLayer
            // 
            this.chkGralSetPropLayer.AutoSize = true;
            this.chkGralSetPropLayer.Location = new System.Drawing.Point(13, 360);
            this.chkGralSetPropLayer.Margin = new System.Windows.Forms.Padding(4);
            this.chkGralSetPropLayer.Name = "chkGralSetPropLayer";
            this.chkGralSetPropLayer.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkGralSetPropLayer.Size = new System.Drawing.Size(344, 21);
            this.chkGralSetPropLayer.TabIndex = 2;
            this.chkGralSetPropLayer.Text = "Asigar propiedas del layer a los objetos dibujados";
            this.chkGralSetPropLayer.UseVisualStyleBackColor = true;
            // 
            // chk3D
            // 
            this.chk3D.AutoSize = true;
            this.chk3D.Location = new System.Drawing.Point(13, 331);
            this.chk3D.Margin = new System.Windows.Forms.Padding(4);
            this.chk3D.Name = "chk3D";
            this.chk3D.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chk3D.Size = new System.Drawing.Size(112, 21);
            this.chk3D.TabIndex = 6;
            this.chk3D.Text = "Dibujo en 3D";
            this.chk3D.UseVisualStyleBackColor = true;
            // 
            // frmWaterFloor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(639, 436);
            this.Controls.Add(this.chk3D);
            this.Controls.Add(this.btnWaterFloorSettings);
            this.Controls.Add(this.btnWaterFloorDraw);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.chkGralSetPropLayer);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "frmWaterFloor";
            this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Dibujar acueducto en PLANTA";
            this.Load += new System.EventHandler(this.FrmWaterFloor_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        } // InitializeComponent
        #endregion
    }
}
