/*
 * Keeps the lexemes of a script as an ordered list and gives index-based access to them. Callers
 * append or overwrite entries with SetCommand and UpdateCommand and read them back with
 * GetCommand. They can also query per-line counts, the first and last line numbers, and the first
 * lexeme flagged as an error. The checked accessors turn a bad index into a false return, while
 * the Index and b_Index accessors let the exception through.
 */
using System;
using System.Collections.Generic;

namespace I2C_ScriptEngine
{
    public class CLexemTable
    {
        /// <summary>
        /// Public, so other code such as the syntax analyzer can work on this same list object
        /// directly.
        /// </summary>
        public List<Lexem> LexemTable = new List<Lexem>();

        public void Clear()
        {
            LexemTable.Clear();
        }

        public void RemoveRange(int index, int count)
        {
            LexemTable.RemoveRange(index, count);
        }

        public void InsertRange(int index, List<Lexem> List)
        {
            LexemTable.InsertRange(index, List);
        }

        public void Add()
        {
            LexemTable.Add(new Lexem());
        }

        public void RemoveAt(int indexT)
        {
            LexemTable.RemoveAt(indexT);
        }

        public int GetLexemTableSize()
        {
            return LexemTable.Count;
        }

        public void Insert(int indexT)
        {
            LexemTable.Insert(indexT, new Lexem());
        }

        /// <summary>
        /// Overwrites every field except Index and b_Index; returns false only when indexT is
        /// outside the list.
        /// </summary>
        public bool UpdateCommand(int indexT, string LexName, LexemType LexType, int St_Pos, int End_Pos, int LNumber, LexemType Syntax_Status)
        {
            try
            {
                LexemTable[indexT].LexName = LexName;
                LexemTable[indexT].LexType = LexType;
                LexemTable[indexT].St_Pos = St_Pos;
                LexemTable[indexT].End_Pos = End_Pos;
                LexemTable[indexT].LNumber = LNumber;
                LexemTable[indexT].Syntax_Status = Syntax_Status;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets index, where IIC_BYTE appeared
        /// </summary>
        public void UpdateIndex(int indexT, int index)
        {
            LexemTable[indexT].Index = index;
        }

        /// <summary>
        /// Sets number of bytes, where IIC_BYTE appeared
        /// </summary>
        public void UpdateByteNumber(int indexT, int index)
        {
            LexemTable[indexT].b_Index = index;
        }

        /// <summary>
        /// Appends a blank Lexem first, then fills the entry at indexT, which need not be the new
        /// one. With 3 entries, SetCommand(3, ...) fills the appended fourth entry, while
        /// SetCommand(1, ...) overwrites the second and leaves a blank at the end. Even when indexT
        /// is out of range and false is returned, the blank entry has already been added.
        /// </summary>
        public bool SetCommand(int indexT, string LexName, LexemType LexType, int St_Pos, int End_Pos, int LNumber, LexemType Syntax_Status)
        {
            try
            {
                LexemTable.Add(new Lexem());

                LexemTable[indexT].LexName = LexName;
                LexemTable[indexT].LexType = LexType;
                LexemTable[indexT].St_Pos = St_Pos;
                LexemTable[indexT].End_Pos = End_Pos;
                LexemTable[indexT].LNumber = LNumber;
                LexemTable[indexT].Syntax_Status = Syntax_Status;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the number of commands on a specific line
        /// </summary>
        public int GetOneLexemTableSize(int index)
        {
            // Scans the whole list, so entries of a line are counted even when they are not
            // adjacent; a line with no entries gives 0.
            int count = 0;

            for (int i = 0; i < LexemTable.Count; i++)
                if (LexemTable[i].LNumber == index)
                    count++;

            return count;
        }

        public bool GetCommand(int indexT, ref string LexName, ref LexemType LexType, ref int St_Pos, ref int End_Pos, ref int LNumber, ref LexemType Syntax_Status)
        {
            try
            {
                // The first indexer access throws on a bad index before any assignment, so the ref
                // arguments keep their values when false is returned.
                LexName = LexemTable[indexT].LexName;
                LexType = LexemTable[indexT].LexType;
                St_Pos = LexemTable[indexT].St_Pos;
                End_Pos = LexemTable[indexT].End_Pos;
                LNumber = LexemTable[indexT].LNumber;
                Syntax_Status = LexemTable[indexT].Syntax_Status;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets executor's index on variable
        /// </summary>
        public void GetIndex(int i, ref int index)
        {
            // No range check here: a bad index throws ArgumentOutOfRangeException to the caller,
            // unlike GetCommand.
            index = LexemTable[i].Index;
        }

        /// <summary>
        /// Gets executor's byte number
        /// </summary>
        public void GetByteNumber(int i, ref int byteNumber)
        {
            byteNumber = LexemTable[i].b_Index;
        }

        /// <summary>
        /// Gets the number of a line and the last line in the list of Lexemes
        /// </summary>
        public bool GetCurrentLinePos(ref int UpIndex, ref int DownIndex)
        {
            if (LexemTable.Count == 0)
                return false;

            // Reads only the first and last entries, so the range is right only while the list is
            // ordered by line.
            UpIndex = LexemTable[0].LNumber;
            DownIndex = LexemTable[LexemTable.Count - 1].LNumber;

            return true;
        }

        /// <summary>
        /// Gets the indexes are illegal, if a command contains IIC_ERROR
        /// </summary>
        public bool VerifyCommand(out int lineNumber, out int startPos)
        {
            lineNumber = -1;
            startPos = -1;

            // An empty table also returns false with both outputs at -1, so callers must look at
            // lineNumber to tell that case from a found error.
            if (LexemTable.Count == 0)
                return false;

            for (int i = 0; i < LexemTable.Count; i++)
                if (LexemTable[i].LexType == LexemType.IIC_ERROR ||
                    LexemTable[i].Syntax_Status == LexemType.IIC_ERROR)
                {
                    // Stored line and position are zero-based; the outputs are made one-based for
                    // display.
                    lineNumber = LexemTable[i].LNumber + 1;
                    startPos = LexemTable[i].St_Pos + 1;
                    return false;
                }

            return true;
        }
    }
}
