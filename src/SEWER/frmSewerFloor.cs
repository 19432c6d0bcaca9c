/*
 * Shows a settings dialog for the plan-view sewer drawing and hands its values to
 * ClassSewer.SewerFloor. On Load each control is filled from a per-user registry value read
 * through ClassLicenseToolcaz. The settings button writes every control back under the same names.
 * The draw button copies every control into a ClassSettingsSewer and starts the drawing. Only the
 * settings button writes the registry, so a dialog created later loads the last saved values, not
 * the last drawn ones.
 */
using System;
using System.Windows.Forms;

using Caldaria.Toolcaz.UTILS;

namespace Caldaria.Toolcaz.SEWER {
    /// <summary>
    /// Dialog for drawing the sewer network in plan view. One control per setting SewerFloor reads, loaded
    /// from the registry on Load, written back by the settings button, passed to the drawing by the draw button.
    /// </summary>
    public class frmSewerFloor : Form {
        /// <summary>
        /// Each check box turns one drawn item on, and the text boxes after it hold that item's
        /// block name, layer or numbers. Registry key, control and ClassSettingsSewer property
        /// share one name apart from the control prefix.
        /// </summary>
        private CheckBox chkSBlocks;
        private TextBox txbSBlocks_Scale;
        private TextBox txbSBlocks_WidthFactor;
        private CheckBox chkSBlocksMid;
        private TextBox txbSBlocksMid_Scale;
        private TextBox txbSBlocksMid_WidthFactor;
        private CheckBox chkSPolylines;
        private CheckBox chkSBlocksStart;
        private CheckBox chkSBlocksEnd;
        private CheckBox chk3D;
        private CheckBox chkGralSetPropLayer;
        private CheckBox chkSElevInvert;
        /// <summary>
        /// Name and layer boxes take free text and have no KeyPress filter. Every Scale,
        /// WidthFactor and Offset box is filtered through ValidateDecimal.
        /// </summary>
        private TextBox txbSElevInvert_Name;
        private TextBox txbSElevInvert_Layer;
        private TextBox txbSElevInvert_Scale;
        private TextBox txbSElevInvert_WidthFactor;
        private TextBox txbSElevInvert_Offset;
        private TextBox txbSElevInvert_Offset_StartLink;
        private CheckBox chkSBlockCross;
        private TextBox txbSBlockCross_Name;
        private TextBox txbSBlockCross_Layer;
        private TextBox txbSBlockCross_Scale;
        private TextBox txbSBlockCross_WidthFactor;
        /// <summary>
        /// Labels only carry captions and are never read by the handlers.
        /// </summary>
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label label8;
        private Label label9;
        private Label label10;
        private Label label11;
        private Label label12;
        private Label label13;
        private Label label14;
        private Button btnSewerFloorDraw;
        private Button btnSewerFloorSettings;
        /// <summary>
        /// Stays null because InitializeComponent creates no component container, so Dispose skips
        /// it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region windows form Code
        /// <summary>
        /// InitializeComponent also wires Load and both button handlers, so the controls are filled
        /// from the registry before the dialog is first shown.
        /// </summary>
        public frmSewerFloor() {
            InitializeComponent();
        }
        /// <summary>
        /// A value never saved comes back null, which Convert.ToBoolean turns into false and
        /// Convert.ToString into an empty string, so a first run opens with items off and boxes
        /// empty. Check boxes read back the True or False text the settings button stores. Any
        /// other stored text makes Convert.ToBoolean throw FormatException.
        /// </summary>
        private void FrmSewerFloor_Load(Object sender, EventArgs e) {
            // Each control is read from the registry key named after the setting it fills.
            chkSBlocks.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("SBlocks"));
            txbSBlocks_Scale.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("SBlocks_Scale"));
            txbSBlocks_WidthFactor.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("SBlocks_WidthFactor"));
            chkSBlocksMid.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("SBlocksMid"));
            txbSBlocksMid_Scale.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("SBlocksMid_Scale"));
            txbSBlocksMid_WidthFactor.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("SBlocksMid_WidthFactor"));
            chkSPolylines.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("SPolylines"));
            chkSBlocksStart.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("SBlocksStart"));
            chkSBlocksEnd.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("SBlocksEnd"));
            // The registry key and the property are Gral3D, although the control is chk3D.
            chk3D.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("Gral3D"));
            chkGralSetPropLayer.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("GralSetPropLayer"));
            chkSElevInvert.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("SElevInvert"));
            txbSElevInvert_Name.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("SElevInvert_Name"));
            txbSElevInvert_Layer.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("SElevInvert_Layer"));
            txbSElevInvert_Scale.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("SElevInvert_Scale"));
            txbSElevInvert_WidthFactor.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("SElevInvert_WidthFactor"));
            txbSElevInvert_Offset.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("SElevInvert_Offset"));
            txbSElevInvert_Offset_StartLink.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("SElevInvert_Offset_StartLink"));
            chkSBlockCross.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("SBlockCross"));
            txbSBlockCross_Name.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("SBlockCross_Name"));
            txbSBlockCross_Layer.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("SBlockCross_Layer"));
            txbSBlockCross_Scale.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("SBlockCross_Scale"));
            txbSBlockCross_WidthFactor.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("SBlockCross_WidthFactor"));
        } // FrmSewerFloor_Load

        private void BtnSewerFloorDraw_Click(Object sender, EventArgs e) {
            var ss = new ClassSettingsSewer();
            ss.SBlocks = chkSBlocks.Checked;
            ss.SBlocks_Scale = Convert.ToDouble(txbSBlocks_Scale.Text);
            ss.SBlocks_WidthFactor = Convert.ToDouble(txbSBlocks_WidthFactor.Text);
            ss.SBlocksMid = chkSBlocksMid.Checked;
            ss.SBlocksMid_Scale = Convert.ToDouble(txbSBlocksMid_Scale.Text);
            ss.SBlocksMid_WidthFactor = Convert.ToDouble(txbSBlocksMid_WidthFactor.Text);
            ss.SPolylines = chkSPolylines.Checked;
            ss.SBlocksStart = chkSBlocksStart.Checked;
            ss.SBlocksEnd = chkSBlocksEnd.Checked;
            ss.Gral3D = chk3D.Checked;
            ss.GralSetPropLayer = chkGralSetPropLayer.Checked;
            ss.SElevInvert = chkSElevInvert.Checked;
            // Name and layer text pass through unchecked, so an empty box gives an empty string.
            ss.SElevInvert_Name = txbSElevInvert_Name.Text;
            ss.SElevInvert_Layer = txbSElevInvert_Layer.Text;
            ss.SElevInvert_Scale = Convert.ToDouble(txbSElevInvert_Scale.Text);
            ss.SElevInvert_WidthFactor = Convert.ToDouble(txbSElevInvert_WidthFactor.Text);
            ss.SElevInvert_Offset = Convert.ToDouble(txbSElevInvert_Offset.Text);
            ss.SElevInvert_Offset_StartLink = Convert.ToDouble(txbSElevInvert_Offset_StartLink.Text);
            ss.SBlockCross = chkSBlockCross.Checked;
            ss.SBlockCross_Name = txbSBlockCross_Name.Text;
            ss.SBlockCross_Layer = txbSBlockCross_Layer.Text;
            ss.SBlockCross_Scale = Convert.ToDouble(txbSBlockCross_Scale.Text);
            ss.SBlockCross_WidthFactor = Convert.ToDouble(txbSBlockCross_WidthFactor.Text);
            // The dialog is hidden, not closed or disposed, before SewerFloor runs. It stays off
            // screen during the drawing, and the same instance keeps its values.
            this.Hide();
            // A new ClassSewer is created for each draw, and the settings object is its only input
            // from this dialog.
            new ClassSewer().SewerFloor(ss);
        }
        /// <summary>
        /// Text is stored as typed, with no number check, and check boxes are stored as True or
        /// False. Load reads these back unchanged, so a saved number is parsed by the draw button
        /// under whatever culture is current at that time.
        /// </summary>
        private void BtnSewerFloorSettings_Click(Object sender, EventArgs e) {
            ClassLicenseToolcaz.SetKeyRegistryWin("SBlocks", chkSBlocks.Checked.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("SBlocks_Scale", txbSBlocks_Scale.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("SBlocks_WidthFactor", txbSBlocks_WidthFactor.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("SBlocksMid", chkSBlocksMid.Checked.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("SBlocksMid_Scale", txbSBlocksMid_Scale.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("SBlocksMid_WidthFactor", txbSBlocksMid_WidthFactor.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("SPolylines", chkSPolylines.Checked.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("SBlocksStart", chkSBlocksStart.Checked.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("SBlocksEnd", chkSBlocksEnd.Checked.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("Gral3D", chk3D.Checked.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("GralSetPropLayer", chkGralSetPropLayer.Checked.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("SElevInvert", chkSElevInvert.Checked.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("SElevInvert_Name", txbSElevInvert_Name.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("SElevInvert_Layer", txbSElevInvert_Layer.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("SElevInvert_Scale", txbSElevInvert_Scale.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("SElevInvert_WidthFactor", txbSElevInvert_WidthFactor.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("SElevInvert_Offset", txbSElevInvert_Offset.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("SElevInvert_Offset_StartLink", txbSElevInvert_Offset_StartLink.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("SBlockCross", chkSBlockCross.Checked.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("SBlockCross_Name", txbSBlockCross_Name.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("SBlockCross_Layer", txbSBlockCross_Layer.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("SBlockCross_Scale", txbSBlockCross_Scale.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("SBlockCross_WidthFactor", txbSBlockCross_WidthFactor.Text);
            // Shown only after every value has been written, because a failing write throws before
            // reaching it.
            MessageBox.Show("Configuración guardada", "Settings", MessageBoxButtons.OK);
        }
        /// <summary>
        /// Handles KeyPress for the numeric boxes. When OnlyDecimal returns true, setting Handled
        /// drops the typed character from the box.
        /// </summary>
        private void ValidateDecimal(object sender, KeyPressEventArgs e) {
            e.Handled = ClassUtility.Utilities.OnlyDecimal(sender, e);
        }

        /// <summary>
        /// base.Dispose also disposes the controls that InitializeComponent added to Controls.
        /// </summary>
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
            this.chkSBlocks = new System.Windows.Forms.CheckBox();
            this.txbSBlocks_Scale = new System.Windows.Forms.TextBox();
            this.txbSBlocks_WidthFactor = new System.Windows.Forms.TextBox();
            this.chkSBlocksMid = new System.Windows.Forms.CheckBox();
            this.txbSBlocksMid_Scale = new System.Windows.Forms.TextBox();
            this.txbSBlocksMid_WidthFactor = new System.Windows.Forms.TextBox();
            this.chkSPolylines = new System.Windows.Forms.CheckBox();
            this.chkSBlocksStart = new System.Windows.Forms.CheckBox();
            this.chkSBlocksEnd = new System.Windows.Forms.CheckBox();
            this.chk3D = new System.Windows.Forms.CheckBox();
            this.chkGralSetPropLayer = new System.Windows.Forms.CheckBox();
            this.chkSElevInvert = new System.Windows.Forms.CheckBox();
            this.txbSElevInvert_Name = new System.Windows.Forms.TextBox();
            this.txbSElevInvert_Layer = new System.Windows.Forms.TextBox();
            this.txbSElevInvert_Scale = new System.Windows.Forms.TextBox();
            this.txbSElevInvert_WidthFactor = new System.Windows.Forms.TextBox();
            this.txbSElevInvert_Offset = new System.Windows.Forms.TextBox();
            this.txbSElevInvert_Offset_StartLink = new System.Windows.Forms.TextBox();
            this.chkSBlockCross = new System.Windows.Forms.CheckBox();
            this.txbSBlockCross_Name = new System.Windows.Forms.TextBox();
            this.txbSBlockCross_Layer = new System.Windows.Forms.TextBox();
            this.txbSBlockCross_Scale = new System.Windows.Forms.TextBox();
            this.txbSBlockCross_WidthFactor = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.btnSewerFloorDraw = new System.Windows.Forms.Button();
            this.btnSewerFloorSettings = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.chkSBlocks.AutoSize = true;
            this.chkSBlocks.Location = new System.Drawing.Point(12, 12);
            this.chkSBlocks.Name = "chkSBlocks";
            this.chkSBlocks.Text = "BLOQUES -> Hoja [BLOCKS] -> Pozos";
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(30, 41);
            this.label1.Text = "Escala del bloque";
            this.txbSBlocks_Scale.Location = new System.Drawing.Point(282, 38);
            this.txbSBlocks_Scale.Name = "txbSBlocks_Scale";
            this.txbSBlocks_Scale.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(30, 67);
            this.label2.Text = "Factor escala ancho del texto";
            this.txbSBlocks_WidthFactor.Location = new System.Drawing.Point(282, 64);
            this.txbSBlocks_WidthFactor.Name = "txbSBlocks_WidthFactor";
            this.txbSBlocks_WidthFactor.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            this.chkSBlocksMid.AutoSize = true;
            this.chkSBlocksMid.Location = new System.Drawing.Point(12, 90);
            this.chkSBlocksMid.Name = "chkSBlocksMid";
            this.chkSBlocksMid.Text = "BLOQUES INTERMEDIOS -> Hoja [POLYLINES]";
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(30, 119);
            this.label3.Text = "Escala del bloque";
            this.txbSBlocksMid_Scale.Location = new System.Drawing.Point(282, 116);
            this.txbSBlocksMid_Scale.Name = "txbSBlocksMid_Scale";
            this.txbSBlocksMid_Scale.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(30, 145);
            this.label4.Text = "Factor escala ancho del texto";
            this.txbSBlocksMid_WidthFactor.Location = new System.Drawing.Point(282, 142);
            this.txbSBlocksMid_WidthFactor.Name = "txbSBlocksMid_WidthFactor";
            this.txbSBlocksMid_WidthFactor.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            this.chkSPolylines.AutoSize = true;
            this.chkSPolylines.Location = new System.Drawing.Point(12, 168);
            this.chkSPolylines.Name = "chkSPolylines";
            this.chkSPolylines.Text = "POLILÍNEAS -> Hojas [POLYLINES] / [VERTICES]";
            this.chkSBlocksStart.AutoSize = true;
            this.chkSBlocksStart.Location = new System.Drawing.Point(12, 194);
            this.chkSBlocksStart.Name = "chkSBlocksStart";
            this.chkSBlocksStart.Text = "BLOQUES INICIO de tramo -> Hoja [POLYLINES]";
            this.chkSBlocksEnd.AutoSize = true;
            this.chkSBlocksEnd.Location = new System.Drawing.Point(12, 220);
            this.chkSBlocksEnd.Name = "chkSBlocksEnd";
            this.chkSBlocksEnd.Text = "BLOQUES FIN de tramo -> Hoja [POLYLINES]";
            this.chk3D.AutoSize = true;
            this.chk3D.Location = new System.Drawing.Point(12, 246);
            this.chk3D.Name = "chk3D";
            this.chk3D.Text = "Dibujo en 3D";
            this.chkGralSetPropLayer.AutoSize = true;
            this.chkGralSetPropLayer.Location = new System.Drawing.Point(12, 272);
            this.chkGralSetPropLayer.Name = "chkGralSetPropLayer";
            this.chkGralSetPropLayer.Text = "Asignar propiedades del layer a los objetos dibujados";
            this.chkSElevInvert.AutoSize = true;
            this.chkSElevInvert.Location = new System.Drawing.Point(402, 12);
            this.chkSElevInvert.Name = "chkSElevInvert";
            this.chkSElevInvert.Text = "COTAS BATEA -> Hoja [ELEV_INVERT]";
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(420, 41);
            this.label5.Text = "Nombre del bloque";
            this.txbSElevInvert_Name.Location = new System.Drawing.Point(672, 38);
            this.txbSElevInvert_Name.Name = "txbSElevInvert_Name";
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(420, 67);
            this.label6.Text = "Layer del bloque";
            this.txbSElevInvert_Layer.Location = new System.Drawing.Point(672, 64);
            this.txbSElevInvert_Layer.Name = "txbSElevInvert_Layer";
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(420, 93);
            this.label7.Text = "Escala del bloque";
            this.txbSElevInvert_Scale.Location = new System.Drawing.Point(672, 90);
            this.txbSElevInvert_Scale.Name = "txbSElevInvert_Scale";
            this.txbSElevInvert_Scale.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(420, 119);
            this.label8.Text = "Factor escala ancho del texto";
            this.txbSElevInvert_WidthFactor.Location = new System.Drawing.Point(672, 116);
            this.txbSElevInvert_WidthFactor.Name = "txbSElevInvert_WidthFactor";
            this.txbSElevInvert_WidthFactor.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(420, 145);
            this.label9.Text = "Distancia desde el pozo";
            this.txbSElevInvert_Offset.Location = new System.Drawing.Point(672, 142);
            this.txbSElevInvert_Offset.Name = "txbSElevInvert_Offset";
            this.txbSElevInvert_Offset.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(420, 171);
            this.label10.Text = "Distancia desde el pozo (arranque)";
            this.txbSElevInvert_Offset_StartLink.Location = new System.Drawing.Point(672, 168);
            this.txbSElevInvert_Offset_StartLink.Name = "txbSElevInvert_Offset_StartLink";
            this.txbSElevInvert_Offset_StartLink.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            this.chkSBlockCross.AutoSize = true;
            this.chkSBlockCross.Location = new System.Drawing.Point(402, 194);
            this.chkSBlockCross.Name = "chkSBlockCross";
            this.chkSBlockCross.Text = "CRUCES -> Hoja [CROSSINGS]";
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(420, 223);
            this.label11.Text = "Nombre del bloque";
            this.txbSBlockCross_Name.Location = new System.Drawing.Point(672, 220);
            this.txbSBlockCross_Name.Name = "txbSBlockCross_Name";
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(420, 249);
            this.label12.Text = "Layer del bloque";
            this.txbSBlockCross_Layer.Location = new System.Drawing.Point(672, 246);
            this.txbSBlockCross_Layer.Name = "txbSBlockCross_Layer";
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(420, 275);
            this.label13.Text = "Escala de la línea";
            this.txbSBlockCross_Scale.Location = new System.Drawing.Point(672, 272);
            this.txbSBlockCross_Scale.Name = "txbSBlockCross_Scale";
            this.txbSBlockCross_Scale.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(420, 301);
            this.label14.Text = "Factor escala ancho del texto";
            this.txbSBlockCross_WidthFactor.Location = new System.Drawing.Point(672, 298);
            this.txbSBlockCross_WidthFactor.Name = "txbSBlockCross_WidthFactor";
            this.txbSBlockCross_WidthFactor.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateDecimal);
            this.btnSewerFloorSettings.Location = new System.Drawing.Point(419, 334);
            this.btnSewerFloorSettings.Name = "btnSewerFloorSettings";
            this.btnSewerFloorSettings.Size = new System.Drawing.Size(130, 26);
            this.btnSewerFloorSettings.Text = "Guardar settings";
            this.btnSewerFloorSettings.Click += new System.EventHandler(this.BtnSewerFloorSettings_Click);
            this.btnSewerFloorDraw.Location = new System.Drawing.Point(557, 334);
            this.btnSewerFloorDraw.Name = "btnSewerFloorDraw";
            this.btnSewerFloorDraw.Size = new System.Drawing.Size(223, 26);
            this.btnSewerFloorDraw.Text = "Dibujar planta alcantarillado";
            this.btnSewerFloorDraw.Click += new System.EventHandler(this.BtnSewerFloorDraw_Click);
            this.ClientSize = new System.Drawing.Size(792, 372);
            this.Controls.Add(this.chkSBlocks);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txbSBlocks_Scale);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txbSBlocks_WidthFactor);
            this.Controls.Add(this.chkSBlocksMid);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txbSBlocksMid_Scale);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txbSBlocksMid_WidthFactor);
            this.Controls.Add(this.chkSPolylines);
            this.Controls.Add(this.chkSBlocksStart);
            this.Controls.Add(this.chkSBlocksEnd);
            this.Controls.Add(this.chk3D);
            this.Controls.Add(this.chkGralSetPropLayer);
            this.Controls.Add(this.chkSElevInvert);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txbSElevInvert_Name);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txbSElevInvert_Layer);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txbSElevInvert_Scale);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.txbSElevInvert_WidthFactor);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.txbSElevInvert_Offset);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.txbSElevInvert_Offset_StartLink);
            this.Controls.Add(this.chkSBlockCross);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.txbSBlockCross_Name);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.txbSBlockCross_Layer);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.txbSBlockCross_Scale);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.txbSBlockCross_WidthFactor);
            this.Controls.Add(this.btnSewerFloorSettings);
            this.Controls.Add(this.btnSewerFloorDraw);
            this.Name = "frmSewerFloor";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Dibujar alcantarillado en PLANTA";
            this.Load += new System.EventHandler(this.FrmSewerFloor_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        } // InitializeComponent
        #endregion
    }
}
