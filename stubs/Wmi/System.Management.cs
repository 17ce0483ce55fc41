// Stand-in for WMI (System.Management) on Linux. It answers only the classes and properties that
// Setup.SystemInfo reads, from this machine's /proc, /sys and /etc/os-release, in WMI's units and
// formats; any other class answers no instances.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string _className;

        public ManagementObjectSearcher(string queryString)
        {
            // Only the class name after FROM is kept: a WHERE clause or property list in the query
            // has no effect here, whereas WMI filters and shapes the instances by the query.
            _className = Regex.Match(queryString, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(_className);
        }
    }

    public class ManagementClass
    {
        private readonly string _className;

        public ManagementClass(string path)
        {
            // The whole path is taken as the class name, so a path that carries a namespace such
            // as root\cimv2: matches no class here, whereas WMI resolves it.
            _className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(_className);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> _items = new List<ManagementObject>();

        internal ManagementObjectCollection(string className)
        {
            // Each class gives one instance at most here; WMI gives one per instance present, for
            // example one Win32_Processor per processor.
            Dictionary<string, object> values = Machine.Read(className);
            if (values != null)
                _items.Add(new ManagementObject(values));
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> _values;

        internal ManagementObject(Dictionary<string, object> values)
        {
            _values = values;
        }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(_values); }
        }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, object> _values;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            _values = values;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                if (!_values.ContainsKey(propertyName))
                    throw new ManagementException("Not found");
                return new PropertyData(_values[propertyName]);
            }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    /// <summary>Reads this machine's figures for the WMI classes answered.</summary>
    internal static class Machine
    {
        // CPUID leaf 1 EDX feature bits, as /proc/cpuinfo names them (null: reserved).
        private static readonly string[] EdxFlags = {
            "fpu", "vme", "de", "pse", "tsc", "msr", "pae", "mce", "cx8", "apic", null, "sep", "mtrr", "pge", "mca", "cmov",
            "pat", "pse36", "pn", "clflush", null, "dts", "acpi", "mmx", "fxsr", "sse", "sse2", "ss", "ht", "tm", "ia64", "pbe" };

        internal static Dictionary<string, object> Read(string className)
        {
            switch (className.ToLowerInvariant())
            {
                case "win32_operatingsystem":
                    return new Dictionary<string, object> {
                        { "Name", OsRelease("PRETTY_NAME") + "|/|" + RootDevice() },
                        { "CSDVersion", null },
                        { "TotalVisibleMemorySize", MemInfo("MemTotal") },
                        { "FreePhysicalMemory", MemInfo("MemAvailable") } };
                case "win32_processor":
                    Dictionary<string, string> cpu = CpuInfo();
                    return new Dictionary<string, object> {
                        { "CurrentClockSpeed", ClockSpeed(cpu) },
                        { "ProcessorId", ProcessorId(cpu) } };
                case "win32_computersystem":
                    return new Dictionary<string, object> { { "SystemType", SystemType() } };
                default:
                    return null;
            }
        }

        private static string OsRelease(string key)
        {
            foreach (string line in File.ReadAllLines("/etc/os-release"))
            {
                if (line.StartsWith(key + "="))
                    return line.Substring(key.Length + 1).Trim('"');
            }
            return "Linux";
        }

        private static string RootDevice()
        {
            foreach (string line in File.ReadAllLines("/proc/mounts"))
            {
                string[] fields = line.Split(' ');
                if (fields.Length > 1 && fields[1] == "/")
                    return fields[0];
            }
            return string.Empty;
        }

        /// <summary>A /proc/meminfo figure in KB, as WMI gives memory sizes.</summary>
        private static ulong MemInfo(string key)
        {
            foreach (string line in File.ReadAllLines("/proc/meminfo"))
            {
                if (line.StartsWith(key + ":"))
                    return ulong.Parse(line.Substring(key.Length + 1).Trim().Split(' ')[0]);
            }
            return 0;
        }

        /// <summary>The first processor's lines of /proc/cpuinfo.</summary>
        private static Dictionary<string, string> CpuInfo()
        {
            Dictionary<string, string> cpu = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
            {
                if (line.Trim().Length == 0)
                    break;
                int colon = line.IndexOf(':');
                if (colon > 0)
                    cpu[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            return cpu;
        }

        /// <summary>The clock speed in MHz.</summary>
        private static uint ClockSpeed(Dictionary<string, string> cpu)
        {
            string freq = "/sys/devices/system/cpu/cpu0/cpufreq/scaling_cur_freq";
            if (File.Exists(freq))
                return (uint)(ulong.Parse(File.ReadAllText(freq).Trim()) / 1000);
            string mhz;
            return cpu.TryGetValue("cpu MHz", out mhz) ? (uint)Math.Round(decimal.Parse(mhz, Globalization.CultureInfo.InvariantCulture)) : 0;
        }

        /// <summary>CPUID leaf 1's EDX then EAX in hex, as WMI gives ProcessorId; null where there is no CPUID.</summary>
        private static string ProcessorId(Dictionary<string, string> cpu)
        {
            string family, model, stepping, flags;
            if (!cpu.TryGetValue("cpu family", out family) || !cpu.TryGetValue("model", out model)
                || !cpu.TryGetValue("stepping", out stepping) || !cpu.TryGetValue("flags", out flags))
                return null;
            int f = int.Parse(family), m = int.Parse(model);
            uint eax = (uint)(int.Parse(stepping) | (m & 0xF) << 4 | Math.Min(f, 0xF) << 8 | (m >> 4) << 16 | Math.Max(f - 0xF, 0) << 20);
            HashSet<string> set = new HashSet<string>(flags.Split(' '));
            uint edx = 0;
            for (int bit = 0; bit < 32; bit++)
            {
                if (EdxFlags[bit] != null && set.Contains(EdxFlags[bit]))
                    edx |= 1u << bit;
            }
            return edx.ToString("X8") + eax.ToString("X8");
        }

        private static string SystemType()
        {
            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.X64: return "x64-based PC";
                case Architecture.X86: return "X86-based PC";
                case Architecture.Arm64: return "ARM64-based PC";
                default: return "ARM-based PC";
            }
        }
    }
}
