/*
 * Collects helpers for a host-CAD plugin: string hashing, an Escape-key message filter, per-user
 * registration so the host loads this assembly, text-box key checks, value formatting, file
 * pickers with hidden working copies, a path-enumerating graph and font constants. The nested
 * classes share no state with each other. RegistryAutocad reads its registry root from the host's
 * HostApplicationServices, so it only works inside a running host session. Graph is stateful: add
 * vertices in index order, add edges, set numMaxPath, then call FindAllPaths, which fills rutas.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;


namespace Caldaria.Toolcaz.UTILS
{
    /// <summary>
    /// Clase de Utilidades, 
    /// </summary>
    public class ClassUtility
    {
        public static class SHA
        {
            /// <summary>
            /// Hashes the UTF-8 bytes of the input with SHA-512. The 64-byte digest becomes a
            /// 128-character uppercase hex string.
            /// </summary>
            public static string GenerateSHA512String(string inputString)
            {
                SHA512 sha512 = SHA512.Create();
                byte[] bytes = Encoding.UTF8.GetBytes(inputString);
                byte[] hash = sha512.ComputeHash(bytes);
                return GetStringFromHash(hash);
            }

            private static string GetStringFromHash(byte[] hash)
            {
                StringBuilder result = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // "X2" writes each byte as exactly two uppercase digits, for example 10
                    // becomes "0A", so the output length is always twice the byte count.
                    result.Append(hash[i].ToString("X2"));
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// Once registered with Application.AddMessageFilter, it sees messages before they are
        /// dispatched. A long-running loop can then poll bCanceled to learn that Escape was
        /// pressed.
        /// </summary>
        public class MyMessageFilter : IMessageFilter
        {
            public const int WM_KEYDOWN = 0x0100;
            /// <summary>
            /// Set to true on the first Escape key-down. The filter never resets it, so the caller
            /// must clear it before reusing the instance.
            /// </summary>
            public bool bCanceled = false;

            /// <summary>
            /// Returning true removes the message. Every key-down is therefore consumed while the
            /// filter is installed, whatever the key, while all other messages pass through
            /// untouched.
            /// </summary>
            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg == WM_KEYDOWN)
                {
                    // WParam carries the virtual-key code. Masking with Keys.KeyCode keeps only
                    // the key-code bits, so the comparison with Keys.Escape ignores modifier
                    // flags.
                    Keys key = (Keys)(int)m.WParam & Keys.KeyCode;
                    if (m.Msg == WM_KEYDOWN && key == Keys.Escape)
                    {
                        bCanceled = true;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Adds or removes a per-user entry under the host's Applications registry key, which tells
        /// the host to load this assembly.
        /// </summary>
        public class RegistryAutocad
        {
            public const string APP_NAME = "TOOLCAZ";
            /// <summary>
            /// Idempotent. If a subkey named exactly TOOLCAZ already exists, it returns without
            /// touching its values, so LOADER keeps its old path even if the assembly has moved.
            /// </summary>
            public static void RegisterToolcaz()
            {
                // The root key path is relative to HKEY_CURRENT_USER and belongs to the host
                // product and profile currently running.
                string userProductRootKey = HostApplicationServices.Current.UserRegistryProductRootKey;
                RegistryKey productKey = Registry.CurrentUser.OpenSubKey(userProductRootKey);
                // Opened writable because CreateSubKey below needs write access. The parent only
                // needs to be readable to open this child.
                RegistryKey appsKey = productKey.OpenSubKey("Applications", true);
                string[] appsKeyNames = appsKey.GetSubKeyNames();
                foreach (string key in appsKeyNames)
                {
                    // String.Equals is case-sensitive, but registry names are not. A differently
                    // cased existing key is not matched here, and CreateSubKey then opens that
                    // same key and overwrites its values.
                    if (key.Equals(APP_NAME))
                    {
                        appsKey.Close();
                        productKey.Close();
                        return;
                    }
                }
                // Full path of this DLL, stored as LOADER so the host knows which file to load.
                string assLocation = Assembly.GetExecutingAssembly().Location;
                RegistryKey entryKey = appsKey.CreateSubKey(APP_NAME);
                entryKey.SetValue("DESCRIPTION", APP_NAME, Microsoft.Win32.RegistryValueKind.String);
                entryKey.SetValue("LOADCTRLS", 14, Microsoft.Win32.RegistryValueKind.DWord);
                entryKey.SetValue("LOADER", assLocation, Microsoft.Win32.RegistryValueKind.String);
                entryKey.SetValue("MANAGED", 1, Microsoft.Win32.RegistryValueKind.DWord);
                entryKey.Close();
                appsKey.Close();
                productKey.Close();
            }
            /// <summary>
            /// Requires the product root and its Applications key to exist. OpenSubKey returns null
            /// for a missing key, and the next call on it would fail.
            /// </summary>
            public static void UnRegisterToolcaz()
            {
                string userProductRootKey = HostApplicationServices.Current.UserRegistryProductRootKey;
                RegistryKey productKey = Registry.CurrentUser.OpenSubKey(userProductRootKey);
                RegistryKey appsKey = productKey.OpenSubKey("Applications", true);

                // A missing TOOLCAZ key (never registered) is not an error.
                appsKey.DeleteSubKeyTree(APP_NAME, false);
                appsKey.Close();
                productKey.Close();
            }
        }

        /// <summary>
        /// MÉTOTO UTILS
        /// </summary>
        public class Utilities
        {
            /// <summary>
            /// Linear scan using ordinal, case-sensitive key comparison. A missing key returns the
            /// literal string "False", so callers cannot tell it apart from a stored value "False".
            /// For example, key "a" in {"A":"1"} gives "False".
            /// </summary>
            public static string GetValueDictionary(Dictionary<string, string> myDictionary, string myKey)
            {
                foreach (var item in myDictionary)
                {
                    if (item.Key == myKey)
                    {
                        return item.Value;
                    }
                }
                return "False";
            }
            /// <summary>
            /// Returns true when the typed character should be rejected; the caller decides what to
            /// do with that, since e.Handled is not set here. Digits 48–57 (0–9), backspace (8) and
            /// a first '.' are accepted.
            /// </summary>
            public static bool OnlyDecimal(object sender, KeyPressEventArgs e)
            {
                if ((e.KeyChar < 48 || e.KeyChar > 57) && e.KeyChar != 8 && e.KeyChar != '.')
                {
                    return true;
                }
                else
                {
                    if (e.KeyChar == '.')
                    {
                        // sender must be a TextBox. A second '.' is rejected when the current text
                        // already contains one, for example pressing '.' in "3.1".
                        if ((sender as TextBox).Text.IndexOf(e.KeyChar) != -1)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// Since &amp;&amp; binds tighter than ||, this rejects every character except the
            /// digits 0–9 and backspace. '.' is always rejected.
            /// </summary>
            public static bool OnlyInteger(object sender, KeyPressEventArgs e)
            {
                if ((e.KeyChar < 48 || e.KeyChar > 57) && e.KeyChar != 8 || e.KeyChar == '.')
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Derives a zone name from the local zone's DisplayName. For example, "(UTC-05:00)
            /// Bogota, Lima, Quito" is split at the first ')' and trimmed of '(' to give
            /// "UTC-05:00", which is then looked up in the table below.
            /// </summary>
            public static string GetTimezone()
            {
                string tTimeZone = string.Empty;
                TimeZoneInfo localZone = TimeZoneInfo.Local;
                string tLocalZone = localZone.DisplayName;
                string[] tLocalTime = tLocalZone.Split(')');
                tLocalZone = tLocalTime[0].ToString().Trim('(');

                // The DataTable serves only as an ordered list. Rows are scanned in insertion
                // order, and the TIME_ZONE column is what gets returned.
                DataTable TZ = new DataTable();
                TZ.Columns.Add("UTC", typeof(System.String));
                TZ.Columns.Add("TIME_ZONE", typeof(System.String));
                TZ.Columns.Add("DESCRIPTION", typeof(System.String));

                TZ.Rows.Add("UTC-11:00", "Pacific/Midway", "Midway Island");
                TZ.Rows.Add("UTC-11:00", "Pacific/Samoa", "Samoa");
                TZ.Rows.Add("UTC-10:00", "Pacific/Honolulu", "Hawaii");
                TZ.Rows.Add("UTC-09:00", "US/Alaska", "Alaska");
                TZ.Rows.Add("UTC-08:00", "America/Los_Angeles", "Pacific Time US &amp; Canada");
                TZ.Rows.Add("UTC-08:00", "America/Tijuana", "Tijuana");
                TZ.Rows.Add("UTC-07:00", "US/Arizona", "Arizona");
                TZ.Rows.Add("UTC-07:00", "America/Chihuahua", "Chihuahua");
                TZ.Rows.Add("UTC-07:00", "America/Chihuahua", "La Paz");
                TZ.Rows.Add("UTC-07:00", "America/Mazatlan", "Mazatlan");
                TZ.Rows.Add("UTC-07:00", "US/Mountain", "Mountain Time US &amp; Canada");
                TZ.Rows.Add("UTC-06:00", "America/Managua", "Central America");
                TZ.Rows.Add("UTC-06:00", "US/Central", "Central Time US &amp; Canada");
                TZ.Rows.Add("UTC-06:00", "America/Mexico_City", "Guadalajara");
                TZ.Rows.Add("UTC-06:00", "America/Mexico_City", "Mexico City");
                TZ.Rows.Add("UTC-06:00", "America/Monterrey", "Monterrey");
                TZ.Rows.Add("UTC-06:00", "Canada/Saskatchewan", "Saskatchewan");
                TZ.Rows.Add("UTC-05:00", "America/Bogota", "Bogota");
                TZ.Rows.Add("UTC-05:00", "US/Eastern", "Eastern Time US &amp; Canada");
                TZ.Rows.Add("UTC-05:00", "US/East-Indiana", "Indiana East");
                TZ.Rows.Add("UTC-05:00", "America/Lima", "Lima");
                TZ.Rows.Add("UTC-05:00", "America/Bogota", "Quito");
                TZ.Rows.Add("UTC-04:00", "Canada/Atlantic", "Atlantic Time Canada");
                TZ.Rows.Add("UTC-04:30", "America/Caracas", "Caracas");
                TZ.Rows.Add("UTC-04:00", "America/La_Paz", "La Paz");
                TZ.Rows.Add("UTC-04:00", "America/Santiago", "Santiago");
                TZ.Rows.Add("UTC-03:30", "Canada/Newfoundland", "Newfoundland");
                TZ.Rows.Add("UTC-03:00", "America/Sao_Paulo", "Brasilia");
                TZ.Rows.Add("UTC-03:00", "America/Argentina/Buenos_Aires", "Buenos Aires");
                TZ.Rows.Add("UTC-03:00", "America/Argentina/Buenos_Aires", "Georgetown");
                TZ.Rows.Add("UTC-03:00", "America/Godthab", "Greenland");
                TZ.Rows.Add("UTC-02:00", "America/Noronha", "Mid-Atlantic");
                TZ.Rows.Add("UTC-01:00", "Atlantic/Azores", "Azores");
                TZ.Rows.Add("UTC-01:00", "Atlantic/Cape_Verde", "Cape Verde Is.");
                TZ.Rows.Add("UTC+00:00", "Africa/Casablanca", "Casablanca");
                TZ.Rows.Add("UTC+00:00", "Europe/London", "Edinburgh");
                TZ.Rows.Add("UTC+00:00", "Etc/Greenwich", "Greenwich Mean Time : Dublin");
                TZ.Rows.Add("UTC+00:00", "Europe/Lisbon", "Lisbon");
                TZ.Rows.Add("UTC+00:00", "Europe/London", "London");
                TZ.Rows.Add("UTC+00:00", "Africa/Monrovia", "Monrovia");
                TZ.Rows.Add("UTC+00:00", "UTC", "UTC");
                TZ.Rows.Add("UTC+01:00", "Europe/Amsterdam", "Amsterdam");
                TZ.Rows.Add("UTC+01:00", "Europe/Belgrade", "Belgrade");
                TZ.Rows.Add("UTC+01:00", "Europe/Berlin", "Berlin");
                TZ.Rows.Add("UTC+01:00", "Europe/Berlin", "Bern");
                TZ.Rows.Add("UTC+01:00", "Europe/Bratislava", "Bratislava");
                TZ.Rows.Add("UTC+01:00", "Europe/Brussels", "Brussels");
                TZ.Rows.Add("UTC+01:00", "Europe/Budapest", "Budapest");
                TZ.Rows.Add("UTC+01:00", "Europe/Copenhagen", "Copenhagen");
                TZ.Rows.Add("UTC+01:00", "Europe/Ljubljana", "Ljubljana");
                TZ.Rows.Add("UTC+01:00", "Europe/Madrid", "Madrid");
                TZ.Rows.Add("UTC+01:00", "Europe/Paris", "Paris");
                TZ.Rows.Add("UTC+01:00", "Europe/Prague", "Prague");
                TZ.Rows.Add("UTC+01:00", "Europe/Rome", "Rome");
                TZ.Rows.Add("UTC+01:00", "Europe/Sarajevo", "Sarajevo");
                TZ.Rows.Add("UTC+01:00", "Europe/Skopje", "Skopje");
                TZ.Rows.Add("UTC+01:00", "Europe/Stockholm", "Stockholm");
                TZ.Rows.Add("UTC+01:00", "Europe/Vienna", "Vienna");
                TZ.Rows.Add("UTC+01:00", "Europe/Warsaw", "Warsaw");
                TZ.Rows.Add("UTC+01:00", "Africa/Lagos", "West Central Africa");
                TZ.Rows.Add("UTC+01:00", "Europe/Zagreb", "Zagreb");
                TZ.Rows.Add("UTC+02:00", "Europe/Athens", "Athens");
                TZ.Rows.Add("UTC+02:00", "Europe/Bucharest", "Bucharest");
                TZ.Rows.Add("UTC+02:00", "Africa/Cairo", "Cairo");
                TZ.Rows.Add("UTC+02:00", "Africa/Harare", "Harare");
                TZ.Rows.Add("UTC+02:00", "Europe/Helsinki", "Helsinki");
                TZ.Rows.Add("UTC+02:00", "Europe/Istanbul", "Istanbul");
                TZ.Rows.Add("UTC+02:00", "Asia/Jerusalem", "Jerusalem");
                TZ.Rows.Add("UTC+02:00", "Europe/Helsinki", "Kyiv");
                TZ.Rows.Add("UTC+02:00", "Africa/Johannesburg", "Pretoria");
                TZ.Rows.Add("UTC+02:00", "Europe/Riga", "Riga");
                TZ.Rows.Add("UTC+02:00", "Europe/Sofia", "Sofia");
                TZ.Rows.Add("UTC+02:00", "Europe/Tallinn", "Tallinn");
                TZ.Rows.Add("UTC+02:00", "Europe/Vilnius", "Vilnius");
                TZ.Rows.Add("UTC+03:00", "Asia/Baghdad", "Baghdad");
                TZ.Rows.Add("UTC+03:00", "Asia/Kuwait", "Kuwait");
                TZ.Rows.Add("UTC+03:00", "Europe/Minsk", "Minsk");
                TZ.Rows.Add("UTC+03:00", "Africa/Nairobi", "Nairobi");
                TZ.Rows.Add("UTC+03:00", "Asia/Riyadh", "Riyadh");
                TZ.Rows.Add("UTC+03:00", "Europe/Volgograd", "Volgograd");
                TZ.Rows.Add("UTC+03:30", "Asia/Tehran", "Tehran");
                TZ.Rows.Add("UTC+04:00", "Asia/Muscat", "Abu Dhabi");
                TZ.Rows.Add("UTC+04:00", "Asia/Baku", "Baku");
                TZ.Rows.Add("UTC+04:00", "Europe/Moscow", "Moscow");
                TZ.Rows.Add("UTC+04:00", "Asia/Muscat", "Muscat");
                TZ.Rows.Add("UTC+04:00", "Europe/Moscow", "St. Petersburg");
                TZ.Rows.Add("UTC+04:00", "Asia/Tbilisi", "Tbilisi");
                TZ.Rows.Add("UTC+04:00", "Asia/Yerevan", "Yerevan");
                TZ.Rows.Add("UTC+04:30", "Asia/Kabul", "Kabul");
                TZ.Rows.Add("UTC+05:00", "Asia/Karachi", "Islamabad");
                TZ.Rows.Add("UTC+05:00", "Asia/Karachi", "Karachi");
                TZ.Rows.Add("UTC+05:00", "Asia/Tashkent", "Tashkent");
                TZ.Rows.Add("UTC+05:30", "Asia/Calcutta", "Chennai");
                TZ.Rows.Add("UTC+05:30", "Asia/Kolkata", "Kolkata");
                TZ.Rows.Add("UTC+05:30", "Asia/Calcutta", "Mumbai");
                TZ.Rows.Add("UTC+05:30", "Asia/Calcutta", "New Delhi");
                TZ.Rows.Add("UTC+05:30", "Asia/Calcutta", "Sri Jayawardenepura");
                TZ.Rows.Add("UTC+05:45", "Asia/Katmandu", "Kathmandu");
                TZ.Rows.Add("UTC+06:00", "Asia/Almaty", "Almaty");
                TZ.Rows.Add("UTC+06:00", "Asia/Dhaka", "Astana");
                TZ.Rows.Add("UTC+06:00", "Asia/Dhaka", "Dhaka");
                TZ.Rows.Add("UTC+06:00", "Asia/Yekaterinburg", "Ekaterinburg");
                TZ.Rows.Add("UTC+06:30", "Asia/Rangoon", "Rangoon");
                TZ.Rows.Add("UTC+07:00", "Asia/Bangkok", "Bangkok");
                TZ.Rows.Add("UTC+07:00", "Asia/Bangkok", "Hanoi");
                TZ.Rows.Add("UTC+07:00", "Asia/Jakarta", "Jakarta");
                TZ.Rows.Add("UTC+07:00", "Asia/Novosibirsk", "Novosibirsk");
                TZ.Rows.Add("UTC+08:00", "Asia/Hong_Kong", "Beijing");
                TZ.Rows.Add("UTC+08:00", "Asia/Chongqing", "Chongqing");
                TZ.Rows.Add("UTC+08:00", "Asia/Hong_Kong", "Hong Kong");
                TZ.Rows.Add("UTC+08:00", "Asia/Krasnoyarsk", "Krasnoyarsk");
                TZ.Rows.Add("UTC+08:00", "Asia/Kuala_Lumpur", "Kuala Lumpur");
                TZ.Rows.Add("UTC+08:00", "Australia/Perth", "Perth");
                TZ.Rows.Add("UTC+08:00", "Asia/Singapore", "Singapore");
                TZ.Rows.Add("UTC+08:00", "Asia/Taipei", "Taipei");
                TZ.Rows.Add("UTC+08:00", "Asia/Ulan_Bator", "Ulaan Bataar");
                TZ.Rows.Add("UTC+08:00", "Asia/Urumqi", "Urumqi");
                TZ.Rows.Add("UTC+09:00", "Asia/Irkutsk", "Irkutsk");
                TZ.Rows.Add("UTC+09:00", "Asia/Tokyo", "Osaka");
                TZ.Rows.Add("UTC+09:00", "Asia/Tokyo", "Sapporo");
                TZ.Rows.Add("UTC+09:00", "Asia/Seoul", "Seoul");
                TZ.Rows.Add("UTC+09:00", "Asia/Tokyo", "Tokyo");
                TZ.Rows.Add("UTC+09:30", "Australia/Adelaide", "Adelaide");
                TZ.Rows.Add("UTC+09:30", "Australia/Darwin", "Darwin");
                TZ.Rows.Add("UTC+10:00", "Australia/Brisbane", "Brisbane");
                TZ.Rows.Add("UTC+10:00", "Australia/Canberra", "Canberra");
                TZ.Rows.Add("UTC+10:00", "Pacific/Guam", "Guam");
                TZ.Rows.Add("UTC+10:00", "Australia/Hobart", "Hobart");
                TZ.Rows.Add("UTC+10:00", "Australia/Melbourne", "Melbourne");
                TZ.Rows.Add("UTC+10:00", "Pacific/Port_Moresby", "Port Moresby");
                TZ.Rows.Add("UTC+10:00", "Australia/Sydney", "Sydney");
                TZ.Rows.Add("UTC+10:00", "Asia/Yakutsk", "Yakutsk");
                TZ.Rows.Add("UTC+11:00", "Asia/Vladivostok", "Vladivostok");
                TZ.Rows.Add("UTC+12:00", "Pacific/Auckland", "Auckland");
                TZ.Rows.Add("UTC+12:00", "Pacific/Fiji", "Fiji");
                TZ.Rows.Add("UTC+12:00", "Pacific/Kwajalein", "International Date Line West");
                TZ.Rows.Add("UTC+12:00", "Asia/Kamchatka", "Kamchatka");
                TZ.Rows.Add("UTC+12:00", "Asia/Magadan", "Magadan");
                TZ.Rows.Add("UTC+12:00", "Pacific/Fiji", "Marshall Is.");
                TZ.Rows.Add("UTC+12:00", "Asia/Magadan", "New Caledonia");
                TZ.Rows.Add("UTC+12:00", "Asia/Magadan", "Solomon Is.");
                TZ.Rows.Add("UTC+12:00", "Pacific/Auckland", "Wellington");
                TZ.Rows.Add("UTC+13:00", "Pacific/Tongatapu", "Nuku\u0007lofa");

                // The first matching row wins, so row order decides duplicates. "UTC+05:30" yields
                // "Asia/Calcutta" rather than "Asia/Kolkata", and "UTC+01:00" yields
                // "Europe/Amsterdam".
                foreach (DataRow row in TZ.Rows)
                {
                    if (row["UTC"].ToString() == tLocalZone)
                    {
                        tTimeZone = row["TIME_ZONE"].ToString();
                        break;
                    }
                }
                // Any offset with no row falls back to "America/Bogota". An example is a display
                // name starting "(UTC)", which leaves "UTC" and matches no "UTC+00:00" row.
                if (tTimeZone == string.Empty)
                {
                    tTimeZone = "America/Bogota";
                }
                return tTimeZone;
            }
            public static string FormatTOOLCAZ_Deprecado(string myVal, string typeFormat)
            {
                string strVal;
                switch (typeFormat.ToUpper())
                {
                    case "ANGLE":
                        try
                        {
                            double angle = Convert.ToDouble(myVal);
                            strVal = DMS(angle);
                        }
                        catch (System.Exception ex)
                        {
                            strVal = myVal;
                            Debug.Write(ex.Message);
                        }
                        break;
                    case "DOUBLE":
                        try
                        {
                            double pNumber = Convert.ToDouble(myVal);
                            // "###0.00" gives two decimals and no group separators: 1234.5 becomes
                            // "1234.50", and 0.456 becomes "0.46".
                            strVal = pNumber.ToString("###0.00");
                        }
                        catch (System.Exception ex)
                        {
                            strVal = myVal;
                            Debug.Write(ex.Message);
                        }
                        break;
                    case "INTEGER":
                        try
                        {
                            // Int16 parsing accepts only whole numbers from -32768 to 32767. Text
                            // like "12.6" or "40000" throws and is returned unchanged.
                            int number = Convert.ToInt16(myVal);
                            strVal = number.ToString("#0");
                        }
                        catch (System.Exception ex)
                        {
                            strVal = myVal;
                            Debug.Write(ex.Message);
                        }
                        break;
                    case "STRING":
                        strVal = myVal;
                        break;
                    default:
                        try
                        {
                            // Any other typeFormat is treated as a .NET numeric format string. For
                            // example, "0.000" turns "3.14159" into "3.142", and an invalid format
                            // string throws and is caught.
                            strVal = Convert.ToDouble(myVal).ToString(typeFormat);
                        }
                        catch (System.Exception ex)
                        {
                            strVal = myVal;
                            Debug.Write(ex.Message);
                        }
                        break;
                }
                return strVal;
            }
            /// <summary>
            /// Same conversions as FormatTOOLCAZ_Deprecado, but it also reports success. The flag
            /// is false only when a conversion threw, and in that case the original text is
            /// returned. INTEGER here uses Int32, which accepts whole numbers up to ±2147483647.
            /// </summary>
            public static (bool, string) ConvertToPersonalFormat(string myVal, string typeFormat)
            {
                bool isConverted = true;
                string strVal;
                switch (typeFormat.ToUpper())
                {
                    case "ANGLE":
                        try
                        {
                            double angle = Convert.ToDouble(myVal);
                            strVal = DMS(angle);
                        }
                        catch (System.Exception ex)
                        {
                            strVal = myVal;
                            isConverted = false;
                            Debug.Write(ex.Message);
                        }
                        break;
                    case "DOUBLE":
                        try
                        {
                            double pNumber = Convert.ToDouble(myVal);
                            strVal = pNumber.ToString("###0.00");
                        }
                        catch (System.Exception ex)
                        {
                            strVal = myVal;
                            isConverted = false;
                            Debug.Write(ex.Message);
                        }
                        break;
                    case "INTEGER":
                        try
                        {
                            int number = Convert.ToInt32(myVal);
                            strVal = number.ToString("#0");
                        }
                        catch (System.Exception ex)
                        {
                            strVal = myVal;
                            isConverted = false;
                            Debug.Write(ex.Message);
                        }
                        break;
                    case "STRING":
                        // STRING never fails, so isConverted stays true.
                        strVal = myVal;
                        break;
                    default:
                        try
                        {
                            strVal = Convert.ToDouble(myVal).ToString(typeFormat);
                        }
                        catch (System.Exception ex)
                        {
                            strVal = myVal;
                            isConverted = false;
                            Debug.Write(ex.Message);
                        }
                        break;
                }

                return (isConverted, strVal);
            }
            /// <summary>
            /// Formats decimal degrees as DDD°MM'SS". It returns degrees, minutes and whole seconds
            /// with at least two digits each.
            /// </summary>
            public static string DMS(double angle)
            {
                //Create string variables to hold D M S each as its own string
                string D, M, S;
                // Rounding to whole seconds first lets a carry reach minutes and degrees. For
                // example, 10.9999 gives 39599.64, which rounds to 39600 and prints 11°00'00".
                // Math.Round rounds midpoints to even.
                double sec = Math.Round(angle * 3600);
                D = Math.Floor(sec / 3600).ToString("00");
                // Worked example: 12.5 gives sec = 45000, then D = floor(12.5) = 12, M = floor(0 /
                // 60) = 0 and S = 0, so the result is 12°30'00"? No: 45000 % 3600 = 1800, and 1800
                // / 60 = 30, so the result is 12°30'00".
                M = Math.Floor(sec % 3600 / 60).ToString("00");
                S = (sec % 60).ToString("00");
                //Return the combination of D, M and S as a single string
                return D + "°" + M + "'" + S + "\"";
            }

            /// <summary>
            /// Shows a file dialog limited to .xls, .xlsx and .xlsm. FilterIndex is 1-based, so 2
            /// preselects the .xlsx filter. On cancel it shows a warning and returns null, so
            /// callers must check for null.
            /// </summary>
            public static string GetPathFile(string title)
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Title = title,
                    Filter = "Excel 97 a Excel 2003 (*.xls)|*.xls|" +
                                     "Excel 2010 y Excel 2007 (*.xlsx)|*.xlsx|" +
                                     "Libro de Excel habilitado para macros (*.xlsm)|*.xlsm",
                    FilterIndex = 2
                };
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    return openFileDialog.FileName;
                }
                else
                {
                    MessageBox.Show("No se seleccionó ningún archivo de Excel", "Advertencia",
                          MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return null;
                }
            }

            /// <summary>
            /// Copies the file into its own folder as "~$" + a 17-digit millisecond timestamp + the
            /// original extension, for example dir\plan.xlsx becomes dir\~$&lt;timestamp&gt;.xlsx,
            /// and marks the copy hidden. File.Copy does not overwrite, so an existing name throws.
            /// </summary>
            public static string CreateCopyFile(string filename)
            {
                try
                {
                    string myPath = System.IO.Path.GetDirectoryName(filename);
                    string fileTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                    string fileExtension = System.IO.Path.GetExtension(filename);

                    string copyFilename = myPath + @"\~$" + fileTimeStamp + fileExtension;
                    System.IO.File.Copy(filename, copyFilename);
                    System.IO.File.SetAttributes(copyFilename, System.IO.FileAttributes.Hidden);
                    return copyFilename;
                }
                catch (System.IO.IOException iox)
                {
                    MessageBox.Show(iox.Message, "Error",
                          MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }
            }

            /// <summary>
            /// File.Delete does not throw when the file is already missing, so that case still
            /// returns true. An IOException, for example a locked file, shows a message and returns
            /// false.
            /// </summary>
            public static bool DeleteCopyFile(string filename)
            {
                try
                {
                    System.IO.File.Delete(filename);
                    return true;
                }
                catch (System.IO.IOException iox)
                {
                    MessageBox.Show(iox.Message, "Error",
                          MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            /// <summary>
            /// Returns the chosen .inp path, or null after a warning when the dialog is cancelled.
            /// </summary>
            public static string GetPathFileINP(string title)
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Title = "Archivo de datos (INP)",
                    Filter = "Achivo de datos (*.inp)|*.inp",
                    FilterIndex = 2
                };
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    return openFileDialog.FileName;
                }
                else
                {
                    MessageBox.Show("No se seleccionó ningún archivo de inp", "Advertencia",
                          MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return null;
                }
            }

            public static void CatchThrow()
            {
            }
        }
        /// <summary>
        /// A directed graph over vertex numbers 0..n-1. FindAllPaths lists every simple path from s
        /// to d by depth-first search with backtracking and stores each path as vertex names. For
        /// example, with names A, B, C and edges 0→1, 0→2, 1→2, FindAllPaths(0,2) adds [A,B,C] and
        /// then [A,C].
        /// </summary>
        public class Graph
        {
            /// <summary>
            /// Results build up across calls; the class never clears them.
            /// </summary>
            public List<List<string>> rutas;
            /// <summary>
            /// Path names come from ElementAt(i), the i-th entry in enumeration order, not from the
            /// stored number. Vertices must therefore be added in index order 0, 1, 2, … for names
            /// to match.
            /// </summary>
            public Dictionary<string, int> mapeo;
            /// <summary>
            /// Must be set above 0 before searching. With the default 0, the limit check returns at
            /// once, so only a search with s == d records anything.
            /// </summary>
            public int numMaxPath = 0;
            /// <summary>
            /// Counts stored paths for the life of the instance. A second FindAllPaths call on the
            /// same object can add only the paths still left under numMaxPath.
            /// </summary>
            private int numPath = 0;
            int numVertices;
            List<int>[] adjList;
            /// <summary>
            /// Vertex numbers passed to AddEdge and FindAllPaths must lie in 0..vertices-1,
            /// otherwise the array index fails.
            /// </summary>
            public Graph(int vertices)
            {

                this.mapeo = new Dictionary<string, int>();
                rutas = new List<List<string>>();
                this.numVertices = vertices;
                this.InitAdjList();
            }

            private void InitAdjList()
            {
                this.adjList = new List<int>[this.numVertices];

                for (int i = 0; i < this.numVertices; i++)
                {
                    this.adjList[i] = new List<int>();
                }
            }

            /// <summary>
            /// Duplicate edges are kept. Each copy is followed separately, so the same route is
            /// recorded more than once.
            /// </summary>
            public void AddEdge(int u, int v)
            {
                this.adjList[u].Add(v); // Add v to u’s list.
            }

            /// <summary>
            /// Dictionary.Add throws on a duplicate name.
            /// </summary>
            public void AddVertex(string name, int num)
            {
                this.mapeo.Add(name, num);
            }

            /// <summary>
            /// Each call starts with a fresh visited array and a path holding just s.
            /// </summary>
            public void FindAllPaths(int s, int d)
            {
                bool[] isVisited = new bool[this.numVertices];
                List<int> localPathList = new List<int>();
                localPathList.Add(s);

                this.FindPathsFrom(s, d, isVisited, localPathList);

            }

            private void FindPathsFrom(int u, int d, bool[] isVisited,
                                    List<int> localPathList)
            {

                // On reaching d the current path is recorded and the search goes no deeper. d
                // itself is never marked visited, so other branches can still end at it.
                if (u.Equals(d))
                {
                    List<string> routelist = new List<string>();
                    // if match found then no need to traverse more till depth
                    foreach (int i in localPathList)
                    {
                        routelist.Add(this.mapeo.ElementAt(i).Key);
                    }
                    this.rutas.Add(routelist);
                    this.numPath++;
                }
                else
                {
                    // The limit is checked before expanding each non-target vertex. With
                    // numMaxPath = 3, once three paths are stored every further expansion returns
                    // immediately.
                    if (numPath > (numMaxPath - 1))
                    {
                        return;
                    }

                    // Mark the current node
                    isVisited[u] = true;

                    // Recur for all the vertices adjacent to current vertex
                    foreach (int i in this.adjList[u])
                    {
                        if (!isVisited[i])
                        {
                            // store current node in path[]
                            localPathList.Add(i);
                            this.FindPathsFrom(i, d, isVisited, localPathList);

                            // remove current node in path[]
                            localPathList.Remove(i);
                        }
                    }

                    // Unmark the current node
                    isVisited[u] = false;
                }
            }
        }
        /// <summary>
        /// Font constants shared across the plugin.
        /// </summary>
        public static class Globals
        {
            public const string FONT_NAME = "ROMANS_2";
            public const string FONT_FILENAME = "romans.shx";
        }
    }
}
