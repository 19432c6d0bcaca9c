/*
 * Builds a hardware-derived identifier for the current machine by reading processor and baseboard
 * data through WMI and hashing it. GetUniqueID combines GetCPUId and GetMotherBoardID, keys an
 * HMAC-SHA1 with the board serial, and returns the digest as uppercase hex. GetMacAddress and
 * GetVolumeSerial gather further hardware strings but do not feed that hash. Main prints the
 * identifier for a console run and waits for a key.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Caldaria.Toolcaz.UTILS
{
    internal class ClassUniqueID
    {
        public static void Main(string[] args)
        {
            Console.WriteLine(GetUniqueID());
            Console.WriteLine(args.Length);
            Console.Write("Press any key to continue . . . ");
            Console.ReadKey(true);
        }
        /// <summary>
        /// Keeps the ProcessorId of the first processor instance that yields a non-empty value.
        /// Later instances are still enumerated but ignored. With no instances the result is
        /// String.Empty.
        /// </summary>
        public static String GetCPUId()
        {
            String cpuInfo = String.Empty;
            ManagementClass mc = new ManagementClass("Win32_Processor");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (cpuInfo == String.Empty)
                {
                    cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
                }
            }
            return cpuInfo;
        }

        public static string GetMotherBoardID()
        {
            ManagementClass managementClass = new ManagementClass("Win32_BaseBoard");
            ManagementObjectCollection managementObjCol = managementClass.GetInstances();
            ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementObjCol.GetEnumerator();
            enumerator.MoveNext();
            ManagementObject managementObj = (ManagementObject)enumerator.Current;
            return managementObj.Properties["SerialNumber"].Value.ToString();
        }

        /// <summary>
        /// Concatenates the physical address of every network interface in enumeration order, with
        /// no separator. Interfaces without an address add an empty string.
        /// </summary>
        public static string GetMacAddress()
        {
            string macAddresses = "";
            System.Net.NetworkInformation.NetworkInterface[] nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            foreach (System.Net.NetworkInformation.NetworkInterface ni in nics)
            {
                System.Net.NetworkInformation.PhysicalAddress address = ni.GetPhysicalAddress();
                macAddresses += address.ToString();
            }
            return macAddresses;
        }

        public static String GetVolumeSerial()
        {
            string drive = "";
            ManagementClass managementClass = new ManagementClass("Win32_PhysicalMedia");
            ManagementObjectCollection managementObjCol = managementClass.GetInstances();
            foreach (ManagementObject managementObj in managementObjCol)
            {
                try
                {
                    // Only media whose MediaType equals 29 are considered. Any exception from an
                    // object, such as a MediaType that is not a boxed UInt16, is swallowed, and
                    // that object is skipped.
                    if ((UInt16)managementObj["MediaType"] == 29)
                    {
                        string serialn = managementObj["SerialNumber"].ToString().Trim();
                        if (!string.IsNullOrEmpty(serialn))
                        {
                            Console.WriteLine("Harddrive serial: " + (string)managementObj["SerialNumber"]);
                            drive = (string)managementObj["SerialNumber"];
                            return drive;
                        }
                    }
                }
                catch { }
            }
            // Reached when no qualifying medium has a non-blank serial; returns an empty string.
            return drive;
        }

        /// <summary>
        /// The message is CPU id plus board serial, and the key is the board serial again, so
        /// GetMotherBoardID runs two WMI queries. The result is 20 SHA-1 bytes, which gives 40 hex
        /// characters.
        /// </summary>
        public static string GetUniqueID()
        {
            string tCodeComp = GetCPUId() + GetMotherBoardID();
            StringBuilder builder = new StringBuilder();
            using (HMACSHA1 crypto = new HMACSHA1())
            {
                // Setting Key replaces the random key the parameterless constructor created.
                // Encoding.ASCII turns any non-ASCII character into '?'.
                crypto.Key = Encoding.ASCII.GetBytes(GetMotherBoardID());
                crypto.ComputeHash(Encoding.ASCII.GetBytes(tCodeComp));
                for (int i = 0; i < crypto.Hash.Length; i++)
                {
                    builder.Append(crypto.Hash[i].ToString("X2"));
                }
            }
            return builder.ToString();
        }
    }
}
