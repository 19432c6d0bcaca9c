namespace Caldaria.Toolcaz.UTILS
{
    partial class frmCrossXY
    {
        /// <summary>
        /// Variable del diseñador necesaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben desechar; false en caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Forms

        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido de este método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.txbCrossXY_WidthFactor = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.txbCrossXY_Layer = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.txbCrossXY_Name = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.txbCrossXY_Scale = new System.Windows.Forms.TextBox();
            this.chkGralSetPropLayer = new System.Windows.Forms.CheckBox();
            this.txbCrossXY_Format = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnCrossXYSettings = new System.Windows.Forms.Button();
            this.ttHelp = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // txbCrossXY_WidthFactor
            // 
            this.txbCrossXY_WidthFactor.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txbCrossXY_WidthFactor.Location = new System.Drawing.Point(227, 89);
            this.txbCrossXY_WidthFactor.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbCrossXY_WidthFactor.Name = "txbCrossXY_WidthFactor";
            this.txbCrossXY_WidthFactor.Size = new System.Drawing.Size(187, 22);
            this.txbCrossXY_WidthFactor.TabIndex = 16;
            this.txbCrossXY_WidthFactor.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            // 
            // label12
            // 
            this.label12.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(18, 94);
            this.label12.Name = "label12";
            this.label12.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label12.Size = new System.Drawing.Size(193, 17);
            this.label12.TabIndex = 15;
            this.label12.Text = "Factor escala ancho del texto";
            this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label13
            // 
            this.label13.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(18, 42);
            this.label13.Name = "label13";
            this.label13.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label13.Size = new System.Drawing.Size(114, 17);
            this.label13.TabIndex = 14;
            this.label13.Text = "Layer del bloque";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbCrossXY_Layer
            // 
            this.txbCrossXY_Layer.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txbCrossXY_Layer.Location = new System.Drawing.Point(227, 37);
            this.txbCrossXY_Layer.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbCrossXY_Layer.Name = "txbCrossXY_Layer";
            this.txbCrossXY_Layer.Size = new System.Drawing.Size(187, 22);
            this.txbCrossXY_Layer.TabIndex = 13;
            // 
            // label14
            // 
            this.label14.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(18, 16);
            this.label14.Name = "label14";
            this.label14.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label14.Size = new System.Drawing.Size(128, 17);
            this.label14.TabIndex = 12;
            this.label14.Text = "Nombre del bloque";
            this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbCrossXY_Name
            // 
            this.txbCrossXY_Name.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txbCrossXY_Name.Location = new System.Drawing.Point(228, 11);
            this.txbCrossXY_Name.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbCrossXY_Name.Name = "txbCrossXY_Name";
            this.txbCrossXY_Name.Size = new System.Drawing.Size(187, 22);
            this.txbCrossXY_Name.TabIndex = 11;
            // 
            // label17
            // 
            this.label17.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(18, 68);
            this.label17.Name = "label17";
            this.label17.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label17.Size = new System.Drawing.Size(120, 17);
            this.label17.TabIndex = 6;
            this.label17.Text = "Escala del bloque";
            this.label17.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbCrossXY_Scale
            // 
            this.txbCrossXY_Scale.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txbCrossXY_Scale.Location = new System.Drawing.Point(227, 63);
            this.txbCrossXY_Scale.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbCrossXY_Scale.Name = "txbCrossXY_Scale";
            this.txbCrossXY_Scale.Size = new System.Drawing.Size(187, 22);
            this.txbCrossXY_Scale.TabIndex = 5;
            this.txbCrossXY_Scale.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            // 
            // chkGralSetPropLayer
            // 
            this.chkGralSetPropLayer.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.chkGralSetPropLayer.AutoSize = true;
            this.chkGralSetPropLayer.Location = new System.Drawing.Point(14, 154);
            this.chkGralSetPropLayer.Margin = new System.Windows.Forms.Padding(4);
            this.chkGralSetPropLayer.Name = "chkGralSetPropLayer";
            this.chkGralSetPropLayer.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkGralSetPropLayer.Size = new System.Drawing.Size(344, 21);
            this.chkGralSetPropLayer.TabIndex = 18;
            this.chkGralSetPropLayer.Text = "Asigar propiedas del layer a los objetos dibujados";
            this.chkGralSetPropLayer.UseVisualStyleBackColor = true;
            // 
            // txbCrossXY_Format
            // 
            this.txbCrossXY_Format.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txbCrossXY_Format.Location = new System.Drawing.Point(227, 115);
            this.txbCrossXY_Format.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbCrossXY_Format.Name = "txbCrossXY_Format";
            this.txbCrossXY_Format.Size = new System.Drawing.Size(187, 22);
            this.txbCrossXY_Format.TabIndex = 20;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(18, 120);
            this.label1.Name = "label1";
            this.label1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label1.Size = new System.Drawing.Size(60, 17);
            this.label1.TabIndex = 19;
            this.label1.Text = "Formato";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnCrossXYSettings
            // 
            this.btnCrossXYSettings.Location = new System.Drawing.Point(275, 190);
            this.btnCrossXYSettings.Margin = new System.Windows.Forms.Padding(4);
            this.btnCrossXYSettings.Name = "btnCrossXYSettings";
            this.btnCrossXYSettings.Size = new System.Drawing.Size(139, 28);
            this.btnCrossXYSettings.TabIndex = 21;
            this.btnCrossXYSettings.Text = "Guardar settings";
            this.btnCrossXYSettings.UseVisualStyleBackColor = true;
            this.btnCrossXYSettings.Click += new System.EventHandler(this.BtnCrossXYSettings_Click);
            // 
            // frmCrossXY
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(437, 231);
            this.Controls.Add(this.btnCrossXYSettings);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.txbCrossXY_WidthFactor);
            this.Controls.Add(this.label17);
            this.Controls.Add(this.txbCrossXY_Format);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.txbCrossXY_Scale);
            this.Controls.Add(this.txbCrossXY_Layer);
            this.Controls.Add(this.chkGralSetPropLayer);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.txbCrossXY_Name);
            this.Name = "frmCrossXY";
            this.ShowIcon = false;
            this.Text = "Cruceta Geolocalización";
            this.Load += new System.EventHandler(this.FrmCrossXY_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }



        #endregion

        private System.Windows.Forms.TextBox txbCrossXY_WidthFactor;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox txbCrossXY_Layer;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox txbCrossXY_Name;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.TextBox txbCrossXY_Scale;
        private System.Windows.Forms.CheckBox chkGralSetPropLayer;
        private System.Windows.Forms.TextBox txbCrossXY_Format;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnCrossXYSettings;
        private System.Windows.Forms.ToolTip ttHelp;
    }
}
