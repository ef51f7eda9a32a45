/*
 * Command objects for a script run. CmdInfo holds the state every command shares: result code
 * m_hr, error text, timestamp, NewLine flag, and the programmer or port handle given through
 * SetPP. Each subclass overrides Execute to act and store m_hr, GetCmdResult to turn its setting
 * into a bracketed label plus a success flag read from m_hr, and Clone to copy itself. The Vcc
 * command needs the programmer object set before Execute, while the delay command uses no handle.
 * VarParams, dataInSettings and CommandInfo are plain field holders, and CommandInfo stands
 * outside the CmdInfo hierarchy.
 */
using System;
using System.Collections.Generic;
using PP_COM_Wrapper;
using PortLibrary;

namespace I2C_ScriptEngine
{
    /// <summary>
    /// This class represents one single Vcc setting
    /// </summary>
    public class CommandInfoVcc : CmdInfo
    {
        /// <summary>
        /// Requested supply level. VOLT_0V, or any value outside the named cases, switches power
        /// off in Execute.
        /// </summary>
        public enumVcc vcc;

        public CommandInfoVcc()
        {
            m_Cmd = enumCmdType.cmdVcc;
        }

        public override int Execute()
        {
            m_hr = -1;

            try
            {
                object o;
                // Needs pp from the programmer-object overload of SetPP. With pp unset the call
                // throws, the catch below turns that into -1, and the fixed failure message is
                // stored.
                m_hr = pp.GetProgrammerCapabilities(out o, out m_strError);
                if (m_hr < 0)
                    return m_hr; 

                // Byte 5 of the capability array is read as a mask of allowed levels: bit 0 for
                // 5.0 V, bit 1 for 3.3 V, bit 2 for 2.5 V, bit 3 for 1.8 V. A result that is not a
                // byte array, or one shorter than six bytes, throws and ends in -1.
                byte[] b = o as byte[];
                byte volt = b[5];
                // Reset so that a level whose bit is clear keeps -1 and fails. For example, volt =
                // 0x03 with VOLT_25V gives 0x03 & 0x04 = 0, so no driver call is made and the
                // result is -1.
                m_hr = -1;

                switch (vcc)
                {
                    case enumVcc.VOLT_0V:
                        m_hr = pp.PowerOff(out m_strError);
                        break;

                    case enumVcc.VOLT_50V:
                        if ((volt & 0x01) != 0)
                        {
                            // Power goes on only at a voltage the programmer accepted.
                            m_hr = pp.SetPowerVoltage("5.0", out m_strError);
                            if (m_hr >= 0)
                                m_hr = pp.PowerOn(out m_strError);
                        }
                        break;

                    case enumVcc.VOLT_33V:
                        if ((volt & 0x02) != 0)
                        {
                            m_hr = pp.SetPowerVoltage("3.3", out m_strError);
                            if (m_hr >= 0)
                                m_hr = pp.PowerOn(out m_strError);
                        }
                        break;

                    case enumVcc.VOLT_25V:
                        if ((volt & 0x04) != 0)
                        {
                            m_hr = pp.SetPowerVoltage("2.5", out m_strError);
                            if (m_hr >= 0)
                                m_hr = pp.PowerOn(out m_strError);
                        }
                        break;
                        
                    case enumVcc.VOLT_18V:
                        if ((volt & 0x08) != 0)
                        {
                            m_hr = pp.SetPowerVoltage("1.8", out m_strError);
                            if (m_hr >= 0)
                                m_hr = pp.PowerOn(out m_strError);
                        }
                        break;
                        
                    default:
                        m_hr = pp.PowerOff(out m_strError);
                        break;
                }
            }
            catch
            {
                m_hr = -1;
            }

            // Any negative outcome, including a driver error, replaces the driver's text with this
            // single message.
            if (m_hr < 0)
                m_strError = "Power not changed or voltage source not allowed!";

            return m_hr;
        }

        public override bool GetCmdResult(out string strResult)
        {
            return GetCmdResultVcc(this, out strResult);
        }

        /// <summary>
        /// The label depends only on vcc. The flag is true when m_hr is non-negative, and since
        /// m_hr starts at 0, a fresh command never executed also reports true.
        /// </summary>
        private bool GetCmdResultVcc(CommandInfoVcc cmdInfo, out string strResult)
        {
            strResult = "";

            switch(cmdInfo.vcc)
            {
                case enumVcc.VOLT_50V:
                    strResult = "[VCC=5.0V]";
                    break;
                case enumVcc.VOLT_33V:
                    strResult = "[VCC=3.3V]";
                    break;
                case enumVcc.VOLT_25V:
                    strResult = "[VCC=2.5V]";
                    break;
                case enumVcc.VOLT_18V:
                    strResult = "[VCC=1.8V]";
                    break;
                case enumVcc.VOLT_0V:
                    strResult = "[VCC=0.0V]";
                    break;
                default:
                    strResult = "Unknown Power Source";
                    break;
            }

            return (cmdInfo.m_hr >= 0) ? true : false;
        }

        /// <summary>
        /// CopyTo takes the shared fields but not pp or m_port, so a clone needs SetPP before
        /// Execute.
        /// </summary>
        public override void Clone(out CmdInfo cmdInfo)
        {
            cmdInfo = new CommandInfoVcc();
            CopyTo(ref cmdInfo);
            (cmdInfo as CommandInfoVcc).vcc = this.vcc;
        }
    }

    /// <summary>
    /// This class represents one single delay
    /// </summary>
    public class CommandInfoDelay : CmdInfo
    {
        /// <summary>
        /// Sleep time in milliseconds, passed straight to Thread.Sleep.
        /// </summary>
        public int delay;

        public CommandInfoDelay()
        {
            m_Cmd = enumCmdType.cmdDelay;
        }

        public override int Execute()
        {
            m_strError = "";
            m_hr = 0;
            // Thread.Sleep treats 0 as giving up the time slice and -1 as waiting forever, and
            // throws ArgumentOutOfRangeException for other negative values; nothing in this method
            // catches it.
            System.Threading.Thread.Sleep(delay);

            return m_hr;
        }

        public override bool GetCmdResult(out string strResult)
        {
            return GetCmdResultDelay(this, out strResult);
        }

        private bool GetCmdResultDelay(CommandInfoDelay cmdInfo, out string strResult)
        {
            // Delay 250 gives "[DELAY=250]"; the flag follows m_hr, which Execute sets to 0.
            strResult = String.Format("[DELAY={0:D}]", cmdInfo.delay);
            return (cmdInfo.m_hr >= 0) ? true : false;
        }

        public override void Clone(out CmdInfo cmdInfo)
        {
            cmdInfo = new CommandInfoDelay();
            CopyTo(ref cmdInfo);
            (cmdInfo as CommandInfoDelay).delay = this.delay;
        }
    }

    public class VarParams
    {
        public int VarIndex;
        public int VarPos; //position on the command area
        public int ByteIndex;
    }

    public class dataInSettings
    {
        public int mode;
        public int delay;
        public byte[] dataIn;
    }

    /// <summary>
    /// Field holder for one parsed bus command; it does not derive from CmdInfo and has no Execute.
    /// </summary>
    public class CommandInfo
    {
        // EDGE This list for showing the batch of variables was active 
        // during this command
        public List<int> ListOfActiveVars = new List<int>();

        // delay mode after read
        public List<dataInSettings> dataIn = new List<dataInSettings>();

        public string Mode;
        public int Address;
        public List<VarParams> VarParams = new List<VarParams>();
        public bool NewLine;// true if command should be send on new line
        public byte[] dataOut;
        public uint timeStamp;
    }

    public class CmdInfo
    {
        protected enumCmdType m_Cmd;
        public int m_hr;
        public string m_strError;
        public uint timeStamp;
        public bool NewLine;// true if command should be send on new line
        protected PSoCProgrammerCOM_ObjectClass pp;
        protected IPort m_port;
        /// <summary>Number of bus transactions the command stands for.</summary>
        protected int m_trnCount;

        public CmdInfo()
        {
            m_Cmd = enumCmdType.cmdIIC;
        }

        /// <summary>
        /// The base command does nothing and reports failure; subclasses replace it.
        /// </summary>
        public virtual int Execute()
        {
            return -1;
        }

        public virtual bool GetCmdResult(out string strResult)
        {
            strResult = "";
            return false;
        }
        
        /// <summary>
        /// Copies only m_Cmd, m_hr, m_strError, timeStamp and NewLine. Subclasses copy their own
        /// setting after calling it in Clone.
        /// </summary>
        protected virtual void CopyTo(ref CmdInfo cmdInfo)
        {
            cmdInfo.m_Cmd = this.m_Cmd;
            cmdInfo.m_hr = this.m_hr;
            cmdInfo.m_strError = this.m_strError;
            cmdInfo.timeStamp = this.timeStamp;
            cmdInfo.NewLine = this.NewLine;
        }

        public virtual void Clone(out CmdInfo cmdInfo)
        {
            cmdInfo = new CmdInfo();
            CopyTo(ref cmdInfo);
        }

        /// <summary>
        /// The two overloads fill different fields, so setting a port leaves pp as it was, and the
        /// reverse.
        /// </summary>
        public void SetPP(PSoCProgrammerCOM_ObjectClass pp)
        {
            this.pp = pp;
        }

        public void SetPP(IPort port)
        {
            this.m_port = port;
        }

        public enumCmdType GetCmdType()
        {
            return m_Cmd;
        }
        
        public int GetResult(out string strError)
        {
            strError = m_strError;
            return m_hr;
        }
    }
}
