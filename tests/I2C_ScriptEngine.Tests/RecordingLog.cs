/*
 * RecordingLog stores each engine callback so the tests can assert on it afterwards. Variables
 * serves a fixed pair of INT variables to the parser. TestEngine builds an engine on a programmer
 * with one device at 08 and, through Run, parses, runs and waits in one call, failing the test if
 * the script does not parse.
 */
using System.Collections.Generic;
using System.Threading;
using I2C_ScriptEngine;
using PP_COM_Wrapper;
using Xunit;

namespace I2C_ScriptEngine.Tests
{
    /// <summary>An ILog that records what the engine reports, as the host program would show it.</summary>
    class RecordingLog : ILog
    {
        /// <summary>
        /// Texts, Results and Stamps each get one entry per AppendCommand, so the same index refers
        /// to the same command in all three.
        /// </summary>
        public readonly List<string> Texts = new List<string>();
        public readonly List<bool> Results = new List<bool>();
        public readonly List<uint> Stamps = new List<uint>();
        public readonly List<string> Errors = new List<string>();
        /// <summary>
        /// A manual-reset event stays set, so WaitFor still returns if ExecutionDone fired before
        /// it was called.
        /// </summary>
        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        public int DoneCode;
        public string DoneText;

        public void ExecutionDone(int hr, string strError)
        {
            DoneCode = hr;
            DoneText = strError;
            Done.Set();
        }

        public void AppendError(int hr, string description)
        {
            Errors.Add(hr + " " + description);
        }

        public void AppendCommand(CmdInfo cmdInfo)
        {
            string text;
            // The bool is false for a transfer that was not acknowledged, as
            // AbsentDevice_IsNotAcknowledged expects.
            Results.Add(cmdInfo.GetCmdResult(out text));
            Texts.Add(text);
            Stamps.Add(cmdInfo.timeStamp);
        }

        /// <summary>Waits for ExecutionDone and for the run thread to end.</summary>
        public void WaitFor(CScriptEngine engine)
        {
            // Fails after 10 s instead of hanging. Polling IsBusy afterwards lets tests rely on
            // engine state, such as GetLastResult, once this returns.
            Assert.True(Done.WaitOne(10000), "ExecutionDone not called");
            while (engine.IsBusy())
                Thread.Sleep(5);
        }
    }

    /// <summary>The host's declared variables: 1 is "a" and 2 is "b", both INT.</summary>
    class Variables : IVariableInfo
    {
        /// <summary>
        /// Writes three slots, so the caller's array needs at least three elements; -1 follows the
        /// two declared indices.
        /// </summary>
        public void GetIndexTable(ref int[] arr)
        {
            arr[0] = 1;
            arr[1] = 2;
            arr[2] = -1;
        }

        public bool GetVarName(int index, out string VariableName)
        {
            // Any index other than 1 is named "b".
            VariableName = index == 1 ? "a" : "b";
            return true;
        }

        public bool GetVarType(int index, out string type)
        {
            type = "INT";
            return true;
        }
    }

    static class TestEngine
    {
        /// <summary>An engine on a programmer that supplies 5.0 and 3.3 V, with a device at 08.</summary>
        public static CScriptEngine Create(RecordingLog log, out PSoCProgrammerCOM_ObjectClass pp)
        {
            // Bits 0x01 and 0x02 only, so a [vcc=1.8V] directive has no source to use.
            pp = new PSoCProgrammerCOM_ObjectClass(0x03, 0x08);
            CScriptEngine engine = new CScriptEngine();
            engine.SetPPCOM(pp);
            engine.SetLog(log);
            return engine;
        }

        public static RecordingLog Run(string script, int count = 1)
        {
            RecordingLog log = new RecordingLog();
            PSoCProgrammerCOM_ObjectClass pp;
            CScriptEngine engine = Create(log, out pp);
            RunResult res = engine.RunScript(script, count, 0);
            Assert.Equal(0, res.result);
            log.WaitFor(engine);
            return log;
        }
    }
}
