/*
 * Builds a made-up machine under a fresh temp folder (cpuinfo, meminfo and sys/block files, plus a
 * registry redirected there) and points the WMI stub and Mono's registry at it before Computer is
 * first touched. Every real network interface gets a Connection key, and the MAC address Computer
 * picks from them is captured at once, since later tests rewrite the registry and the static
 * MacAddress. The remaining tests check the values read through WMI, how GetMacAddress accepts or
 * drops a card by its PnpInstanceID and MediaSubType, and the fixed hashes of the machine and
 * serial numbers.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace SerialPortOscilloscope
{
    /// <summary>
    /// Every test that touches Computer stands here: its static constructor runs once per process,
    /// so the made-up machine files and registry keys are laid before its first use.
    /// </summary>
    public class ComputerTests
    {
        private const string NetworkKey = "SYSTEM\\CurrentControlSet\\Control\\Network\\{4D36E972-E325-11CE-BFC1-08002BE10318}";
        /// <summary>
        /// A new GUID folder per process keeps runs from reading each other's files or registry.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read once, so the indices used when writing keys and in the assertions name the same
        /// interfaces.
        /// </summary>
        private static readonly NetworkInterface[] Interfaces = NetworkInterface.GetAllNetworkInterfaces();
        private static readonly string MacAddressAtStart;

        static ComputerTests()
        {
            // Two processor blocks split by blank lines; the asserted CpuID is the second block's,
            // so the test expects the last block to win.
            WriteFile("proc/cpuinfo",
                "processor\t: 0\ncpu family\t: 6\nmodel\t\t: 158\nstepping\t: 10\n" +
                "flags\t\t: fpu vme de pse tsc msr pae mce cx8 apic sep mtrr pge mca cmov pat pse36 clflush dts acpi mmx fxsr sse sse2 ss ht tm pbe\n\n" +
                "processor\t: 1\ncpu family\t: 23\nmodel\t\t: 113\nstepping\t: 0\n" +
                "flags\t\t: fpu vme de pse tsc msr pae mce cx8 apic sep mtrr pge mca cmov pat pse36 clflush mmx fxsr sse sse2 ht syscall nx\n\n");
            // 16303096 kB times 1024 gives the 16694370304 bytes asserted below.
            WriteFile("proc/meminfo", "MemTotal:       16303096 kB\nMemFree:         8123456 kB\n");
            WriteFile("sys/block/sda/device/model", "Samsung SSD 860\n");
            // The trailing spaces are trimmed by the stub, and sdb sorts after sda, so the
            // asserted DiskID is the last disk.
            WriteFile("sys/block/sdb/device/model", "WDC WD10EZEX    \n");
            // Both variables must be set here, before the first WMI or registry read.
            Environment.SetEnvironmentVariable("WMI_STUB_ROOT", Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));

            // Every interface here gets a key the code takes but the last, whose key it drops.
            for (int i = 0; i < Interfaces.Length; i++)
                WriteConnection(Interfaces[i], i < Interfaces.Length - 1 ? "USB\\VID_0BDA&PID_8153\\1" : "PCI\\VEN_8086&DEV_15B8\\3", 5);
            MacAddressAtStart = Computer.MacAddress;
        }

        /// <summary>
        /// Paths are relative to Root; parent folders are created as needed.
        /// </summary>
        private static void WriteFile(string path, string text)
        {
            path = Path.Combine(Root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static void WriteConnection(NetworkInterface networkInterface, string pnpInstanceID, int mediaSubType)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(NetworkKey + "\\" + networkInterface.Id + "\\Connection"))
            {
                key.SetValue("PnpInstanceID", pnpInstanceID);
                // Stored as a DWord, the kind the assertions expect GetMacAddress to read.
                key.SetValue("MediaSubType", mediaSubType, RegistryValueKind.DWord);
            }
        }

        [Fact]
        public void ReadsThisMachineThroughWmi()
        {
            // Second processor: EDX has fpu..apic (bits 0-9), sep..pse36 (11-17), clflush (19),
            // mmx fxsr sse sse2 (23-26) and ht (28): 0x178BFBFF. EAX = stepping 0 | (113 & 0xF) << 4
            // | 15 << 8 | (113 >> 4) << 16 | (23 - 15) << 20 = 0x00870F10.
            Assert.Equal("178BFBFF00870F10", Computer.CpuID);
            Assert.Equal("WDC WD10EZEX", Computer.DiskID);
            Assert.Equal("16694370304", Computer.TotalPhysicalMemory);
            Assert.NotEqual("unknow", Computer.IpAddress);
            Assert.NotEqual("unknow", Computer.SystemType);
            Assert.Equal(Environment.UserName, Computer.LoginUserName);
            Assert.Equal(Environment.MachineName, Computer.ComputerName);
        }

        [Fact]
        public void MacAddressIsTheLastInterfaceWhoseKeyIsTaken()
        {
            // With one interface there would be no taken key and the expectation below would not
            // hold.
            Assert.True(Interfaces.Length > 1);
            Assert.Equal(Interfaces[Interfaces.Length - 2].GetPhysicalAddress().ToString(), MacAddressAtStart);
        }

        [Fact]
        public void GetMacAddressClassifiesByBusPrefixAndMediaSubType()
        {
            // Each call below wipes every key, including those from the static constructor, so
            // only this card has a Connection key.
            NetworkInterface card = Interfaces[0];
            string address = card.GetPhysicalAddress().ToString();
            Func<string, int, string> macWith = (pnpInstanceID, mediaSubType) =>
            {
                // The false argument lets the delete pass silently when the key is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(NetworkKey, false);
                if (pnpInstanceID != null)
                    WriteConnection(card, pnpInstanceID, mediaSubType);
                // GetMacAddress is private and static, so it is reached by reflection with no
                // target and no arguments.
                return (string)typeof(Computer).GetMethod("GetMacAddress", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            };

            // With no key at all the fallback 888888888888 comes back; the rows below show that
            // PCI with subtype 1 and ROOT or bare PCI with subtype 0 are dropped, while the others
            // are taken.
            Assert.Equal("888888888888", macWith(null, 0));
            Assert.Equal(address, macWith("PCI\\VEN_8086&DEV_15B8\\3", 0));
            Assert.Equal(address, macWith("PCI\\VEN_8086&DEV_24FD\\3", 2));
            Assert.Equal("888888888888", macWith("PCI\\VEN_8086&DEV_15B8\\3", 1));
            Assert.Equal(address, macWith("BTH\\MS_BTHPAN\\7", 3));
            Assert.Equal(address, macWith("USB\\VID_0BDA&PID_8153\\1", 1));
            Assert.Equal(address, macWith("ROOT\\NET\\0000", 1));
            Assert.Equal("888888888888", macWith("ROOT\\NET\\0000", 0));
            Assert.Equal(address, macWith("PCI", 1));
            Assert.Equal("888888888888", macWith("PCI", 0));
        }

        [Fact]
        public void MachineNumberHashesEachGroupOfTheMacAddress()
        {
            string macAddress = Computer.MacAddress;
            try
            {
                // MacAddress is static and shared by all tests, hence the restore in finally.
                Computer.MacAddress = "00E04C6813A7";
                Assert.Equal("FEEBF64BBB098551DD78496F", Computer.GetLocalMacNumber());
                // Equal groups whose hash is short show each block's pad letter.
                Computer.MacAddress = "5C265C265C26";
                Assert.Equal("CDFDDEC0ADFDDEC0DDFDDEC0", Computer.GetLocalMacNumber());
            }
            finally
            {
                Computer.MacAddress = macAddress;
            }
        }

        [Fact]
        public void SerialNumberDependsOnTheFirstTwelveCharactersOnly()
        {
            Assert.Equal("6D016AD164A66946CC67C4F8", Computer.GetLocalSerialNumber("FEEBF64BBB098551DD78496F"));
            // Only the characters after the twelfth differ here, and the result is unchanged.
            Assert.Equal("6D016AD164A66946CC67C4F8", Computer.GetLocalSerialNumber("FEEBF64BBB09000000000000"));
            // Groups whose hash is short show each block's pad letter.
            Assert.Equal("AF465035B9F7341EC9C5033D", Computer.GetLocalSerialNumber("002800280018"));
        }
    }
}
