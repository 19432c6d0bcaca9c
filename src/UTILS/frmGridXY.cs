/*
 * Edits the coordinate grid settings: layer, text height, text width factor, box size, number of
 * boxes, axis format, and east and north prefixes, plus the layer-properties flag it shares with
 * frmCrossXY. The constructor builds the controls and adds tooltips. Load copies each value from
 * its named key via ClassLicenseToolcaz.GetKeyRegistryWin into its box. The save button writes all
 * nine values back with SetKeyRegistryWin and closes the form. KeyPress handlers filter typing:
 * decimals for text height and width factor, integers for box size and box count.
 */
using System;
using System.Windows.Forms;
using Caldaria.Toolcaz;
using static Caldaria.Toolcaz.UTILS.ClassUtility;

namespace Caldaria.Toolcaz.UTILS
{
    public partial class frmGridXY : Form
    {
        public frmGridXY()
        {
            InitializeComponent();

            ttHelp.SetToolTip(this.txbGridXY_Box, "Dimensión de la cuadrícula");
            ttHelp.SetToolTip(this.txbGridXY_NumBox, "Número de recuadros a dibujar de la cuadrícula");
            ttHelp.SetToolTip(this.chkGralSetPropLayer, "Asignar propiedades del layer a cada objeto dibujado (Norma EPM-Colombia)");
        }

        private void FrmGridXY_Load(object sender, EventArgs e)
        {
            // Convert.ToString gives an empty string for a missing key, so a first run shows blank
            // boxes rather than failing.
            txbGridXY_Layer.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("GridXY_Layer"));
            txbGridXY_HText.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("GridXY_HText"));
            txbGridXY_WidthFactor.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("GridXY_TextWidthFactor"));
            txbGridXY_Box.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("GridXY_Box"));
            txbGridXY_NumBox.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("GridXY_NumBox"));
            txbGridXY_Format.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("GridXY_Format"));

            txbGridXY_PrefixX.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("GridXY_PrefixX"));
            txbGridXY_PrefixY.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("GridXY_PrefixY"));

            // A null value reads as false, and "True" or "False" parse in any case. Any other
            // stored text throws FormatException, which stops Load before the checkbox is set.
            chkGralSetPropLayer.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("GralSetPropLayer"));
        }

        /// <summary>
        /// The handler name matches the cross form's, but it is wired to this form's save button
        /// and writes only GridXY keys plus GralSetPropLayer.
        /// </summary>
        private void BtnCrossXYSettings_Click(object sender, EventArgs e)
        {
            ClassLicenseToolcaz.SetKeyRegistryWin("GridXY_Layer", this.txbGridXY_Layer.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("GridXY_HText", this.txbGridXY_HText.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("GridXY_TextWidthFactor", this.txbGridXY_WidthFactor.Text.ToString());
            // Box size and box count are stored as raw text, so any later numeric parsing must
            // handle empty strings.
            ClassLicenseToolcaz.SetKeyRegistryWin("GridXY_Box", this.txbGridXY_Box.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("GridXY_NumBox", this.txbGridXY_NumBox.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("GridXY_Format", this.txbGridXY_Format.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("GridXY_PrefixX", this.txbGridXY_PrefixX.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("GridXY_PrefixY", this.txbGridXY_PrefixY.Text.ToString());
            ClassLicenseToolcaz.SetKeyRegistryWin("GralSetPropLayer", chkGralSetPropLayer.Checked.ToString());

            this.Close();
            // The confirmation is shown after Close, so it appears once this form is gone.
            MessageBox.Show("Configuración guardada", "Settings", MessageBoxButtons.OK);
        }

        private void ValidateDecimal(object sender, KeyPressEventArgs e)
        {
            (e.Handled) = Utilities.OnlyDecimal(sender, e);
        }
        /// <summary>
        /// Wired to the box size and box count fields. Handled = true drops the keystroke whenever
        /// OnlyInteger returns true.
        /// </summary>
        private void ValidateInteger(object sender, KeyPressEventArgs e)
        {
            (e.Handled) = Utilities.OnlyInteger(sender, e);
        }
    }
}
