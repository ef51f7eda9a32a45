/*
 * Checks the syntax of the lexemes held in a CLexemTable and marks offending entries by setting
 * their Syntax_Status to IIC_ERROR. AnalizeCommand is the entry point. CheckPlus first checks
 * where continuation pluses sit on each line. The table's own list is then walked command by
 * command with CheckSymbol, which starts at a command's first lexeme and leaves the cursor on its
 * last one, so the caller's increment reaches the next command. CheckNewLine decides whether a
 * line break ends a command, and the stopping position is kept for GetIndexError. CheckRead and
 * CheckWrite apply the read and write rules on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace I2C_ScriptEngine
{
    /// <summary>
    /// This class performs syntax analysis only.
    /// </summary>
    public class CSyntaxAnalizer
    {
        // Variables
        private CLexemTable CLexemT;
        //This list is the local container for the lexemes
        private List<Lexem> List; 
        /// <summary>
        /// Index of the lexeme where the last AnalizeCommand stopped with an error, or -1. It is
        /// reset at the start of each run and read through GetIndexError.
        /// </summary>
        private int indexError = -1;

        // Constructor
        public CSyntaxAnalizer(CLexemTable CLexemT)
        {
            this.CLexemT = CLexemT;
            List = new List<Lexem>();
        }

        // Methods
        public int GetIndexError()
        {
            return indexError;
        }

        #region Mid Level Methods

        /// <summary>
        /// Checks a read command starting at count: name r or R, then a hex address of at most 7F,
        /// then any mix of X, variable and delay lexemes, each optionally after a comment or after
        /// a plus that joins the next line. It succeeds on reaching a P lexeme, the end of the
        /// list, or the next command symbol; in the last case count is moved back one so the caller
        /// lands on that symbol. Any other lexeme is marked IIC_ERROR and false is returned with
        /// count on it.
        /// </summary>
        private bool CheckRead(ref int count, int LastIndex)
        {
            string strLexem = "";
            LexemType LexemT = LexemType.NONE;
            int Address = 0;

            // The LastIndex argument is replaced here with the real last index, so the value the
            // caller passes has no effect; the same holds in CheckWrite and CheckSymbol.
            LastIndex = (List.Count) - 1;

            if (LastIndex < 0)
                return true;

            // We safely can increment count
            if (count > LastIndex)
            {
                // Cursor already past the end: step back to the last entry and report success,
                // since nothing is left to check.
                count--;
                return true;
            }

            strLexem = List[count].LexName;

            // This should be read command
            if (strLexem != "r" && strLexem != "R")
            {
                List[count].Syntax_Status = LexemType.IIC_ERROR;
                return false;
            }

            // We safely can increment count
            count++;

            // We do not have a command after Read
            if (count > LastIndex)
            {
                count--;
                List[count].Syntax_Status = LexemType.IIC_ERROR;
                return false;
            }

            LexemT = List[count].LexType;

            // Check the number
            if (LexemT != LexemType.IIC_HEX_NUMBER)
            {
                List[count].Syntax_Status = LexemType.IIC_ERROR;
                return false;
            }

            // If a number is bigger than 127, it is wrong
            Address = Int32.Parse(List[count].LexName, NumberStyles.AllowHexSpecifier);
            // The address is a 7-bit hex number: "7F" parses to 127 and passes, while "80" parses
            // to 128 and is marked.
            if (Address > 127)
            {
                List[count].Syntax_Status = LexemType.IIC_ERROR;
                return false;
            }

            // We safely can increment count
            do
            {
                // Each pass moves to the next data lexeme. Reaching the end after the address
                // counts as success, with count moved back onto the last entry.
                count++;

                if (count > LastIndex)
                {
                    count--;
                    return true;
                }

                LexemT = List[count].LexType;

                if (LexemT == LexemType.IIC_COMMENT)
                {
                    // Only one comment is skipped per pass, so two comments in a row leave the
                    // second as the lexeme tested below.
                    count++;
                    if (count > LastIndex)
                    {
                        count--;
                        return true;
                    }

                    LexemT = List[count].LexType;
                }

                // MAYBE ERROR because of PLUS
                if (LexemT == LexemType.IIC_PLUS)
                {
                    // A plus must be followed by more input. A plus at the end, a second plus, or
                    // a plus whose only follower is a comment is an error; in the last case count
                    // goes back two so the mark lands on the plus.
                    count++;

                    // last command was plus -> ERROR
                    if (count > LastIndex)
                    {
                        count--;

                        List[count].Syntax_Status = LexemType.IIC_ERROR;
                        return false;
                    }

                    LexemT = List[count].LexType;

                    // found plus after plus -> ERROR
                    if (LexemT == LexemType.IIC_PLUS)
                    {
                        List[count].Syntax_Status = LexemType.IIC_ERROR;
                        return false;
                    }

                    // found comment after plus
                    if (LexemT == LexemType.IIC_COMMENT)
                    {
                        count++;

                        // comment was last command
                        if (count > LastIndex)
                        {
                            count -= 2;

                            List[count].Syntax_Status = LexemType.IIC_ERROR;
                            return false;
                        }

                        LexemT = List[count].LexType;
                    }
                }

                // P followed by a plus with at least one more lexeme after it ends the command.
                // Count moves onto the plus, or onto a comment that follows it, so the caller's
                // next step starts after them. Example: with P at 4, plus at 5 and a comment at 6
                // in an eight-entry list, count ends at 6.
                if (count + 1 < List.Count - 1 &&
                    LexemT == LexemType.IIC_P &&
                    List[count + 1].LexType == LexemType.IIC_PLUS)
                {
                    if (count + 2 < List.Count - 1 &&
                        List[count + 2].LexType == LexemType.IIC_COMMENT)
                    {
                        count += 2;
                    }
                    else
                        count += 1;

                    // success
                    return true;
                }
                else
                {
                    // success
                    if (LexemT == LexemType.IIC_P)
                        return true;
                }

                // success
                if (LexemT == LexemType.IIC_SYMBOL)
                {
                    // Reaching the next command symbol also ends this command; stepping back
                    // leaves the symbol for the caller's next check.
                    count--;
                    return true;
                }
            }
            // Read data may be X, variable or delay lexemes; any other type stops the loop and is
            // marked below.
            while (LexemT == LexemType.IIC_X ||
                   LexemT == LexemType.IIC_VARIABLE ||
                   LexemT == LexemType.IIC_DELAY);

            List[count].Syntax_Status = LexemType.IIC_ERROR;
            return false;
        }

        /// <summary>
        /// Same structure as CheckRead but for w or W, except that the data after the address must
        /// be hex numbers or delays.
        /// </summary>
        private bool CheckWrite(ref int count, int LastIndex)
        {
            string strLexem = "";
            int Address = 0;
            LexemType LexemT = LexemType.NONE;

            LastIndex = (List.Count) - 1;

            if (LastIndex < 0)
                return true;

            // We safely can increment count
            if (count > LastIndex)
            {
                count--;
                return true;
            }

            strLexem = List[count].LexName;

            // This should be write command
            if (strLexem != "w" && strLexem != "W")
            {
                List[count].Syntax_Status = LexemType.IIC_ERROR;
                return false;
            }

            // We can safely increment count
            count++;

            // We do not have a command after Write
            if (count > LastIndex)
            {
                count--;

                List[count].Syntax_Status = LexemType.IIC_ERROR;
                return false;
            }

            LexemT = List[count].LexType;

            // Check the number
            if (LexemT != LexemType.IIC_HEX_NUMBER)
            {
                List[count].Syntax_Status = LexemType.IIC_ERROR;
                return false;
            }

            // If a number is bigger than 127, it is wrong
            Address = Int32.Parse(List[count].LexName, NumberStyles.AllowHexSpecifier);
            if (Address > 127)
            {
                List[count].Syntax_Status = LexemType.IIC_ERROR;
                return false;
            }

            // We safely can increment count
            do
            {
                count++;

                if (count > LastIndex)
                {
                    count--;
                    return true;
                }

                LexemT = List[count].LexType;

                if (LexemT == LexemType.IIC_COMMENT)
                {
                    count++;

                    if (count > LastIndex)
                    {
                        count--;
                        return true;
                    }

                    LexemT = List[count].LexType;
                }

                // MAYBE ERROR because of PLUS
                if (LexemT == LexemType.IIC_PLUS)
                {
                    count++;

                    if (count > LastIndex)
                    {
                        count--;

                        List[count].Syntax_Status = LexemType.IIC_ERROR;
                        return false;
                    }

                    LexemT = List[count].LexType;

                    // found plus after plus -> ERROR
                    if (LexemT == LexemType.IIC_PLUS)
                    {
                        List[count].Syntax_Status = LexemType.IIC_ERROR;
                        return false;
                    }

                    // found comment after plus
                    if (LexemT == LexemType.IIC_COMMENT)
                    {
                        count++;

                        // comment was last command
                        if (count > LastIndex)
                        {
                            count -= 2;

                            List[count].Syntax_Status = LexemType.IIC_ERROR;
                            return false;
                        }

                        LexemT = List[count].LexType;
                    }
                }

                if (count + 1 < List.Count - 1 &&
                    LexemT == LexemType.IIC_P &&
                    List[count + 1].LexType == LexemType.IIC_PLUS)
                {
                    if (count + 2 < List.Count - 1 &&
                        List[count + 2].LexType == LexemType.IIC_COMMENT)
                    {
                        count += 2;
                    }
                    else
                        count += 1;

                    return true;
                }
                else
                {
                    // success
                    if (LexemT == LexemType.IIC_P)
                        return true;
                }

                if (LexemT == LexemType.IIC_SYMBOL)
                {
                    count--;
                    return true;
                }
            }
            // Write data may only be hex bytes or delays, so an X or variable lexeme here ends the
            // loop as an error.
            while (LexemT == LexemType.IIC_HEX_NUMBER ||
                   LexemT == LexemType.IIC_DELAY);

            List[count].Syntax_Status = LexemType.IIC_ERROR;
            return false;
        }

        /// <summary>
        /// Checks one command starting at count and, on success, leaves count on its last lexeme.
        /// Delay, speed and Vcc lexemes stand alone. Any other command must start with a symbol
        /// followed on the same line by a hex address. The data lexemes after it are then checked
        /// by the symbol's name: for s or S by the direction bit of its address, for r or R as read
        /// data, and for w or W as write data. On failure the offending lexeme is marked IIC_ERROR
        /// and false is returned.
        /// </summary>
        private bool CheckSymbol(ref int count, int LastIndex)
        {
            LexemType LexemT = LexemType.NONE;
            string strLexem = "";
            int Address = 0;
            byte WriteAddress = 0;
            byte ResWriteAddress = 0;
            // Mask for bit 0 of an s address, used to tell whether that bit is already set.
            byte oneMoreByteForRead = 1;
            byte readInEnd = 0;

            LastIndex = (List.Count) - 1;

            if (LastIndex < 0)
                return true;

            // We safely can increment count
            if (count > LastIndex)
            {
                count--;
                return true;
            }

            LexemT = List[count].LexType;
            strLexem = List[count].LexName;

            #region Free Commands

            // Free commands need no address or data. A plus after one must be followed by more
            // input, so a plus that is last, or last but for a comment, is marked. Otherwise count
            // is moved over the plus and any comment so the caller continues past them. Example:
            // vcc, plus, comment as the final three entries mark the plus and return false with
            // count on the comment.
            if (LexemT == LexemType.IIC_VCC ||
                LexemT == LexemType.IIC_DELAY ||
                LexemT == LexemType.IIC_SPEED)
            {
                // To catch error-> "vcc=5.0",score,"r", "r",ok
                if ((count + 1 == LastIndex) &&
                    List[count + 1].LexType == LexemType.IIC_PLUS)
                {
                    List[count + 1].Syntax_Status = LexemType.IIC_ERROR;
                    count++;
                    return false;
                }

                if ((count + 2) == LastIndex &&
                    List[count + 1].LexType == LexemType.IIC_PLUS &&
                    List[count + 2].LexType == LexemType.IIC_COMMENT)
                {
                    List[count + 1].Syntax_Status = LexemType.IIC_ERROR;
                    count += 2;
                    return false;
                }

                if (count + 1 < LastIndex &&
                    List[count + 1].LexType == LexemType.IIC_PLUS &&
                    List[count + 2].LexType != LexemType.IIC_COMMENT)
                {
                    count ++;
                    return true;
                }

                if (count + 2 < LastIndex &&
                    List[count + 1].LexType == LexemType.IIC_PLUS &&
                    List[count + 2].LexType == LexemType.IIC_COMMENT)
                {
                    count += 2;
                    return true;
                }

                if ((count + 1) <= LastIndex &&
                    List[count + 1].LexType == LexemType.IIC_COMMENT)
                {
                    count += 1;
                    return true;
                }

                return true;
            }

            #endregion

            #region Symbol

            // This should be symbol at the beggining
            if (LexemT != LexemType.IIC_SYMBOL)
            {
                // A non-symbol as the very last entry right after P and a plus means the plus
                // joined nothing valid, so the mark goes on the plus instead. Here indexError is
                // left alone, and AnalizeCommand records the cursor itself.
                if (count == List.Count - 1 &&
                    count - 1 >= 0 &&
                    count - 2 >= 0 &&
                    List[count - 1].LexType == LexemType.IIC_PLUS &&
                    List[count - 2].LexType == LexemType.IIC_P)
                {
                    count--;

                    List[count].Syntax_Status = LexemType.IIC_ERROR;
                    return false;
                }

                // Any other non-symbol where a command must begin is marked where it stands, and
                // its index is recorded.
                List[count].Syntax_Status = LexemType.IIC_ERROR;
                indexError = count;
                return false;
            }

            // We can safely increment count
            count++;

            // A symbol with nothing after it is incomplete, so the symbol itself is marked.
            if (count > LastIndex)
            {
                count--;

                List[count].Syntax_Status = LexemType.IIC_ERROR;
                return false;
            }

            LexemT = List[count].LexType;

            // WRONG NEW LINE
            if (LexemT != LexemType.IIC_HEX_NUMBER ||
                List[count].LNumber != List[count - 1].LNumber)
            {
                // The address must be a hex number on the symbol's line. A comment right after a
                // symbol other than p or P, or an address pushed onto the next line, marks the
                // symbol; any other wrong type marks the lexeme that follows.
                if (List[count].LexType == LexemType.IIC_COMMENT &&
                    List[count - 1].LexType == LexemType.IIC_SYMBOL &&
                    List[count - 1].LexName.ToUpper() != "p".ToUpper())
                {
                    count--;

                    List[count].Syntax_Status = LexemType.IIC_ERROR;
                    return false;
                }

                // if ww = 10 @ (t1,t2) -> ERROR
                if (List[count].LNumber != List[count - 1].LNumber)
                {
                    count--;

                    List[count].Syntax_Status = LexemType.IIC_ERROR;
                    return false;
                }

                List[count].Syntax_Status = LexemType.IIC_ERROR;
                return false;
            }

            // It can not be greater then 127 bc of bit 63
            // rr = 10 @ 3 - wrong
            if (strLexem == "s" ||
                strLexem == "S")
            {
                // For s the hex text must fit in a byte for byte.Parse. If OR-ing in bit 0 changes
                // nothing, the bit was set and read-style data is expected: 0x21 | 1 = 0x21 gives
                // readInEnd 1. By contrast 0x20 | 1 = 0x21 differs, giving readInEnd 0, so hex
                // bytes are expected.
                WriteAddress = byte.Parse(List[count].LexName, NumberStyles.AllowHexSpecifier);
                ResWriteAddress = (byte)(WriteAddress | oneMoreByteForRead);
                if (ResWriteAddress == WriteAddress)
                    readInEnd = 1;
                else
                    readInEnd = 0;
            }
            else
                if (strLexem == "r" || strLexem == "R" ||
                    strLexem == "w" || strLexem == "W")
                {
                    // r and w take a 7-bit address, so anything above 0x7F is marked; other symbol
                    // names get no address range check.
                    Address = Int32.Parse(List[count].LexName, NumberStyles.AllowHexSpecifier);
                    if (Address > 127)
                    {
                        List[count].Syntax_Status = LexemType.IIC_ERROR;
                        return false;
                    }
                }

            #endregion

            // Walks the data lexemes of the command. The loop ends only through a return or, for a
            // continued write line, through the break that leads to the error mark after it.
            do
            {
                // We can safely increment count
                count++;

                if (count > LastIndex)
                {
                    count--;
                    return true;
                }

                LexemT = List[count].LexType;

                // Comment and plus handling match CheckRead: one comment is skipped, and a plus
                // needs a following lexeme that is neither another plus nor a lone trailing
                // comment.
                if (LexemT == LexemType.IIC_COMMENT)
                {
                    count++;

                    if (count > LastIndex)
                    {
                        count--;
                        return true;
                    }

                    LexemT = List[count].LexType;
                }

                // MAYBE ERROR because of PLUS
                if (LexemT == LexemType.IIC_PLUS)
                {
                    count++;

                    if (count > LastIndex)
                    {
                        count--;

                        List[count].Syntax_Status = LexemType.IIC_ERROR;
                        return false;
                    }

                    LexemT = List[count].LexType;

                    // found plus after plus -> ERROR
                    if (LexemT == LexemType.IIC_PLUS)
                    {
                        List[count].Syntax_Status = LexemType.IIC_ERROR;
                        return false;
                    }

                    // found comment after plus
                    if (LexemT == LexemType.IIC_COMMENT)
                    {
                        count++;

                        // comment was last command
                        if (count > LastIndex)
                        {
                            count -= 2;

                            List[count].Syntax_Status = LexemType.IIC_ERROR;
                            return false;
                        }

                        LexemT = List[count].LexType;
                    }
                }

                // A P with at least two lexemes after it ends the command together with a
                // following plus (and a comment after that, if more follows), or with a directly
                // following comment. Count is left on the last of these.
                if (count + 1 < List.Count - 1 && LexemT == LexemType.IIC_P)
                {
                    if (List[count + 1].LexType == LexemType.IIC_PLUS)
                    {
                        if (count + 2 < List.Count - 1 &&
                            List[count + 2].LexType == LexemType.IIC_COMMENT)
                        {
                            count += 2;
                        }
                        else
                            count += 1;

                        return true;
                    }
                    else if (List[count + 1].LexType == LexemType.IIC_COMMENT)
                    {
                        count += 1;
                        return true;
                    }
                }

                // success
                if (LexemT == LexemType.IIC_P)
                    return true;

                // The next command's symbol ends this one; stepping back leaves the symbol for the
                // caller.
                if (LexemT == LexemType.IIC_SYMBOL)
                {
                    count--;
                    return true;
                }

                // Data rules for s depend on readInEnd. A lexeme on a new line goes through
                // CheckNewLine first. On the same line, a read address allows X, variable, delay
                // or IIC_ERROR lexemes, and a write address allows hex, delay or IIC_ERROR.
                if (strLexem == "s" || strLexem == "S")
                {
                    if (List[count].LNumber != List[count - 1].LNumber)
                    {
                        // A 0 from CheckNewLine means the line break settled the outcome, either
                        // an error or the end of the command. A -1 means a plus joined the lines,
                        // and the checks below still apply.
                        bool check = false;
                        if (CheckNewLine(ref count, out check) == 0)
                            return check;
                    }
                    else
                    {
                        // it is not filled with 0/1 by the rule
                        if (readInEnd == 1 &&
                            LexemT != LexemType.IIC_X &&
                            LexemT != LexemType.IIC_VARIABLE &&
                            LexemT != LexemType.IIC_DELAY &&
                            LexemT != LexemType.IIC_ERROR)
                        {
                            List[count].Syntax_Status = LexemType.IIC_ERROR;
                            return false;
                        }
                        if (readInEnd == 0 &&
                            LexemT != LexemType.IIC_HEX_NUMBER &&
                            LexemT != LexemType.IIC_DELAY &&
                            LexemT != LexemType.IIC_ERROR)
                        {
                            List[count].Syntax_Status = LexemType.IIC_ERROR;
                            return false;
                        }
                    }

                    // When the lexeme follows a plus, directly or after a comment, the same type
                    // rules are applied again, which covers data continuing on the next line.
                    if ((List[count - 1].LexType == LexemType.IIC_COMMENT && List[count - 2].LexType == LexemType.IIC_PLUS)
                        || List[count - 1].LexType == LexemType.IIC_PLUS)
                    {
                        // it is not filled with 0/1 by the rule
                        if (readInEnd == 1 &&
                            LexemT != LexemType.IIC_X &&
                            LexemT != LexemType.IIC_VARIABLE &&
                            LexemT != LexemType.IIC_DELAY &&
                            LexemT != LexemType.IIC_ERROR)
                        {
                            List[count].Syntax_Status = LexemType.IIC_ERROR;
                            return false;
                        }
                        if (readInEnd == 0 &&
                            LexemT != LexemType.IIC_HEX_NUMBER &&
                            LexemT != LexemType.IIC_DELAY &&
                            LexemT != LexemType.IIC_ERROR)
                        {
                            List[count].Syntax_Status = LexemType.IIC_ERROR;
                            return false;
                        }
                    }
                }

                // r data must be X, variable or delay, both on the same line and after a
                // continuation plus.
                if (strLexem == "r" || strLexem == "R")
                {
                    if (List[count].LNumber != List[count - 1].LNumber)
                    {
                        bool check = false;
                        if (CheckNewLine(ref count, out check) == 0)
                            return check;
                    }
                    else
                    {
                        // it is not filled with 0/1 by the rule
                        if (LexemT != LexemType.IIC_X &&
                            LexemT != LexemType.IIC_VARIABLE &&
                            LexemT != LexemType.IIC_DELAY)
                        {
                            List[count].Syntax_Status = LexemType.IIC_ERROR;
                            return false;
                        }
                    }

                    if ((List[count - 1].LexType == LexemType.IIC_COMMENT && List[count - 2].LexType == LexemType.IIC_PLUS)
                        || List[count - 1].LexType == LexemType.IIC_PLUS)
                    {
                        // it is not filled with 0/1 by the rule
                        if (LexemT != LexemType.IIC_X &&
                            LexemT != LexemType.IIC_VARIABLE &&
                            LexemT != LexemType.IIC_DELAY)
                        {
                            List[count].Syntax_Status = LexemType.IIC_ERROR;
                            return false;
                        }
                    }
                }

                // w data must be hex or delay on the same line; after a plus, a wrong type leaves
                // the loop and is marked below.
                if (strLexem == "w" || strLexem == "W")
                {
                    if (List[count].LNumber != List[count - 1].LNumber)
                    {

                        bool check = false;
                        if (CheckNewLine(ref count, out check) == 0)
                            return check;
                    }
                    else
                    {
                        if (LexemT != LexemType.IIC_HEX_NUMBER &&
                            LexemT != LexemType.IIC_DELAY)
                        {
                            List[count].Syntax_Status = LexemType.IIC_ERROR;
                            return false;
                        }
                    }

                    if ((List[count - 1].LexType == LexemType.IIC_COMMENT && List[count - 2].LexType == LexemType.IIC_PLUS)
                        || List[count - 1].LexType == LexemType.IIC_PLUS)
                    {
                        // it is not filled with 0/1 by the rule
                        if (List[count].LexType != LexemType.IIC_HEX_NUMBER &&
                            List[count].LexType != LexemType.IIC_DELAY)
                            break;
                    }
                }
            }
            while (true);

            // Reached only through the break in the w branch; the lexeme under count is marked.
            List[count].Syntax_Status = LexemType.IIC_ERROR;
            return false;
        }

        /// <summary>
        /// Decides what a line break inside a command means. When the previous lexeme is neither a
        /// plus nor a comment that follows a plus, the lines are not joined. In that case a delay,
        /// speed or Vcc lexeme starts a new command, so count steps back onto the old command's
        /// last entry and check is true; anything else is marked and check is false. Both cases
        /// return 0. A joined line returns -1 and leaves the checking to the caller.
        /// </summary>
        private int CheckNewLine(ref int count, out bool check)
        {
            // Check if it new line and prev lexem were not "+"
            if ((List[count - 1].LexType != LexemType.IIC_COMMENT &&
                List[count - 1].LexType != LexemType.IIC_PLUS)
                ||
                (List[count - 1].LexType == LexemType.IIC_COMMENT &&
                 List[count - 2].LexType != LexemType.IIC_PLUS))
            {
                // if new line is other command
                if (List[count].LexType != LexemType.IIC_DELAY &&
                    List[count].LexType != LexemType.IIC_SPEED &&
                    List[count].LexType != LexemType.IIC_VCC)
                {
                    List[count].Syntax_Status = LexemType.IIC_ERROR;
                    check = false;
                    return 0;
                }
                else
                {
                    count--;
                    check = true;
                    return 0;
                }
            }

            check = false;
            return -1;
        }

        /// <summary>
        /// Checks plus placement line by line for lines UpIndex to DownIndex, writing marks through
        /// UpdateCommand and recording the marked index in indexError. A plus is allowed only as
        /// the last lexeme of a line or just before a final comment, at most once per line, and not
        /// on a line holding nothing else. Example: in a line w, 20, plus, 01 the one plus sits
        /// before a hex byte, so it is marked and false is returned; w, 20, 01, plus passes.
        /// </summary>
        public bool CheckPlus(int UpIndex, int DownIndex)
        {
            string strLexem = "";
            LexemType LexemT = LexemType.NONE;
            int OneLexem_Pos = 0, TwoLexem_Pos = 0, LNumber = 0, span = 0;
            int countPluses = 0, countOneLexemTableSize = 0, indexMostProb = 0, indexLex = 0;
            LexemType errorLexem = LexemType.NONE;

            if (UpIndex < 0 && DownIndex < 0)
                return true;
            if (CLexemT.GetLexemTableSize() == 0)
                return true;

            // indexLex and span run across the whole table. So span - 1 is the index of line h's
            // last lexeme only while each line occupies one run of entries, in line order,
            // starting at UpIndex.
            for (int h = UpIndex; h <= DownIndex; h++)
            {
                countOneLexemTableSize = CLexemT.GetOneLexemTableSize(h);

                span = span + countOneLexemTableSize;

                countPluses = 0;
                do
                {
                    // Counts the pluses of line h and remembers the index of the first one; the
                    // walk stops at the end of the table or at the first entry of another line.
                    if (indexLex > CLexemT.GetLexemTableSize() - 1)
                        break;

                    CLexemT.GetCommand(indexLex, ref strLexem, ref LexemT, ref OneLexem_Pos,
                                    ref TwoLexem_Pos, ref LNumber, ref errorLexem);

                    // we should be on the same line
                    if (LNumber != h)
                        break;

                    CLexemT.GetCommand(indexLex, ref strLexem, ref LexemT, ref OneLexem_Pos,
                                        ref TwoLexem_Pos, ref LNumber, ref errorLexem);

                    if (LexemT == LexemType.IIC_PLUS)
                        countPluses++;

                    // we have a plus
                    if (LexemT == LexemType.IIC_PLUS &&
                        countPluses == 1)
                        indexMostProb = indexLex;

                    indexLex++;
                } // next lex on board
                while (true);

                if (countOneLexemTableSize > 0)
                {
                    CLexemT.GetCommand(span - 1, ref strLexem, ref LexemT, ref OneLexem_Pos,
                                        ref TwoLexem_Pos, ref LNumber, ref errorLexem);

                    // A line holding only a plus is marked at that plus.
                    if (countOneLexemTableSize == 1)
                    {
                        // plus is last character
                        if (LexemT == LexemType.IIC_PLUS)
                        {
                            CLexemT.UpdateCommand(span - 1, strLexem, LexemT, OneLexem_Pos,
                                TwoLexem_Pos, LNumber, LexemType.IIC_ERROR);
                            indexError = span - 1;
                            return false;
                        }
                    }
                    else
                    {
                        if (countOneLexemTableSize == 2)
                        {
                            CLexemT.GetCommand(span - 1, ref strLexem, ref LexemT, ref OneLexem_Pos,
                                        ref TwoLexem_Pos, ref LNumber, ref errorLexem);

                            LexemType lt = LexemT;

                            CLexemT.GetCommand(span - 2, ref strLexem, ref LexemT, ref OneLexem_Pos,
                                            ref TwoLexem_Pos, ref LNumber, ref errorLexem);

                            // On a two-entry line of plus then comment, span is lowered so that
                            // span - 1 points at the plus, which is marked.
                            if (LexemT == LexemType.IIC_PLUS && 
                                lt == LexemType.IIC_COMMENT)
                            {
                                span--;
                                CLexemT.GetCommand(span - 1, ref strLexem, ref LexemT, ref OneLexem_Pos,
                                                ref TwoLexem_Pos, ref LNumber, ref errorLexem);
                                CLexemT.UpdateCommand(span - 1, strLexem, LexemT, OneLexem_Pos,
                                    TwoLexem_Pos, LNumber, LexemType.IIC_ERROR);
                                indexError = span - 1;
                                return false;
                            }
                        }

                        // With two or more pluses on a line, the first one is marked.
                        if (countPluses >= 2) 
                        {
                                CLexemT.GetCommand(indexMostProb, ref strLexem, ref LexemT, ref OneLexem_Pos,
                                    ref TwoLexem_Pos, ref LNumber, ref errorLexem);
                                CLexemT.UpdateCommand(indexMostProb, strLexem, LexemT, OneLexem_Pos,
                                    TwoLexem_Pos, LNumber, LexemType.IIC_ERROR);
                                indexError = indexMostProb;
                                return false;
                        }
                        else
                            if (countPluses == 1)
                            {
                                // plus is last or plus with pluscomment is last
                                CLexemT.GetCommand(span - 1, ref strLexem, ref LexemT, ref OneLexem_Pos,
                                                    ref TwoLexem_Pos, ref LNumber, ref errorLexem);

                                LexemType lt = LexemT;

                                CLexemT.GetCommand(span - 2, ref strLexem, ref LexemT, ref OneLexem_Pos,
                                                    ref TwoLexem_Pos, ref LNumber, ref errorLexem);

                                // With one plus, the line fails when its last entry is neither a
                                // comment nor a plus, or when it ends in a comment not directly
                                // preceded by a plus; in both cases the plus is the marked entry.
                                if ((countPluses == 1 &&
                                    (lt != LexemType.IIC_COMMENT && lt != LexemType.IIC_PLUS))
                                    ||
                                    (countPluses == 1 && lt == LexemType.IIC_COMMENT
                                        && LexemT != LexemType.IIC_PLUS))
                                {
                                        CLexemT.GetCommand(indexMostProb, ref strLexem, ref LexemT, ref OneLexem_Pos,
                                            ref TwoLexem_Pos, ref LNumber, ref errorLexem);
                                        CLexemT.UpdateCommand(indexMostProb, strLexem, LexemT, OneLexem_Pos,
                                            TwoLexem_Pos, LNumber, LexemType.IIC_ERROR);
                                        indexError = indexMostProb;
                                        return false;
                                }
                            }
                    }
                } // if more than 0 lexemes on the board
            } // next line here

            return true;
        }

        // Updates original table
        private void UpdateTotalTable(int UpIndex, int DownIndex)
        {
            // Copies each Syntax_Status in List back into the table through UpdateCommand, keeping
            // the other fields as read. List must have at least as many entries as the table;
            // after AnalizeCommand they are the same list object.
            string strLexem = "";
            LexemType LexemT = LexemType.NONE;
            int OneLexem_Pos = 0, TwoLexem_Pos = 0, LNumber = 0;
            LexemType errorLexem = LexemType.NONE;

            for (int h = 0; h < CLexemT.GetLexemTableSize(); h++)
            {
                CLexemT.GetCommand(h, ref strLexem, ref LexemT, ref OneLexem_Pos,
                                    ref TwoLexem_Pos, ref LNumber, ref errorLexem);
                errorLexem = List[h].Syntax_Status;
                CLexemT.UpdateCommand(h, strLexem, LexemT, OneLexem_Pos,
                                    TwoLexem_Pos, LNumber, errorLexem);
            }
        }
        #endregion

        #region Top Level Methods

        /// <summary>
        /// Runs the whole check and returns true when no error was found. On failure, GetIndexError
        /// gives the stopping index and the marked entries carry IIC_ERROR. An empty table passes
        /// at once.
        /// </summary>
        public bool AnalizeCommand()
        {
            int UpIndex = 0;
            int DownIndex = 0;
            int LastIndex = 0;
            bool check = false;

            if (CLexemT.GetLexemTableSize() == 0)
            {
                indexError = -1;
                return true;
            }

            // The first and last line numbers, taken from the first and last entries, bound the
            // plus check.
            CLexemT.GetCurrentLinePos(ref UpIndex, ref DownIndex);

            indexError = -1;

            check = CheckPlus(UpIndex, DownIndex);
            if (!check)
                return false;

            // List now refers to the table's own list object, so marks written by the Check
            // methods land in the table directly.
            List = CLexemT.LexemTable;
            int I = 0;
            int count = 0;
            LastIndex = (List.Count) - 1;

            if (List.Count == 0)
                return true;

            // A table holding a single comment has nothing to check.
            if (List.Count == 1 && List[LastIndex].LexType == LexemType.IIC_COMMENT)
                return true;

            #region List.Count

            //IIC_SYMBOLIDENTIFIER (r, w)
            //IIC_VCC
            //IIC_DELAY
            //IIC_SPEED

            I = 0;
            for (; I < LastIndex + 1; I++)
            {
                check = CheckSymbol(ref I, count);

                // A P whose only follower is the final comment ends the script successfully.
                if (List[I].LexType == LexemType.IIC_P &&
                    I + 1 == List.Count - 1 &&
                    List[I + 1].LexType == LexemType.IIC_COMMENT)
                {
                    UpdateTotalTable(UpIndex, DownIndex);
                    return true;
                }

                // Stopping on the final entry, with a P there and a passing check, is success.
                if (I == LastIndex && check != false && List[LastIndex].LexType == LexemType.IIC_P ||
                    ((I == LastIndex &&
                    List[I].LexType == LexemType.IIC_P &&
                    check != false &&
                    List[LastIndex].LexType == LexemType.IIC_COMMENT)))
                {
                    UpdateTotalTable(UpIndex, DownIndex);
                    return true;
                }

                if (I == LastIndex)
                {
                    if (check == true && List[LastIndex].LexType == LexemType.IIC_SYMBOL)
                    {
                        indexError = I;
                        UpdateTotalTable(UpIndex, DownIndex);
                        return false;
                    }
                }

                // Any failed check stops the run, and I, as left by CheckSymbol, becomes the error
                // index.
                if (check == false)
                {
                    indexError = I;
                    UpdateTotalTable(UpIndex, DownIndex);
                    return false;
                }
            }

            #endregion

            // The loop ran to the end without a failing check or a finishing P on the last entry;
            // the marks are synced and the run succeeds.
            UpdateTotalTable(UpIndex, DownIndex);
            return true;
        }

        #endregion

    }
}
