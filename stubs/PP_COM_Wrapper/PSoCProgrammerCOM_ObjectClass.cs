// Stand-in for the PSoC Programmer COM object and its device: only the members the engine calls.
// Power and speed are kept as state; I2C transfers run on a SimulatedI2CBus. Which voltages it can
// supply and which addresses answer are set when it is made.
using Stubs;

namespace PP_COM_Wrapper
{
    public enum enumI2Cspeed
    {
        I2CSPEED_100K,
        I2CSPEED_400K,
        I2CSPEED_50K
    }

    public class PSoCProgrammerCOM_ObjectClass
    {
        private readonly byte supportedVoltages;
        private readonly SimulatedI2CBus bus;
        private bool powered;

        public enumI2Cspeed Speed { get; private set; }

        /// <param name="supportedVoltages">0x01 5.0 V, 0x02 3.3 V, 0x04 2.5 V, 0x08 1.8 V</param>
        /// <param name="deviceAddresses">7-bit addresses at which a device answers</param>
        public PSoCProgrammerCOM_ObjectClass(byte supportedVoltages, params int[] deviceAddresses)
        {
            this.supportedVoltages = supportedVoltages;
            bus = new SimulatedI2CBus(deviceAddresses);
        }

        public int GetProgrammerCapabilities(out object capabilities, out string strError)
        {
            capabilities = new byte[] { 0, 0, 0, 0, 0, supportedVoltages };
            strError = "";
            return 0;
        }

        public int SetPowerVoltage(string voltage, out string strError)
        {
            strError = "";
            return 0;
        }

        public int PowerOn(out string strError)
        {
            strError = "";
            powered = true;
            return 0;
        }

        public int PowerOff(out string strError)
        {
            strError = "";
            powered = false;
            return 0;
        }

        public int GetPower(out int power, out string strError)
        {
            power = powered ? 1 : 0;
            strError = "";
            return 0;
        }

        public int IsPortOpen(out int open, out string strError)
        {
            open = 1;
            strError = "";
            return 0;
        }

        public int I2C_SetSpeed(enumI2Cspeed speed, out string strError)
        {
            Speed = speed;
            strError = "";
            return 0;
        }

        /// <summary>
        /// Mode bits: 0x01 read, 0x02 start, 0x04 restart, 0x08 stop. The reply has count + 1 bytes.
        /// </summary>
        public int I2C_DataTransfer(int deviceAddress, int mode, int count, object dataIN, out object dataOUT, out string strError)
        {
            dataOUT = bus.Transfer(deviceAddress, (mode & 0x01) != 0, (mode & 0x06) != 0, (byte[])dataIN, count);
            strError = "";
            return 0;
        }
    }
}
