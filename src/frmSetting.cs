/*
 * Fills two checkboxes on Load from the GralSetPropLayer and Gral3D keys through
 * ClassLicenseToolcaz, and writes both back as "True" or "False" when the save button is clicked.
 * GralSetPropLayer is the same key frmDrawNet uses, so a save in either form changes what the
 * other loads. Unlike frmDrawNet, this form stays open after saving.
 */
using System;
using System.Windows.Forms;

using Caldaria.Toolcaz.UTILS;

namespace Caldaria.Toolcaz {
    /// <summary>
    /// General settings shared by the drawing forms, kept in the same registry keys they read.
    /// </summary>
    public class frmSetting : Form {
        private CheckBox chkGralSetPropLayer;
        private CheckBox chk3D;
        private Button btnSettings;
        private System.ComponentModel.IContainer components = null;

        #region windows form Code
        public frmSetting() {
            InitializeComponent();
        }
        private void FrmSetting_Load(Object sender, EventArgs e) {
            // A null value reads as unchecked; a string other than True or False, in any letter
            // case, makes Convert.ToBoolean throw FormatException.
            chkGralSetPropLayer.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("GralSetPropLayer"));
            chk3D.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("Gral3D"));
        } // FrmSetting_Load

        private void BtnSettings_Click(Object sender, EventArgs e) {
            ClassLicenseToolcaz.SetKeyRegistryWin("GralSetPropLayer", chkGralSetPropLayer.Checked.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("Gral3D", chk3D.Checked.ToString());
            MessageBox.Show("Configuración guardada", "Settings", MessageBoxButtons.OK);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        } // dispose

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.   
        // Do not modify it using the code editor.
        private void InitializeComponent() {
            this.chkGralSetPropLayer = new System.Windows.Forms.CheckBox();
            this.chk3D = new System.Windows.Forms.CheckBox();
            this.btnSettings = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.chkGralSetPropLayer.AutoSize = true;
            this.chkGralSetPropLayer.Location = new System.Drawing.Point(12, 12);
            this.chkGralSetPropLayer.Name = "chkGralSetPropLayer";
            this.chkGralSetPropLayer.Text = "Asignar propiedades del layer a los objetos dibujados";
            this.chk3D.AutoSize = true;
            this.chk3D.Location = new System.Drawing.Point(12, 38);
            this.chk3D.Name = "chk3D";
            this.chk3D.Text = "Dibujo en 3D";
            this.btnSettings.Location = new System.Drawing.Point(232, 70);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Size = new System.Drawing.Size(130, 26);
            this.btnSettings.Text = "Guardar settings";
            this.btnSettings.Click += new System.EventHandler(this.BtnSettings_Click);
            this.ClientSize = new System.Drawing.Size(374, 108);
            this.Controls.Add(this.chkGralSetPropLayer);
            this.Controls.Add(this.chk3D);
            this.Controls.Add(this.btnSettings);
            this.Name = "frmSetting";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Configuración general";
            this.Load += new System.EventHandler(this.FrmSetting_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        } // InitializeComponent
        #endregion
    }
}
