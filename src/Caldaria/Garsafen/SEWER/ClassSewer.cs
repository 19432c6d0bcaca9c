using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Caldaria.Garsafen.UTILS;

namespace Caldaria.Garsafen.SEWER
{
    public partial class ClassSewer
    {
        /// <summary>
        /// SEWER PROFILE
        /// </summary>
        [CommandMethod("TCAZ_SPROFILE")]
        public void SewerProfileForm()
        {
            ClassLicenseGarsafen.GarsafenIsLogin();
            // Return value of the sign-in check above is discarded; only a premium account gates
            // the command, so non-premium users exit before the drawing is touched.
            if (ClassLicenseGarsafen.GarsafenAccountIsPremium() == false) { return; }
 
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // Lock held while the modal dialog is open, letting form code modify the active
            // drawing from outside the command context.
            using (doc.LockDocument())
            {
                frmSewerProfile frm = new frmSewerProfile();
                frm.ShowDialog();
            }
        }



    }
}
