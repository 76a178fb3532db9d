/*
 * Gathers machine identity values (CPU ID, a MAC address, disk model, IP, user name, machine name,
 * system type, physical memory) into static string fields that the static constructor fills once,
 * on first use of Computer. Most readers query a WMI class through ManagementClass and turn any
 * exception into "unknow". The MAC reader instead checks each network interface's registry
 * Connection key, labels the interface as a NetworkCard, and picks one address from that list.
 * GetLocalMacNumber hashes the cached MacAddress into a 24-character code, and
 * GetLocalSerialNumber hashes such a code into a second 24-character code.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace SerialPortOscilloscope
{
    /// <summary>
    /// Holds one labelled interface. MacType is the label chosen in GetMacAddress, and the
    /// selection loop there matches it against the same literals. MacAddress is the PhysicalAddress
    /// text.
    /// </summary>
    class NetworkCard
    {
        public string MacType;
        public string MacAddress;
    }

    /// <summary>
    /// The static constructor sets every field once and nothing here refreshes them, so readers see
    /// values captured at first access.
    /// </summary>
    class Computer
    {
        public static string CpuID;
        public static string MacAddress;
        public static string DiskID;
        public static string IpAddress;
        public static string LoginUserName;
        public static string ComputerName;
        public static string SystemType;
        public static string TotalPhysicalMemory;

        /// <summary>
        /// Runs once, before the first use of any Computer member. Each reader except GetMacAddress
        /// catches its own exceptions. An exception from GetMacAddress, for example from the
        /// registry or Convert.ToInt32, leaves this constructor and surfaces as a
        /// TypeInitializationException on every later access to Computer.
        /// </summary>
        static Computer()
        {
            CpuID = GetCpuID();
            MacAddress = GetMacAddress();
            DiskID = GetDiskID();
            IpAddress = GetIPAddress();
            LoginUserName = GetUserName();
            SystemType = GetSystemType();
            TotalPhysicalMemory = GetTotalPhysicalMemory();
            ComputerName = GetComputerName();
        }

        /// <summary>
        /// 获取CPU的序列号
        /// </summary>
        /// <returns></returns>
        private static string GetCpuID()
        {
            try
            {
                //获取CPU序列号代码
                string cpuInfo = "";//cpu序列号
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = mc.GetInstances();
                // Each pass overwrites cpuInfo, so with several processors the last instance's
                // ProcessorId is returned, and with none the result is empty. A null ProcessorId
                // throws on ToString, and the catch returns unknow.
                foreach (ManagementObject mo in moc)
                {
                    cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
                }
                moc = null;
                mc = null;
                return cpuInfo;
            }
            catch
            {
                return "unknow";
            }
        }

        /// <summary>
        /// 获取Mac地址
        /// </summary>
        /// <returns></returns>
        private static string GetMacAddress()
        {
            //初始化NetworkCard对象的Type和Address属性值
            List<NetworkCard> networkCardList = new List<NetworkCard>();  //网卡
            // Each interface is classified by the PnpInstanceID prefix and the MediaSubType stored
            // under its Connection key. An interface without that key adds nothing.
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                string registryLocation = "SYSTEM\\CurrentControlSet\\Control\\Network\\{4D36E972-E325-11CE-BFC1-08002BE10318}\\" + 
                    networkInterface.Id + "\\Connection";
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(registryLocation, false);
                if (rk != null)
                {
                    string PnpInstanceID = rk.GetValue("PnpInstanceID", "").ToString();
                    // A missing MediaSubType defaults to 0, so a PCI interface without the value
                    // is labelled as wired.
                    int mediaSubType = Convert.ToInt32(rk.GetValue("MediaSubType", 0));
                    // The Length > 3 guard keeps Substring(0, 3) from throwing on short IDs.
                    // Inside the PCI branch only subtypes 0 and 2 add a card, so a PCI interface
                    // with any other subtype is dropped.
                    if (PnpInstanceID.Length > 3 && PnpInstanceID.Substring(0, 3) == "PCI")
                    {
                        if (mediaSubType == 0)
                        {
                            NetworkCard networkCard = new NetworkCard();
                            networkCard.MacType = "有线物理网卡";
                            networkCard.MacAddress = networkInterface.GetPhysicalAddress().ToString();
                            networkCardList.Add(networkCard);
                        }
                        else if (mediaSubType == 2)
                        {
                            NetworkCard networkCard = new NetworkCard();
                            networkCard.MacType = "无线物理网卡";
                            networkCard.MacAddress = networkInterface.GetPhysicalAddress().ToString();
                            networkCardList.Add(networkCard);
                        }
                    }
                    else if (PnpInstanceID.Length > 3 && PnpInstanceID.Substring(0, 3) == "BTH")
                    {
                        NetworkCard networkCard = new NetworkCard();
                        networkCard.MacType = "Bluetooth 网络连接";
                        networkCard.MacAddress = networkInterface.GetPhysicalAddress().ToString();
                        networkCardList.Add(networkCard);
                    }
                    else if (PnpInstanceID.Length > 3 && PnpInstanceID.Substring(0, 3) == "USB")
                    {
                        NetworkCard networkCard = new NetworkCard();
                        networkCard.MacType = "USB网卡";
                        networkCard.MacAddress = networkInterface.GetPhysicalAddress().ToString();
                        networkCardList.Add(networkCard);
                    }
                    else if (mediaSubType == 1)
                    {
                        NetworkCard networkCard = new NetworkCard();
                        networkCard.MacType = "虚拟网卡";
                        networkCard.MacAddress = networkInterface.GetPhysicalAddress().ToString();
                        networkCardList.Add(networkCard);
                    }
                }
            } 

            
            string macAddress = "";
            // Every branch assigns, so the last card in the list wins whatever its label. For a
            // list holding a wired card and then a virtual card, the virtual card's address is
            // returned. List order follows GetAllNetworkInterfaces.
            for (int i = 0; i < networkCardList.Count; i++)
            {
                if (networkCardList[i].MacType == "无线物理网卡")
                {
                    macAddress = networkCardList[i].MacAddress;
                }
                else if (networkCardList[i].MacType == "有线物理网卡")
                {
                    macAddress = networkCardList[i].MacAddress;
                }
                else if (networkCardList[i].MacType == "USB网卡")
                {
                    macAddress = networkCardList[i].MacAddress;
                }
                else if (networkCardList[i].MacType == "虚拟网卡")
                {
                    macAddress = networkCardList[i].MacAddress;
                }
                else if (networkCardList[i].MacType == "Bluetooth 网络连接")
                {
                    macAddress = networkCardList[i].MacAddress;
                }
                else
                {
                    macAddress = "888888888888";
                }
            }
            // An empty list skips the loop entirely, so the fixed fallback is set here and the
            // result is not left empty.
            if (networkCardList.Count == 0)
            {
                macAddress = "888888888888";
            }
            return macAddress;
        }

        
        /// <summary>
        /// 获取硬盘ID
        /// </summary>
        /// <returns></returns>
        private static string GetDiskID()
        {
            try
            {
                //获取硬盘ID代码
                string HDid = "";
                ManagementClass mc = new ManagementClass("Win32_DiskDrive");
                ManagementObjectCollection moc = mc.GetInstances();
                // Returns the Model text of the last drive enumerated, and an empty string when
                // there are none. The string cast lets a null Model come back as null instead of
                // throwing.
                foreach (ManagementObject mo in moc)
                {
                    HDid = (string)mo.Properties["Model"].Value;
                }
                moc = null;
                mc = null;
                return HDid;
            }
            catch
            {
                return "unknow";
            }
        }

        /// <summary>
        /// 获取本机IP
        /// </summary>
        /// <returns></returns>
        private static string GetIPAddress()
        {
            try
            {
                string st = "";
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // Only the first adapter with IPEnabled true is used, and the break stops
                    // there; the first entry of its IpAddress array is returned. An empty array
                    // makes GetValue(0) throw, which gives unknow. With no enabled adapter the
                    // result is empty.
                    if ((bool)mo["IPEnabled"] == true)
                    {
                        Array myIPaddress = (Array)mo.Properties["IpAddress"].Value;
                        st = myIPaddress.GetValue(0).ToString();
                        break;
                    }
                }
                moc = null;
                mc = null;
                return st;
            }
            catch
            {
                return "unknow";
            }
        }

        /// <summary>
        /// 获取当前登录的用户名
        /// </summary>
        /// <returns></returns>
        private static string GetUserName()
        {
            try
            {
                return System.Environment.UserName;
            }
            catch
            {
                return "unknow";
            }
        }

        /// <summary>
        /// 获取电脑名称
        /// </summary>
        /// <returns></returns>
        private static string GetComputerName()
        {
            try
            {
                return System.Environment.MachineName;
            }
            catch
            {
                return "unknow";
            }
        }

        private static string GetSystemType()
        {
            try
            {
                //获取SystemType代码
                string st = "";
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                ManagementObjectCollection moc = mc.GetInstances();
                // As with the other WMI readers, the last Win32_ComputerSystem instance wins, and
                // a null property throws into the catch.
                foreach (ManagementObject mo in moc)
                {
                    st = mo["SystemType"].ToString();
                }
                moc = null;
                mc = null;
                return st;
            }
            catch
            {
                return "unknow";
            }
        }

        /// <summary>
        /// Returns the raw TotalPhysicalMemory value as unformatted text, under the same
        /// last-instance and exception rules as GetSystemType.
        /// </summary>
        private static string GetTotalPhysicalMemory()
        {
            try
            {
                //获取TotalPhysicalMemory代码
                string st = "";
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    st = mo["TotalPhysicalMemory"].ToString();
                }
                moc = null;
                mc = null;
                return st;
            }
            catch
            {
                return "unknow";
            }
        }

        /// <summary>
        /// MacAddress must hold at least 12 characters, or Substring throws
        /// ArgumentOutOfRangeException; characters past the twelfth are ignored. A 6-byte
        /// PhysicalAddress prints as 12 hex digits with no separators.
        /// </summary>
        public static string GetLocalMacNumber()
        {
            string str = MacAddress;
            string strA = str.Substring(0, 4);
            string strB = str.Substring(4, 4);
            string strC = str.Substring(8, 4);
            // Convert.ToString(int, 16) writes a negative hash as 8 two's-complement digits and a
            // positive one without leading zeros, and PadLeft brings each part to 8. For example,
            // a hash of 0x1A2B becomes CCCC1A2B, so the result is always 24 characters.
            strA = Convert.ToString(strA.GetHashCode(), 16).ToUpper().PadLeft(8, 'C');
            strB = Convert.ToString(strB.GetHashCode(), 16).ToUpper().PadLeft(8, 'A');
            strC = Convert.ToString(strC.GetHashCode(), 16).ToUpper().PadLeft(8, 'D');
            string result = "" + strA + strB + strC;
            return result;
        }

        /// <summary>
        /// Expects a code of at least 12 characters, such as the result of GetLocalMacNumber, and
        /// uses only its first 12. Each 4-character group gets a fixed two-letter suffix before
        /// hashing, so its hash input differs from the raw group. Padding with A, B and C again
        /// yields 24 characters.
        /// </summary>
        public static string GetLocalSerialNumber(string MacNumber)
        {
            string str = MacNumber.Substring(0, 4);
            string strB = MacNumber.Substring(4, 4);
            string strC = MacNumber.Substring(8, 4);
            str = str + "HS";
            strB = strB + "HO";
            strC = strC + "PC";
            str = Convert.ToString(str.GetHashCode(), 16).ToUpper().PadLeft(8, 'A');
            strB = Convert.ToString(strB.GetHashCode(), 16).ToUpper().PadLeft(8, 'B');
            strC = Convert.ToString(strC.GetHashCode(), 16).ToUpper().PadLeft(8, 'C');
            string result = "" + str + strB + strC;
            return result;
        }
    }
}
