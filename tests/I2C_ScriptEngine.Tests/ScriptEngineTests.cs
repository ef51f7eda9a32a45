/*
 * These tests drive CScriptEngine end to end through TestEngine and RecordingLog, using the I2C
 * device at 08. They cover logged transfer text, directives reaching the programmer, parse errors
 * with their positions, repeat counts, Stop, and refusing new work while a run is busy.
 * GetPreparsedInfo parses without running, and RunCommands then runs the list it returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PP_COM_Wrapper;
using Xunit;

namespace I2C_ScriptEngine.Tests
{
    public class ScriptEngineTests
    {
        [Fact]
        public void RunScript_WritesReadsBackAndLogsEachTransfer()
        {
            // Traced: registers 00 and 01 get 11 and 22. "s 11" is a repeated start whose byte
            // 0x11 gives address 08 with the read bit set, and it reads back 11 22. The "+" lines
            // write 33 into register 02. The last read starts at 00 and returns 11 22 33.
            RecordingLog log = TestEngine.Run(
                "; set two registers, then read them back\n" +
                "w 08 00 11 p\n" +
                "w 08 01 22 p ; second register\n" +
                "w 08 00 s 11 x x p\n" +
                "w 08 02 + ; carried on\n" +
                " 33 p\n" +
                "w 08 00 +\n" +
                "r 08 x x x");

            // Each byte is followed by + when acknowledged, and each p ends a logged command.
            Assert.Equal(new[] { "w 08+ 00+ 11+ p ", "w 08+ 01+ 22+ p ", "w 08+ 00+ ", "s 11+ 11+ 22+ p ",
                "w 08+ 02+ 33+ p ", "w 08+ 00+ ", "r 08+ 11+ 22+ 33+ p " }, log.Texts);
            Assert.All(log.Results, Assert.True);
            Assert.Empty(log.Errors);
            Assert.Equal(0, log.DoneCode);
        }

        [Fact]
        public void Directives_DelaySupplyAndSpeedReachTheProgrammer()
        {
            RecordingLog log = new RecordingLog();
            PSoCProgrammerCOM_ObjectClass pp;
            CScriptEngine engine = TestEngine.Create(log, out pp);

            // Directives are logged as commands of their own, in upper case.
            Assert.Equal(0, engine.RunScript("[vcc=3.3V]\n[speed=400K]\n[delay=5]\nw 08 00 [delay=10] 44 p\nw 08 00 r 08 x p", 1, 0).result);
            log.WaitFor(engine);

            Assert.Equal(new[] { "[VCC=3.3V]", "[SPEED=400K]", "[DELAY=5]", "w 08+ 00+ 44+ p ", "w 08+ 00+ ", "r 08+ 44+ p " }, log.Texts);
            int power;
            string error;
            pp.GetPower(out power, out error);
            Assert.Equal(1, power & 1);
            Assert.Equal(enumI2Cspeed.I2CSPEED_400K, pp.Speed);
        }

        [Fact]
        public void Directives_UnsupportedVoltageEndsTheRunWithItsError()
        {
            RecordingLog log = new RecordingLog();
            PSoCProgrammerCOM_ObjectClass pp;
            CScriptEngine engine = TestEngine.Create(log, out pp);

            // 1.8 V is outside the programmer's 0x03 mask, so the run ends there: the first write
            // is logged and the last is never run.
            engine.RunScript("w 08 00 p\n[vcc=1.8V]\nw 08 01 p", 1, 0);
            log.WaitFor(engine);

            Assert.Equal(new[] { "w 08+ 00+ p " }, log.Texts);
            Assert.Equal(new[] { "-1 Power not changed or voltage source not allowed!" }, log.Errors);
            Assert.Equal(-1, log.DoneCode);
            Assert.Equal("Power not changed or voltage source not allowed!", log.DoneText);
            Assert.Equal(-1, engine.GetLastResult());
        }

        [Fact]
        public void Variables_GiveTheCommandItsVarParams()
        {
            CScriptEngine engine = TestEngine.Create(new RecordingLog(), out _);
            engine.SetVariables(new Variables());
            List<CmdInfo> cmds;

            // @b is byte 0 of variable 2, and @1b is byte 1. Positions count the address byte as
            // 0, so @b is at 1 and @1b at 3.
            Assert.Equal(0, engine.GetPreparsedInfo("r 08 @b x @1b p", out cmds).result);

            CommandInfoI2C cmd = Assert.IsType<CommandInfoI2C>(Assert.Single(cmds));
            Assert.Equal(new[] { "2 0 1", "2 1 3" }, cmd.VarParams.Select(v => v.VarIndex + " " + v.ByteIndex + " " + v.VarPos));
            Assert.Equal(new[] { 2 }, cmd.ListOfActiveVars);
            Assert.Equal(-1, engine.GetPreparsedInfo("r 08 @abc p", out cmds).result);
            Assert.Equal(-1, engine.GetPreparsedInfo("r 08 @2b p", out cmds).result);
        }

        /// <summary>
        /// Row and column start at 1; errorIndex is the offset in the whole script. In "w 08 00
        /// p\nr 80 x p", row 2 starts at offset 10, so column 3 is offset 12.
        /// </summary>
        [Theory]
        [InlineData("w 08 00 p\nr 80 x p", 2, 3, 12)]
        [InlineData("w 08 0g p", 1, 6, 5)]
        [InlineData("w 08 00 p\n[dly=5]", 2, 1, 10)]
        [InlineData("w 08 00 +", 1, 9, 8)]
        [InlineData("w 08 00 p\n11 22", 2, 1, 10)]
        [InlineData("w 08 00 + 11 + 22 p", 1, 9, 8)]
        public void SyntaxError_ReportsTheFirstBadLexeme(string script, int row, int column, int errorIndex)
        {
            RecordingLog log = new RecordingLog();
            CScriptEngine engine = TestEngine.Create(log, out _);

            RunResult res = engine.RunScript(script, 1, 0);

            Assert.Equal(-1, res.result);
            Assert.Equal(row, res.RowPos);
            Assert.Equal(column, res.ColPos);
            Assert.Equal(errorIndex, res.errorIndex);
            Assert.False(engine.IsBusy());
        }

        [Theory]
        [InlineData("")]
        [InlineData("; comment only")]
        public void EmptyScript_GivesNoCommands(string script)
        {
            CScriptEngine engine = TestEngine.Create(new RecordingLog(), out _);

            // -2 means there are no commands to run, and no run thread is left.
            Assert.Equal(-2, engine.RunScript(script, 1, 0).result);
            Assert.False(engine.IsBusy());
        }

        [Fact]
        public void Repeat_RunsTheTableCountTimes()
        {
            // Two commands run three times give six log entries.
            RecordingLog log = TestEngine.Run("w 08 00 p\nr 08 x p", 3);

            Assert.Equal(6, log.Texts.Count);
            Assert.Equal(0, log.DoneCode);
        }

        [Fact]
        public void Repeat_ZeroRunsUntilStop()
        {
            RecordingLog log = new RecordingLog();
            CScriptEngine engine = TestEngine.Create(log, out _);

            // A count of 0 keeps repeating the table, here every 5 ms, until Stop. Stop reports
            // code -100 with "Aborted".
            engine.RunScript("w 08 00 p", 0, 5);
            Thread.Sleep(100);
            Assert.True(engine.IsBusy());
            engine.Stop();

            Assert.False(engine.IsBusy());
            Assert.True(log.Texts.Count > 1);
            Assert.Equal(-100, log.DoneCode);
            Assert.Equal("Aborted", log.DoneText);
        }

        [Fact]
        public void Busy_RunScriptAndRunCommandsLeaveTheRunningTable()
        {
            RecordingLog log = new RecordingLog();
            CScriptEngine engine = TestEngine.Create(log, out _);
            List<CmdInfo> other;
            // The second list comes from another engine, so the first engine stays busy with its
            // own table.
            TestEngine.Create(new RecordingLog(), out _).GetPreparsedInfo("w 08 01 p", out other);

            engine.RunScript("w 08 00 p", 0, 5);
            // While busy, RunCommands returns false and RunScript returns -3, and neither replaces
            // the running table.
            Assert.False(engine.RunCommands(other, 1, 0));
            Assert.Equal(-3, engine.RunScript("w 08 02 p", 1, 0).result);
            Thread.Sleep(50);
            Assert.True(engine.IsBusy());
            engine.Stop();

            Assert.All(log.Texts, t => Assert.Equal("w 08+ 00+ p ", t));
        }

        [Fact]
        public void GetPreparsedInfo_ParsesWithoutRunningAndRunCommandsRunsIt()
        {
            RecordingLog log = new RecordingLog();
            CScriptEngine engine = TestEngine.Create(log, out _);
            List<int> lines = new List<int>();
            // Line numbers 0 through 3 are reported for three lines, one more report than there
            // are lines.
            engine.OnLineCompiled += (total, line, cancel) => lines.Add(line);
            List<CmdInfo> cmds;

            RunResult res = engine.GetPreparsedInfo("[delay=1]\nw 08 00 p\nr 08 x p", out cmds);

            // cmdCount counts the directive as a command.
            Assert.Equal(3, res.cmdCount);
            Assert.Equal(new[] { 0, 1, 2, 3 }, lines);
            Thread.Sleep(50);
            Assert.Empty(log.Texts);
            Assert.True(engine.RunCommands(cmds, 1, 0));
            log.WaitFor(engine);
            // The read starts a new transfer at pointer 00, which still holds 00 on this fresh
            // device.
            Assert.Equal(new[] { "[DELAY=1]", "w 08+ 00+ p ", "r 08+ 00+ p " }, log.Texts);
            Assert.Equal(0, engine.GetLastResult());
        }

        [Fact]
        public void AbsentDevice_IsNotAcknowledged()
        {
            // Address 10 has no device: the address and written bytes get no acknowledge (-), and
            // a read returns FF. The run still ends with 0.
            RecordingLog log = TestEngine.Run("w 10 00 p\nr 10 x p");

            Assert.Equal(new[] { "w 10- 00- p ", "r 10- FF- p " }, log.Texts);
            Assert.Equal(new[] { false, false }, log.Results);
            Assert.Equal(0, log.DoneCode);
        }
    }
}
