/*
 * Runs one I2C command as a series of packet transfers through the pp adapter and turns the
 * outcome into a one-line bus trace. Execute sends each entry of dataIn in order, pausing after a
 * packet when asked, and packs the returned bytes into the preallocated dataOut. GetCmdResult then
 * reads dataOut as acknowledge flags (and, for reads, data bytes) and pairs them with Address,
 * Mode and the mode bits of the last packet, so Execute has to run first for the trace to match
 * the transfer. Clone builds a copy whose packets, buffers and variable lists are new objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace I2C_ScriptEngine
{
    public class CommandInfoI2C : CmdInfo
    {
        public List<int> ListOfActiveVars = new List<int>();
        public List<VarParams> VarParams = new List<VarParams>();
        /// <summary>
        /// Packets sent in order by Execute; each carries its bytes, a mode bit field (bit 0 read,
        /// bit 3 stop, as tested below) and a delay in milliseconds after the transfer, where -1
        /// means no delay.
        /// </summary>
        public List<dataInSettings> dataIn = new List<dataInSettings>();
        /// <summary>
        /// Formatting mode compared case-insensitively: "S" builds the 8-bit address from Address
        /// and the read bit, while "R" and "W" print Address unchanged.
        /// </summary>
        public string Mode;
        public Int32 Address;
        /// <summary>
        /// Result buffer filled by Execute; it is written by index and never resized, so it must
        /// already hold every byte copied from all transfers.
        /// </summary>
        public byte[] dataOut;

        public CommandInfoI2C()
            : base()
        {
            m_Cmd = enumCmdType.cmdIIC; 
        }
        private static bool SUCCEEDED(int hr)
        {
            return hr >= 0;
        }
          
        public override int Execute()
        {
            int hr = 0;
            int index = 0;

            m_strError = "";
            for (int i = 0; i < dataIn.Count; i++)
            {
                int Mark_Next = 0;
                byte[] dataO = null;
                object dataI;

                int mode = dataIn[i].mode;
                int length = dataIn[i].dataIn.Length;
                int delay = dataIn[i].delay;

                hr = pp.I2C_DataTransfer(Address, mode, length, dataIn[i].dataIn, out dataI, out m_strError);
                if (!SUCCEEDED(hr))
                {
                    // A failing transfer stops the sequence; its hr and error text become the
                    // command's result, and later packets are not sent.
                    break;
                }

                if (delay != -1)
                { Thread.Sleep(delay); }

                dataO = dataI as byte[];
                // For packets after the first, copying starts at offset 1 of the reply, and index
                // carries the write position from one packet to the next.
                if (i != 0)
                { Mark_Next = 1;}
                index = CopyDataToDataOut(this, dataO, Mark_Next, index, i);
            }

            // Holds the last transfer's code: the first failure, the final packet's result, or 0
            // when dataIn is empty.
            m_hr = hr;
            return m_hr;
        }
        /// <summary>
        /// Appends one reply to cmdInfo.dataOut starting at indexT and returns the next free index;
        /// indexO is the offset in dataO to start from (0 or 1), and j selects the packet whose
        /// settings decide the one-byte case.
        /// </summary>
        private int CopyDataToDataOut(CommandInfoI2C cmdInfo, byte[] dataO, int indexO, int indexT, int j)
        {
            int dataInPacketLen = cmdInfo.dataIn[j].dataIn.Length;
            int delay = cmdInfo.dataIn[j].delay;
            int mode = cmdInfo.dataIn[j].mode;

            if (dataO.Length == 1)
            {
                // A one-byte reply is written whole, ignoring indexO, unless the packet is an
                // empty delayed transfer with mode 0 or 1, or has mode 8 or 9. && binds tighter
                // than ||, so the mode 8/9 test stands alone. Example: a one-byte reply to a
                // mode-8 packet with indexO 1 reaches the loop and adds nothing.
                if (dataInPacketLen == 0 && delay != -1 && (mode == 0 || mode == 1) ||
                    (mode == 8 || mode == 9))
                { }
                else
                {
                    cmdInfo.dataOut[indexT++] = dataO[0];
                    return indexT;
                }
            }            
            
            // With indexO 1 and a three-byte reply, two bytes are copied and indexT grows by two.
            for (int i = indexO; i < dataO.Length; i++)
            {
                cmdInfo.dataOut[indexT++] = dataO[i];
            }
            return indexT;
        }

        /// <summary>
        /// Only cmdIIC commands are formatted; any other type gives false and a fixed message.
        /// </summary>
        public override bool GetCmdResult(out string strResult)
        {
            bool result = false;
            enumCmdType cmdType = GetCmdType();
            if (cmdType == enumCmdType.cmdIIC)
            {
                result = GetCmdResultI2C(this, out strResult);
            }
            else { result = false; strResult = "Unknown command!"; }

            return result;
        }

        /// <summary>
        /// Returns true when dataOut[0] is 1, meaning the address was acknowledged. Example: Mode
        /// "W", Address 0x20, sent bytes 01 02, dataOut {1,1,0} and a stop bit in the last packet
        /// give "W 20+ 01+ 02- p ".
        /// </summary>
        private bool GetCmdResultI2C(CommandInfoI2C cmdInfo, out string strResult)
        {
            string ack = "-"; // Acknowledge
            string mode = "";
            string Addr = "";
            int address = 0;
            bool AddressRead = false;
            bool result = false;

            strResult = "";

            address = cmdInfo.Address;
            mode = cmdInfo.Mode;

            if (mode.ToUpper() == "S")
            {
                // The read bit of the last packet picks the direction: Address 0x50 becomes "a1"
                // for a read and "a0" for a write, uppercased when printed.
                if (CheckReadByte(cmdInfo.dataIn[cmdInfo.dataIn.Count - 1].mode))
                {
                    Addr = Convert.ToString(((address << 1) + 1), 16);
                    AddressRead = true;
                }
                else
                {
                    Addr = Convert.ToString((address << 1), 16);
                    AddressRead = false;
                }
            }
            else
            {
                // Other modes print the address as given, without shifting.
                Addr = Convert.ToString(address, 16);
            }

            // The capacity is an estimate of about four characters per byte plus the prefix and
            // suffix; the builder grows if it is exceeded.
            StringBuilder myString = new StringBuilder(1 + (4 * cmdInfo.dataOut.Length) + 3);

            if ((mode.ToUpper() == "S" && AddressRead != false) || mode.ToUpper() == "R")
            {
                string cmp = "";

                // In reads the first flag alone decides acknowledgement for the whole line; when
                // it is not 1, every data byte prints as FF.
                if (cmdInfo.dataOut[0] == 1)
                { ack = "+"; result = true; }

                for (int i = 0; i < cmdInfo.dataOut.Length; i++)
                {
                    if (i == 0)
                    {
                        myString.Append(mode);
                        myString.Append(" ");
                        myString.Append(Addr.PadLeft(2, '0').ToUpper());
                        myString.Append(ack);
                    }
                    else
                    {
                       if (ack == "-" )
                        { 
                            cmp     = "FF";
                        }
                        else
                        {
                            cmp = Convert.ToString(cmdInfo.dataOut[i] , 16).PadLeft(2,'0').ToUpper();
                        }
                      
                        myString.Append(" ");
                        myString.Append(cmp);
                        myString.Append(ack);
                    }
                }

                // A trailing "p" marks a stop condition, taken from bit 3 of the last packet's
                // mode.
                if (CheckStopByte(cmdInfo.dataIn[cmdInfo.dataIn.Count - 1].mode))
                { myString.Append(" p "); }
                else
                { myString.Append(" "); }
                strResult = myString.ToString();

               return result;
             }
            else if( (mode.ToUpper() == "S" && AddressRead == false) || mode.ToUpper() == "W")
            {
                byte [] DataIn;
                // Write lines print the bytes that were sent, not the reply, so all payloads are
                // joined; dataOut entry i is the acknowledge flag for DataIn[i-1].
                DataIn = CreateDataIn(cmdInfo);
                bool mark_Failure = false;
                if (cmdInfo.dataOut[0] == 1)
                { result = true; }

                for (int i = 0; i < cmdInfo.dataOut.Length; i++)
                {
                    // Once one flag is not 1, every later byte shows as not acknowledged, even if
                    // its own flag is 1.
                    if (cmdInfo.dataOut[i] == 1 && mark_Failure == false)
                    {ack = "+";  }
                    else
                    { ack = "-"; mark_Failure = true; }
 

                    if (i == 0)
                    {
                        myString.Append(mode);
                        myString.Append(" ");
                        myString.Append(Addr.PadLeft(2, '0').ToUpper());
                        myString.Append(ack);
                    }
                    else
                    {
                        myString.Append(" ");
                        myString.Append( Convert.ToString(DataIn[i-1] , 16).PadLeft(2,'0').ToUpper());
                        myString.Append(ack);
                    }

                }
                if ( CheckStopByte(cmdInfo.dataIn[cmdInfo.dataIn.Count - 1].mode))
                { myString.Append(" p "); }
                else
                { myString.Append(" "); }
                strResult = myString.ToString();

                return result;
            }
            else
            { 
                // Unrecognised modes leave strResult empty and return false.
                return result;
            }
        }
        private bool CheckStopByte(int mode)
        {
            if ((mode & 0x08) != 0 ) { return true; }
            else return false;
        }
        private bool CheckReadByte(int mode)
        {
            if ((mode & 0x01 ) != 0) { return true; }
            else return false;
        }
        private byte [] CreateDataIn(CommandInfoI2C cmdInfo )
        {
            int totalLength=0;
            // Starts at -1 because it is pre-incremented before each write, so the first byte
            // lands at index 0.
            int currentIndex = -1;
            byte[] dataIn = null;

            for (int i = 0; i < cmdInfo.dataIn.Count; i++)
            {
                totalLength += cmdInfo.dataIn[i].dataIn.Length;
            }

            dataIn = new byte[totalLength];

            for (int j = 0; j < cmdInfo.dataIn.Count; j++)
            { 
                for (int k = 0; k < cmdInfo.dataIn[j].dataIn.Length; k++)
                {
                    dataIn[++currentIndex] = cmdInfo.dataIn[j].dataIn[k];
                }
            }
            return dataIn;
        }

        /// <summary>
        /// Packet arrays, dataOut and VarParams entries are copied into new arrays and objects, so
        /// editing the clone's bytes or variable positions leaves this command untouched.
        /// </summary>
        public override void Clone (out CmdInfo cmdInfo)
        {
            cmdInfo = new CommandInfoI2C();
            CopyTo(ref cmdInfo);

            CommandInfoI2C info = (CommandInfoI2C)cmdInfo;
            for (int i = 0; i < dataIn.Count; i++)
            {
                info.dataIn.Add(new dataInSettings());

                info.dataIn[info.dataIn.Count - 1].delay = this.dataIn[i].delay;
                info.dataIn[info.dataIn.Count - 1].mode = this.dataIn[i].mode;
                info.dataIn[info.dataIn.Count - 1].dataIn = new byte[this.dataIn[i].dataIn.Length];

                for (int j = 0; j < this.dataIn[i].dataIn.Length; j++)
                {
                    info.dataIn[info.dataIn.Count - 1].dataIn[j] = this.dataIn[i].dataIn[j];
                }
            }

            for (int j = 0; j < this.ListOfActiveVars.Count; j++)
            {
                info.ListOfActiveVars.Add(this.ListOfActiveVars[j]);
            }

            // dataOut is copied at its current length, so the clone keeps any results from an
            // earlier Execute.
            info.dataOut = new byte[this.dataOut.Length];
            for (int j = 0; j < this.dataOut.Length; j++)
            {
                info.dataOut[j] = this.dataOut[j];
            }

            for (int j = 0; j < this.VarParams.Count; j++)
            {
                info.VarParams.Add(new VarParams());
                info.VarParams[info.VarParams.Count - 1].ByteIndex = this.VarParams[j].ByteIndex;
                info.VarParams[info.VarParams.Count - 1].VarIndex = this.VarParams[j].VarIndex;
                info.VarParams[info.VarParams.Count - 1].VarPos = this.VarParams[j].VarPos;
            }
            info.Address = this.Address;
            info.Mode = this.Mode;
            info.timeStamp = this.timeStamp;
         }
    }
}
