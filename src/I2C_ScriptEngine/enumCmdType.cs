namespace I2C_ScriptEngine
{
    /// <summary>Тип команд в скрипте</summary>
    public enum enumCmdType
    {
        /// <summary>запись в сенсор</summary>
        cmdIIC = 0,
        /// <summary>Vcc</summary>
        cmdVcc = 1,
        /// <summary>Speed</summary>
        cmdSpeed = 2,
        /// <summary>задержка выполнения команды</summary>
        cmdDelay = 3,
        /// <summary>SPI</summary>
        cmdSPI = 4,
        /// <summary>RX8</summary>
        cmdRX8 = 5
    }
}
