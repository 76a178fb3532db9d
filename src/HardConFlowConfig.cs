/*
 * Holds two flags for hardware flow control, DtrIsEnable and RtsIsEnable; both start false and are
 * plain get/set wrappers over their backing fields.
 */
namespace SerialPortOscilloscope
{
    /// <summary>
    /// 配置用于硬件控制流，对DTR和RTS电平的控制
    /// </summary>
    public class HardConFlowConfig
    {
        private bool dtrIsEnable;

        public bool DtrIsEnable
        {
            get { return dtrIsEnable; }
            set { dtrIsEnable = value; }
        }

        private bool rtsIsEnable;

        public bool RtsIsEnable
        {
            get { return rtsIsEnable; }
            set { rtsIsEnable = value; }
        }
    }
}
