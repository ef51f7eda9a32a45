/*
 * Runs one I2C exchange that joins two transactions around a restart, and renders the result as
 * text. The optimizer fills dataIn with one packet: the first address byte, the first-part data,
 * the second address byte, the second-part data, and a final byte that holds RestartPos. Execute
 * sends that packet through the port and fills dataOut, whose index i lines up with index i of the
 * packet. GetCmdResultI2C splits dataOut at RestartPos + 1. It renders each half as a read or a
 * write, chosen by Mode1/Mode2 and the read bit of mode1/mode2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace I2C_ScriptEngine
{
    public class CommandInfoI2C_MP3 : CommandInfoVars
    {
        /// <summary>
        /// Text mode of the first and second parts; "S", "R" and "W" are the values compared,
        /// without regard to case, when the result is rendered.
        /// </summary>
        public string Mode1;
        public string Mode2;
        /// <summary>
        /// Mode bits of each part: bit 0x01 marks the part as a read, and bit 0x08 appends " p "
        /// after that part in the result text.
        /// </summary>
        public int mode1;
        public int mode2;
        public int Address1;
        public int Address2;
        public bool NewLine1;
        public bool NewLine2;
        /// <summary>
        /// Index of the last first-part byte, so RestartPos + 1 is where the second address byte
        /// sits in both dataIn and dataOut; one first-part data byte gives RestartPos 1.
        /// </summary>
        public int RestartPos;

        /// <summary>
        /// Non-negative result codes count as success and negative ones as failure.
        /// </summary>
        static Boolean SUCCEEDED(int hr)
        {
            return (hr >= 0);
        }

        /// <summary>
        /// Copies the port response from indexO into dataOut starting at indexT, drops the byte at
        /// RestartPos + 1 and the final byte, and returns the next free dataOut index.
        /// </summary>
        int CopyDataToDataOut(CommandInfoI2C_MP3 cmdInfo, byte[] dataO, int indexO, int indexT, int j)
        {
            for (int i = indexO; i < dataO.Length; i++)
            {
                if (i ==  cmdInfo.RestartPos + 1)
                {
                    continue;
                }
                if (i == dataO.Length - 1)
                {
                    continue;
                }
                cmdInfo.dataOut[indexT] = dataO[i];
                indexT++;
            }
            return indexT;
        }
        public CommandInfoI2C_MP3()
        {
            m_Cmd = enumCmdType.cmdIIC;
            m_trnCount = 2;
        }
        public override int Execute()
        {
            // hr stays 0 when dataIn is empty, so a command with no packets reports success with
            // nothing copied.
            int hr = 0;
            int index = 0;
            m_strError = "";

            for (int i = 0; i < dataIn.Count; i++)
            {
                int offset = 0;
                byte[] dataI = null;
                Object dataO;
                
                hr = m_port.USB2IIC_DataTransfer(dataIn[i].dataIn, out dataO, out m_strError);
                if (!SUCCEEDED(hr))
                {
                    // Stops at the first failing transfer; bytes already copied stay in dataOut,
                    // and m_hr receives the failing code.
                    break;
                }
                dataI = dataO as byte[];
                // index carries across packets, so the bytes of each packet follow the bytes of
                // the previous one in dataOut.
                index = CopyDataToDataOut(this, dataI, offset, index, i);
            }
            m_hr = hr;
            return m_hr;
        }
        public override bool GetCmdResult(out string strResult)
        {
            Boolean ret = false;
            enumCmdType cmdType = GetCmdType();

            if (cmdType == enumCmdType.cmdIIC)
            {
                ret = GetCmdResultI2C(this, out strResult);
            }
            else
            {
                ret = false;
                strResult = "Unknown command!";
            }

            return ret;
        }
        /// <summary>
        /// Renders one half as a read when Mode is "R", or "S" with the read bit set; for any other
        /// Mode it appends nothing and returns false. The output is Mode, a space, the zero-padded
        /// hex address, then each data byte, each followed by "+" or "-".
        /// </summary>
        bool AppendReadCmd(CommandInfoI2C_MP3 cmdInfo, int startPos, int endPos, string deviceAddress, string Mode, int mode, bool CheckRead, ref bool ACKed, ref StringBuilder sb)
        {
            bool ret = false;
            if ((((Mode.ToUpper() == "S") && (CheckRead == true)) || (Mode.ToUpper() == ("R"))))
            {
                string strAck = "-";
                string dataByte = "";

                ACKed = false;
                // Bit 0 of the first byte of the half is the acknowledge for the whole read, and
                // ACKed passes it back to the caller.
                if ((cmdInfo.dataOut[startPos] & 0x01) != 0)
                {
                    strAck = "+";
                    ACKed = true;
                }

                for (int i = startPos; i < endPos; i++)
                {
                    if (i == startPos)
                    {
                        sb.Append(Mode);
                        sb.Append(" ");
                        sb.Append(deviceAddress.PadLeft(2, '0').ToUpper());
                        sb.Append(strAck);
                    }
                    else
                    {
                        if (strAck == "-")
                        {
                            // Without an acknowledge, data bytes are shown as FF rather than the
                            // received values.
                            dataByte = "FF";
                        }
                        else
                        {
                            dataByte = Convert.ToString(cmdInfo.dataOut[i], 16).PadLeft(2, '0').ToUpper();
                        }
                        sb.Append(" ");
                        sb.Append(dataByte);
                        sb.Append(strAck);
                    }
                }
                // Example: Mode "S", address 0x50, mode 0x09 and one acknowledged data byte 0x3C
                // render as "S A1+ 3C+ p ".
                if (CheckStopByte(mode) == true)
                {
                    sb.Append(" p ");
                }
                else
                {
                    sb.Append(" ");
                }

                ret = true;
            }
            return ret;
        }
        /// <summary>
        /// Renders one half as a write when Mode is "W", or "S" without the read bit. The bytes
        /// shown come from the sent packet (CreateDataIn) at the same index, while dataOut supplies
        /// the status of each byte.
        /// </summary>
        bool AppendWriteCmd(CommandInfoI2C_MP3 cmdInfo, int startPos, int endPos, string deviceAddress, string Mode, int mode, bool CheckRead, ref bool ACKed, ref StringBuilder sb)
        {
            bool ret = false;
            if ((((Mode.ToUpper() == "S") && (CheckRead == false)) || (Mode.ToUpper() == ("W"))))
            {
                string strAck = "-";
                byte[] dataI = CreateDataIn(cmdInfo);
                bool tranFailed = false;
                // Here only a status byte of exactly 1 counts as an acknowledged address, not just
                // bit 0.
                if (cmdInfo.dataOut[startPos] == 1)
                {
                    ACKed = true;
                }
                for (int i = startPos; i < endPos; i++)
                {
                    // Once one byte lacks bit 0, tranFailed stays set, so that byte and every
                    // later byte in the half are marked "-".
                    if (((cmdInfo.dataOut[i] & 0x01) != 0) && (!tranFailed))
                    {
                        strAck = "+";
                    }
                    else
                    {
                        strAck = "-";
                        tranFailed = true;
                    }

                    if (i == startPos)
                    {
                        sb.Append(Mode);
                        sb.Append(" ");
                        sb.Append(deviceAddress.PadLeft(2, '0').ToUpper());
                        sb.Append(strAck);
                    }
                    else
                    {
                        sb.Append(" ");
                        sb.Append(Convert.ToString(dataI[i], 16).PadLeft(2, '0').ToUpper());
                        sb.Append(strAck);
                    }
                }
                if (CheckStopByte(mode) == true)
                {
                    sb.Append(" p ");
                }
                else
                {
                    sb.Append(" ");
                }

                ret = true;
            }
            return ret;
        }
        /// <summary>
        /// Builds the text of both halves and returns true if either half was acknowledged. For "S"
        /// mode the address is shown as the 8-bit address byte: address 0x50 gives "A1" for a read
        /// and "A0" for a write. Other modes show the address value itself in hex.
        /// </summary>
        bool GetCmdResultI2C(CommandInfoI2C_MP3 cmdInfo, out string strResult)
        {
            string wordMode1 = "";
            string wordMode2 = "";
            string deviceAddress1 = "";
            string deviceAddress2 = "";
            int address1 = 0;
            int address2 = 0;
            bool checkWordMode1 = false;
            bool checkWordMode2 = false;
            bool ACKed1 = false, ACKed2 = false;


            strResult = "";


            address1 = cmdInfo.Address1;
            address2 = cmdInfo.Address2;
            wordMode1 = cmdInfo.Mode1;
            wordMode2 = cmdInfo.Mode2;
            if (wordMode1.ToUpper() == ("S"))
            {
                if (CheckReadByte(cmdInfo.mode1))
                {
                    deviceAddress1 = Convert.ToString(((address1 << 1) | 0x01), 16);
                    checkWordMode1 = true;
                }
                else
                {
                    deviceAddress1 = Convert.ToString(((address1 << 1)), 16);
                    checkWordMode1 = false;
                }
            }
            else
            {
                deviceAddress1 = Convert.ToString(address1, 16);
            }

            if (wordMode2.ToUpper() == ("S"))
            {
                if (CheckReadByte(cmdInfo.mode2))
                {
                    deviceAddress2 = Convert.ToString(((address2 << 1) | 0x01), 16);
                    checkWordMode2 = true;
                }
                else
                {
                    deviceAddress2 = Convert.ToString(((address2 << 1)), 16);
                    checkWordMode2 = false;
                }
            }
            else
            {
                deviceAddress2 = Convert.ToString(address2, 16);
            }

            // Only an initial capacity; the builder grows if the text is longer.
            StringBuilder strRes = new StringBuilder(2 + 3 * 
                cmdInfo.dataOut.Length + 1 + 1 + 1 +
                1 + 4);



            
            // The read and write conditions exclude each other for a given Mode and read bit, so
            // at most one call of each pair writes text for a half.
            AppendReadCmd(cmdInfo, 0, cmdInfo.RestartPos + 1, deviceAddress1, wordMode1, 
                cmdInfo.mode1, checkWordMode1, ref ACKed1, ref strRes);

            AppendWriteCmd(cmdInfo, 0, cmdInfo.RestartPos + 1, deviceAddress1, wordMode1, 
                cmdInfo.mode1, checkWordMode1, ref ACKed1, ref strRes);

            // A line break separates the two halves only when NewLine1 is set.
            if (cmdInfo.NewLine1)
            {
                strRes.Append("\r\n");
            }
            AppendReadCmd(cmdInfo, cmdInfo.RestartPos + 1, cmdInfo.dataOut.Length, deviceAddress2, wordMode2, 
                cmdInfo.mode2, checkWordMode2, ref ACKed2, ref strRes);

            AppendWriteCmd(cmdInfo, cmdInfo.RestartPos + 1, cmdInfo.dataOut.Length, deviceAddress2, wordMode2, 
                cmdInfo.mode2, checkWordMode2, ref ACKed2, ref strRes);

            strResult = strRes.ToString();

            
            return (ACKed1 | ACKed2);
        }

        /// <summary>
        /// Bit 0x08 of a mode decides whether " p " closes the rendered part.
        /// </summary>
        bool CheckStopByte(int mode)
        {
            if ((mode & 0x08) != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Bit 0x01 of a mode marks the part as a read.
        /// </summary>
        bool CheckReadByte(int mode)
        {
            if ((mode & 0x01) != 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Concatenates all dataIn packets in order into one array. index starts at -1 because it
        /// is incremented before each store. For the single packet built by the optimizer, this is
        /// a copy of that packet.
        /// </summary>
        byte[] CreateDataIn(CommandInfoI2C_MP3 cmdInfo)
        {
            int size = 0;
            int index = -1;
            byte[] ret = null;
            for (int i = 0; i < cmdInfo.dataIn.Count; i++)
            {
                size += cmdInfo.dataIn[i].dataIn.Length;
            }
            ret = new byte[size];
            for (int i = 0; i < cmdInfo.dataIn.Count; i++)
            {
                for (int j = 0; j < cmdInfo.dataIn[i].dataIn.Length; j++)
                {
                    index++;
                    ret[index] = cmdInfo.dataIn[i].dataIn[j];

                }
            }
            return ret;
        }
        /// <summary>
        /// Copies the split fields after the base copy. The target must be a CommandInfoI2C_MP3,
        /// and the port reference is shared with the target.
        /// </summary>
        protected override void CopyTo(ref CmdInfo cmdInfo)
        {
            base.CopyTo(ref cmdInfo);
            CommandInfoI2C_MP3 cmdI2C = cmdInfo as CommandInfoI2C_MP3;
            cmdI2C.SetPP(m_port);
            cmdI2C.Address1 = Address1;
            cmdI2C.Address2 = Address2;
            cmdI2C.Mode1 = Mode1;
            cmdI2C.Mode2 = Mode2;
            cmdI2C.mode1 = mode1;
            cmdI2C.mode2 = mode2;
            cmdI2C.NewLine1 = NewLine1;
            cmdI2C.NewLine2 = NewLine2;
            cmdI2C.RestartPos = RestartPos;
        }

        /// <summary>
        /// Starts from a fresh instance, so the base CopyTo fills empty lists.
        /// </summary>
        public override void Clone(out CmdInfo cmdInfo)
        {
            cmdInfo = new CommandInfoI2C_MP3();
            CopyTo(ref cmdInfo);
        }
        /// <summary>
        /// Valid only when dataOut[0] is exactly 0x01, the same value AppendWriteCmd treats as an
        /// acknowledged address.
        /// </summary>
        public override bool IsTransactionValid()
        {
            if (dataOut[0] != 0x01)
            {
                return false;
            }
            return true;
        }
    }

}
