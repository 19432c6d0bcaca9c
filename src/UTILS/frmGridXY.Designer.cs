namespace Caldaria.Toolcaz.UTILS
{
    partial class frmGridXY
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
            this.label13 = new System.Windows.Forms.Label();
            this.txbGridXY_Layer = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.txbGridXY_HText = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.txbGridXY_WidthFactor = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txbGridXY_PrefixY = new System.Windows.Forms.TextBox();
            this.txbGridXY_Box = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.txbGridXY_PrefixX = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.txbGridXY_Format = new System.Windows.Forms.TextBox();
            this.btnCrossXYSettings = new System.Windows.Forms.Button();
            this.chkGralSetPropLayer = new System.Windows.Forms.CheckBox();
            this.txbGridXY_NumBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ttHelp = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(12, 16);
            this.label13.Name = "label13";
            this.label13.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label13.Size = new System.Drawing.Size(78, 17);
            this.label13.TabIndex = 16;
            this.label13.Text = "Layer grilla";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbGridXY_Layer
            // 
            this.txbGridXY_Layer.Location = new System.Drawing.Point(203, 11);
            this.txbGridXY_Layer.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbGridXY_Layer.Name = "txbGridXY_Layer";
            this.txbGridXY_Layer.Size = new System.Drawing.Size(187, 22);
            this.txbGridXY_Layer.TabIndex = 15;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(12, 42);
            this.label17.Name = "label17";
            this.label17.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label17.Size = new System.Drawing.Size(79, 17);
            this.label17.TabIndex = 18;
            this.label17.Text = "Altura texto";
            this.label17.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbGridXY_HText
            // 
            this.txbGridXY_HText.Location = new System.Drawing.Point(203, 37);
            this.txbGridXY_HText.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbGridXY_HText.Name = "txbGridXY_HText";
            this.txbGridXY_HText.Size = new System.Drawing.Size(187, 22);
            this.txbGridXY_HText.TabIndex = 17;
            this.txbGridXY_HText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(12, 68);
            this.label12.Name = "label12";
            this.label12.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label12.Size = new System.Drawing.Size(148, 17);
            this.label12.TabIndex = 19;
            this.label12.Text = "Factor ancho del texto";
            this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbGridXY_WidthFactor
            // 
            this.txbGridXY_WidthFactor.Location = new System.Drawing.Point(203, 63);
            this.txbGridXY_WidthFactor.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbGridXY_WidthFactor.Name = "txbGridXY_WidthFactor";
            this.txbGridXY_WidthFactor.Size = new System.Drawing.Size(187, 22);
            this.txbGridXY_WidthFactor.TabIndex = 20;
            this.txbGridXY_WidthFactor.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 198);
            this.label1.Name = "label1";
            this.label1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label1.Size = new System.Drawing.Size(110, 17);
            this.label1.TabIndex = 21;
            this.label1.Text = "Prefijo Norte (Y)";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbGridXY_PrefixY
            // 
            this.txbGridXY_PrefixY.Location = new System.Drawing.Point(203, 193);
            this.txbGridXY_PrefixY.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbGridXY_PrefixY.Name = "txbGridXY_PrefixY";
            this.txbGridXY_PrefixY.Size = new System.Drawing.Size(187, 22);
            this.txbGridXY_PrefixY.TabIndex = 22;
            // 
            // txbGridXY_Box
            // 
            this.txbGridXY_Box.Location = new System.Drawing.Point(203, 89);
            this.txbGridXY_Box.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbGridXY_Box.Name = "txbGridXY_Box";
            this.txbGridXY_Box.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.txbGridXY_Box.Size = new System.Drawing.Size(187, 22);
            this.txbGridXY_Box.TabIndex = 27;
            this.txbGridXY_Box.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateInteger);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(12, 94);
            this.label10.Name = "label10";
            this.label10.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label10.Size = new System.Drawing.Size(167, 17);
            this.label10.TabIndex = 28;
            this.label10.Text = "Dimensión cuadricula (■)";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbGridXY_PrefixX
            // 
            this.txbGridXY_PrefixX.Location = new System.Drawing.Point(203, 167);
            this.txbGridXY_PrefixX.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbGridXY_PrefixX.Name = "txbGridXY_PrefixX";
            this.txbGridXY_PrefixX.Size = new System.Drawing.Size(187, 22);
            this.txbGridXY_PrefixX.TabIndex = 22;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 172);
            this.label5.Name = "label5";
            this.label5.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label5.Size = new System.Drawing.Size(103, 17);
            this.label5.TabIndex = 21;
            this.label5.Text = "Prefijo Este (X)";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 146);
            this.label6.Name = "label6";
            this.label6.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label6.Size = new System.Drawing.Size(123, 17);
            this.label6.TabIndex = 29;
            this.label6.Text = "Formato Ejes (XY)";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbGridXY_Format
            // 
            this.txbGridXY_Format.Location = new System.Drawing.Point(203, 141);
            this.txbGridXY_Format.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbGridXY_Format.Name = "txbGridXY_Format";
            this.txbGridXY_Format.Size = new System.Drawing.Size(187, 22);
            this.txbGridXY_Format.TabIndex = 30;
            // 
            // btnCrossXYSettings
            // 
            this.btnCrossXYSettings.Location = new System.Drawing.Point(251, 265);
            this.btnCrossXYSettings.Margin = new System.Windows.Forms.Padding(4);
            this.btnCrossXYSettings.Name = "btnCrossXYSettings";
            this.btnCrossXYSettings.Size = new System.Drawing.Size(139, 28);
            this.btnCrossXYSettings.TabIndex = 38;
            this.btnCrossXYSettings.Text = "Guardar settings";
            this.btnCrossXYSettings.UseVisualStyleBackColor = true;
            this.btnCrossXYSettings.Click += new System.EventHandler(this.BtnCrossXYSettings_Click);
            // 
            // chkGralSetPropLayer
            // 
            this.chkGralSetPropLayer.AutoSize = true;
            this.chkGralSetPropLayer.Location = new System.Drawing.Point(15, 236);
            this.chkGralSetPropLayer.Margin = new System.Windows.Forms.Padding(4);
            this.chkGralSetPropLayer.Name = "chkGralSetPropLayer";
            this.chkGralSetPropLayer.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkGralSetPropLayer.Size = new System.Drawing.Size(344, 21);
            this.chkGralSetPropLayer.TabIndex = 37;
            this.chkGralSetPropLayer.Text = "Asigar propiedas del layer a los objetos dibujados";
            this.chkGralSetPropLayer.UseVisualStyleBackColor = true;
            // 
            // txbGridXY_NumBox
            // 
            this.txbGridXY_NumBox.Location = new System.Drawing.Point(203, 115);
            this.txbGridXY_NumBox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbGridXY_NumBox.Name = "txbGridXY_NumBox";
            this.txbGridXY_NumBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.txbGridXY_NumBox.Size = new System.Drawing.Size(187, 22);
            this.txbGridXY_NumBox.TabIndex = 39;
            this.txbGridXY_NumBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateInteger);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 120);
            this.label2.Name = "label2";
            this.label2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label2.Size = new System.Drawing.Size(146, 17);
            this.label2.TabIndex = 40;
            this.label2.Text = "Número de recuadros";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // frmGridXY
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(404, 303);
            this.Controls.Add(this.txbGridXY_NumBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txbGridXY_PrefixY);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txbGridXY_PrefixX);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.btnCrossXYSettings);
            this.Controls.Add(this.chkGralSetPropLayer);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txbGridXY_Format);
            this.Controls.Add(this.txbGridXY_Box);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.txbGridXY_WidthFactor);
            this.Controls.Add(this.label17);
            this.Controls.Add(this.txbGridXY_HText);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.txbGridXY_Layer);
            this.Name = "frmGridXY";
            this.Text = "Grilla Geolocalización";
            this.Load += new System.EventHandler(this.FrmGridXY_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox txbGridXY_Layer;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.TextBox txbGridXY_HText;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox txbGridXY_WidthFactor;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txbGridXY_PrefixY;
        private System.Windows.Forms.TextBox txbGridXY_Box;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox txbGridXY_PrefixX;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txbGridXY_Format;
        private System.Windows.Forms.Button btnCrossXYSettings;
        private System.Windows.Forms.CheckBox chkGralSetPropLayer;
        private System.Windows.Forms.TextBox txbGridXY_NumBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ToolTip ttHelp;
    }
}
