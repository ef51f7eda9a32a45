/*
 * Scripts run with the x-axis set to TIME or COUNT, and the tests check the timeStamp of each
 * logged command, directives included.
 */
using Xunit;

namespace I2C_ScriptEngine.Tests
{
    public class TimeStampTests
    {
        static RecordingLog Run(enumAxisXUnits axis, string script)
        {
            RecordingLog log = new RecordingLog();
            CScriptEngine engine = TestEngine.Create(log, out _);
            engine.SetAxisXType(axis);
            Assert.Equal(0, engine.RunScript(script, 1, 0).result);
            log.WaitFor(engine);
            return log;
        }

        [Fact]
        public void TimeAxis_StampsMillisecondsSinceTheRunBegan()
        {
            RecordingLog log = Run(enumAxisXUnits.TIME, "w 08 00 p\n[delay=50]\nw 08 01 p");

            Assert.Equal(0, log.DoneCode);
            Assert.True(log.Stamps[0] < 50);
            // Stamps[1] is the delay directive, so the next write comes at least 50 ms after the
            // first; 5000 leaves room for a slow machine.
            Assert.InRange(log.Stamps[2] - log.Stamps[0], 50u, 5000u);
        }

        [Fact]
        public void CountAxis_StampsCountTheCommands()
        {
            RecordingLog log = Run(enumAxisXUnits.COUNT, "w 08 00 p\n[delay=5]\nw 08 01 p");

            // COUNT stamps are the commands' positions 0, 1 and 2, ignoring the delay.
            Assert.Equal(new uint[] { 0, 1, 2 }, log.Stamps);
        }
    }
}
