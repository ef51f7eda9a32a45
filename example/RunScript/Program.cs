// Example host: runs a script file on the programmer stand-in, with a device answering at 08,
// and prints what the engine logs.
using System;
using System.IO;
using System.Threading;
using I2C_ScriptEngine;
using PP_COM_Wrapper;

namespace RunScript
{
    class ConsoleLog : ILog
    {
        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        public int Result;

        public void ExecutionDone(int hr, string strError)
        {
            Console.WriteLine("done: {0} {1}", hr, strError);
            Result = hr;
            Done.Set();
        }

        public void AppendError(int hr, string description)
        {
            Console.WriteLine("error: {0} {1}", hr, description);
        }

        public void AppendCommand(CmdInfo cmdInfo)
        {
            string text;
            cmdInfo.GetCmdResult(out text);
            Console.WriteLine(text);
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: RunScript SCRIPT [COUNT [PERIOD_MS]]");
                return 2;
            }
            int count = args.Length > 1 ? int.Parse(args[1]) : 1;
            int period = args.Length > 2 ? int.Parse(args[2]) : 0;

            ConsoleLog log = new ConsoleLog();
            CScriptEngine engine = new CScriptEngine();
            engine.SetPPCOM(new PSoCProgrammerCOM_ObjectClass(0x0F, 0x08));
            engine.SetLog(log);
            // A negative result means no run was started (-1 for a syntax error, -2 for no
            // commands), so ExecutionDone never comes and waiting on Done here would hang.
            RunResult res = engine.RunScript(File.ReadAllText(args[0]), count, period);
            if (res.result < 0)
            {
                Console.WriteLine("result {0}, row {1}, column {2}", res.result, res.RowPos, res.ColPos);
                return 1;
            }
            // RunScript returns once the run thread starts, so the exit code comes from
            // ExecutionDone. With COUNT 0 the table repeats until Stop, which nothing here calls,
            // so this wait never ends.
            log.Done.WaitOne();
            return log.Result < 0 ? 1 : 0;
        }
    }
}
