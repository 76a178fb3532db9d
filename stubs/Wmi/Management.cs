// Stand-in for Windows' WMI (System.Management), which Mono does not implement. It answers the
// classes that Computer reads from this Linux machine: proc/cpuinfo, proc/meminfo, sys/block and
// the network interfaces. Files are read under the folder named by WMI_STUB_ROOT (default /).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace System.Management
{
    public class PropertyData
    {
        public object Value { get; set; }
    }

    public class ManagementObject
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        public object this[string name]
        {
            // A missing property name throws KeyNotFoundException here, whereas System.Management
            // throws a ManagementException.
            get { return Properties[name].Value; }
        }

        internal ManagementObject With(string name, object value)
        {
            Properties[name] = new PropertyData { Value = value };
            return this;
        }
    }

    /// <summary>
    /// Unlike the System.Management collection, this is a plain List, so it can be indexed and
    /// added to.
    /// </summary>
    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementClass
    {
        // CPUID leaf 1 EDX bits, in bit order, as /proc/cpuinfo names them.
        private static readonly string[] EdxFlags = ("fpu vme de pse tsc msr pae mce cx8 apic (none) sep mtrr pge mca cmov " +
            "pat pse36 pn clflush (none) dts acpi mmx fxsr sse sse2 ss ht tm ia64 pbe").Split(' ');

        private readonly string className;

        public ManagementClass(string className)
        {
            this.className = className;
        }

        public ManagementObjectCollection GetInstances()
        {
            ManagementObjectCollection instances = new ManagementObjectCollection();
            switch (className)
            {
                case "Win32_Processor":
                    foreach (string block in Read("proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string id = ProcessorId(block.Split('\n').Where(l => l.Contains(":"))
                            .ToDictionary(l => l.Split(':')[0].Trim(), l => l.Substring(l.IndexOf(':') + 1).Trim()));
                        if (id != null)
                            instances.Add(new ManagementObject().With("ProcessorId", id));
                    }
                    break;
                case "Win32_DiskDrive":
                    foreach (string disk in Directory.GetDirectories(Path.Combine(Root, "sys/block")).OrderBy(d => d, StringComparer.Ordinal))
                    {
                        string device = Path.Combine(disk, "device");
                        if (Directory.Exists(device))
                            instances.Add(new ManagementObject().With("Model", File.ReadAllText(Path.Combine(device,
                                File.Exists(Path.Combine(device, "model")) ? "model" : "vendor")).Trim()));
                    }
                    break;
                case "Win32_NetworkAdapterConfiguration":
                    foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                    {
                        string[] addresses = ni.GetIPProperties().UnicastAddresses.Select(u => u.Address)
                            .OrderBy(a => a.AddressFamily != AddressFamily.InterNetwork).Select(a => a.ToString()).ToArray();
                        instances.Add(new ManagementObject().With("IPEnabled", ni.OperationalStatus == OperationalStatus.Up && addresses.Length > 0)
                            .With("IPAddress", addresses));
                    }
                    break;
                case "Win32_ComputerSystem":
                    Architecture arch = RuntimeInformation.OSArchitecture;
                    string memTotal = Read("proc/meminfo").Split('\n').First(l => l.StartsWith("MemTotal:"));
                    instances.Add(new ManagementObject()
                        .With("SystemType", arch == Architecture.X64 ? "x64-based PC" : arch == Architecture.Arm64 ? "ARM64-based PC" : "X86-based PC")
                        .With("TotalPhysicalMemory", ulong.Parse(memTotal.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) * 1024));
                    break;
                default:
                    // An unknown class throws ArgumentException here, whereas System.Management
                    // throws a ManagementException for an invalid class.
                    throw new ArgumentException("Invalid class " + className);
            }
            return instances;
        }

        private static string Root
        {
            get { return Environment.GetEnvironmentVariable("WMI_STUB_ROOT") ?? "/"; }
        }

        private static string Read(string path)
        {
            return File.ReadAllText(Path.Combine(Root, path));
        }

        private static string ProcessorId(Dictionary<string, string> cpu)
        {
            if (cpu.ContainsKey("flags"))
            {
                string[] flags = cpu["flags"].Split(' ');
                uint edx = 0;
                for (int i = 0; i < EdxFlags.Length; i++)
                    if (flags.Contains(EdxFlags[i]))
                        edx |= 1u << i;
                int family = Number(cpu["cpu family"]), model = Number(cpu["model"]);
                int eax = Number(cpu["stepping"]) | (model & 0xF) << 4 | Math.Min(family, 15) << 8 | (model >> 4) << 16 | Math.Max(family - 15, 0) << 20;
                return edx.ToString("X8") + eax.ToString("X8");
            }
            if (cpu.ContainsKey("CPU implementer"))
            {
                uint midr = (uint)(Number(cpu["CPU implementer"]) << 24 | Number(cpu["CPU variant"]) << 20 | 0xF << 16
                    | Number(cpu["CPU part"]) << 4 | Number(cpu["CPU revision"]));
                return midr.ToString("X16");
            }
            return null;
        }

        private static int Number(string text)
        {
            return text.StartsWith("0x") ? Convert.ToInt32(text, 16) : int.Parse(text);
        }
    }
}
