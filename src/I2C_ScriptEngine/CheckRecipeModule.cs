/*
 * Declares two enums; each member's implicit value counts up from zero in declaration order.
 */
namespace I2C_ScriptEngine
{
    #region Designation and others

    public enum enumSpeed
    {
        CLK_100K,
        CLK_400K,
        /// <summary>
        /// CLK_50K has value 2, so reordering members changes every member's numeric value.
        /// </summary>
        CLK_50K
    }

    public enum enumVcc
    {
        VOLT_0V,
        VOLT_18V,
        VOLT_25V,
        VOLT_33V,
        VOLT_50V
    }
    #endregion
}
