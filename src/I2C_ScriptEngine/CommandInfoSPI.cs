/*
 * Runs an SPI command packet by packet through the port and renders the collected response as
 * text. Execute sends each dataIn packet with its own mode, may pause afterwards, and appends the
 * response to dataOut. For every packet after the first, the first response byte is skipped.
 * GetCmdResultSPI prints Mode, then the dataOut bytes, then a stop marker chosen by the mode of
 * the last packet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace I2C_ScriptEngine
{
    public class CommandInfoSPI : CommandInfoVars
    {
        public string Mode;
        
        static Boolean SUCCEEDED(int hr)
        {
            return (hr >= 0);
        }
        
        public CommandInfoSPI()
        {
            m_Cmd = enumCmdType.cmdSPI;
            m_trnCount = 1;
        }

        /// <summary>
        /// Appends dataO to dataOut at indexT and returns the next free index. A one-byte response
        /// is copied whole, ignoring indexO, when the packet sent data or its delay is -1;
        /// otherwise copying starts at indexO. Example: indexO 1 and response {0x00, 0x12, 0x34}
        /// copy 0x12 and 0x34.
        /// </summary>
        int CopyDataToDataOut(CommandInfoSPI cmdInfo, byte[] dataO, int indexO, int indexT, int j)
        {
            int dataInPacketLen = cmdInfo.dataIn[j].dataIn.Length;
            int delay = cmdInfo.dataIn[j].delay;
            int mode = cmdInfo.dataIn[j].mode;

            if (dataO.Length == 1)
            {
                if ((dataInPacketLen != 0) || (delay == -1))
                {
                    cmdInfo.dataOut[indexT] = dataO[0];
                    indexT++;
                    return indexT;
                }
            }
            for (int i = indexO; i < dataO.Length; i++)
            {
                cmdInfo.dataOut[indexT] = dataO[i];
                indexT++;
            }
            return indexT;
        }
        public override int Execute()
        {
            int hr = 0;
            int index = 0;

            m_strError = "";

            for (int i = 0; i < dataIn.Count; i++)
            {
                int offset = 0;
                byte[] dataI = null;
                Object dataO;
                int mode = dataIn[i].mode;
                int delay = dataIn[i].delay;

                // Each packet carries its own mode to the transfer; a failed transfer ends the
                // loop with that code in m_hr.
                hr = m_port.SPI_DataTransfer(mode, dataIn[i].dataIn, out dataO, out m_strError);
                if (!SUCCEEDED(hr))
                {
                    break;
                }
                // A delay of -1 means no pause; any other value is passed to Thread.Sleep as
                // milliseconds after a successful transfer.
                if (delay != -1)
                {
                    Thread.Sleep(delay);
                }
                dataI = dataO as byte[];

                // From the second packet on, the first byte of each response is skipped.
                if (i != 0)
                {
                    offset = 1;
                }

                index = CopyDataToDataOut(this, dataI, offset, index, i);


            }
            m_hr = hr;
            return m_hr;
        }

        bool CheckStopByte(int mode)
        {
            if ((mode & 0x08) != 0)
            {
                return true;
            }
            return false;
        }
        bool GetCmdResultSPI(CommandInfoSPI cmdInfo, out string strResult)
        {
            string wordMode = cmdInfo.Mode;

            // Only an initial capacity; the builder grows if needed.
            StringBuilder strRes = new StringBuilder(3 + 4 * cmdInfo.dataOut.Length + 3);
            bool ACKed = true;

            strRes.Append(wordMode);
            for (int i = 0; i < cmdInfo.dataOut.Length; i++)
            {
                string dataByte = "";

                strRes.Append(" ");
                dataByte = Convert.ToString(cmdInfo.dataOut[i], 16).PadLeft(2, '0').ToUpper();
                strRes.Append(dataByte);
            }
            // Reads the last dataIn entry, so dataIn must hold at least one packet.
            if (CheckStopByte(cmdInfo.dataIn[cmdInfo.dataIn.Count - 1].mode) == true)
            {
                if (cmdInfo.dataOut.Length != 0)
                {
                    strRes.Append(" p ");
                }
                else
                {
                    // When dataOut is empty, "p " follows Mode directly, with no space between
                    // them.
                    strRes.Append("p ");
                }
            }
            else
            {
                strRes.Append(" ");
            }

            strResult = strRes.ToString();

            // ACKed is never changed, so the SPI result always reports true.
            return ACKed;
        }

        public override bool GetCmdResult(out string strResult)
        {
            Boolean ret = false;
            enumCmdType cmdType = GetCmdType();

            if (cmdType == enumCmdType.cmdSPI)
            {
                ret = GetCmdResultSPI(this, out strResult);
            }
            else
            {
                ret = false;
                strResult = "Unknown command!";
            }

            return ret;
        }

        protected override void CopyTo(ref CmdInfo cmdInfo)
        {
            base.CopyTo(ref cmdInfo);
            CommandInfoSPI cmdInfoSPI = cmdInfo as CommandInfoSPI;
            cmdInfoSPI.Mode = Mode;
        }

        public override void Clone(out CmdInfo cmdInfo)
        {
            cmdInfo = new CommandInfoSPI();
            CopyTo(ref cmdInfo);
        }

        public override bool IsTransactionValid()
        {
            return true;
        }

    }
}
