#region Namespaces

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Caldaria.Toolcaz.UTILS;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

#endregion Namespaces

namespace Caldaria.Toolcaz.LOGIN
{
    /// <summary>
    /// Comandos de sesión: iniciar sesión y ver el identificador de este equipo.
    /// </summary>
    public class ClassLogin
    {
        //Iniciar_sesión
        [CommandMethod("TCAZ_START_SESSION")]
        public void StartSession()
        {
            frmLogin frm = new frmLogin();
            frm.ShowDialog();
        }

        //Generar_GUID: the identifier the login sends as guid, to register this PC
        [CommandMethod("TCAZ_GUID")]
        public void ShowGuid()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            string guid = ClassUniqueID.GetUniqueID();
            doc.Editor.WriteMessage("\nGUID de este equipo: {0}\n", guid);
            MessageBox.Show(guid, "GUID de este equipo", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
