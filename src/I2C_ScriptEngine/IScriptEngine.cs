using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using I2C_ScriptEngine;
using PP_COM_Wrapper;

namespace I2C_ScriptEngine
{
    /// <summary>
    /// Структура анализа скрипта IIC команд
    /// </summary>
    public struct RunResult
    {
        /// <summary>код ошибки</summary>
        public int result;
        /// <summary>Номер строки вызвавший ошибку</summary>
        public int RowPos;
        /// <summary>Номер ошибочного аргумента в строке</summary>
        public int ColPos;
        /// <summary>Индекс элемента в таблице анализатора, вызвавший ошибку</summary>
        public int errorIndex;
        /// <summary>Количество распознанных команд в скрипте</summary>
        public int cmdCount;
    }

    /// <summary>Тип единицы измерения оси X (кол-во сканирований или временная интерпретация)</summary>
    public enum enumAxisXUnits
    {
        COUNT = 0,
        TIME = 1,
    }
    /// <summary>
    /// Raised while the script is being analysed, with the total line count and the current line.
    /// </summary>
    public delegate void LineCompiledHandler(int totalCount, int lineNumber, bool fCancel);

    /// <summary>Интерфейс для работы движка</summary>
    public interface IScriptEngine
    {
        void Version(out Version version);

        //
        // Подготовительные операции (перед непосредственным исполнением скрипта)
        //
        void SetPPCOM(PSoCProgrammerCOM_ObjectClass pp);

        /// <summary>Выбор строк в скрипте, которые необходимо исполнить</summary>
        /// <param name="lineIndexes">индексы выбранных строк</param>
        /// <returns>true - элементы удачно установлены</returns>
        bool SetCommandToRun(List<string> lineIndexes, out int lineNumber, out int startPos);

        void SetRepeatCountValue(int value);

        void SetScanPeriodCountValue(int value);

        void SetLog(ILog logSystem);

        /// <summary>
        /// Установить список доступных для записи переменных
        /// </summary>
        /// <param name="g_VarStruct">интерфейс для получения списка переменных</param>
        void SetVariables(IVariableInfo g_VarStruct);

        /// <summary>Проверить запущен ли движок</summary>
        /// <returns>true - запущен</returns>
        bool    IsBusy();

        int     GetRepeatCountValue();

        int     GetScanPeriodCountValue();

        //
        // Процедура обработки (лексического анализа)
        //
        RunResult GetPreparsedInfo(string script, out List<CmdInfo> AuxTable);

        /// <summary>
        /// count sets how many times the commands repeat and period the scan period.
        /// </summary>
        bool RunCommands(List<CmdInfo> cmds, int count, int period);

        int GetLastResult();

        void SetLastResult(int hr);

        /// <summary>
        /// Analyses and runs the script; RunResult gives the position of the first error or the
        /// number of recognised commands, and result -3 while a run is still going.
        /// </summary>
        RunResult RunScript(string script, int count, int period);

        void SetAxisXType(enumAxisXUnits AxisXType);

        int     Start();

        void    Stop();

        event LineCompiledHandler OnLineCompiled;
    }

    /// <summary>
    /// Определение интерфейса для получения перечня объявленных переменных
    /// </summary>
    [ComVisible(false)]
    public interface IVariableInfo
    {
        /// <summary>
        /// The filled array ends at the first -1 entry; the analyser passes a 32-element buffer.
        /// </summary>
        void GetIndexTable(ref int[] arr);

        /// <summary>Получить имя переменной</summary>
        bool GetVarName(int index, out string VariableName);

        bool GetVarType(int index, out string type);
    }
}
