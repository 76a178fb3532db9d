using System;
using System.Linq;

namespace SerialPortOscilloscope
{
    /// <summary>
    /// A caller's part: prints what Computer reads of this machine and its machine number, then the
    /// DTR and RTS levels asked for on the command line ("dtr", "rts").
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("CpuID: " + Computer.CpuID);
            Console.WriteLine("MacAddress: " + Computer.MacAddress);
            Console.WriteLine("DiskID: " + Computer.DiskID);
            Console.WriteLine("IpAddress: " + Computer.IpAddress);
            Console.WriteLine("LoginUserName: " + Computer.LoginUserName);
            Console.WriteLine("ComputerName: " + Computer.ComputerName);
            Console.WriteLine("SystemType: " + Computer.SystemType);
            Console.WriteLine("TotalPhysicalMemory: " + Computer.TotalPhysicalMemory);
            Console.WriteLine("Machine number: " + Computer.GetLocalMacNumber());

            HardConFlowConfig flowConfig = new HardConFlowConfig();
            flowConfig.DtrIsEnable = args.Contains("dtr");
            flowConfig.RtsIsEnable = args.Contains("rts");
            Console.WriteLine("DTR: " + flowConfig.DtrIsEnable);
            Console.WriteLine("RTS: " + flowConfig.RtsIsEnable);
        }
    }
}
