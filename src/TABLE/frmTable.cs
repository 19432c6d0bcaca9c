/*
 * Windows Forms dialog that edits the settings for drawing a table, keeps them between sessions,
 * and starts the drawing. On load, each text box and the check box are filled from stored values
 * read through ClassLicenseToolcaz.GetKeyRegistryWin. The save button writes the same eight keys
 * back with SetKeyRegistryWin. The draw button checks that the layer, and the linetype if one is
 * given, exist in the current drawing, then hides the form and passes the current field values
 * under those same keys to ClassTable.CadTable. Key names must match across load, save and draw,
 * or values will not carry through.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using Caldaria.Toolcaz.UTILS;
using Caldaria.Toolcaz.CAD;


namespace Caldaria.Toolcaz.TABLE
{
    public class frmTable : Form
    {
        /// <summary>
        /// InitializeComponent must run first because it creates ttHelp and tbxTable_DrawPlane,
        /// which SetToolTip uses.
        /// </summary>
        public frmTable()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();
            
            //Setup tool tip
            ttHelp.SetToolTip(tbxTable_DrawPlane, "Determina cuales tablas seran graficadas\n(ej. 1-5;8;11-13)");
        }
        #region CodigoGenerado

        private Button btnTableSettings;
        private Button btnTableDraw;
        private TextBox tbxTableNumCol;
        private Label label2;
        private CheckBox chkGralSetPropLayer;
        private GroupBox groupBox1;
        private TextBox tbxTableLayer;
        private Label label6;
        private TextBox tbxTableWFactor;
        private Label label5;
        private TextBox tbxTableHRow;
        private TextBox tbxTableHText;
        private Label label4;
        private Label label3;
        private Label label7;
        private TextBox tbxTableTitle;
        private Label label19;
        /// <summary>
        /// Takes a list of table numbers and ranges separated by semicolons, as the tooltip and
        /// label19 show, and reaches CadTable as raw text under "TableDrawPlane".
        /// </summary>
        private TextBox tbxTable_DrawPlane;
        private IContainer components = null;


       
 #endregion
       #region Eventos

        private void FrmTable_Load(object sender, EventArgs e)
        {
            // Convert.ToString turns a null result into an empty string, so a missing key leaves
            // the box blank instead of throwing.
            tbxTableLayer.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("TableLayer"));
            tbxTableNumCol.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("TableNumCol"));
            tbxTable_DrawPlane.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("TableDrawPlane"));
            tbxTableHRow.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("TableHRow"));
            tbxTableHText.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("TableHText"));
            tbxTableWFactor.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("TableWidthFactor"));
            tbxTableTitle.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("TableTitle"));
            // Reads back the "True"/"False" text that the save handler produces with
            // bool.ToString.
            chkGralSetPropLayer.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("GralSetPropLayer"));
        }


        private void BtnTableDraw_Click(object sender, EventArgs e)
        {
            string strError = string.Empty;
            int count = 0;
            string strLayerPropText = tbxTableLayer.Text.ToString().Trim();
            // Split always returns at least one element, so "Propiedad1" always exists below,
            // though it is empty when the field is blank.
            string[] arrLayerProp = strLayerPropText.Split(';');
            Dictionary<string, string> dicPropLayer = new Dictionary<string, string>();
            foreach (string prop in arrLayerProp)
            {
                // Parts are keyed in order, so "Cotas;7;DASHED" gives Propiedad1 = Cotas,
                // Propiedad2 = 7 and Propiedad3 = DASHED. The counter keeps every key unique, so
                // Add never meets a duplicate.
                count++;
                dicPropLayer.Add("Propiedad" + count, prop);
            }

            dicPropLayer.TryGetValue("Propiedad1", out string layerName);
            if (!ClassAutocad.HasLayer(layerName))
            {
                strError += "\n* El layer " + layerName + ".";
            }

            // With fewer than three parts, TryGetValue leaves linetype null, so the check is
            // skipped and only the layer is required.
            dicPropLayer.TryGetValue("Propiedad3", out string linetype);
            if (!string.IsNullOrEmpty(linetype) && !ClassAutocad.HasLineType(linetype))
            {
                strError += "\n* El tipo de línea " + linetype + ".";
            }

            // Both checks finish before anything is reported, so one message lists every missing
            // item and the form stays open for correction.
            if (strError != string.Empty)
            {
                strError = "Los siguientes elementos no existen en el dibujo actual: \n" + strError;
                MessageBox.Show(strError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {

                //Guardar la configuracion temporal

                Dictionary<string, string> configTable = new Dictionary<string, string>
                {
                    { "TableLayer", tbxTableLayer.Text.ToString() },
                    { "TableNumCol", tbxTableNumCol.Text.ToString()},
                    {"TableDrawPlane",tbxTable_DrawPlane.Text.ToString()},
                    { "TableHRow", tbxTableHRow.Text.ToString()},
                    { "TableHText", tbxTableHText.Text.ToString() },
                    { "TableWidthFactor", tbxTableWFactor.Text.ToString()},
                    { "TableTitle", tbxTableTitle.Text.ToString()},
                    { "GralSetPropLayer", chkGralSetPropLayer.Checked.ToString()},
                };

                //Ocultar el formulario
                this.Hide();

                //Lanzar el dibujar de la tabla
                ClassTable objClassTable = new ClassTable();
                // Values go to CadTable as typed and are not written to storage here; only the
                // save button persists them.
                objClassTable.CadTable(configTable);
            }



        }
        /// <summary>
        /// Writes the same keys FrmTable_Load reads, so saved values appear the next time the form
        /// loads.
        /// </summary>
        private void BtnTableSettings_Click(object sender, EventArgs e)
        {
            //Guardar la configuracion

            ClassLicenseToolcaz.SetKeyRegistryWin("TableLayer", tbxTableLayer.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("TableNumCol", tbxTableNumCol.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("TableDrawPlane", tbxTable_DrawPlane.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("TableHRow", tbxTableHRow.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("TableHText", tbxTableHText.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("TableWidthFactor", tbxTableWFactor.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("TableTitle", tbxTableTitle.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("GralSetPropLayer", chkGralSetPropLayer.Checked.ToString());

            MessageBox.Show("Configuración guardada", "Settings", MessageBoxButtons.OK);

        }

        #endregion

        /// <summary>
        /// Validar que este formato de entrada solo ingrese decimales y enteros el sender input, funciona con la tecla
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ValidateDecimal(object sender, KeyPressEventArgs e)
        {

            // A true result sets Handled, which makes the text box drop the typed character. The
            // handler is attached to tbxTableHText and tbxTableWFactor.
            e.Handled = ClassUtility.Utilities.OnlyDecimal(sender, e);
        }
        /// <summary>
        /// Validar que este formato de entrada solo ingrese numero enteros el sender input, funciona con la tecla
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ValidateInteger(object sender, KeyPressEventArgs e)
        {

            // Same mechanism as ValidateDecimal, attached to tbxTableNumCol and tbxTableHRow.
            e.Handled = ClassUtility.Utilities.OnlyInteger(sender, e);
        }


        /// <summary>
        /// Disposes resources used by the form.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                // components owns ttHelp, which InitializeComponent creates with this container,
                // so disposing it also releases the tooltip.
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnTableSettings = new System.Windows.Forms.Button();
            this.btnTableDraw = new System.Windows.Forms.Button();
            this.tbxTableNumCol = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.chkGralSetPropLayer = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label19 = new System.Windows.Forms.Label();
            this.tbxTable_DrawPlane = new System.Windows.Forms.TextBox();
            this.tbxTableLayer = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tbxTableWFactor = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tbxTableHRow = new System.Windows.Forms.TextBox();
            this.tbxTableHText = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.tbxTableTitle = new System.Windows.Forms.TextBox();
            this.ttHelp = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnTableSettings
            // 
            this.btnTableSettings.Location = new System.Drawing.Point(114, 341);
            this.btnTableSettings.Margin = new System.Windows.Forms.Padding(4);
            this.btnTableSettings.Name = "btnTableSettings";
            this.btnTableSettings.Size = new System.Drawing.Size(139, 28);
            this.btnTableSettings.TabIndex = 9;
            this.btnTableSettings.Text = "Guardar settings";
            this.btnTableSettings.UseVisualStyleBackColor = true;
            this.btnTableSettings.Click += new System.EventHandler(this.BtnTableSettings_Click);
            // 
            // btnTableDraw
            // 
            this.btnTableDraw.BackColor = System.Drawing.SystemColors.Control;
            this.btnTableDraw.Location = new System.Drawing.Point(261, 341);
            this.btnTableDraw.Margin = new System.Windows.Forms.Padding(4);
            this.btnTableDraw.Name = "btnTableDraw";
            this.btnTableDraw.Size = new System.Drawing.Size(191, 28);
            this.btnTableDraw.TabIndex = 10;
            this.btnTableDraw.Text = "Dibujar tabla";
            this.btnTableDraw.UseVisualStyleBackColor = false;
            this.btnTableDraw.Click += new System.EventHandler(this.BtnTableDraw_Click);
            // 
            // tbxTableNumCol
            // 
            this.tbxTableNumCol.Location = new System.Drawing.Point(242, 50);
            this.tbxTableNumCol.Name = "tbxTableNumCol";
            this.tbxTableNumCol.Size = new System.Drawing.Size(180, 22);
            this.tbxTableNumCol.TabIndex = 5;
            this.tbxTableNumCol.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateInteger);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 83);
            this.label2.Name = "label2";
            this.label2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label2.Size = new System.Drawing.Size(222, 17);
            this.label2.TabIndex = 7;
            this.label2.Text = "Altura fila (Número de caracteres)";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkGralSetPropLayer
            // 
            this.chkGralSetPropLayer.AutoSize = true;
            this.chkGralSetPropLayer.Location = new System.Drawing.Point(13, 312);
            this.chkGralSetPropLayer.Margin = new System.Windows.Forms.Padding(4);
            this.chkGralSetPropLayer.Name = "chkGralSetPropLayer";
            this.chkGralSetPropLayer.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkGralSetPropLayer.Size = new System.Drawing.Size(344, 21);
            this.chkGralSetPropLayer.TabIndex = 7;
            this.chkGralSetPropLayer.Text = "Asigar propiedas del layer a los objetos dibujados";
            this.chkGralSetPropLayer.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label19);
            this.groupBox1.Controls.Add(this.tbxTable_DrawPlane);
            this.groupBox1.Controls.Add(this.tbxTableLayer);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.tbxTableWFactor);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.tbxTableHRow);
            this.groupBox1.Controls.Add(this.tbxTableHText);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.tbxTableNumCol);
            this.groupBox1.Location = new System.Drawing.Point(13, 96);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.groupBox1.Size = new System.Drawing.Size(439, 208);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Configuraciones";
            // 
            // tbxTableLayer
            // 
            this.tbxTableLayer.Location = new System.Drawing.Point(242, 22);
            this.tbxTableLayer.Name = "tbxTableLayer";
            this.tbxTableLayer.Size = new System.Drawing.Size(180, 22);
            this.tbxTableLayer.TabIndex = 15;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(7, 28);
            this.label6.Name = "label6";
            this.label6.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label6.Size = new System.Drawing.Size(79, 17);
            this.label6.TabIndex = 14;
            this.label6.Text = "Layer tabla";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tbxTableWFactor
            // 
            this.tbxTableWFactor.Location = new System.Drawing.Point(242, 134);
            this.tbxTableWFactor.Name = "tbxTableWFactor";
            this.tbxTableWFactor.Size = new System.Drawing.Size(180, 22);
            this.tbxTableWFactor.TabIndex = 13;
            this.tbxTableWFactor.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(7, 139);
            this.label5.Name = "label5";
            this.label5.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label5.Size = new System.Drawing.Size(193, 17);
            this.label5.TabIndex = 12;
            this.label5.Text = "Factor escala ancho del texto";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tbxTableHRow
            // 
            this.tbxTableHRow.Location = new System.Drawing.Point(242, 78);
            this.tbxTableHRow.Name = "tbxTableHRow";
            this.tbxTableHRow.Size = new System.Drawing.Size(180, 22);
            this.tbxTableHRow.TabIndex = 11;
            this.tbxTableHRow.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateInteger);
            // 
            // tbxTableHText
            // 
            this.tbxTableHText.Location = new System.Drawing.Point(242, 106);
            this.tbxTableHText.Name = "tbxTableHText";
            this.tbxTableHText.Size = new System.Drawing.Size(180, 22);
            this.tbxTableHText.TabIndex = 10;
            this.tbxTableHText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 111);
            this.label4.Name = "label4";
            this.label4.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label4.Size = new System.Drawing.Size(149, 17);
            this.label4.TabIndex = 9;
            this.label4.Text = "Alto del texto (Reglilla)";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 55);
            this.label3.Name = "label3";
            this.label3.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label3.Size = new System.Drawing.Size(142, 17);
            this.label3.TabIndex = 7;
            this.label3.Text = "Número de columnas";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(12, 9);
            this.label7.Name = "label7";
            this.label7.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label7.Size = new System.Drawing.Size(113, 17);
            this.label7.TabIndex = 11;
            this.label7.Text = "Titulo de la tabla";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tbxTableTitle
            // 
            this.tbxTableTitle.Location = new System.Drawing.Point(13, 30);
            this.tbxTableTitle.MaxLength = 100;
            this.tbxTableTitle.Multiline = true;
            this.tbxTableTitle.Name = "tbxTableTitle";
            this.tbxTableTitle.Size = new System.Drawing.Size(439, 59);
            this.tbxTableTitle.TabIndex = 12;
            // 
            // label19
            // 
            this.label19.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(7, 164);
            this.label19.Name = "label19";
            this.label19.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label19.Size = new System.Drawing.Size(205, 17);
            this.label19.TabIndex = 35;
            this.label19.Text = "Tablas dibujar (ej. 1-5;8;11-13)";
            this.label19.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tbxTable_DrawPlane
            // 
            this.tbxTable_DrawPlane.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxTable_DrawPlane.Location = new System.Drawing.Point(242, 161);
            this.tbxTable_DrawPlane.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.tbxTable_DrawPlane.Name = "tbxTable_DrawPlane";
            this.tbxTable_DrawPlane.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.tbxTable_DrawPlane.Size = new System.Drawing.Size(180, 22);
            this.tbxTable_DrawPlane.TabIndex = 34;
            // 
            // ttHelp
            // 
            this.ttHelp.AutoPopDelay = 20000;
            this.ttHelp.InitialDelay = 100;
            this.ttHelp.IsBalloon = true;
            this.ttHelp.ReshowDelay = 50;
            // 
            // frmTable
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(472, 385);
            this.Controls.Add(this.tbxTableTitle);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.btnTableSettings);
            this.Controls.Add(this.btnTableDraw);
            this.Controls.Add(this.chkGralSetPropLayer);
            this.Controls.Add(this.groupBox1);
            this.Name = "frmTable";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Dibujar tabla";
            this.Load += new System.EventHandler(this.FrmTable_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        /// <summary>
        /// Created in InitializeComponent inside components and set up as a balloon that stays
        /// visible for 20000 ms.
        /// </summary>
        private ToolTip ttHelp;
    }
}
