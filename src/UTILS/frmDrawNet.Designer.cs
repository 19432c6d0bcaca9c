namespace Caldaria.Toolcaz.UTILS
{
    partial class frmDrawNet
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
            this.label1 = new System.Windows.Forms.Label();
            this.txbDrawNet_Name = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txbDrawNet_Layer = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txbDrawNet_Scale = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txbDrawNet_WidthFactor = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txbDrawNet_LinkLayer = new System.Windows.Forms.TextBox();
            this.chkGralSetPropLayer = new System.Windows.Forms.CheckBox();
            this.btnDrawNetSettings = new System.Windows.Forms.Button();
            this.ttHelp = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(18, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(193, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "Nombre del bloque nodo";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbDrawNet_Name
            // 
            this.txbDrawNet_Name.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txbDrawNet_Name.Location = new System.Drawing.Point(227, 11);
            this.txbDrawNet_Name.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbDrawNet_Name.Name = "txbDrawNet_Name";
            this.txbDrawNet_Name.Size = new System.Drawing.Size(187, 22);
            this.txbDrawNet_Name.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(18, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(193, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "Layer del nodo";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbDrawNet_Layer
            // 
            this.txbDrawNet_Layer.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txbDrawNet_Layer.Location = new System.Drawing.Point(227, 37);
            this.txbDrawNet_Layer.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbDrawNet_Layer.Name = "txbDrawNet_Layer";
            this.txbDrawNet_Layer.Size = new System.Drawing.Size(187, 22);
            this.txbDrawNet_Layer.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(18, 68);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(193, 17);
            this.label3.TabIndex = 4;
            this.label3.Text = "Escala del bloque";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbDrawNet_Scale
            // 
            this.txbDrawNet_Scale.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txbDrawNet_Scale.Location = new System.Drawing.Point(227, 63);
            this.txbDrawNet_Scale.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbDrawNet_Scale.Name = "txbDrawNet_Scale";
            this.txbDrawNet_Scale.Size = new System.Drawing.Size(187, 22);
            this.txbDrawNet_Scale.TabIndex = 5;
            this.txbDrawNet_Scale.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(18, 94);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(193, 17);
            this.label4.TabIndex = 6;
            this.label4.Text = "Factor escala ancho del texto";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbDrawNet_WidthFactor
            // 
            this.txbDrawNet_WidthFactor.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txbDrawNet_WidthFactor.Location = new System.Drawing.Point(227, 89);
            this.txbDrawNet_WidthFactor.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbDrawNet_WidthFactor.Name = "txbDrawNet_WidthFactor";
            this.txbDrawNet_WidthFactor.Size = new System.Drawing.Size(187, 22);
            this.txbDrawNet_WidthFactor.TabIndex = 7;
            this.txbDrawNet_WidthFactor.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            // 
            // label5
            // 
            this.label5.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(18, 120);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(193, 17);
            this.label5.TabIndex = 8;
            this.label5.Text = "Layer del tramo";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbDrawNet_LinkLayer
            // 
            this.txbDrawNet_LinkLayer.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txbDrawNet_LinkLayer.Location = new System.Drawing.Point(227, 115);
            this.txbDrawNet_LinkLayer.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txbDrawNet_LinkLayer.Name = "txbDrawNet_LinkLayer";
            this.txbDrawNet_LinkLayer.Size = new System.Drawing.Size(187, 22);
            this.txbDrawNet_LinkLayer.TabIndex = 9;
            // 
            // chkGralSetPropLayer
            // 
            this.chkGralSetPropLayer.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.chkGralSetPropLayer.AutoSize = true;
            this.chkGralSetPropLayer.Location = new System.Drawing.Point(14, 154);
            this.chkGralSetPropLayer.Margin = new System.Windows.Forms.Padding(4);
            this.chkGralSetPropLayer.Name = "chkGralSetPropLayer";
            this.chkGralSetPropLayer.Size = new System.Drawing.Size(344, 21);
            this.chkGralSetPropLayer.TabIndex = 10;
            this.chkGralSetPropLayer.Text = "Asigar propiedas del layer a los objetos dibujados";
            this.chkGralSetPropLayer.UseVisualStyleBackColor = true;
            // 
            // btnDrawNetSettings
            // 
            this.btnDrawNetSettings.Location = new System.Drawing.Point(275, 190);
            this.btnDrawNetSettings.Margin = new System.Windows.Forms.Padding(4);
            this.btnDrawNetSettings.Name = "btnDrawNetSettings";
            this.btnDrawNetSettings.Size = new System.Drawing.Size(139, 28);
            this.btnDrawNetSettings.TabIndex = 11;
            this.btnDrawNetSettings.Text = "Guardar settings";
            this.btnDrawNetSettings.UseVisualStyleBackColor = true;
            this.btnDrawNetSettings.Click += new System.EventHandler(this.BtnDrawNetSettings_Click);
            // 
            // frmDrawNet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(437, 231);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txbDrawNet_Name);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txbDrawNet_Layer);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txbDrawNet_Scale);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txbDrawNet_WidthFactor);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txbDrawNet_LinkLayer);
            this.Controls.Add(this.chkGralSetPropLayer);
            this.Controls.Add(this.btnDrawNetSettings);
            this.Name = "frmDrawNet";
            this.ShowIcon = false;
            this.Text = "Dibujo de redes";
            this.Load += new System.EventHandler(this.FrmDrawNet_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txbDrawNet_Name;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txbDrawNet_Layer;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txbDrawNet_Scale;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txbDrawNet_WidthFactor;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txbDrawNet_LinkLayer;
        private System.Windows.Forms.CheckBox chkGralSetPropLayer;
        private System.Windows.Forms.Button btnDrawNetSettings;
        private System.Windows.Forms.ToolTip ttHelp;
    }
}
