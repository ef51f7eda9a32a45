/*
 * Sets the I2C bus clock through the pp adapter and reports the chosen rate as a bracketed tag.
 * Execute maps speed onto the adapter's speed enum, sends any unlisted value as 100K, and stores
 * the return code in m_hr. GetCmdResult judges success from that stored code, so it reflects the
 * last Execute.
 */
namespace I2C_ScriptEngine
{
    public class CommandInfoSpeed : CmdInfo
    {
        /// <summary>
        /// Requested clock; values other than the three listed are sent as 100K but reported as
        /// "Unknown Speed Source".
        /// </summary>
        public enumSpeed speed;

        public CommandInfoSpeed()
            : base()
        {
            m_Cmd = enumCmdType.cmdSpeed; 
        }
        public override int Execute()
        {
            // Stays -1 if the adapter call throws, and the exception's message becomes the error.
            m_hr = -1;
            try
            {
                switch (speed)
                {
                    case enumSpeed.CLK_100K:
                        m_hr = (pp.I2C_SetSpeed(PP_COM_Wrapper.enumI2Cspeed.I2CSPEED_100K, out m_strError));
                        break;
                    case enumSpeed.CLK_400K:
                        m_hr = (pp.I2C_SetSpeed(PP_COM_Wrapper.enumI2Cspeed.I2CSPEED_400K, out m_strError));
                        break;
                    case enumSpeed.CLK_50K:
                        m_hr = (pp.I2C_SetSpeed(PP_COM_Wrapper.enumI2Cspeed.I2CSPEED_50K, out m_strError));
                        break;
                    default:
                        // Unlisted values fall back to 100K instead of failing.
                        m_hr = (pp.I2C_SetSpeed(PP_COM_Wrapper.enumI2Cspeed.I2CSPEED_100K, out m_strError));
                        break;
                }
            }
            catch (System.Exception e)
            {
                m_strError = e.Message;
            }
            return m_hr;
        }
        public override bool GetCmdResult(out string strResult )
        {
            return GetCmdResultSpeed(this, out strResult);
        }
        private bool GetCmdResultSpeed(CommandInfoSpeed cmdInfo, out string strResult )
        {
            switch (cmdInfo.speed)
            { 
                case enumSpeed.CLK_100K  :
                    strResult = "[SPEED=100K]";
                    break;
                case enumSpeed.CLK_400K  :
                    strResult = "[SPEED=400K]";
                    break;
                case enumSpeed.CLK_50K  :
                    strResult = "[SPEED=50K]";
                    break;
                default  :
                    strResult = "Unknown Speed Source";
                    break;
            }
            // A thrown adapter call leaves m_hr at -1, so the result is false.
            return cmdInfo.m_hr >= 0;
        }

        /// <summary>
        /// speed is the only field this class adds, so it is copied after CopyTo.
        /// </summary>
        public override void Clone(out CmdInfo cmdInfo)
        {
            cmdInfo = new CommandInfoSpeed();
            CopyTo(ref cmdInfo);
            ((CommandInfoSpeed)cmdInfo).speed = this.speed;
        }
    }
}
