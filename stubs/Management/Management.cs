// Stand-in for System.Management (WMI), which Mono does not implement. Only the members
// src/UTILS/ClassUniqueID.cs uses. The instances are read from this Linux machine:
//   Win32_Processor.ProcessorId        CPUID leaf 1 as Windows prints it (EDX feature bits, then
//                                      EAX signature), rebuilt from /proc/cpuinfo
//   Win32_BaseBoard.SerialNumber       /sys/class/dmi/id/board_serial, else /etc/machine-id
//   Win32_PhysicalMedia MediaType,     one per disk in /sys/block (29 = fixed disk, 0 = other);
//   SerialNumber                       serial from sysfs or the SCSI page 0x80
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string className;

        public ManagementClass(string path) { className = path; }

        public ManagementObjectCollection GetInstances()
        {
            switch (className)
            {
                case "Win32_Processor": return new ManagementObjectCollection(Processors());
                case "Win32_BaseBoard": return new ManagementObjectCollection(new[] { BaseBoard() });
                case "Win32_PhysicalMedia": return new ManagementObjectCollection(PhysicalMedia());
                // An unknown class throws ArgumentException as soon as this is called, whereas
                // System.Management reports it as a ManagementException.
                default: throw new ArgumentException("Invalid class " + className);
            }
        }

        // EDX bits 0..31 of CPUID leaf 1, by their /proc/cpuinfo names (null = reserved bit)
        private static readonly string[] EdxFlags = {
            "fpu", "vme", "de", "pse", "tsc", "msr", "pae", "mce", "cx8", "apic", null, "sep", "mtrr", "pge", "mca", "cmov",
            "pat", "pse36", "pn", "clflush", null, "dts", "acpi", "mmx", "fxsr", "sse", "sse2", "ss", "ht", "tm", "ia64", "pbe" };

        private static IEnumerable<ManagementObject> Processors()
        {
            // one block per logical CPU; a physical package is listed once
            var seen = new HashSet<string>();
            foreach (string block in File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var f = block.Split('\n').Where(l => l.Contains(':'))
                    .GroupBy(l => l.Substring(0, l.IndexOf(':')).Trim())
                    .ToDictionary(g => g.Key, g => g.First().Substring(g.First().IndexOf(':') + 1).Trim());
                if (!seen.Add(f.TryGetValue("physical id", out string pkg) ? pkg : "0")) continue;

                int family = Num(f, "cpu family"), model = Num(f, "model"), stepping = Num(f, "stepping");
                uint eax = (uint)(stepping & 0xF) | (uint)(model & 0xF) << 4 | (uint)(model >> 4 & 0xF) << 16;
                eax |= family >= 0xF ? 0xFu << 8 | (uint)(family - 0xF & 0xFF) << 20 : (uint)(family & 0xF) << 8;
                var flags = new HashSet<string>((f.TryGetValue("flags", out string fl) ? fl : "").Split(' '));
                uint edx = 0;
                for (int bit = 0; bit < 32; bit++)
                    if (EdxFlags[bit] != null && flags.Contains(EdxFlags[bit])) edx |= 1u << bit;
                yield return new ManagementObject(new Dictionary<string, object> { ["ProcessorId"] = edx.ToString("X8") + eax.ToString("X8") });
            }
        }

        private static int Num(Dictionary<string, string> f, string key) =>
            f.TryGetValue(key, out string v) && int.TryParse(v, out int n) ? n : 0;

        private static ManagementObject BaseBoard()
        {
            string serial = ReadText("/sys/class/dmi/id/board_serial");
            if (serial == "") serial = ReadText("/etc/machine-id");
            return new ManagementObject(new Dictionary<string, object> { ["SerialNumber"] = serial });
        }

        private static IEnumerable<ManagementObject> PhysicalMedia()
        {
            foreach (string dev in Directory.GetDirectories("/sys/block").OrderBy(d => d))
            {
                if (!Directory.Exists(Path.Combine(dev, "device"))) continue;   // loop, ram, zram: no hardware
                string serial = ReadText(Path.Combine(dev, "serial"));
                if (serial == "") serial = ReadText(Path.Combine(dev, "device", "serial"));
                if (serial == "") serial = ReadVpdSerial(Path.Combine(dev, "device", "vpd_pg80"));
                ushort mediaType = ReadText(Path.Combine(dev, "removable")) == "0" ? (ushort)29 : (ushort)0;
                yield return new ManagementObject(new Dictionary<string, object> { ["MediaType"] = mediaType, ["SerialNumber"] = serial });
            }
        }

        private static string ReadText(string path)
        {
            try { return File.ReadAllText(path).Trim(); }
            catch (Exception) { return ""; }
        }

        // SCSI Unit Serial Number page: a 4-byte header, then the serial in ASCII
        private static string ReadVpdSerial(string path)
        {
            try
            {
                byte[] page = File.ReadAllBytes(path);
                return page.Length > 4 ? Encoding.ASCII.GetString(page, 4, page.Length - 4).Trim('\0', ' ') : "";
            }
            catch (Exception) { return ""; }
        }
    }

    /// <summary>
    /// System.Management's collection also implements ICollection, IEnumerable and IDisposable,
    /// while this one offers only GetEnumerator, so foreach compiles but LINQ, Count or a using
    /// block do not.
    /// </summary>
    public class ManagementObjectCollection
    {
        private readonly List<ManagementObject> items;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects) { items = objects.ToList(); }

        public ManagementObjectEnumerator GetEnumerator() => new ManagementObjectEnumerator(items);

        public class ManagementObjectEnumerator
        {
            private readonly List<ManagementObject> items;
            private int index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> objects) { items = objects; }

            public ManagementObject Current => index >= 0 && index < items.Count ? items[index] : throw new InvalidOperationException();

            public bool MoveNext() => ++index < items.Count;
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> values;

        internal ManagementObject(Dictionary<string, object> properties) { values = properties; }

        public PropertyDataCollection Properties => new PropertyDataCollection(values);

        public object this[string propertyName] => Properties[propertyName].Value;
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, object> values;

        internal PropertyDataCollection(Dictionary<string, object> properties) { values = properties; }

        /// <summary>
        /// A missing property throws KeyNotFoundException here, whereas System.Management throws
        /// ManagementException for it.
        /// </summary>
        public PropertyData this[string propertyName] =>
            values.TryGetValue(propertyName, out object v) ? new PropertyData(v) : throw new KeyNotFoundException("Not found: " + propertyName);
    }

    public class PropertyData
    {
        internal PropertyData(object value) { Value = value; }

        public object Value { get; }
    }
}
