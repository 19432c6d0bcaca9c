/*
 * Lets the user edit the node-block and link settings, read through
 * ClassLicenseToolcaz.GetKeyRegistryWin on Load and written back with SetKeyRegistryWin when the
 * save button is clicked. After saving, the form closes and then shows a confirmation. Every value
 * is stored as the text typed; the scale and width-factor boxes are only filtered key by key
 * through ValidateDecimal. GralSetPropLayer is also the key that frmSetting loads and saves, so
 * saving in either form changes what the other shows.
 */
using System;
using System.Windows.Forms;
using static Caldaria.Toolcaz.UTILS.ClassUtility;

namespace Caldaria.Toolcaz.UTILS
{
    /// <summary>
    /// Settings of TCAZ_DRAWNET_NODE / _LINK and TCAZ_TEXT_TO_BLOCK: the node block, its layer,
    /// scale and attribute width factor, and the link layer.
    /// </summary>
    public partial class frmDrawNet : Form
    {
        /// <summary>
        /// The tooltips are set after InitializeComponent because that is where ttHelp and the
        /// boxes are created; before it they are null.
        /// </summary>
        public frmDrawNet()
        {
            InitializeComponent();

            ttHelp.SetToolTip(this.txbDrawNet_Layer, "Layer ó lista de propiedades del layer -> {NombreLayer;ColorLayer;TipoLíneaLayer;GrosorLayer}");
            ttHelp.SetToolTip(this.txbDrawNet_LinkLayer, "Layer ó lista de propiedades del layer -> {NombreLayer;ColorLayer;TipoLíneaLayer;GrosorLayer}");
            ttHelp.SetToolTip(this.chkGralSetPropLayer, "Asignar propiedades del layer a cada objeto dibujado (Norma EPM-Colombia)");
        }

        private void FrmDrawNet_Load(object sender, EventArgs e)
        {
            txbDrawNet_Name.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_BckName"));
            txbDrawNet_Layer.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_BckLayer"));
            txbDrawNet_Scale.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_BckScale"));
            txbDrawNet_WidthFactor.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_TextWidthFactor"));
            txbDrawNet_LinkLayer.Text = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_LinkLayer"));

            // Shared with frmCrossXY, frmGridXY and frmWaterFloor.
            chkGralSetPropLayer.Checked = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("GralSetPropLayer"));
        }

        private void BtnDrawNetSettings_Click(object sender, EventArgs e)
        {
            // Nothing here parses the scale or the width factor, so the key filter is their only
            // check.
            ClassLicenseToolcaz.SetKeyRegistryWin("DrawNet_BckName", this.txbDrawNet_Name.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("DrawNet_BckLayer", this.txbDrawNet_Layer.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("DrawNet_BckScale", this.txbDrawNet_Scale.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("DrawNet_TextWidthFactor", this.txbDrawNet_WidthFactor.Text);
            ClassLicenseToolcaz.SetKeyRegistryWin("DrawNet_LinkLayer", this.txbDrawNet_LinkLayer.Text);

            // Stored as "True" or "False", which is the text Convert.ToBoolean reads back on Load.
            ClassLicenseToolcaz.SetKeyRegistryWin("GralSetPropLayer", chkGralSetPropLayer.Checked.ToString());

            // Close runs first, so the confirmation appears after the form is gone.
            this.Close();
            MessageBox.Show("Configuración guardada", "Settings", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Setting Handled to true drops the typed character, so the box keeps only the keys that
        /// OnlyDecimal lets through.
        /// </summary>
        private void ValidateDecimal(object sender, KeyPressEventArgs e)
        {
            (e.Handled) = Utilities.OnlyDecimal(sender, e);
        }
    }
}
