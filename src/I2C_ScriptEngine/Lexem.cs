using System;
using System.Windows.Forms;

namespace I2C_ScriptEngine
{
    /// <summary>Элемент таблицы лексической разборки IIC команд</summary>
    public class Lexem
    {
        /// <summary>В анализаторе инициализируется имя элемента(хранится как строка - string)</summary>
        public string LexName;
        /// <summary>В анализаторе инициализируется тип элемента</summary>
        public LexemType LexType;
        /// <summary>В анализаторе инициализируется стартовая позиция элемента IIC команды</summary>
        public int St_Pos;
        /// <summary>В анализаторе инициализируется конечная позиция элемента IIC команды</summary>
        public int End_Pos;
        /// <summary>В анализаторе инициализируется номер строки в IIC скрипте</summary>
        public int LNumber;
        /// <summary>В анализаторе инициализируется статус(цвет маркера) символа при syntax разборки</summary>
        public LexemType Syntax_Status;

        /// <summary>В ScriptEngine инициализируется индекс массива с именами переменных</summary>
        public int Index;

        /// <summary>В ScriptEngine инициализируется индекс элемента команды IIC(если это переменная - varName)</summary>
        public int b_Index;
    }
}
