/*
 * Registers the TCAZ_SPROFILE AutoCAD command, which shows the sewer profile dialog modally to
 * premium accounts while the active document is locked.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Caldaria.Toolcaz.UTILS;

namespace Caldaria.Toolcaz.SEWER
{
    public partial class ClassSewer
    {
        /// <summary>
        /// SEWER PROFILE
        /// </summary>
        [CommandMethod("TCAZ_SPROFILE")]
        public void SewerProfileForm()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            // Any result other than premium returns before the document or dialog is touched.
            if (ClassLicenseToolcaz.ToolcazAccountIsPremium() == false) { return; }
 
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // The lock is held until the dialog closes and is disposed.
            using (doc.LockDocument())
            {
                frmSewerProfile frm = new frmSewerProfile();
                frm.ShowDialog();
                frm.Dispose();
            }
        }



    }
}
