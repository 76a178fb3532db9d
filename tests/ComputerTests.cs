using System;
using Xunit;

namespace SerialPortOscilloscope
{
    /// <summary>
    /// Every test that touches Computer stands here: its static constructor runs once per process.
    /// </summary>
    public class ComputerTests
    {
        [Fact]
        public void MachineNumberHashesEachGroupOfTheMacAddress()
        {
            string macAddress = Computer.MacAddress;
            try
            {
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
            Assert.Equal("6D016AD164A66946CC67C4F8", Computer.GetLocalSerialNumber("FEEBF64BBB09000000000000"));
            // Groups whose hash is short show each block's pad letter.
            Assert.Equal("AF465035B9F7341EC9C5033D", Computer.GetLocalSerialNumber("002800280018"));
        }
    }
}
