using I2C_ScriptEngine;
using System.Runtime.InteropServices;

namespace I2C_ScriptEngine
{
    /// <summary>
    /// Интерфейс обратных вызовов для логирования исполняемого скрипта
    /// </summary>
    [ComVisible(false)]
    public interface ILog
    {
        /// <summary>
        /// Called once when the script has finished, with the final code and error text.
        /// </summary>
        void ExecutionDone(int hr, string strError);   // обработчик по завершению исполнения скрипта
        void AppendError(int hr, string description);   // обработчик ошибок
        /// <summary>
        /// Called for each command that ran successfully.
        /// </summary>
        void AppendCommand(CmdInfo cmdInfo);            // обработчик вывода информации об исполняемой строке
    }
}
