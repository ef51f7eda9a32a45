namespace I2C_ScriptEngine
{
    /// <summary>
    /// Определение констант для движка
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Negative, so SUCCEEDED treats an aborted run as a failure.
        /// </summary>
        public const int E_ABORT = (-100);
    }
}
