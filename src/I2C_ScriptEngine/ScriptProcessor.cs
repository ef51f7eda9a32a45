/*
 * Turns script text into a table of device commands and runs that table on a background thread.
 * ParseScript splits the text into lines and hands them to SetCommandToRun. That method fills one
 * lexem table, shared by the lexical and syntax analyzers, and then finds the earliest error. If
 * there is no error, CreateAuxTable walks the lexems and builds I2C, Vcc, speed and delay commands
 * into AuxTable. RunScript or RunCommands then store the repeat count and period, and Start
 * launches RunRepeatProc, which feeds AuxTable to the interpreter pass after pass. SetLog and
 * SetPPCOM need to come before parsing and running, because the log and programmer object are used
 * there.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using PP_COM_Wrapper;
using System.Text.RegularExpressions;

namespace I2C_ScriptEngine
{
    /// <summary>
    /// Keeps a single lexem table and a single command table as instance state, so a parse and a
    /// run share them. RunScript and RunCommands refuse to start while a run thread is alive.
    /// </summary>
    public class CScriptEngine : IScriptEngine         // Interpreting script in PSoC Command Channel
    {
        private CLexemAnalizer CLexemA;
        /// <summary>
        /// Lexem table written by the lexical analyzer, checked by the syntax analyzer, read by
        /// CreateAuxTable and tested for emptiness by Start.
        /// </summary>
        private CLexemTable CLexemT;
        private CSyntaxAnalizer CSyntaxA;
        private CInterpret CInterpretObject;
        private List<Lexem> List = new List<Lexem>();
        private ILog logSystem;
        /// <summary>
        /// Variable descriptions handed to the lexical analyzer for every script line it strips.
        /// </summary>
        private IVariableInfo g_VarStruct;
        /// <summary>
        /// Cleared and refilled by CreateAuxTable, replaced as a whole by RunCommands, and read by
        /// the run thread on every pass.
        /// </summary>
        private List<CmdInfo> AuxTable = new List<CmdInfo>();             // Table of commands that are send to device
        /// <summary>
        /// Null until the first run and again after KillThread. After a run ends by itself it stays
        /// set but is no longer alive, which is what IsBusy checks.
        /// </summary>
        private Thread hThread;
        private PSoCProgrammerCOM_ObjectClass pp;
        /// <summary>
        /// A value of 0 or less means no counting: passes repeat until a failure or Stop.
        /// </summary>
        private int RepeatCountValue;
        /// <summary>
        /// Pause between passes, passed straight to Thread.Sleep, so it is in milliseconds.
        /// </summary>
        private int ScanPeriodCountValue;
        /// <summary>
        /// Result of the last finished run, or the value given to SetLastResult, whichever was
        /// written last.
        /// </summary>
        private int m_hr;
        public event LineCompiledHandler OnLineCompiled;
        private List<string> lines = new List<string>();
        /// <summary>
        /// Passed to the interpreter at the start of each run to choose how time stamps are
        /// expressed.
        /// </summary>
        private enumAxisXUnits AxisXType;
        // Initialisation constructor
        public CScriptEngine()
        {
            // Both analyzers get the same table instance, so the syntax analyzer checks exactly
            // the lexems the lexical analyzer produced.
            CLexemT = new CLexemTable();
            CLexemA = new CLexemAnalizer(CLexemT);
            CSyntaxA = new CSyntaxAnalizer(CLexemT);
            CInterpretObject = new CInterpret();
        } // end of CScriptEngine constructor

        /// <summary>
        /// The interpreter gets the log too. RunRepeatProc and Stop both call ExecutionDone on the
        /// stored log directly, so set it before either can run.
        /// </summary>
        public void SetLog(ILog logSystem)
        {
            CInterpretObject.SetLog(logSystem);
            this.logSystem = logSystem;
        }

        public void SetVariables( IVariableInfo g_VarStruct )
        {
            this.g_VarStruct = g_VarStruct;
        }
       

        /// <summary>
        /// Overwrites the value GetLastResult returns. The run thread also writes this field when a
        /// run finishes.
        /// </summary>
        public void SetLastResult( int hr )
        {
            this.m_hr = hr;
        }
        /// <summary>
        /// HRESULT convention: zero and positive codes are successes, negative codes are failures.
        /// </summary>
        static bool SUCCEEDED(int hr)
        {
            return hr >= 0;
        }

        /// <summary>
        /// Returns result 0 on success, -1 on a syntax error (with row, column and character offset
        /// filled in), or -2 when parsing succeeded but produced no command. Commands are built
        /// only after a clean parse.
        /// </summary>
        private RunResult ParseScript(string script)
        {
            RunResult res;
            res = new RunResult();

            bool fRes;
            String[] str;
            str = script.Split('\n');		//works in .NET 1.1 too
            List<string> lineList = new List<string>();
            for (int i = 0; i < str.Length; i++)
            {
                // '\r' is replaced by a space rather than removed, so line lengths and lexem
                // columns match the original text.
                lineList.Add(str[i].Replace('\r', ' '));
            }
            // RowPos and ColPos come back 1-based, or -1 when no error was located.
            fRes = SetCommandToRun(lineList, out res.RowPos, out res.ColPos);
           
            // if fRes is not TRUE => syntax error
            if (!fRes)
            {
                res.result = -1;
                res.errorIndex = 0;
                // Converts row and column into an offset in the whole script. The lengths come
                // from the unmodified split lines, so a "\r\n" ending counts as two characters.
                // Example: for "W 10\nX" with the error at row 2, column 1, row 1 adds 4+1 and the
                // column adds 0, giving 5, the index of 'X'.
                for (int i = 0; i < res.RowPos - 1; i++)
                {
                    res.errorIndex += str[i].Length + 1;	// 1 for the skipped '\n'
                }
                res.errorIndex += res.ColPos - 1;
                return res;
            }

            res.result = 0;

             // if fRes is TRUE start execution
            CreateAuxTable();

            // check size of parsing table if is 0 print message that no commands is transmited
            if (AuxTable.Count == 0)
            {
                // For example, a script holding only a comment parses cleanly but yields no
                // command.
                res.result = -2;
            }
            // Set in the -2 case as well, where it is 0.
            res.cmdCount = AuxTable.Count;

            return res;
        }

        /// <summary>
        /// Checks busy first, then parses. Any negative parse result returns before the count and
        /// period are stored and before anything starts.
        /// </summary>
        public RunResult RunScript(string script, int count, int period)
        {
            // Parsing would rebuild the table that a running thread reads, so a busy engine
            // starts nothing and answers -3.
            if (IsBusy())
            {
                RunResult busy = new RunResult();
                busy.result = -3;
                return busy;
            }
            RunResult res = ParseScript(script);
            if (res.result == -2)
            {
                return res;
            }

            if (res.result < 0)
            {
                return res;
            }
            SetRepeatCountValue(count);
            SetScanPeriodCountValue(period);

            // Start's return value is ignored. When the lexem table is empty, no thread starts
            // even though res.result is 0.
            Start();
            return res;
        }

        public void SetAxisXType(enumAxisXUnits AxisXType)
        {
            this.AxisXType = AxisXType;
        }

        // Run the commands of the parsing table repeatedly
        private void RunRepeatProc()
        {
            int hResult = 0;
            
            int RepeatCount = this.GetRepeatCountValue();
            // RepeatCount only tells whether counting is on, while RepeatsLeft counts down.
            int RepeatsLeft = this.GetRepeatCountValue();

            int ScanPeriodCount = this.GetScanPeriodCountValue();
            bool fCancelLoop = false;
            string message = "";

            // Time mode and start stamp are set once per run, before the first pass, so all passes
            // share one time origin.
            CInterpretObject.SetTimeMode(AxisXType);
            CInterpretObject.InitStartTimeStamp();
            while (!fCancelLoop)
            {
                // message keeps only the text from the last pass, which is what reaches the log.
                hResult = CInterpretObject.InterpretCommand(AuxTable, out message);
                if (!SUCCEEDED(hResult))
                {
                    // A failed pass ends the run at once, without the pause.
                    break;
                }
                if (RepeatsLeft != 1)
                {
                    System.Threading.Thread.Sleep(ScanPeriodCount);
                }

                // decrement counter of repeat count
                if (RepeatCount > 0)
                {
                    RepeatsLeft--;
                    if (RepeatsLeft <= 0)
                    {
                        fCancelLoop = true;
                    }
                }
            }
            // The final code goes both to the log and to m_hr, where GetLastResult reads it.
            logSystem.ExecutionDone(hResult, message);
            m_hr = hResult;
            // Aborting its own thread ends the thread here. hThread stays set but stops being
            // alive, so IsBusy turns false.
            hThread.Abort();
        } //end of RunRepeatProc

        //====================================================================
        //++ procedure "KillThread"
        // if there is "hThread"- thread, should kill it
        private void KillThread()
        {
            if (hThread == null)
            {
                return;
            }

            hThread.Abort();
            hThread.Join(ThreadMonitor.AbortTimeout);

            Thread.Sleep(100);    //0.1 sec
            hThread = null;
        } //end of procedure "KillThread"

        //====================================================================
        //++ procedure "StartThread"
        // start thread- "hThread"
        private void StartInterpretThread()
        {
            // Replaces hThread without checking it. RunScript and RunCommands check IsBusy before
            // calling Start; Start itself does not.
            hThread = new Thread(RunRepeatProc);
            hThread.Start();
        } //end of procedure "StartThread"

        // notify that line is compiled in first phase (analisation)
        private void NotifyLineCompiled(int linesCount, int lineNumber, bool fCancel)
        {
            if (OnLineCompiled != null)
            {
                OnLineCompiled(linesCount, lineNumber, fCancel);
            }
        }

        // this function set commands for transmition to device
        private void SetCmdToRun(List<string> lines)
        {
            int i = 0,
                _LexTableSize,         // Lex table size
                numOfCommands,
                j = 0;
            bool fIsPlusOperator = false,
                fCancel = false;
            // Parameters of current lexem
            string _LexName = "";
            LexemType _LexType = LexemType.NONE;
            int _St_Post = 0, _End_Post = 0, _LNumber = 0;
            LexemType _Syntax_Status = LexemType.NONE;
            LexemType _prevLexemType = LexemType.NONE;

            numOfCommands = lines.Count;

            // Clear LexemTable before check and parsing
            CLexemT.Clear();

            // Notify about processing 0 command
            NotifyLineCompiled(numOfCommands, 0, fCancel);

            for (int k = 0; k < numOfCommands; k++)
            {
                _LexTableSize = CLexemT.GetLexemTableSize();

                //-----------------------------------------------------------------------------
                // lexems analyzing
                i = k;
                string cmdLine = lines[i];
                CLexemA.SetCommandLine(cmdLine, i);
                CLexemA.StripCommand(g_VarStruct);

                // inspection in case when done internal command only
                if (!(numOfCommands == 1 && CLexemT.LexemTable.Count == 1))
                {
                    // inspection for support following wiring
                    // after one command on therees the symbol #
                    if (((CLexemT.GetLexemTableSize() - _LexTableSize) == 1) &&
                        (CLexemT.LexemTable[CLexemT.LexemTable.Count - 1].LexType == LexemType.IIC_COMMENT))
                    {
                        // for support following wiring, we eliminate lexem #, that been added after command as last lexem
                        CLexemT.RemoveAt(CLexemT.GetLexemTableSize() - 1);
                    }

                    // Set by an earlier line that added no lexems and did not follow a '+'. j is
                    // the index where this line's first lexem landed.
                    if (fIsPlusOperator)
                    {
                        if (j < CLexemT.GetLexemTableSize())
                        {
                            //"j" variable keeps index of FIRST lexem of current command,"i" is curr.command index in memory
                            // declaring of temporary variables
                            string LexName = "";
                            LexemType LexType = LexemType.NONE;
                            int St_Post = 0, End_Post = 0, LNumber = 0;
                            LexemType Syntax_Status = LexemType.NONE;

                            //start get data from next current command in Lexem Table
                            CLexemT.GetCommand(j, ref LexName, ref LexType, ref St_Post, ref End_Post, ref LNumber, ref Syntax_Status);
                            // Symbol, Vcc, speed and delay lexems can begin a command, so lexing
                            // goes on. Any other first lexem ends lexing here with a syntax check
                            // of the table as it stands.
                            switch (LexType)
                            {
                                case LexemType.IIC_SYMBOL:
                                case LexemType.IIC_VCC:
                                case LexemType.IIC_SPEED:
                                case LexemType.IIC_DELAY:
                                    break;
                                default:
                                    CSyntaxA.AnalizeCommand();
                                    return;
                            }//------------------------------------------------end of switch ---------------------
                        }
                        // Cleared even when this line added nothing. In that case the size test
                        // below sets it again.
                        fIsPlusOperator = false;
                    }


                    //parsing command already anylized on temporary lexem table that is in memory
                    if (CLexemT.GetLexemTableSize() == _LexTableSize &&
                       CLexemT.GetLexemTableSize() != 0)
                    {
                        j = CLexemT.GetLexemTableSize();
                        // get latest lexem of Lexem Table
                        CLexemT.GetCommand(j - 1, ref _LexName, ref _LexType, ref _St_Post, ref _End_Post, ref _LNumber, ref _Syntax_Status);

                        // With a single lexem in the table there is no earlier lexem, and
                        // _prevLexemType keeps whatever it held before.
                        if (((j - 2) >= 0))
                        {
                            // backup previous lexem type
                            CLexemT.GetCommand(j - 2, ref _LexName, ref _prevLexemType, ref _St_Post, ref _End_Post, ref _LNumber, ref _Syntax_Status);
                        }

                        // if last lexem of memory Lexem Table is symbol "+"=> continue read and add following command
                        if ((_LexType == LexemType.IIC_PLUS) || 
                             ( _LexType == LexemType.IIC_COMMENT &&  _prevLexemType == LexemType.IIC_PLUS)
                            )
                        {
                            CSyntaxA.AnalizeCommand();
                            return;
                        }
                        else
                        {
                            // Marks that the next line which adds lexems must start a command for
                            // lexing to go on.
                            fIsPlusOperator = true;
                        }
                    }
                }

                // Notify about processing of command with index of i
                NotifyLineCompiled(numOfCommands, i + 1, fCancel);

            } // end for k
            // Normal end: every line has been lexed, and the syntax check runs over the full
            // table.
            CSyntaxA.AnalizeCommand();
            return;

        } // end of procedure "SetCmdToRun"

        /////////////////////////////////////////////////
        private int ParseDelay(int index)
        {
            string name = CLexemT.LexemTable[index].LexName;
            string delay = "";
            int posBegin = 0;
            int posEnd = 0;
            for (int i = 0; i < name.Length; i++)
            {
                if (name[i] == '=')
                {
                    posBegin = i + 1;
                }
                if (name[i] == ']')
                {
                    posEnd = i;
                }
            }
            delay = name.Substring(posBegin, posEnd - posBegin);

            int delayInt = 0;
            try
            {
                delayInt = Convert.ToInt32(delay, 10);
            }
            catch (Exception)
            {
                delayInt = int.MaxValue;
            }
            return delayInt;
        }

        /// <summary>
        /// Tells GenerateCmdIIC whether the delay just before index closes the I2C command, so that
        /// no new data segment is needed. That holds past the end of the table, or before a symbol,
        /// a P or a comment. It also holds before a '+' followed, directly or after a comment, by a
        /// symbol or P. After a '+' it reads one or two lexems further on.
        /// </summary>
        private bool IsDelayInTheEnd(int index)
        {
            if (index > CLexemT.LexemTable.Count - 1)
            {
                return true;
            }
            if (CLexemT.LexemTable[index].LexType == LexemType.IIC_SYMBOL)
            {
                return true;
            }
            if (CLexemT.LexemTable[index].LexType == LexemType.IIC_P)
            {
                return true;
            }
            if (CLexemT.LexemTable[index].LexType == LexemType.IIC_COMMENT)
            {
                return true;
            }

            if (CLexemT.LexemTable[index].LexType == LexemType.IIC_PLUS)
            {
                if (CLexemT.LexemTable[index + 1].LexType == LexemType.IIC_COMMENT)
                {
                    if (CLexemT.LexemTable[index + 2].LexType == LexemType.IIC_SYMBOL)
                    {
                        return true;
                    }
                    if (CLexemT.LexemTable[index + 2].LexType == LexemType.IIC_P)
                    {
                        return true;
                    }
                }

                if (CLexemT.LexemTable[index + 1].LexType != LexemType.IIC_COMMENT)
                {
                    if (CLexemT.LexemTable[index + 1].LexType == LexemType.IIC_SYMBOL)
                    {
                        return true;
                    }

                    if (CLexemT.LexemTable[index + 1].LexType == LexemType.IIC_P)
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }
    

        /// <summary>
        /// Records each variable index once per command. Example: with [3,5], adding 5 leaves it
        /// unchanged, and adding 7 gives [3,5,7].
        /// </summary>
        private void AddActiveIndexVars(CommandInfoI2C cmdInfo, int indexT)
        {
            bool IsVarInList = false;
            for (int i = 0; i < cmdInfo.ListOfActiveVars.Count; i++)
            {
                if (cmdInfo.ListOfActiveVars[i] == indexT)
                {
                    IsVarInList = true;
                    break;
                }
            }
            if (!IsVarInList)
            {
                cmdInfo.ListOfActiveVars.Add(0);
                cmdInfo.ListOfActiveVars[cmdInfo.ListOfActiveVars.Count - 1] = indexT;
            }
        }

        /// <summary>
        /// Parses the address text as a hex byte and returns its lowest bit: "A1" gives 1 (read)
        /// and "A0" gives 0 (write). Byte.Parse throws on text that is not hex or is above FF, and
        /// nothing here catches it.
        /// </summary>
        private int CheckAddressBit(string address)
        {
            byte add_rw = 0;
            byte temp = 0x01;

            byte add = Byte.Parse(address, System.Globalization.NumberStyles.AllowHexSpecifier) ;
            
            byte tt = (byte)(add | temp);
            if (tt == add)
            {
                add_rw = 1; //read
            }
            else
            {
                add_rw = 0; //write
            }
            return add_rw;
        }

        /// <summary>
        /// Total data bytes over all segments plus one for the address. Example: segments of 2 and
        /// 3 bytes give 6.
        /// </summary>
        private int GetDataOutSize(CommandInfoI2C cmdInfo)
        {
            int res = 0;
            for (int i = 0; i < cmdInfo.dataIn.Count; i++)
            {
                res += cmdInfo.dataIn[i].dataIn.Length;
            }
            return res + 1;     //+1 for address
        }

        /// <summary>
        /// Earliest error index in the lexem table from the two analyzers, where -1 means no error.
        /// Examples: lexer 7 and syntax -1 give 7; lexer 7 and syntax 4 give 4; both -1 give -1.
        /// </summary>
        private int GetIndexTable()
        {
            int res = -1;
            int res1 = (this.CLexemA.GetIndexError());
            int res2 = (this.CSyntaxA.GetIndexError());

            if (res2 == -1 && res1 == -1)
            {
                res = -1;
            }
            else if (res2 == -1 && res1 != -1)
            {
                res = res1;
            }
            else if (res1 == -1 && res2 != -1)
            {
                res = res2;
            }
            else if (res1 != -1 && res2 != -1)
            {
                res = Math.Min(res1, res2);
            }

            return res;
        }

        /// <summary>
        /// Bit 0 of a segment mode is the read flag set by GetMode.
        /// </summary>
        bool CheckReadByte(int mode)
        {
            if ((mode & 1) != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Bit 0 is 1 for "R", 0 for "W", and for "S" the low bit of the address; any other name
        /// leaves it 0. P and END add 8 when a delay was already set in the command, otherwise 12
        /// with restart or 10 without. DELAY and SYMBOL add 4 or 2 without a prior delay and
        /// nothing after one. Other types give -1. Example: "R" with P, no delay and restart gives
        /// 12|1 = 13.
        /// </summary>
        private int GetMode(LexemType LexType, string LexName, string address, int index, bool CheckDelay, bool restart)
        {
            int mode = 0;
            if (LexName.ToUpper() == "W")
            { //W
                mode = 0;
            }
            if (LexName.ToUpper() == "R")
            { //R
                mode = 1;
            }
            if (LexName.ToUpper() == "S")
            {   // second start

                int mask = CheckAddressBit(address);
                if (mask == 1)
                {
                    mode = 1;
                }
                if (mask == 0)
                {
                    mode = 0;
                }
            }
            if (LexType == LexemType.IIC_END)
            {
                if (CheckDelay)
                {
                    return 8 | mode;
                }
                else if (restart)
                {
                    return 12 | mode;
                }
                else if (!restart)
                {
                    return 10 | mode;
                }

            }
            if (LexType == LexemType.IIC_P)
            {
                if (CheckDelay)
                {
                    return 8 | mode;
                }
                else if (!CheckDelay)
                {
                    if (restart)
                    {
                        return 12 | mode;
                    }
                    else if (!restart)
                    {
                        return 10 | mode;
                    }
                }
            }
            if (LexType == LexemType.IIC_DELAY)
            {
                if (!CheckDelay)
                {
                    if (restart)
                    {
                        return 4 | mode;
                    }
                    else if (!restart)
                    {
                        return 2 | mode;
                    }
                }
                if (CheckDelay)
                {
                    return mode;
                }
            }
            if (LexType == LexemType.IIC_SYMBOL)
            {
                if (!CheckDelay)
                {
                    if (restart)
                    {
                        return 4 | mode;
                    }
                    else if (!restart)
                    {
                        return 2 | mode;
                    }
                }
                if (CheckDelay)
                {
                    return mode;
                }
            }
            return -1;
        }
        ////////////////////////////////////////
        public void Version(out Version version)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            version = assembly.GetName().Version;
        }

        /// <summary>
        /// The programmer object goes to the interpreter and is also attached to each command built
        /// later through SetPP. It must therefore be set before parsing, not only before running.
        /// </summary>
        public void SetPPCOM(PSoCProgrammerCOM_ObjectClass pp)
        {
            CInterpretObject.SetPPCOM(pp);
            this.pp = pp;
        }

        /// <summary>
        /// Parses without running and zeroes the count and period. The caller gets the engine's own
        /// list, not a copy, so a later parse clears and refills what the caller holds, unless
        /// RunCommands has swapped the list in the meantime.
        /// </summary>
        public RunResult GetPreparsedInfo(string script, out List<CmdInfo> AuxTable)
        {
            RunResult res = ParseScript(script);
            this.SetRepeatCountValue(0);
            this.SetScanPeriodCountValue(0);
            AuxTable = this.AuxTable;
            return res;
        }

        /// <summary>
        /// Returns false for a null list or while busy. Otherwise the given list becomes AuxTable.
        /// It returns true even when Start launches nothing, which happens when the lexem table is
        /// empty.
        /// </summary>
        public bool RunCommands(List<CmdInfo> cmds, int count, int period)
        {
            if (cmds == null)
            {
                return false;
            }
            if (IsBusy())
            {
                return false;
            }
            AuxTable = cmds;
            SetRepeatCountValue(count);
            SetScanPeriodCountValue(period);
            Start();
            return true;
        }

        /// <summary>
        /// Advances first, then checks bounds, so a caller starting from -1 gets lexem 0. Returns
        /// null past either end.
        /// </summary>
        private Lexem GetNextLexem(ref int i)
        {
            i = i + 1;
            if (i >= CLexemT.GetLexemTableSize() || i < 0)
            {
                return null;
            }
            return CLexemT.LexemTable[i];
        }

        /// <summary>
        /// Same bounds check as GetNextLexem, but i is not moved.
        /// </summary>
        private Lexem GetLexem(ref int i)
        {
            if (i >= CLexemT.GetLexemTableSize() || i < 0)
            {
                return null;
            }
            return CLexemT.LexemTable[i];
        }

        /// <summary>
        /// Looks at the last command built so far. If it is an I2C command whose last segment lacks
        /// the 8 bit, restart is true. Example: a previous mode of 10 gives false, and 4 gives
        /// true. An empty table or a non-I2C last command gives false.
        /// </summary>
        private bool CheckRestart()
        {
            bool restart = false;
            if (AuxTable.Count > 0 && AuxTable[AuxTable.Count - 1].GetCmdType() == enumCmdType.cmdIIC)
            {
                if (((AuxTable[AuxTable.Count - 1] as CommandInfoI2C).dataIn[(AuxTable[AuxTable.Count - 1] as CommandInfoI2C).dataIn.Count - 1].mode & 8) == 8)
                {
                    restart = false;
                }
                else
                {
                    restart = true;
                }
            }

            return restart;
        }

        //Generate command for running
        private void GenerateCmdIIC(ref int i, out CmdInfo cmdInfo)
        {
            cmdInfo = new CommandInfoI2C();
            cmdInfo.SetPP(pp);
            CommandInfoI2C curr_cmdInfo = cmdInfo as CommandInfoI2C;
            Lexem currLexem = null;
            string address = "";
            string mode2 = "";
            int varPos = 0;
            int addressValue = 0;
            int k = 0;
            bool dSet = false;
            // Worked out once, from the previous command, and used for every mode in this command.
            bool restart = CheckRestart();
            bool start = false;
            while (i < CLexemT.GetLexemTableSize())
            {
                currLexem = CLexemT.LexemTable[i];
                if (currLexem.LexType == LexemType.IIC_SYMBOL)
                {
                    

                    if (currLexem.LexName.ToUpper() == "S" ||
                        currLexem.LexName.ToUpper() == "R" ||
                        currLexem.LexName.ToUpper() == "W")
                    {
                        // A second S, R or W closes the current command. Its last segment gets the
                        // mode unless it already carries a delay, and i steps back so the symbol
                        // starts the next command.
                        if (start)
                        {
                            curr_cmdInfo.dataOut = new byte[GetDataOutSize(curr_cmdInfo)];
                            int mode = GetMode(LexemType.IIC_SYMBOL, mode2, address, i, dSet, restart);
                            if (curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count-1].delay == -1)
                            {
                                curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].mode = mode;
                            }
                            i = i - 1;
                            break;
                        }
                        // The lexem after the symbol is the address in hex. For S it is shifted
                        // right by one, so "A1" (161) becomes 80 (0x50). For R and W it is stored
                        // as written.
                        if (CLexemT.LexemTable[i].LexName.ToUpper() == "S")
                        {
                            addressValue = Convert.ToByte(CLexemT.LexemTable[i + 1].LexName, 16) >> 1;
                        }
                        else
                        {
                            addressValue = Convert.ToByte(CLexemT.LexemTable[i + 1].LexName, 16);
                        }
                        address = CLexemT.LexemTable[i + 1].LexName;
                        curr_cmdInfo.Address = addressValue;

                        curr_cmdInfo.Mode = mode2 = currLexem.LexName;
                        // Each command starts with one empty segment. Delay -1 marks a segment
                        // with no delay yet.
                        curr_cmdInfo.dataIn.Add(new dataInSettings());
                        Array.Resize(ref curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].dataIn, 0);
                        curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].delay = -1;
                        k = 0;
                        varPos = 0;
                        start = true;
                    }
                }
                

                // A hex number directly after a symbol is the address and is skipped here. Other
                // hex numbers are appended one by one to the current segment. The i != 0 test
                // keeps index i-1 in range.
                if (i != 0)
                {
                    if (CLexemT.LexemTable[i - 1].LexType != LexemType.IIC_SYMBOL)
                    {
                        if (currLexem.LexType == LexemType.IIC_HEX_NUMBER)
                        {
                            k++;
                            Array.Resize(ref curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].dataIn, k);
                            curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].dataIn[curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].dataIn.Length - 1] = Convert.ToByte(currLexem.LexName, 16);
                        }
                    }
                }
                // VarPos counts X and variable slots from 1, read before varPos is incremented
                // below. A variable after one X gets 2.
                if (currLexem.LexType == LexemType.IIC_VARIABLE)
                {
                    curr_cmdInfo.VarParams.Add(new VarParams());
                    curr_cmdInfo.VarParams[curr_cmdInfo.VarParams.Count - 1].VarIndex = currLexem.Index;
                    curr_cmdInfo.VarParams[curr_cmdInfo.VarParams.Count - 1].ByteIndex = currLexem.b_Index;
                    curr_cmdInfo.VarParams[curr_cmdInfo.VarParams.Count - 1].VarPos = varPos + 1;
                    AddActiveIndexVars(curr_cmdInfo, currLexem.Index);
                    
                }

                // X and variables each add a slot to the segment; the new element starts as zero.
                if ((currLexem.LexType == LexemType.IIC_X) || (currLexem.LexType == LexemType.IIC_VARIABLE))
                {
                    varPos++;
                    k++;
                    Array.Resize(ref curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].dataIn, k);
                }

                //peek next lexem
                if (currLexem.LexType == LexemType.IIC_DELAY)
                {
                    // A delay that starts a new line not joined by a '+' (or a comment after '+')
                    // belongs outside this command. i steps back, so CreateAuxTable turns the
                    // delay into a delay command of its own.
                    if ((currLexem.LNumber != CLexemT.LexemTable[i - 1].LNumber) && (CLexemT.LexemTable[i - 1].LexType != LexemType.IIC_PLUS))
                    {
                        if ((CLexemT.LexemTable[i - 1].LexType != LexemType.IIC_COMMENT) || (CLexemT.LexemTable[i - 2].LexType != LexemType.IIC_PLUS))
                        {
                            i = i - 1;
                            break;
                        }
                    }
                    // Since dSet is still false for the first delay, that segment gets 2 or 4 plus
                    // the read bit. After dSet is set, a closing P or END gets 8 plus the read
                    // bit.
                    int mode = GetMode(LexemType.IIC_DELAY, mode2, address, i, dSet, restart);
                    curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].mode = mode;

                    curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].delay = ParseDelay(i);
                    dSet = true;

                    //add empty delay for next lexems
                    if (!IsDelayInTheEnd(i + 1))
                    {
                        curr_cmdInfo.dataIn.Add(new dataInSettings());
                        Array.Resize(ref curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].dataIn, 0);
                        curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].delay = -1;
                        k = 0;
                    }
                }

                // An explicit P closes the command. If the last segment carries a delay, the stop
                // mode goes on a new empty segment so that the delay keeps its own mode.
                if (currLexem.LexType == LexemType.IIC_P)
                {
                    int mode = GetMode(LexemType.IIC_P, mode2, address, i, dSet, restart);
                    curr_cmdInfo.dataOut = new byte[GetDataOutSize(curr_cmdInfo)];
                    if (curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].delay != -1)
                    {
                        curr_cmdInfo.dataIn.Add(new dataInSettings());
                        Array.Resize(ref curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].dataIn, 0);
                        curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].delay = -1;
                        curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].mode = mode;
                        k = 0;
                    }
                    else
                    {
                        curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].mode = mode;
                    }
                    break;
                }

                // Speed and Vcc lexems end the command and are left for their own generators.
                if (currLexem.LexType == LexemType.IIC_SPEED ||
                    currLexem.LexType == LexemType.IIC_VCC)
                {
                    i = i - 1;
                    break;
                }
                i = i + 1;
            }
            // A command that stopped at a comment, on another line, or at the table's end without
            // a P is closed with P's mode and size. The exception is a command that stopped at a
            // new start symbol joined to this line by a '+', alone or followed by a comment.
            if (currLexem.LexType == LexemType.IIC_COMMENT || 
                currLexem.LNumber != CLexemT.LexemTable[i-1].LNumber ||
                i == CLexemT.LexemTable.Count)
            {
                if (currLexem.LexType != LexemType.IIC_P )
                {
                    if ((currLexem.LexType != LexemType.IIC_SYMBOL) || ((CLexemT.LexemTable[i].LexType != LexemType.IIC_PLUS)
                        && ((CLexemT.LexemTable[i].LexType != LexemType.IIC_COMMENT) || (CLexemT.LexemTable[i-1].LexType != LexemType.IIC_PLUS) )))
                    {
                        int mode = GetMode(LexemType.IIC_P, mode2, address, i, dSet, restart);
                        curr_cmdInfo.dataOut = new byte[GetDataOutSize(curr_cmdInfo)];
                        if (curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].delay != -1)
                        {
                            curr_cmdInfo.dataIn.Add(new dataInSettings());
                            Array.Resize(ref curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].dataIn, 0);
                            curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].delay = -1;
                            curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].mode = mode;
                            k = 0;
                        }
                        else
                        {
                            curr_cmdInfo.dataIn[curr_cmdInfo.dataIn.Count - 1].mode = mode;
                        }
                    }
                }
            }
            cmdInfo = curr_cmdInfo;
        }
                       
        /// <summary>
        /// Takes the leftmost regex match in the lexem text and maps it to a supply setting.
        /// Alternatives are tried in order, so "5.0" matches as "5" and "0.0" as "0"; each maps to
        /// the same setting. No match, or an unknown value, gives 5 V.
        /// </summary>
        private void GenerateCmdVcc(ref int i, out CmdInfo cmdInfo)
        {
            cmdInfo = new CommandInfoVcc();
            cmdInfo.SetPP(pp);
            Regex r = new Regex(VCCRegularExpr, RegexOptions.IgnoreCase);
            string sLexem = "";
            Match m = r.Match(CLexemT.LexemTable[i].LexName);
            if (r.IsMatch(CLexemT.LexemTable[i].LexName))
            {
                sLexem = m.Value;
            }
            else
            {
                sLexem = "5.0";
            }
            switch (sLexem)
            {
                case "0":
                    (cmdInfo as CommandInfoVcc).vcc = enumVcc.VOLT_0V;
                    break;
                case "0.0":
                    (cmdInfo as CommandInfoVcc).vcc = enumVcc.VOLT_0V;
                    break;
                case "5":
                    (cmdInfo as CommandInfoVcc).vcc = enumVcc.VOLT_50V;
                    break;
                case "5.0":
                    (cmdInfo as CommandInfoVcc).vcc = enumVcc.VOLT_50V;
                    break;
                case "3.3":
                    (cmdInfo as CommandInfoVcc).vcc = enumVcc.VOLT_33V;
                    break;
                case "2.5":
                    (cmdInfo as CommandInfoVcc).vcc = enumVcc.VOLT_25V;
                    break;
                case "1.8":
                    (cmdInfo as CommandInfoVcc).vcc = enumVcc.VOLT_18V;
                    break;
                default:
                    (cmdInfo as CommandInfoVcc).vcc = enumVcc.VOLT_50V;
                    break;
            }
        }

        /// <summary>
        /// Same matching as GenerateCmdVcc. "50", "100" and "400" select the clock; no match, or
        /// anything else, gives 100K.
        /// </summary>
        private void GenerateCmdSpeed(ref int i, out CmdInfo cmdInfo)
        {
            cmdInfo = new CommandInfoSpeed();
            cmdInfo.SetPP(pp);
            Regex r = new Regex(SpeedRegularExpr, RegexOptions.IgnoreCase);
            string sLexem = "";
            Match m = r.Match(CLexemT.LexemTable[i].LexName);
            if (r.IsMatch(CLexemT.LexemTable[i].LexName))
            {
                sLexem = m.Value;
            }
            else
            {
                sLexem = "100";
            }
            switch (sLexem)
            {
                case "50":
                    (cmdInfo as CommandInfoSpeed).speed = enumSpeed.CLK_50K;
                    break;
                case "100":
                    (cmdInfo as CommandInfoSpeed).speed = enumSpeed.CLK_100K;
                    break;
                case "400":
                    (cmdInfo as CommandInfoSpeed).speed = enumSpeed.CLK_400K;
                    break;
                default:
                    (cmdInfo as CommandInfoSpeed).speed = enumSpeed.CLK_100K;
                    break;
            }
        }
        string VCCRegularExpr = "(0|0.0|5|5.0|3.3|2.5|1.8)";
        /// <summary>
        /// One to ten digits, with the leftmost run taken. Ten digits can exceed int range:
        /// "9999999999" fails to convert and becomes int.MaxValue.
        /// </summary>
        string DelayRegularExpr = @"[0-9][0-9]?[0-9]?[0-9]?[0-9]?[0-9]?[0-9]?[0-9]?[0-9]?[0-9]?";
        string SpeedRegularExpr = @"(50|400|100)";

        /// <summary>
        /// Reads the first digit run in the lexem text as the delay. Text without digits gives 0.
        /// </summary>
        private void GenerateCmdDelay(ref int i, out CmdInfo cmdInfo)
        {
            cmdInfo = new CommandInfoDelay();
            cmdInfo.SetPP(pp);
            // calculating the delay to delay variable
            Regex r = new Regex(DelayRegularExpr, RegexOptions.IgnoreCase);
            string temp = "";
            string sLexem = CLexemT.LexemTable[i].LexName;
            Match m = r.Match(sLexem);
            if (r.IsMatch(sLexem))
            {
               temp = m.Value;
            }
            else
            {
                temp = "0";
            }
            int delayInt = 0;
            try
            {
                delayInt = Convert.ToInt32(temp, 10);
            }
            catch (Exception)
            {
                delayInt = int.MaxValue;
            }
            (cmdInfo as CommandInfoDelay).delay = delayInt;
        }

        // Set commands for executing
        private void CreateAuxTable()
        {
            // Clear Table of commands that are send to device
            AuxTable.Clear();
            // if count of lexems is 1 and this lexem is comment exit
            if (CLexemT.LexemTable.Count == 1 && CLexemT.LexemTable[0].LexType == LexemType.IIC_COMMENT)
            {
                // A table holding only one comment yields no commands, which ParseScript reports
                // as -2.
                return;
            }
            int i = -1;
            int prevNumber = 0;
            Lexem currLexem = null;
            while ((currLexem = GetNextLexem(ref i)) != null)
            {
                // prevNumber keeps the index where this command started, so its first lexem can be
                // compared with the lexem before it.
                prevNumber = i;
                CmdInfo cmdInfo = null;
                if (currLexem.LexType == LexemType.IIC_SYMBOL)
                {
                    GenerateCmdIIC(ref i, out cmdInfo);
                }
                else if (currLexem.LexType == LexemType.IIC_VCC)
                {
                    GenerateCmdVcc(ref i, out cmdInfo);
                }
                else if (currLexem.LexType == LexemType.IIC_SPEED)
                {
                    GenerateCmdSpeed(ref i, out cmdInfo);
                }
                else if (currLexem.LexType == LexemType.IIC_DELAY)
                {
                    GenerateCmdDelay(ref i, out cmdInfo);
                }
                else
                {
                    cmdInfo = null;
                }
                if (cmdInfo != null)
                {
                    if (prevNumber != 0)
                    {
                        if (currLexem.LNumber != CLexemT.LexemTable[prevNumber - 1].LNumber)
                        {
                            AuxTable[AuxTable.Count - 1].NewLine = true;
                        }
                        else
                        {
                            cmdInfo.NewLine = false;
                        }
                    }
                    else
                    {
                        cmdInfo.NewLine = false;
                    }
                    AuxTable.Add(cmdInfo);
                }
            }
            if (AuxTable.Count > 0)
            {
                // The last command is always marked as ending a line.
                AuxTable[AuxTable.Count - 1].NewLine = true;
            }
        }

        public bool SetCommandToRun (List<string> lines, out int lineNumber, out int startPos)
        {
            int _LexemCount,
                j;
            string _LexName = "";
            LexemType _LexType = LexemType.NONE;
            int _St_Post = 0, _End_Post = 0, _LNumber = 0;
            LexemType _Syntax_Status = LexemType.NONE;
            int indexError = -1;
            lineNumber = -1;
            startPos = -1;
            CLexemT.Clear();

            //Set commands for further processing
            SetCmdToRun(lines);

            //get index of first command with error
            indexError = GetIndexTable();

            if (indexError != -1 && CLexemT.GetLexemTableSize() != 0)    //found error!!!
            {
                lineNumber = CLexemT.LexemTable[indexError].LNumber + 1;
                startPos = CLexemT.LexemTable[indexError].St_Pos + 1;
                //we should find the start of the command with error
                for (j = indexError; j >= 0; j--)
                {
                    CLexemT.GetCommand(j, ref _LexName, ref _LexType, ref _St_Post, ref _End_Post, ref _LNumber, ref _Syntax_Status);
                    if (_LexType == LexemType.IIC_P || _LexType == LexemType.IIC_SYMBOL)
                    {
                        indexError = j;     //Found index!!!
                        break;
                    }
                }      //end for j
                _LexemCount = CLexemT.GetLexemTableSize() - indexError;
                // Lexems of commands before the failing one stay in the table. This matters to
                // Start, which tests only whether the table is empty.
                CLexemT.RemoveRange(indexError, _LexemCount);
            }
            if (indexError == -1)
            {
                return true;     //true - no error
            }
            return false;           //false - there is some error 
        }//========================= END of "SetCommandToRun" =============================


        //++ Function "GetLastResult"
        public int GetLastResult()
        {
            return m_hr;
        }
        //++ Function "SetRepeatCountValue"
        public void SetRepeatCountValue(int value)
        { 
            RepeatCountValue = value;
        }
        //++ Function "SetScanPeriodCountValue"
        public void SetScanPeriodCountValue(int value)
        { 
            ScanPeriodCountValue = value;
        }
        //++=====================================================
        //++ Function "IsBusy"
        public bool IsBusy()
        {
            // A thread that ended by itself leaves hThread set but not alive, so this returns
            // false.
            return (hThread != null && hThread.IsAlive);
        }
        //++ Function "GetRepeatCountValue"
        public int GetRepeatCountValue()
        { 
            return RepeatCountValue;
        }

        //++ Function "GetScanPeriodCountValue"
        public int GetScanPeriodCountValue()
        { 
            return ScanPeriodCountValue;
        }
        private int GetAuxTableCount()
        {
            return AuxTable.Count;
        }
        // Starting execution process
        public int Start()
        {
            if (CLexemT.GetLexemTableSize() == 0)
            {
                return 0;
            } // end of if
            StartInterpretThread();

            return 0;
        }// end of Start function

        // Stopping execution process
        public void Stop()
        {
            // KillThread returns at once if no thread exists, so the abort entry is logged even
            // when nothing was running. m_hr is not changed here.
            KillThread();
            // E_ABORT with "Aborted" is the result reported to the log when the user stops the run.
            logSystem.ExecutionDone(Constants.E_ABORT, "Aborted");
        } // end of Stop function
    }; // end of CScriptEngine class

}	// end of namespace
