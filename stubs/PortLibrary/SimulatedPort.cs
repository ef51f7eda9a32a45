// Stand-in for the port library's hardware: an IPort whose I2C transfers run on a SimulatedI2CBus,
// whose SPI slave shifts out what it received, and whose serial receiver returns queued chunks.
using System.Collections.Generic;
using Stubs;

namespace PortLibrary
{
    public class SimulatedPort : IPort
    {
        private readonly SimulatedI2CBus bus;
        private readonly Queue<byte[]> rx8Chunks = new Queue<byte[]>();
        private byte spiShift = 0xFF;

        public SimulatedPort(params int[] deviceAddresses)
        {
            bus = new SimulatedI2CBus(deviceAddresses);
        }

        /// <summary>The serial stream that the next RX8_ReadData calls return, a chunk per call.</summary>
        public void QueueRX8(byte[] chunk)
        {
            rx8Chunks.Enqueue(chunk);
        }

        /// <summary>
        /// A shift-register slave: each byte sent shifts in, and the byte received before it
        /// shifts out.
        /// </summary>
        public int SPI_DataTransfer(int mode, byte[] dataIn, out object dataOut, out string error)
        {
            byte[] reply = new byte[dataIn.Length];
            for (int i = 0; i < dataIn.Length; i++)
            {
                reply[i] = spiShift;
                spiShift = dataIn[i];
            }
            dataOut = reply;
            error = "";
            return 0;
        }

        /// <summary>
        /// dataIn: first address byte with its R/W bit, first payload, second address byte, second
        /// payload, RestartPos. The reply keeps that layout, with a status byte after the first
        /// half and a trailing byte, so it is one byte longer than dataIn.
        /// </summary>
        public int USB2IIC_DataTransfer(byte[] dataIn, out object dataOut, out string error)
        {
            int second = dataIn[dataIn.Length - 1] + 1;
            byte[] reply = new byte[dataIn.Length + 1];
            RunHalf(dataIn, 0, second, reply, 0);
            RunHalf(dataIn, second, dataIn.Length - 1, reply, second + 1);
            dataOut = reply;
            error = "";
            return 0;
        }

        private void RunHalf(byte[] dataIn, int start, int end, byte[] reply, int replyPos)
        {
            int count = end - start - 1;
            byte[] data = new byte[count];
            System.Array.Copy(dataIn, start + 1, data, 0, count);
            byte[] half = bus.Transfer(dataIn[start] >> 1, (dataIn[start] & 0x01) != 0, true, data, count);
            half.CopyTo(reply, replyPos);
        }

        public int RX8_ReadData(out object dataOut, out string error)
        {
            dataOut = rx8Chunks.Count > 0 ? rx8Chunks.Dequeue() : new byte[0];
            error = "";
            return 0;
        }
    }
}
