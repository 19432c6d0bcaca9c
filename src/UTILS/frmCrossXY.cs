/*
 * Edits the cross block settings: block name, layer, scale, text width factor, text format and the
 * shared layer-properties flag. The constructor builds the controls and adds tooltips. Load fills
 * each box from its named key through ClassLicenseToolcaz.GetKeyRegistryWin. The save button
 * writes every box back through SetKeyRegistryWin, then closes the form. ValidateDecimal filters
 * keystrokes in the scale and width factor boxes.
 */
using System;
using System.Windows.Forms;
using Caldaria.Toolcaz;
using static Caldaria.Toolcaz.UTILS.ClassUtility;

namespace Caldaria.Toolcaz.UTILS
{
    public partial class frmCrossXY : Form
    {
 
        public frmCrossXY()
        {
            InitializeComponent();

            ttHelp.SetToolTip(this.txbCrossXY_Format, "Tipo de formato aplicado y valido para Excel. Ejemplos {STRING, INTEGER, DOUBLE, ### ### ##0.00}");
            ttHelp.SetToolTip(this.chkGralSetPropLayer, "Asignar propiedades del layer a cada objeto dibujado (Norma EPM-Colombia)");

        }

        private void FrmCrossXY_Load(object sender, EventArgs e)
        {
            // Convert.ToString turns a missing (null) value into an empty string, so absent keys
            // show empty boxes.
            txbCrossXY_Name.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("CrossXY_BckName"));
            txbCrossXY_Layer.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("CrossXY_BckLayer"));
            txbCrossXY_Scale.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("CrossXY_BckScale"));
            txbCrossXY_WidthFactor.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("CrossXY_TextWidthFactor"));
            txbCrossXY_Format.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("CrossXY_TextFormat"));

            // Null converts to false. Text must read "True" or "False" in any case, which matches
            // what the save handler writes, or Convert throws FormatException.
            chkGralSetPropLayer.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("GralSetPropLayer"));
        }

        private void BtnCrossXYSettings_Click(object sender, EventArgs e)
        {
            // Values are stored as typed text; nothing is parsed here.
            ClassLicenseToolcaz.SetKeyRegistryWin("CrossXY_BckName", this.txbCrossXY_Name.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("CrossXY_BckLayer", this.txbCrossXY_Layer.Text.ToString());            
            ClassLicenseToolcaz.SetKeyRegistryWin("CrossXY_BckScale", this.txbCrossXY_Scale.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("CrossXY_TextWidthFactor", this.txbCrossXY_WidthFactor.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("CrossXY_TextFormat", this.txbCrossXY_Format.Text.ToString());

            // frmGridXY reads and writes this same key, so saving either form changes the checkbox
            // of the other.
            ClassLicenseToolcaz.SetKeyRegistryWin("GralSetPropLayer", chkGralSetPropLayer.Checked.ToString());

            this.Close();
            // The form is already closed when this confirmation appears.
            MessageBox.Show("Configuración guardada", "Settings", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Setting Handled to true discards the typed character, so the result of OnlyDecimal
        /// decides whether the key reaches the box.
        /// </summary>
        private void ValidateDecimal(object sender, KeyPressEventArgs e)
        {
            (e.Handled) = Utilities.OnlyDecimal(sender, e);
        }
        private void ValidateInteger(object sender, KeyPressEventArgs e)

        {
            (e.Handled) = Utilities.OnlyInteger(sender, e);
        }
    }
}
