/*
 * Scripts are parsed with GetPreparsedInfo, never run, and the tests check the segments,
 * addresses, NewLine flags and errors that parsing produces. A few tests call CLexemAnalizer
 * directly to check per-line error handling.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace I2C_ScriptEngine.Tests
{
    /// <summary>The rules that turn a script into commands.</summary>
    public class ScriptRuleTests
    {
        static List<CmdInfo> Parse(string script, int result = 0)
        {
            CScriptEngine engine = TestEngine.Create(new RecordingLog(), out _);
            List<CmdInfo> cmds;
            Assert.Equal(result, engine.GetPreparsedInfo(script, out cmds).result);
            return cmds;
        }

        /// <summary>Each command's segments as mode/delay, commands split by '|'.</summary>
        static string Segments(List<CmdInfo> cmds)
        {
            // For example "2/7 8/-1" is one command with two segments.
            return string.Join("|", cmds.Cast<CommandInfoI2C>().Select(c =>
                string.Join(" ", c.dataIn.Select(d => d.mode + "/" + d.delay))));
        }

        /// <summary>
        /// Modes use the I2C_DataTransfer bits: 10 is start+stop, 11 adds read, 2 is a start left
        /// open for a restart, 13 is restart+read+stop, and 12 is restart+stop. A delay splits a
        /// command into a segment with that delay and a following one.
        /// </summary>
        [Theory]
        [InlineData("w 08 00 p", "10/-1")]
        [InlineData("r 08 x x p", "11/-1")]
        [InlineData("w 08 00", "10/-1")]
        [InlineData("w 08 00 r 08 x p", "2/-1|13/-1")]
        [InlineData("w 08 00 s 10 11 p", "2/-1|12/-1")]
        [InlineData("w 08 00 p r 08 x p", "10/-1|11/-1")]
        [InlineData("w 08 00 [delay=7] 11 p", "2/7 8/-1")]
        [InlineData("w 08 00 11 [delay=7] p", "2/7 8/-1")]
        public void ModeBits_StartRestartReadStopAndDelaySegments(string script, string segments)
        {
            Assert.Equal(segments, Segments(Parse(script)));
        }

        [Fact]
        public void RepeatedStart_TakesAddressAndDirectionFromTheAddressByte()
        {
            // 0x11 shifted right gives address 08, and its low bit makes the command a read.
            List<CmdInfo> cmds = Parse("w 08 00 s 11 x p");

            CommandInfoI2C read = (CommandInfoI2C)cmds[1];
            Assert.Equal(0x08, read.Address);
            Assert.Equal("s", read.Mode);
        }

        [Fact]
        public void NewLine_MarksTheLastCommandOfEachLine()
        {
            // Two commands share the first line, so only the second is marked. The blank line adds
            // no command, and the "+" continuation yields one command marked once.
            List<CmdInfo> cmds = Parse("w 08 00 p w 08 01 p\n[delay=1]\n\nw 08 02 +\n 03 p ; end");

            Assert.Equal(new[] { false, true, true, true }, cmds.Select(c => c.NewLine));
        }

        [Theory]
        [InlineData("w 08 00 + ; more\n 11 p", "00 11")]
        [InlineData("w 08 +\n 00 +\n 11 p", "00 11")]
        public void Plus_CarriesTheTransferOntoTheNextLine(string script, string data)
        {
            CommandInfoI2C cmd = (CommandInfoI2C)Assert.Single(Parse(script));

            // Bytes from all segments, in order, should give the carried data.
            Assert.Equal(data, string.Join(" ", cmd.dataIn.SelectMany(d => d.dataIn).Select(b => b.ToString("X2"))));
        }

        [Theory]
        [InlineData("w 08 0g [delay=1]")]
        [InlineData("w 08 0g @a")]
        public void StripCommand_KeepsAnEarlierErrorOfTheLine(string line)
        {
            CLexemAnalizer lexer = new CLexemAnalizer(new CLexemTable());
            lexer.SetCommandLine(line, 0);

            // Parsing only the later lexeme would miss the bad "0g"; a negative result shows the
            // earlier error is kept.
            Assert.True(lexer.StripCommand(new Variables()) < 0);
        }

        [Theory]
        [InlineData("w 08 00 + +\n 11 p")]
        [InlineData("w 08 00\n+ 11 p")]
        [InlineData("w 08 00 + ; dangling")]
        [InlineData("w 08 00 +\n; between\n 11 p")]
        public void Plus_MisplacedIsASyntaxError(string script)
        {
            // Doubled, line-leading, dangling, and comment-separated "+" all fail with -1.
            Parse(script, -1);
        }
    }
}
