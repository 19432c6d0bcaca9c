#region Namespaces

using Caldaria.Toolcaz.LOGIN;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

#endregion Namespaces

namespace Caldaria.Toolcaz.UTILS
{
    /// <summary>
    /// Licencia y configuración de TOOLCAZ. Los valores se guardan en el registro del usuario bajo
    /// una sola clave del plug-in. La sesión la guarda frmLogin cuando el portal acepta el inicio
    /// de sesión (iuSerial, e iuGuid igual al identificador de este equipo).
    /// </summary>
    public class ClassLicenseToolcaz
    {
        #region Registro

        private const string KEY_TOOLCAZ = @"Software\Caldaria\Toolcaz";
        private const string KEY_METRICS = KEY_TOOLCAZ + @"\Metrics";

        /// <summary>Returns the value stored under keyName, or null when it was never set.</summary>
        public static object GetKeyRegistryWin(string keyName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY_TOOLCAZ))
            {
                return key?.GetValue(keyName);
            }
        }

        public static void SetKeyRegistryWin(string keyName, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY_TOOLCAZ))
            {
                key.SetValue(keyName, value ?? string.Empty);
            }
        }

        /// <summary>
        /// Address of the licence portal (setting "PortalUrl"), ending in "/"; by default the
        /// portal's public address.
        /// </summary>
        public static string GetPortalUrl()
        {
            string url = Convert.ToString(GetKeyRegistryWin("PortalUrl"));
            if (string.IsNullOrWhiteSpace(url)) url = "https://www.app-portal.example/app/toolcaz_admin/";
            return url.EndsWith("/") ? url : url + "/";
        }

        #endregion Registro

        #region Sesión

        // TCAZ_PAY_LEVEL of a paid account. The code names no level; this is the one the
        // method name gives.
        private const string PAY_LEVEL_PREMIUM = "PREMIUM";

        private static bool SessionExists()
        {
            try
            {
                return !string.IsNullOrEmpty(Convert.ToString(GetKeyRegistryWin("iuSerial")))
                    && Convert.ToString(GetKeyRegistryWin("iuGuid")) == ClassUniqueID.GetUniqueID();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Opens the login form when there is no session; returns whether one exists.</summary>
        public static bool ToolcazIsLogin()
        {
            if (!SessionExists())
            {
                using (frmLogin frm = new frmLogin())
                {
                    frm.ShowDialog();
                }
            }
            return SessionExists();
        }

        public static bool ToolcazAccountIsFree()
        {
            return SessionExists();
        }

        /// <summary>
        /// A session whose pay level is the paid one and whose licence date has not passed. When a
        /// session exists but is not such an account, the user is told why.
        /// </summary>
        public static bool ToolcazAccountIsPremium()
        {
            if (!SessionExists()) return false;
            bool premium = string.Equals(Convert.ToString(GetKeyRegistryWin("iuPaylevel")).Trim(), PAY_LEVEL_PREMIUM, StringComparison.OrdinalIgnoreCase)
                && DateTime.TryParse(Convert.ToString(GetKeyRegistryWin("iuDatelicense")), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateLicense)
                && dateLicense.Date >= DateTime.Today;
            if (!premium)
                MessageBox.Show("Esta opción requiere una cuenta PREMIUM vigente: su cuenta es gratuita o su licencia está vencida", "Licencia TOOLCAZ", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return premium;
        }

        #endregion Sesión

        #region Métricas

        /// <summary>Adds each value to the counter of the same name.</summary>
        public static void ToolcazUpdateMetrics_WIN(Dictionary<string, double> metrics)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY_METRICS))
            {
                foreach (KeyValuePair<string, double> metric in metrics)
                {
                    double.TryParse(Convert.ToString(key.GetValue(metric.Key)), NumberStyles.Float, CultureInfo.InvariantCulture, out double total);
                    key.SetValue(metric.Key, (total + metric.Value).ToString("R", CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Sends the counters to the portal. A refusal, an error or no answer stops nothing.
        /// </summary>
        public static void ToolcazUpdateMetrics_SERVER()
        {
            try
            {
                StringBuilder query = new StringBuilder("toolcaz_autocad.php?accion=TOOLCAZ_Metrics");
                query.Append("&guid=").Append(ClassUniqueID.GetUniqueID());
                query.Append("&serial=").Append(Uri.EscapeDataString(Convert.ToString(GetKeyRegistryWin("iuSerial"))));
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY_METRICS))
                {
                    foreach (string name in key?.GetValueNames() ?? new string[0])
                        query.Append("&").Append(Uri.EscapeDataString(name)).Append("=").Append(Uri.EscapeDataString(Convert.ToString(key.GetValue(name))));
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GetPortalUrl() + query);
                request.Timeout = 5000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                // no answer or a refusal: the counters stay in the registry
            }
        }

        #endregion Métricas
    }
}
