/*
 * Runs parsed I2C script commands through a PSoC programmer COM object and stamps each with a scan
 * time. SetPPCOM and SetLog store the programmer and the log sink that the other methods rely on,
 * and SetTimeMode picks the time base that InitStartTimeStamp then initialises. InterpretCommand
 * executes a command list in order and logs each success or the first failure. ExecuteCommand
 * sends one I2C transfer per input block and gathers the replies through CopyDataToDataOut.
 */
using I2C_ScriptEngine;
using PP_COM_Wrapper;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace I2C_ScriptEngine
{
    class CInterpret
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool QueryPerformanceCounter(ref long lPerformanceCounter);
        [DllImport("kernel32.dll", EntryPoint = "QueryPerformanceFrequency", SetLastError = true)]
        static extern bool QueryPerformanceFrequency(out long frequency);
        /// <summary>PP_COM API сохраняет объект</summary>
        private PSoCProgrammerCOM_ObjectClass pp;

        /// <summary>Объект для обратной связи с скриптовым движком</summary>
        private ILog logSystem;

        private static bool SUCCEEDED(int hr)
        {
            return hr >= 0;
        }

        /// <summary>Сохранить интерфейс PPC</summary>
        /// <param name="pp">PP_COM API</param>
        public void SetPPCOM(PSoCProgrammerCOM_ObjectClass pp)
        {
            this.pp = pp;
        }

        public void SetLog(ILog logSystem)
        {
            this.logSystem = logSystem;
        }

        /// <summary>Проверить открыт ли порт программатора PSoC</summary>
        public bool IsPortOpened()
        {
            int ret;
            string strMessage = "";
            pp.IsPortOpen(out ret, out strMessage);

            if (ret == 1)
                return true;
            else
                return false;
        }

        /// <summary>Программатор PSoC запитан ?</summary>
        public bool IsPowered()
        {
            int ret, Power;
            string strMsg = "";
            ret = pp.GetPower(out Power, out strMsg);
            if (SUCCEEDED(ret))
            {
                // Bit 0 is the power flag, so Power 3 gives true and Power 2 gives false; a failed
                // GetPower call also gives false.
                if ((Power & 0x01) == 0x01)
                    return true;
                else
                    return false;
            }
            else
            {
                return false;
            }
        }

        private enumAxisXUnits AxisX_Type;
        /// <summary>
        /// Starting at 1 keeps the division in GetCurrentTimeStamp defined before
        /// InitStartTimeStamp reads the real frequency.
        /// </summary>
        long tickFrequency = 1;

        public void SetTimeMode(enumAxisXUnits AxisX_Type)
        {
            this.AxisX_Type = AxisX_Type;
        }
        /// <summary>
        /// Appends the reply bytes of block j to cmdInfo.dataOut at indexT and returns the next
        /// free position. A one-byte reply is copied whole, ignoring indexO, when the block sent
        /// data, has delay -1 or uses a mode other than 0 and 1, unless the mode is 8 or 9.
        /// Otherwise bytes from indexO on are copied, so a 3-byte reply with indexO 1 adds 2 bytes.
        /// </summary>
        private int CopyDataToDataOut(CommandInfo cmdInfo, byte[] dataO, int indexO, int indexT, int j)
        {
            // для команды чтения записываем очередное считанное слово
            int data_input_count = cmdInfo.dataIn[j].dataIn.Length;
            int data_delay = cmdInfo.dataIn[j].delay;
            int data_mode = cmdInfo.dataIn[j].mode;
            if (dataO.Length == 1)
            {
                if ((data_input_count != 0 || data_delay == (-1) || (data_mode != 0 && data_mode != 1)) && data_mode != 8 && data_mode != 9)
                {
                    // новый формат вывода
                    cmdInfo.dataOut[indexT++] = dataO[0];
                    return indexT;
                }
            }

            for (int k = indexO; k < dataO.Length; k++)
            {
                cmdInfo.dataOut[indexT++] = dataO[k];
            }
            return indexT;
        }
        /// <summary>
        /// Sends every input block to the same Address and returns the last HRESULT. The first
        /// failing transfer stops the loop with its strError, and later blocks are not sent.
        /// </summary>
        private int ExecuteCommand(ref CommandInfo cmdInfo, out string strError)
        {
            int hr = 0;
            int indexTemp = 0;
            strError = "";
            for (int j = 0; j < cmdInfo.dataIn.Count; j++)
            {
                int indexAdd = 0;
                byte[] dataOut = null;
                object dataOut1;
                int mode = cmdInfo.dataIn[j].mode;
                int iDataCount = cmdInfo.dataIn[j].dataIn.Length;
                int iDelay = cmdInfo.dataIn[j].delay;

                hr = pp.I2C_DataTransfer(cmdInfo.Address, mode, iDataCount, cmdInfo.dataIn[j].dataIn, out dataOut1, out strError);
                if (!SUCCEEDED(hr))
                {
                    break;
                }
                // A delay of -1 means no pause; any other value is passed to Thread.Sleep in
                // milliseconds.
                if (iDelay != -1)
                {
                    System.Threading.Thread.Sleep(iDelay);
                }

                // для команды чтения
                dataOut = dataOut1 as byte[];

                // Every block after the first skips its first reply byte when copied.
                if (j != 0)
                {
                    indexAdd = 1;
                }
                indexTemp = CopyDataToDataOut(cmdInfo, dataOut, indexAdd, indexTemp, j);
            }


            if (cmdInfo.VarParams.Count != 0)
            {
                cmdInfo.timeStamp = GetCurrentTimeStamp();
            }
            return hr;
        }

        /// <summary>
        /// TIME mode gives milliseconds since InitStartTimeStamp, so 25,000,000 elapsed ticks at
        /// 10,000,000 per second give 2500. COUNT mode returns timeStart and then increments it,
        /// giving 0, 1, 2 and so on.
        /// </summary>
        public uint GetCurrentTimeStamp()
        {
            uint current_scan = 0;

            if (AxisX_Type == enumAxisXUnits.TIME)
            {
                long tick = 0;
                QueryPerformanceCounter(ref tick);
                current_scan = (uint)(((tick - timeStart) * 1000) / tickFrequency);
            }
            else current_scan = (uint)timeStart++;
            return current_scan;
        }

        /// <summary>
        /// Reads the mode at call time, so SetTimeMode must come first.
        /// </summary>
        public void InitStartTimeStamp() // вызывать перед и после исполнения скрипта
        {
            if (AxisX_Type == enumAxisXUnits.TIME)
            {
                QueryPerformanceCounter(ref timeStart);
                QueryPerformanceFrequency(out tickFrequency);
            }
            else timeStart = 0;
        }

        private long timeStart = 0;
        /// <summary>
        /// Stamps each command after Execute, even a failed one. A failure goes to AppendError and
        /// ends the run, and the last HRESULT is returned, which is 0 for an empty list.
        /// </summary>
        public int InterpretCommand(List<CmdInfo> AuxTable, out string strError)
        {
            int hr = 0;
            strError = "";
            for (int i = 0; i < AuxTable.Count; i++)
            {
                CmdInfo cmd = AuxTable[i];
                hr = cmd.Execute();
                strError = cmd.m_strError;
                cmd.timeStamp = GetCurrentTimeStamp();
                if (!SUCCEEDED(hr))
                {
                    logSystem.AppendError(hr, strError);
                    break;
                }
                else
                {
                    logSystem.AppendCommand(cmd);
                }
            }
            return hr;
        }
    }
}
