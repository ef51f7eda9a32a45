namespace I2C_ScriptEngine
{
    /// <summary>
    /// Лексический тип распознанной в строке скрипта лексемы
    /// </summary>
    public enum LexemType
    {
        NONE = 0,
        /// <summary>
        /// Failed lexemes of every kind are stored with IIC_ERROR; the analyser's first-error index
        /// looks for this value.
        /// </summary>
        IIC_ERROR = 1,
        IIC_SYMBOL = 2,
        IIC_HEX_NUMBER = 3,
        IIC_X = 4,
        IIC_DELAY = 5,
        IIC_VCC = 6,
        IIC_SPEED = 7,
        IIC_VARIABLE = 8,
        IIC_P = 9,
        IIC_PLUS = 10,
        IIC_COMMENT = 11,
        IIC_END = 12
    }
}
