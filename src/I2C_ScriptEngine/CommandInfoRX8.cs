/*
 * Receives an RX8 command by reading from the port until the CommandProcessorRX8 reports that this
 * command is in its buffer. The processor then fills dataOut, and GetCmdResultRX8 renders those
 * bytes as hex text. The processor comes in through the constructor, and Clone passes the same
 * instance on, so clones use the same processor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace I2C_ScriptEngine
{
    public class CommandInfoRX8 : CommandInfoVars
    {
        CommandProcessorRX8 cmdRX8Processor;
        public string Mode;
        public byte[] Header;
        public byte[] Tail;
        public RX8_CMD_TYPE Type;

        /// <summary>
        /// Copied by CopyTo; it is not read within this class.
        /// </summary>
        public int cmdSize;
        
        static Boolean SUCCEEDED(int hr)
        {
            return (hr >= 0);
        }

        public CommandInfoRX8(CommandProcessorRX8 cmdRX8Processor)
        {
            m_Cmd = enumCmdType.cmdRX8;
            m_trnCount = 1;
            this.cmdRX8Processor = cmdRX8Processor;
        }

        public override int Execute()
        {
            int hr = 0;
            Object dataO;
            byte[] dataI;
            CommandInfoRX8 cmdRX8 = this;

            // Each pass reads one chunk and appends it to the processor buffer. The loop ends only
            // when the processor recognises this command, when a read fails, when an abort is
            // requested, or when the buffer overflows.
            while (!cmdRX8Processor.IsCommandInBuffer(cmdRX8))
            {
                //получаем данные с порта
                hr = m_port.RX8_ReadData(out dataO, out m_strError);
                if (!SUCCEEDED(hr) || ThreadMonitor.IsAborted) 
                { 
                    // When the abort flag stops a successful read, the non-negative code of that
                    // read is returned, not an error.
                    return hr; 
                }
                dataI = dataO as byte[];
                bool isCopied = cmdRX8Processor.CopyDataToBuffer(dataI);
                // CopyDataToBuffer returns false on overflow.
                if (!isCopied)
                {
                    m_strError = "Buffer overloaded! Can not synchronize with a slave!";
                    // Overflow is reported as -1, with the text in m_strError.
                    return -1;
                }
            }
            // Passed by ref so the processor can fill this command's dataOut from its buffer.
            cmdRX8Processor.CopyDataToDataOut(ref cmdRX8);
            return hr;
        }

        /// <summary>
        /// Renders dataOut as uppercase two-digit hex separated by single spaces, with no trailing
        /// space; {0x0A, 0xFF} gives "0A FF". Returns true in every case.
        /// </summary>
        bool GetCmdResultRX8(CommandInfoRX8 cmdInfo, out string strResult)
        {
            StringBuilder strRes = new StringBuilder(cmdInfo.dataOut.Length);
            
            for (int i = 0; i < cmdInfo.dataOut.Length; i++)
            {
                string dataByte = "";

                dataByte = Convert.ToString(cmdInfo.dataOut[i], 16).PadLeft(2, '0').ToUpper();
                strRes.Append(dataByte);
                
                if (i != cmdInfo.dataOut.Length - 1)
                {
                    strRes.Append(" ");
                }
                
                
            }
            strResult = strRes.ToString();
            
            return true;
        }

        public override bool GetCmdResult(out string strResult)
        {
            Boolean ret = false;
            enumCmdType cmdType = GetCmdType();

            if (cmdType == enumCmdType.cmdRX8)
            {
                ret = GetCmdResultRX8(this, out strResult);
            }
            else
            {
                ret = false;
                strResult = "Unknown command!";
            }

            return ret;
        }

        /// <summary>
        /// Header and Tail are copied element by element, so the clone owns its own arrays; both
        /// must be non-null. The processor is not copied here, because Clone hands it to the
        /// constructor.
        /// </summary>
        protected override void CopyTo(ref CmdInfo cmdInfo)
        {
            base.CopyTo(ref cmdInfo);
            CommandInfoRX8 cmdInfoRX8 = cmdInfo as CommandInfoRX8;
            cmdInfoRX8.Mode = Mode;
            cmdInfoRX8.cmdSize = cmdSize;
            cmdInfoRX8.Type = this.Type;
            cmdInfoRX8.Tail = new byte[this.Tail.Length];
            for (int i = 0; i < this.Tail.Length; i++)
            {
                cmdInfoRX8.Tail[i] = this.Tail[i];
            }
            cmdInfoRX8.Header = new byte[this.Header.Length];
            for (int i = 0; i < this.Header.Length; i++)
            {
                cmdInfoRX8.Header[i] = this.Header[i];
            }
        }

        public override void Clone(out CmdInfo cmdInfo)
        {
            cmdInfo = new CommandInfoRX8(cmdRX8Processor);
            CopyTo(ref cmdInfo);
        }

        public override bool IsTransactionValid()
        {
            return true;
        }
    }
}
