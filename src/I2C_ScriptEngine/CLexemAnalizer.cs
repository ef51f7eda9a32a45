/*
 * Splits one script line into lexemes and appends each one as a row to a shared CLexemTable.
 * SetCommandLine stores the line and its script line number. StripCommand then walks the
 * characters, skipping spaces and commas, and hands each token by its first character to Symbol,
 * HexNumber, SymbolX, CheckDirective or Variable, which move the shared position by ref and check
 * the neighbouring separators. Every token, valid or not, is written through the reusable
 * LexemStruct and AddLexem, so the table mirrors the whole line. Failures set LastError and the
 * return code, and the row of the first error is kept in indexError until the table is empty
 * again.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace I2C_ScriptEngine
{
    /// <summary>
    ///  Класс лексического анализатора IIC команд
    /// </summary>
    public class CLexemAnalizer
    {
        /// <summary>
        /// Recogniser results: zero is success and the negative codes are failures, matching the
        /// SUCCEEDED test; StripCommand passes them on to its caller.
        /// </summary>
        private const int S_OK = 0;
        private const int E_BAD_SYNTAX = -1;
        private const int E_BAD_SYMBOL = -2;
        private const int E_OUT_OF_RANGE = -3;

        /// <summary>Код символа ошибки разбора строки</summary>
        private const int E_SYMBOL  = -4;
        /// <summary>Максимально допустимая длина имени параметра</summary>
        private const int VariableSize = 15;
        /// <summary>Максимально допустимая длина величины задержки</summary>
        private const int DelaySize = 10;
        /// <summary>
        /// Rows from every StripCommand call accumulate in this table, because AddLexem only
        /// appends.
        /// </summary>
        private CLexemTable CLexemT;
        /// <summary>
        /// Row of the first IIC_ERROR lexeme in the table, or -1 while none has been recorded.
        /// </summary>
        private int indexError = -1;

        public int GetIndexError()
        {
            return indexError;
        }

        /// <summary>
        /// Lets the caller set the recorded row; StripCommand overwrites it only when the table is
        /// empty or a first error row is added.
        /// </summary>
        public void SetIndexError(int indexError)
        {
            this.indexError = indexError;
        }
        /// <summary>Текущая ошибка анализа IIC команд</summary>
        public string    LastError;
        /// <summary>
        /// Set once indexError has been captured, so later errors keep the first row; StripCommand
        /// clears both when it finds an empty table.
        /// </summary>
        private bool check = false;
        /// <summary>регулярное выражение для проверки синтаксиса директивы задержки</summary>
        private Regex delayRE = new Regex(@"^\[[d|D][e|E][l|L][a|A][y|Y]=[0-9][0-9]?[0-9]?[0-9]?[0-9]?[0-9]?[0-9]?[0-9]?[0-9]?[0-9]?\]$");

        /// <summary>регулярное выражение для проверки синтаксиса директивы Vdd источника питания</summary>
        private Regex vccRE = new Regex(@"^\[[v|V][c|C][c|C]=(0|0\.0|5|5\.0|3\.3|2\.5|1\.8)[v|V]\]$");

        /// <summary>регулярное выражение для проверки синтаксиса директивы скорости передачи бит</summary>
        private Regex   speedRE = new Regex(@"^\[[s|S][p|P][e|E][e|E][d|D]=(50|400|100)[k|K]\]$");

        /// <summary>Текущая analizing(анализируемая) комманда</summary>
        private string  CommandLine = "";

        /// <summary>Номер анализируемой строки в скрипте</summary>
        private int     ACLNumber;

        /// <summary>Массив элементов анализатора</summary>
        private int[] indexes = new int[32];

        /// <summary>
        /// Scratch row reused for every lexeme: each branch of StripCommand fills it and AddLexem
        /// copies it into the table.
        /// </summary>
        private Lexem LexemStruct = new Lexem();

        public CLexemAnalizer(CLexemTable CLexemT)
        {
            this.CLexemT = CLexemT;
        }

        /// <summary>Вывести характеристики элемента анализатора</summary>
        /// <param name="index">индекс команды в таблице, хранящей лексическую разборку скрипта IIC команд</param>
        /// <param name="LexName">имя элемента</param>
        /// <param name="LexType">тип элемента</param>
        /// <param name="St_Pos">стартовая позиция элемента в команде</param>
        /// <param name="End_Pos">конечная позиция элемента в команде</param>
        /// <param name="LNumber">номер строки с анализируемым элементом в скрипте</param>
        /// <param name="Syntax_Status">статус элемента</param>
        /// <returns>true - извлечение прошло успешно</returns>
        public bool GetLexemValues(int index, ref string LexName, ref LexemType LexType, ref int St_Pos, ref int End_Pos, ref int LNumber, ref LexemType Syntax_Status)
        {
            // A valid index runs from 0 to the table size minus 1. Outside that range every ref
            // output is reset to empty, zero or NONE and false is returned.
            if (index >= 0 && index <= CLexemT.GetLexemTableSize() - 1)
            {
                CLexemT.GetCommand(index, ref LexName, ref LexType, ref St_Pos, ref End_Pos, ref LNumber, ref Syntax_Status);
                return true;
            }
            else
            {
                LexName = "";
                LexType = LexemType.NONE;
                St_Pos = 0;
                End_Pos = 0;
                LNumber = 0;
                Syntax_Status = LexemType.NONE;
                return false;
            }
        }

        private bool SUCCEEDED(int hr)
        {
            return hr >= 0;
        }

        /// <summary>Получить текст сообщения о последней ошибке</summary>
        /// <returns>текст сообщения о последней ошибке</returns>
        public  string GetLastError()
        {
            return LastError;
        }

        /// <summary>Получить текст анализируемой команды</summary>
        public string GetCommandLine()
        {
            return CommandLine;
        }

        /// <summary>Установить новое значение команды на анализ</summary>
        /// <param name="Command">команда</param>
        /// <param name="ActiveCommandLine">номер строки с анализируемой командой в скрипте</param>
        public void SetCommandLine(string Command, int ActiveCommandLine)
        {
            // Must be called before StripCommand; ACLNumber goes into the LNumber of every row
            // made from this line.
            CommandLine = Command;
            ACLNumber    = ActiveCommandLine;
        }

        /// <summary>Получить размер данных переменной</summary>
        /// <param name="type">тип переменной</param>
        /// <returns>количество байт для хранения значения переменной</returns>
        private int GetTypeSize(string type)
        {
            // Type names compare without regard to case: BYTE takes 1 byte, INT 2, LONG INT and
            // FLOAT 4, and any other name gives -1.
            if (type.ToUpper() == "BYTE")
            {
                return 1;
            }
            else if (type.ToUpper() == "INT")
            {
                return 2;
            }
            else if (type.ToUpper() == "LONG INT" || type.ToUpper() == "FLOAT")
            {
                return 4;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>Проверить соответствие типа переменной фактическому размеру данных</summary>
        /// <param name="LexemStr">строка переменной</param>
        /// <param name="type">тип переменной</param>
        /// <returns>true - тип соответствует</returns>
        private bool CheckType(string LexemStr, string type)
        {
            // LexemStr starts with '@'. A letter at position 1 means no byte is selected, so any
            // type passes. A digit selects a byte and is compared, as a character, with the byte
            // count, so "@1temp" passes for INT ('1' < '2') and "@2temp" fails.
            if (char.IsLetter(LexemStr[1]))
                return true;
            if (char.IsDigit(LexemStr[1]))
            {
                if(LexemStr[1] < Convert.ToChar(GetTypeSize(type).ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Проверить существование переменной</summary>
        /// <param name="LexemStr">искомая переменная</param>
        /// <param name="index">индекс найденной переменной</param>
        /// <returns>true - переменная найдена</returns>
        private bool CheckVariableList(string LexemStr, out int index, IVariableInfo g_VarStruct)
        {
            // Looks up LexemStr among the declared variables, ignoring case, and returns the table
            // index of the first match. A name matches as "@TEMP" when the length is the name's
            // plus 1, or as "@1TEMP" when it is the name's plus 2 and CheckType accepts the digit.
            // A null variable source gives false with index -1.
            index = -1;
            if (g_VarStruct == null)
            {
                return false;
            }

            string str = "";
            string name = "";

            // GetIndexTable fills the 32-slot indexes array; the search below stops at the first
            // -1 entry or after the last slot.
            g_VarStruct.GetIndexTable(ref indexes);

            LexemStr = LexemStr.ToUpper();

            // искать переменную в списке
            for (int i = 0; i < indexes.Length; i++)
            {
                if (indexes[i] == -1)
                    break;

                g_VarStruct.GetVarName(indexes[i], out name);
                name = name.ToUpper();

                g_VarStruct.GetVarType(indexes[i], out str);

                // Plain form: for a variable "temp", "@TEMP" contains the name and has length 5 =
                // 4 + 1.
                if (char.IsLetter(LexemStr[1]) && LexemStr.IndexOf(name) != -1 && LexemStr.Length - 1 == name.Length && CheckType(LexemStr, str))
                {
                    index = indexes[i];
                    return true;
                }

                // Byte form: '@', one digit, then the name, so "@1TEMP" for "temp" has length 6 =
                // 4 + 2.
                if (char.IsDigit(LexemStr[1]) && LexemStr.IndexOf(name) != -1 && LexemStr.Length - 2 == name.Length && CheckType(LexemStr, str))
                {
                    index = indexes[i];
                    return true;
                }
            }

            return false;
        }

        /// <summary>Распознавание hex числа</summary>
        /// <param name="index">индекс текущей позиции строки при анализе</param>
        /// <param name="Command">строка команды</param>
        /// <param name="LexemStr">распознанное Hex число</param>
        /// <param name="St_Pos">стартовая позиция hex числа</param>
        /// <param name="End_Pos">конечная позиция hex числа</param>
        /// <returns>код ошибки(0 - распознавание прошло успешно)</returns>
        private int HexNumber(ref int index, string Command, out string LexemStr, out int St_Pos, out int End_Pos)
        {
            // Reads at most two hex digits from index, then lets GetLexemPos re-read the whole
            // token up to the next space, comma or ';'. If the token is longer than the digits
            // read, as in "1FF" or "1G", the result is bad syntax. A valid number must follow a
            // space, comma, ';' or one of s, r, w, and must be followed by a space, comma, ';' or
            // the line end. On success index is left on the number's last character, so the scan
            // loop steps past it.
            char    ch = Command[index];
            int     Hex_Size = 1;

            LexemStr    = "";
            while (true)
            {
                if (Command.Length != index)
                    ch = Command[index];
                else
                {
                    index--;
                    break;
                }

                if ( (ch >= 'a' && ch <= 'f') || (ch >= '0' && ch <= '9') || (ch >= 'A' && ch <= 'F') )
                {
                    // Hex_Size starts at 1, so two digits are admitted; a third stops collection,
                    // with index stepped back onto the last accepted digit.
                    if (Hex_Size <= 2)
                    {
                        LexemStr = LexemStr + ch;
                        Hex_Size++;
                    }
                    else
                    {
                        index--;
                        break;
                    }
                }
                else
                {
                    index--;
                    break;
                }
                index++;
            }

            // Position of the last digit read, used below to tell whether the number ends the
            // line.
            int IIC_Size    = index;

            string str = "";
            string str1 = LexemStr;

            // Moves index back to the first of two digits so that GetLexemPos starts at the
            // token's beginning; after one digit index is already there.
            if (LexemStr.Length == 2)
                index--;

            GetLexemPos(Command, ref index, out St_Pos, out End_Pos, out str);
            LexemStr = str;
            if (str1.Length != str.Length)
            {
                return E_BAD_SYNTAX;
            }
            else
            {
                // A number reaching the end of the line is accepted at once; in "S 1F" the last
                // digit is at 3 and the length is 4.
                if (Command.Length == IIC_Size + 1)
                    return S_OK;

                // Steps to the character just before the number; in "S 1F," that is the space at
                // 1.
                if (str1.Length == 1)
                    index--;
                else
                    index -= 2;

                if (index >= 0)
                    ch = Command[index];

                // The letters let a byte follow a control letter directly, so "s50" lexes as 's'
                // and "50".
                switch (ch)
                {
                    case ' ':
                    case ',':
                        break;
                    default:
                        if (char.ToUpper(ch) != char.ToUpper('s') && char.ToUpper(ch) != char.ToUpper('r') &&
                            char.ToUpper(ch) != char.ToUpper('w') && ch != ';')
                        {
                            index++;
                            return E_BAD_SYNTAX;
                        }
                        break;
                }

                // Jumps from the character before the number to the one after it; in "S 1F," that
                // goes from 1 to the comma at 4.
                if (LexemStr.Length == 1)
                    index += 2;
                else
                    index += 3;

                // позиция символа после данного элемента
                try
                {
                    ch = Command[index];
                }
                catch (IndexOutOfRangeException)
                {
                    // Reading past the line end means nothing follows the number, so it is
                    // accepted unless the whole line is one character.
                    if (Command.Length == 1) // один символ в команде
                    {
                        return E_BAD_SYNTAX;
                    }

                    if (LexemStr.Length == 1)
                        index--;

                    return S_OK;
                }

                // Returns index to the number's last character, where the scan loop expects it.
                index--;

                switch (ch)
                {
                    case ' ':
                    case ',':
                    case ';':
                        return S_OK;
                    default:
                        break;
                }
            }

            return E_BAD_SYNTAX;
        }

        /// <summary>Распознавание директив</summary>
        private int CheckDirective(ref int index, string Command, out int St_Pos, out int End_Pos, out LexemType lexType, out string Str)
        {
            // The whole token up to the next separator is the directive text, so "[delay = 5]"
            // splits at its spaces and fails. St_Pos and End_Pos span the token, and lexType names
            // the matching directive.
            Str         = "";
            GetLexemPos(Command, ref index, out St_Pos, out End_Pos, out Str);

            // Patterns are tried in the order delay, Vcc, speed. "[Delay=250]" gives IIC_DELAY
            // with 1 to 10 digits allowed, "[VCC=3.3V]" gives IIC_VCC, and "[speed=400k]" gives
            // IIC_SPEED. "[vcc=3V]" and "[speed=200k]" match none of them.
            if (delayRE.IsMatch(Str))
                lexType = LexemType.IIC_DELAY;
            else if(vccRE.IsMatch(Str))
                lexType = LexemType.IIC_VCC;
            else if(speedRE.IsMatch(Str))
                lexType = LexemType.IIC_SPEED;
            else
            {
                // не поддерживаемый синтаксис
                lexType = LexemType.IIC_ERROR;
                // The caller reports a syntax error; E_OUT_OF_RANGE is never returned here.
                return E_BAD_SYNTAX;
            }

            return S_OK;
        }

        /// <summary>Распознавание переменных</summary>
        private int Variable(ref int index, string Command, out int St_Pos, out int End_Pos, out string Str)
        {
            // GetLexemPos first fixes St_Pos, End_Pos and Str for the whole token. Index is then
            // restored and the token is checked character by character: '@', an optional byte
            // digit, a letter or '_', then letters, digits or '_'. The token must start the line
            // or follow a space or comma, and must end the line or be followed by a space, comma
            // or ';'. StripCommand moves to End_Pos afterwards, so the index this method leaves is
            // not used there.
            char    ch;

            string      LexemStr = "";
            string      str = "";
            int         aux_index = index;
            
            GetLexemPos(Command, ref index, out St_Pos, out End_Pos, out Str);

            index = aux_index;
            ch = Command[index];

            if (ch != '@')
                return E_BAD_SYNTAX;

            LexemStr += ch;
            index++;

            try
            {
                ch = Command[index];
            }
            catch (IndexOutOfRangeException) // конец команды
            {
                return E_BAD_SYNTAX;
            }

            // A digit right after '@' selects a byte of the variable and must be followed by the
            // first character of the name.
            if (ch >= '0' && ch <= '9')
            {
                LexemStr += Command[index];
                index++;
                try
                {
                    ch = Command[index];
                }
                catch (IndexOutOfRangeException) // конец команды
                {
                    // '@' and a digit that end the line give E_BAD_SYMBOL; the caller treats it as
                    // a failure like E_BAD_SYNTAX.
                    return E_BAD_SYMBOL;
                }

                // имя переменной первый символ '_' или буквы
                if (ch == '_' || (char.ToUpper(ch) >= char.ToUpper('a') && char.ToUpper(ch) <= char.ToUpper('z')))
                {
                    LexemStr += Command[index];
                    str = ch.ToString();

                    index++;
                    try
                    {
                        ch = Command[index];

                        // The character after the first name character must continue the name or
                        // be a separator, so "@a-b" fails here.
                        if (!char.IsLetter(ch) && ch != '_' && !char.IsDigit(ch) && ch != ' ' && ch != ',' && ch != ';')
                            return E_BAD_SYNTAX;
                    }
                    catch (IndexOutOfRangeException) // конец команды
                    {
                        return S_OK;
                    }

                    while (char.IsLetter(ch) || ch == '_' || char.IsDigit(ch))
                    {
                        str += ch;
                        // str counts only name characters, not '@' or the digit: a 15-character
                        // name passes and a 16-character one fails.
                        if (str.Length > CLexemAnalizer.VariableSize)
                            return E_BAD_SYNTAX;

                        LexemStr += ch;
                        index++;
                        try
                        {
                            ch = Command[index];
                        }
                        catch (IndexOutOfRangeException) // конец команды
                        {
                            return S_OK;
                        }
                    }

                    // конец параметра может быть закончен символом(' ', ',', ';').
                    if (!char.IsLetter(ch) && ch != '_' && !char.IsDigit(ch) && ch != ' ' && ch != ',' && ch != ';')
                        return E_BAD_SYNTAX;
                }
                else
                    return E_BAD_SYNTAX;
            }
            else
            {
                ch = Command[index];

                // имя переменной первый символ '_' или буквы
                if ((char.ToUpper(ch) >= char.ToUpper('a') && char.ToUpper(ch) <= char.ToUpper('z')) || ch == '_')
                {
                    LexemStr += ch;
                    str = ch.ToString();

                    index++;
                    try
                    {
                        ch = Command[index];

                        if (!char.IsLetter(ch) && ch != '_' && !char.IsDigit(ch) && ch != ' ' && ch != ',' && ch != ';')
                            return E_BAD_SYNTAX;
                    }
                    catch (IndexOutOfRangeException) // конец команды
                    {
                        return S_OK;
                    }

                    while (char.IsLetter(ch) || ch == '_' || char.IsDigit(ch))
                    {
                        str += ch;
                        if (str.Length > CLexemAnalizer.VariableSize)
                            return E_BAD_SYNTAX;

                        LexemStr += ch;
                        index++;

                        // In this branch the line end stops the loop instead of throwing. ch stays
                        // on the last name character, which passes the check below.
                        if (index >= Command.Length)
                            break;

                        ch = Command[index];
                    }

                    // конец параметра может быть закончен символом(' ', ',', ';').
                    if (!char.IsLetter(ch) && ch != '_' && !char.IsDigit(ch) && ch != ' ' && ch != ',' && ch != ';')
                        return E_BAD_SYNTAX;
                }
                else
                    return E_BAD_SYNTAX;
            }

            // Steps back to the character before '@'. Index is one past the name, so in "W @temp;"
            // it goes from 7 to 1.
            index--;
            index -= LexemStr.Length;

            // позиция символа перед данным элементом
            try
            {
                // A negative index throws, which is how a variable at the very start of the line
                // is recognised.
                ch = Command[index];
            }
            catch (IndexOutOfRangeException) // символ в крайне левой позиции
            {
                index += LexemStr.Length;
                return S_OK;
            }

            switch (ch)
            {
                case ' ':
                case ',':
                    // Moves to the character after the name and requires a separator there; in "W
                    // @temp;" that is the ';' at 7.
                    index += LexemStr.Length;
                    index++;
                    try
                    {
                        ch = Command[index];
                    }
                    catch (IndexOutOfRangeException) // конец команды
                    {
                        return S_OK;
                    }

                    switch (ch)
                    {
                        case ' ':
                        case ',':
                        case ';':
                            index--;
                            return S_OK;
                    }
                    return E_BAD_SYNTAX;
            }

            return E_BAD_SYNTAX;
        }

        /// <summary>Получить стартовую и конечную позицию символа в строке</summary>
        private void GetLexemPos(string Command, ref int index, out int St_Pos, out int End_Pos, out string str)
        {
            // Reads from index to the next space, comma or ';', or to the line end. str gets the
            // token, St_Pos its first position and End_Pos its last, and index ends on the last
            // character. From 0 in "[vcc=5v] w" the token is "[vcc=5v]" with End_Pos 7. Starting
            // on a separator gives an empty str and an End_Pos one less than St_Pos.
            St_Pos  = index;
            End_Pos = St_Pos;
            str     = "";

            while (true)
            {
                char ch;
                try
                {
                    ch = Command[index];
                }
                catch (IndexOutOfRangeException)
                {
                    index--;
                    End_Pos--;
                    break;
                }

                if (ch == ',' || ch == ' ' || ch == ';')
                {
                    index--;
                    End_Pos--;
                    return;
                }
                else
                {
                    End_Pos++;
                    str += ch;
                }

                index++;
            }
        }

        /// <summary>Распознавание команд IIC</summary>
        private int Symbol(ref int index, string Command, ref int St_Pos, ref int End_Pos, ref string Str)
        {
            // Checks an s, w or r control letter at index. The next character may be a separator,
            // the line end or a hex digit. The character before must be the line start, a space or
            // a comma. On success index is left on the letter.
            char    ch;
            index++;

            // позиция символа после данного элемента
            try
            {
                ch = Command[index];
            }
            catch (IndexOutOfRangeException)
            {
                index--;
                return S_OK;
            }

            switch (ch)
            {
                case ' ':
                case ',':
                case ';':
                    break;
                default:
                    // ToUpper makes both 'a'-'f' and 'A'-'F' count as hex letters here.
                    if (char.ToUpper(ch) < char.ToUpper('a') || char.ToUpper(ch) > char.ToUpper('f'))
                    {
                        if (char.ToUpper(ch) < char.ToUpper('0') || char.ToUpper(ch) > char.ToUpper('9'))
                        {
                            index--;
                            // Steps back to the letter so the error lexeme spans the whole token,
                            // as in "wq"; index then ends on the token's last character, so the
                            // scan resumes after it.
                            GetLexemPos(Command, ref index, out St_Pos, out End_Pos, out Str);
                            return E_BAD_SYNTAX;
                        }
                    }
                    break;
            }

            // Looks at the character before the letter; the line start shows up as an out-of-range
            // index.
            index -= 2;

            char ch1;
            try
            {
                ch1 = Command[index];
            }
            catch (IndexOutOfRangeException)
            {
                // крайняя левая позиция
                index++;

                return S_OK;
            }

            index++;

            // A bad preceding character leaves St_Pos and End_Pos on the letter and Str empty, so
            // the error row has an empty name.
            if ((ch1 == ' ' || ch1 == ',') == true)
                return S_OK;

            return E_BAD_SYNTAX;
        }

        /// <summary>Распознавание команд IIC SYMBOL X</summary>
        private int SymbolX(ref int index, string Command, ref int St_Pos, ref int End_Pos, ref string Str)
        {
            // Applies the same checks as Symbol to the x, p and + lexemes, except that the next
            // character must be a separator or the line end. So "x1" is one error token, while "x
            // 1" gives two lexemes.
            char    ch;
            index++;

            // позиция символа после данного элемента
            try
            {
                ch = Command[index];
            }
            catch (IndexOutOfRangeException)
            {
                // конец команды
                index--;
                return S_OK;
            }

            switch (ch)
            {
                case ' ':
                case ',':
                case ';':
                    break;
                default:
                    index--; // setup Lexem start position
                    GetLexemPos(Command, ref index, out St_Pos, out End_Pos, out Str);
                    return E_BAD_SYNTAX;
            }

            index -= 2;

            char ch1;
            try
            {
                ch1 = Command[index];
            }
            catch (IndexOutOfRangeException) // крайняяя левая позиция
            {
                index++;
                return S_OK;
            }

            index++;

            if ((ch1 == ' ' || ch1 == ',') == true)
                return S_OK;

            return E_BAD_SYNTAX;
        }

        /// <summary>
        /// Appends an empty row and then writes LexemStruct into the last row, so the table grows
        /// by exactly one per call.
        /// </summary>
        private void AddLexem()
        {
            CLexemT.Add();
            int iIndex = CLexemT.GetLexemTableSize() - 1;
            if (iIndex < 0)
            {
                iIndex = 0;
            }

            CLexemT.UpdateCommand(iIndex, LexemStruct.LexName, LexemStruct.LexType,
                                    LexemStruct.St_Pos, LexemStruct.End_Pos,
                                    LexemStruct.LNumber,LexemStruct.Syntax_Status);

            CLexemT.UpdateIndex(iIndex, LexemStruct.Index);
            CLexemT.UpdateByteNumber(iIndex, LexemStruct.b_Index);
            // Only the variable branches set the indexes, so the next row starts without them.
            LexemStruct.Index = 0;
            LexemStruct.b_Index = 0;

            // Only the first error row since the table was last empty reaches indexError.
            if (LexemStruct.LexType == LexemType.IIC_ERROR && check == false)
            {
                indexError = iIndex;
                check = true;
            }
        }

        /// <summary>Лексическая разборка строки с IIC командой</summary>
        /// <param name="g_VarStruct">структура со списком переменных</param>
        /// <returns>0 - лексический анализ прошел успешно</returns>
        public int StripCommand(IVariableInfo g_VarStruct)
        {
            // Lexes the stored command line into table rows. It returns 0 when every lexeme is
            // valid, and otherwise the code of the last failure, so "q 1FF" gives E_BAD_SYNTAX
            // from the hex error after the symbol error. Scanning continues after an error so
            // every token still gets a row, and a ';' ends the line. g_VarStruct supplies the
            // declared variables; when it is null, every '@' lexeme is an error.
            int i;
            int ret         = 0;
            string  str     = "";
            int     St_Pos, End_Pos;

            // lexType is not reassigned below, so every branch that stores it marks its row
            // IIC_ERROR.
            LexemType lexType = LexemType.IIC_ERROR;
            string LexName = "";

            LexemStruct.LexName = "";
            LexemStruct.LexType = LexemType.NONE;
            LexemStruct.St_Pos = 0;
            LexemStruct.End_Pos = 0;
            LexemStruct.LNumber = 0;
            LexemStruct.Syntax_Status = LexemType.NONE;

            // Error tracking restarts only when the table is empty, so across lines added to the
            // same table indexError keeps the first error row.
            if (CLexemT.GetLexemTableSize() == 0)
            {
                indexError  = -1;
                check = false;
            }
            //
            // Распознать очередной лексический элемент в команде
            // Все пробелы и ',' пропускаем
            //
            for (i = 0; i < CommandLine.Length; i++)
            {
                char    ch = CommandLine[i];

                // Separators between lexemes get no row.
                switch (ch)
                {
                    case ' ':  // space символ
                    case ',':
                        continue;
                }

                // Распознавание управляющих символов
                if (ch == 's' || ch == 'S' || ch == 'w' || ch == 'W' || ch == 'r' || ch == 'R')
                {
                    // Стартовая позиция символа 
                    St_Pos = i;
                    End_Pos = i;
                    str = "";

                    // When the character after the letter is bad, str holds the whole token and i
                    // ends on its last character, so the loop resumes after it.
                    if (!SUCCEEDED(Symbol(ref i, CommandLine, ref St_Pos, ref End_Pos, ref str)))
                    {
                        LexName = str;

                        LexemStruct.LexName = LexName;
                        LexemStruct.LexType = lexType;
                        LexemStruct.St_Pos = St_Pos;
                        LexemStruct.End_Pos = End_Pos;
                        LexemStruct.LNumber = ACLNumber;
                        LexemStruct.Syntax_Status = LexemType.NONE;

                        AddLexem();

                        LastError = "Not allowed '" + ch.ToString() + "' syntax !!!";
                        ret     = E_BAD_SYNTAX; // секция Syntax Error
                        continue;
                    }
                    // The row name is just the letter in its original case.
                    LexName = ch.ToString();

                    LexemStruct.LexName = LexName;
                    LexemStruct.LexType = LexemType.IIC_SYMBOL;
                    LexemStruct.St_Pos = St_Pos;
                    LexemStruct.End_Pos = End_Pos;
                    LexemStruct.LNumber = ACLNumber;
                    LexemStruct.Syntax_Status = LexemType.NONE;

                    AddLexem();
                    continue;
                }

                // Распознавание HEX числа
                if ( (ch >= 'a' && ch <= 'f') || (ch >= '0' && ch <= '9') || (ch >= 'A' && ch <= 'F') )
                {
                    // Стартовая позиция Hex числа
                    St_Pos      = i;
                    // Hex letters a-f also start a number here, so "ab" is a byte while "ag" is a
                    // hex syntax error.
                    End_Pos     = i;
                    str = "";

                    if (!SUCCEEDED(HexNumber(ref i, CommandLine, out str, out St_Pos, out End_Pos)))
                    {
                        LexName = str;
                        // Moving to End_Pos makes the loop resume after the bad token.
                        i = End_Pos;

                        LexemStruct.LexName     = LexName;
                        LexemStruct.LexType     = lexType;
                        LexemStruct.St_Pos      = St_Pos;
                        LexemStruct.End_Pos     = End_Pos;
                        LexemStruct.LNumber     = ACLNumber;
                        LexemStruct.Syntax_Status = LexemType.NONE;

                        AddLexem();
                        LastError = "Not allowed 'hex' syntax !!!";
                        ret     = E_BAD_SYNTAX; // секция Syntax Error
                    }
                    else
                    {
                        LexName = str;

                        LexemStruct.LexName = LexName;
                        LexemStruct.LexType = LexemType.IIC_HEX_NUMBER;
                        LexemStruct.St_Pos = St_Pos;
                        LexemStruct.End_Pos = End_Pos;
                        LexemStruct.LNumber = ACLNumber;
                        LexemStruct.Syntax_Status = LexemType.NONE;

                        AddLexem();
                    }
                    continue;
                }

                // Распознавание символа 'x', 'X'
                if (ch == 'x' || ch == 'X')
                {
                    // 'x' is not a hex digit, so it reaches this test only as a standalone lexeme
                    // or an error.
                    St_Pos      = i;
                    End_Pos     = i;
                    str = "";

                    if (!SUCCEEDED(SymbolX(ref i, CommandLine, ref St_Pos, ref End_Pos, ref str)))
                    {
                        LexName = str;
                        LexemStruct.LexName = LexName;
                        LexemStruct.LexType = lexType;
                        LexemStruct.St_Pos = St_Pos;
                        LexemStruct.End_Pos = End_Pos;
                        LexemStruct.LNumber = ACLNumber;
                        LexemStruct.Syntax_Status = LexemType.NONE;

                        AddLexem();
                        LastError = "Not allowed '" + ch.ToString() + "' syntax !!!";
                        ret     = E_BAD_SYNTAX; // секция Syntax Error
                    }
                    else
                    {
                        LexName = ch.ToString();

                        LexemStruct.LexName = LexName;
                        LexemStruct.LexType = LexemType.IIC_X;
                        LexemStruct.St_Pos = St_Pos;
                        LexemStruct.End_Pos = End_Pos;
                        LexemStruct.LNumber = ACLNumber;
                        LexemStruct.Syntax_Status = LexemType.NONE;

                        AddLexem();
                    }
                    continue;
                }

                // Распознавание директив
                if (ch == '[')
                {
                    St_Pos          = i;
                    End_Pos         = i;
                    str             = "";
                    // CheckDirective writes the directive type straight into LexemStruct.LexType,
                    // which is why the success branch below sets no type.
                    int hr = CheckDirective(ref i, CommandLine, out St_Pos, out End_Pos, out LexemStruct.LexType, out str);
                    // The scan resumes after the whole bracketed token.
                    i               = End_Pos;
                    LexName         = str;
                    if (hr == E_OUT_OF_RANGE)
                    {
                        LexemStruct.LexName = LexName;
                        // The error branches overwrite LexType with IIC_ERROR before directiveName
                        // is chosen, so the directive name in the message stays empty.
                        LexemStruct.LexType = lexType;
                        LexemStruct.St_Pos = St_Pos;
                        LexemStruct.End_Pos = End_Pos;
                        LexemStruct.LNumber = ACLNumber;
                        LexemStruct.Syntax_Status = LexemType.NONE;

                        AddLexem();
                        String directiveName = "";
                        if (LexemStruct.LexType == LexemType.IIC_DELAY)
                            directiveName = "Delay";
                        else if (LexemStruct.LexType == LexemType.IIC_VCC)
                            directiveName = "Vcc";
                        else if (LexemStruct.LexType == LexemType.IIC_SPEED)
                            directiveName = "Speed";

                        LastError = "'" + directiveName + "' out of range !!!";
                        ret     = E_OUT_OF_RANGE; // секция Syntax Error
                    }
                    else if (hr == E_BAD_SYNTAX)
                    {
                        LexemStruct.LexName = LexName;
                        LexemStruct.LexType = lexType;
                        LexemStruct.St_Pos = St_Pos;
                        LexemStruct.End_Pos = End_Pos;
                        LexemStruct.LNumber = ACLNumber;
                        LexemStruct.Syntax_Status = LexemType.NONE;

                        AddLexem();
                        String directiveName = "";
                        if (LexemStruct.LexType == LexemType.IIC_DELAY)
                            directiveName = "Delay";
                        else if (LexemStruct.LexType == LexemType.IIC_VCC)
                            directiveName = "Vcc";
                        else if (LexemStruct.LexType == LexemType.IIC_SPEED)
                            directiveName = "Speed";

                        LastError = "Not allowed '"+ directiveName + "' syntax !!!";
                        ret     = E_BAD_SYNTAX; // секция Syntax Error
                    }
                    else
                    {
                        LexemStruct.LexName = LexName; 
                        LexemStruct.St_Pos = St_Pos;
                        LexemStruct.End_Pos = End_Pos;
                        LexemStruct.LNumber = ACLNumber;
                        LexemStruct.Syntax_Status = LexemType.NONE;

                        AddLexem();
                    }

                    continue;
                }

                //
                // Распознавание переменной
                //
                if (ch == '@')
                {
                    //
                    // Стартовая и конечная позиция переменной(шаблон '^@[0-9|_|a-z|A-Z]\w\w\w\w\w\w\w\w\w\w\w\w\w\w\w$')
                    //
                    St_Pos      = i;
                    End_Pos     = i;
                    str         = "";
                    int hr      = Variable(ref i, CommandLine, out St_Pos, out End_Pos, out str);
                    LexName     = str;
                    // Variable's own index result is dropped; i moves to the token's last
                    // character.
                    i           = End_Pos;

                    int Index       = -1;
                    // The syntax check runs first; when it fails the lookup is skipped and Index
                    // stays -1.
                    if (!SUCCEEDED(hr) || !CheckVariableList(LexName, out Index, g_VarStruct))
                    {
                        LexemStruct.LexName = LexName;
                        LexemStruct.LexType = lexType;
                        LexemStruct.St_Pos = St_Pos;
                        LexemStruct.End_Pos = End_Pos;
                        LexemStruct.LNumber = ACLNumber;
                        LexemStruct.Syntax_Status = LexemType.NONE;
                        LexemStruct.Index = Index;
                        // b_Index -1 marks an error row as having no selected byte.
                        LexemStruct.b_Index = -1;
                        AddLexem();
                        LastError = "Not allowed 'Variable' syntax !!!";
                        ret     = E_BAD_SYNTAX; // секция Syntax Error
                    }
                    else
                    {
                        LexemStruct.LexName = LexName;
                        LexemStruct.LexType = LexemType.IIC_VARIABLE;
                        LexemStruct.St_Pos = St_Pos;
                        LexemStruct.End_Pos = End_Pos;
                        LexemStruct.LNumber = ACLNumber;
                        LexemStruct.Syntax_Status = LexemType.NONE;
                        LexemStruct.Index = Index;
                        int Index1 = -1;
                        // The byte digit after '@' becomes b_Index, so "@1temp" gives 1 and
                        // "@temp" gives 0.
                        if (Char.IsDigit(LexName[1]) == true)
                            Index1 = System.Convert.ToInt32(LexName[1].ToString());
                        else Index1 = 0;
                        LexemStruct.b_Index = Index1;
                        AddLexem();
                    }
                    
                    continue;
                }

                // Распознавание символа 'p', 'P'
                if (char.ToUpper(ch) == char.ToUpper('p'))
                {
                    St_Pos      = i;
                    End_Pos     = i;
                    str = "";

                    // 'p' must stand alone between separators, by the SymbolX rules.
                    if (!SUCCEEDED(SymbolX(ref i, CommandLine, ref St_Pos, ref End_Pos, ref str)))
                    {
                        LexName = str;
                        LexemStruct.LexName = LexName;
                        LexemStruct.LexType = lexType;
                        LexemStruct.St_Pos = St_Pos;
                        LexemStruct.End_Pos = End_Pos;
                        LexemStruct.LNumber = ACLNumber;
                        LexemStruct.Syntax_Status = LexemType.NONE;

                        AddLexem();
                        LastError = "Not allowed '" + ch.ToString() + "' syntax !!!";
                        ret     = E_BAD_SYNTAX; // секция Syntax Error
                    }
                    else
                    {
                        LexName = ch.ToString();

                        LexemStruct.LexName = LexName;
                        LexemStruct.LexType = LexemType.IIC_P;
                        LexemStruct.St_Pos = St_Pos;
                        LexemStruct.End_Pos = End_Pos;
                        LexemStruct.LNumber = ACLNumber;
                        LexemStruct.Syntax_Status = LexemType.NONE;

                        AddLexem();
                    }
                    continue;
                }

                // Распознавание символа '+'
                if (char.ToUpper(ch) == char.ToUpper('+'))
                {
                    St_Pos      = i;
                    End_Pos     = i;
                    str = "";

                    // '+' follows the same SymbolX rules; ToUpper leaves it unchanged.
                    if (!SUCCEEDED(SymbolX(ref i, CommandLine, ref St_Pos, ref End_Pos, ref str)))
                    {
                        LexName = str;
                        LexemStruct.LexName = LexName;
                        LexemStruct.LexType = lexType;
                        LexemStruct.St_Pos = St_Pos;
                        LexemStruct.End_Pos = End_Pos;
                        LexemStruct.LNumber = ACLNumber;
                        LexemStruct.Syntax_Status = LexemType.NONE;

                        AddLexem();
                        LastError = "Not allowed '" + ch.ToString() + "' syntax !!!";
                        ret     = E_BAD_SYNTAX; // секция Syntax Error
                    }
                    else
                    {
                        LexName = ch.ToString();

                        LexemStruct.LexName = LexName;
                        LexemStruct.LexType = LexemType.IIC_PLUS;
                        LexemStruct.St_Pos = St_Pos;
                        LexemStruct.End_Pos = End_Pos;
                        LexemStruct.LNumber = ACLNumber;
                        LexemStruct.Syntax_Status = LexemType.NONE;

                        AddLexem();
                    }
                    continue;
                }

                // Распознавание символа ;
                if (ch == ';')
                {
                    // A ';' turns the rest of the line into one comment lexeme and ends the scan,
                    // so nothing after it is analysed; "; note" at 0 spans 0 to 5.
                    St_Pos      = i;
                    End_Pos     = St_Pos;

                    LexName     = "";
                    for (int k = i;k < CommandLine.Length; k++)
                    {
                        LexName += CommandLine[k];
                        End_Pos ++;
                    }

                    if (LexName.Length == 1)
                        End_Pos = St_Pos;
                    else
                        End_Pos--;

                    LexemStruct.LexName = LexName;
                    LexemStruct.LexType = LexemType.IIC_COMMENT;
                    LexemStruct.St_Pos = St_Pos;
                    LexemStruct.End_Pos = End_Pos;
                    LexemStruct.LNumber = ACLNumber;
                    LexemStruct.Syntax_Status = LexemType.NONE;

                    AddLexem();
                    break;
                }

                // Распознавание символа
                St_Pos      = i;
                // Any other character starts an unknown-symbol lexeme that runs to the next space,
                // comma or ';'. It is stored as IIC_ERROR with E_BAD_SYMBOL, and the scan resumes
                // after it; for "q12 w" the row is "q12" from 0 to 2.
                End_Pos     = St_Pos;

                LexName = "";
                for (int j = i; j < CommandLine.Length; j++)
                {
                    if (CommandLine[j] == ' ' || CommandLine[j] == ',' || CommandLine[j] == ';')
                        break;

                    LexName += CommandLine[j];
                    End_Pos++;
                }

                if (LexName.Length == 1)
                    End_Pos = St_Pos;
                else
                    End_Pos--;

                LexemStruct.LexName = LexName;
                LexemStruct.LexType = lexType;
                LexemStruct.St_Pos = St_Pos;
                LexemStruct.End_Pos = End_Pos;
                LexemStruct.LNumber = ACLNumber;
                LexemStruct.Syntax_Status = LexemType.NONE;

                AddLexem();

                i = End_Pos;
                LastError = "Not allowed symbol occured: '";
                LastError = LastError + LexName;
                LastError = LastError + "'";
                ret = E_BAD_SYMBOL;
            }
            return ret;
        }
    }
}
