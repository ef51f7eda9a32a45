// Stand-in for the I2C target devices on the bus: a small register memory at each 7-bit address
// given when it is made. The programmer and port stand-ins run their transfers on it.
using System.Collections.Generic;

namespace Stubs
{
    public class SimulatedI2CBus
    {
        class Device
        {
            public byte[] Registers = new byte[256];
            public byte Pointer;
            public bool PointerSet;
        }

        private readonly Dictionary<int, Device> devices = new Dictionary<int, Device>();

        public SimulatedI2CBus(int[] addresses)
        {
            foreach (int address in addresses)
                devices[address] = new Device();
        }

        /// <summary>
        /// Runs one transfer of count bytes. The reply holds the address acknowledge (1 or 0), then
        /// per byte the device's acknowledge for a write or the byte read for a read. After a start
        /// the first byte written sets the register pointer; every byte moves the pointer on.
        /// </summary>
        public byte[] Transfer(int address, bool read, bool start, byte[] data, int count)
        {
            Device device;
            bool present = devices.TryGetValue(address, out device);
            byte[] reply = new byte[count + 1];
            reply[0] = (byte)(present ? 1 : 0);
            if (present && start)
                device.PointerSet = false;
            for (int i = 1; i <= count; i++)
            {
                if (!present)
                    reply[i] = (byte)(read ? 0xFF : 0);
                else if (read)
                    reply[i] = device.Registers[device.Pointer++];
                else
                {
                    if (device.PointerSet)
                        device.Registers[device.Pointer++] = data[i - 1];
                    else
                        device.Pointer = data[i - 1];
                    device.PointerSet = true;
                    reply[i] = 1;
                }
            }
            return reply;
        }
    }
}
