/*
 * Parsed I2C tables are run through AuxiliaryTableOptimizer, which merges a write and its
 * repeated-start read into one CommandInfoI2C_MP3 when the port is a MiniProg3. Hand-built
 * CommandInfoSPI and CommandInfoRX8 commands are run on a SimulatedPort. Prepare must come first:
 * it gives the engine its variables and parses a script. RunCommands then runs a command list on
 * that engine and blocks on the RecordingLog until the run has ended, so the asserted texts and
 * codes are final.
 */
using System.Collections.Generic;
using System.Linq;
using PortLibrary;
using ScriptEngine;
using Xunit;

namespace I2C_ScriptEngine.Tests
{
    /// <summary>MiniProg3, SPI and RX8 commands run through the simulated port.</summary>
    public class PortCommandTests
    {
        /// <summary>
        /// Splits on spaces and reads each token as base-16, so "A1 B2" gives { 0xA1, 0xB2 }.
        /// RemoveEmptyEntries turns an empty header or tail string into an empty array.
        /// </summary>
        static byte[] Hex(string text)
        {
            return text.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(h => System.Convert.ToByte(h, 16)).ToArray();
        }

        /// <summary>
        /// The engine must accept the list; the wait then makes sure every AppendCommand has
        /// arrived before the caller checks the log.
        /// </summary>
        static void RunCommands(CScriptEngine engine, RecordingLog log, List<CmdInfo> cmds)
        {
            Assert.True(engine.RunCommands(cmds, 1, 0));
            log.WaitFor(engine);
        }

        /// <summary>An engine that holds a parsed script, as RunCommands needs, and its command list.</summary>
        static CScriptEngine Prepare(string script, RecordingLog log, out List<CmdInfo> cmds)
        {
            // The programmer object is discarded; the SimulatedPort handed to the optimizer or
            // command carries the traffic.
            CScriptEngine engine = TestEngine.Create(log, out _);
            // Variables must be set before parsing, or @a and @b in the script could not resolve.
            engine.SetVariables(new Variables());
            Assert.Equal(0, engine.GetPreparsedInfo(script, out cmds).result);
            return engine;
        }

        /// <summary>
        /// State false leaves the table alone and returns false. A port name that does not start
        /// with "MiniProg3", such as "Bridge 1", returns true and still leaves it, as the Theory
        /// below expects.
        /// </summary>
        static AuxiliaryTableOptimizer Optimizer(string portName, bool state, IPort port)
        {
            AuxiliaryTableOptimizer optimizer = new AuxiliaryTableOptimizer();
            optimizer.DoOptimization(state);
            optimizer.SetPortName(portName);
            optimizer.SetPort(port);
            return optimizer;
        }

        [Fact]
        public void MiniProg3_MergesWriteAndRepeatedStartIntoOneTransfer()
        {
            RecordingLog log = new RecordingLog();
            List<CmdInfo> cmds;
            // Each line parses into two commands, a write with start and a read with restart, so
            // four commands go in.
            CScriptEngine engine = Prepare("w 08 00 11 22 r 08 x p\nw 08 00 r 08 x x p", log, out cmds);

            Assert.True(Optimizer("MiniProg3 [1234]", true, new SimulatedPort(0x08)).OptimizeTable(ref cmds));

            Assert.Equal(2, cmds.Count);
            Assert.All(cmds, c => Assert.IsType<CommandInfoI2C_MP3>(c));
            RunCommands(engine, log, cmds);
            // Traced on the device: line one sets the pointer to 00, writes 11 and 22, and leaves
            // the pointer at 02, so the read returns register 02, still 00. Line two moves the
            // pointer back to 00 and reads 11 22.
            Assert.Equal(new[] { "w 08+ 00+ 11+ 22+ r 08+ 00+ p ", "w 08+ 00+ r 08+ 11+ 22+ p " }, log.Texts);
            Assert.Equal(new[] { true, true }, log.Results);
        }

        [Theory]
        [InlineData("MiniProg3", false, false)]
        [InlineData("Bridge 1", true, true)]
        public void MiniProg3_OffOrBridgeLeavesTheTable(string portName, bool state, bool result)
        {
            List<CmdInfo> cmds;
            Prepare("w 08 00 r 08 x p", new RecordingLog(), out cmds);
            List<CmdInfo> before = cmds;

            // Assert.Same shows the list is not rebuilt, and every command stays a plain
            // CommandInfoI2C.
            Assert.Equal(result, Optimizer(portName, state, new SimulatedPort(0x08)).OptimizeTable(ref cmds));

            Assert.Same(before, cmds);
            Assert.All(cmds, c => Assert.IsType<CommandInfoI2C>(c));
        }

        [Theory]
        [InlineData("w 08 00 r 08 x @a p", "1 0 4", "1")]
        [InlineData("r 08 @a w 08 00 p", "1 0 1", "1")]
        [InlineData("r 08 @a @b r 08 @a p", "2 0 2,1 0 4", "1 2")]
        [InlineData("r 08 @b r 08 x @a p", "2 0 1,1 0 4", "2 1")]
        public void MiniProg3_MergesTheVariablesOfBothHalves(string script, string varParams, string activeVars)
        {
            List<CmdInfo> cmds;
            Prepare(script, new RecordingLog(), out cmds);

            // The return value is not checked; Assert.Single below shows that the two halves
            // became one command.
            Optimizer("MiniProg3", true, new SimulatedPort(0x08)).OptimizeTable(ref cmds);

            CommandInfoI2C_MP3 cmd = (CommandInfoI2C_MP3)Assert.Single(cmds);
            Assert.Equal(varParams, string.Join(",", cmd.VarParams.Select(v => v.VarIndex + " " + v.ByteIndex + " " + v.VarPos)));
            Assert.Equal(activeVars, string.Join(" ", cmd.ListOfActiveVars));
        }

        [Fact]
        public void SPI_LogsWhatTheSlaveReturned()
        {
            RecordingLog log = new RecordingLog();
            CScriptEngine engine = Prepare("w 08 00 p", log, out _);
            CommandInfoSPI spi = new CommandInfoSPI();
            // No I2C devices are needed; the SPI slave starts with FF in its shift register.
            spi.SetPP(new SimulatedPort());
            spi.Mode = "spi";
            spi.dataIn.Add(new dataInSettings { mode = 0x02, delay = -1, dataIn = Hex("A1 B2") });
            spi.dataIn.Add(new dataInSettings { mode = 0x08, delay = -1, dataIn = Hex("C3 D4") });
            spi.dataOut = new byte[3];

            RunCommands(engine, log, new List<CmdInfo> { spi });

            // FF comes first because nothing has been shifted into the slave yet; A1, the first
            // byte sent, is shifted out next.
            Assert.Equal(new[] { "spi FF A1 C3 p " }, log.Texts);
        }

        /// <summary>
        /// dataOut holds only the payload: cmdSize minus the header and tail lengths.
        /// </summary>
        static CommandInfoRX8 RX8(SimulatedPort port, RX8_CMD_TYPE type, string header, string tail, int cmdSize)
        {
            CommandInfoRX8 rx8 = new CommandInfoRX8(new CommandProcessorRX8());
            rx8.SetPP(port);
            rx8.Type = type;
            rx8.Header = Hex(header);
            rx8.Tail = Hex(tail);
            rx8.cmdSize = cmdSize;
            rx8.dataOut = new byte[cmdSize - rx8.Header.Length - rx8.Tail.Length];
            return rx8;
        }

        /// <summary>
        /// The streams begin with junk or a partial header. For "AA AA AA 55 01 02 03 …", the
        /// header "AA AA 55" matches from the second byte, and 01 02 03 follows it. NOT_SYNC takes
        /// the first three bytes as they come.
        /// </summary>
        [Theory]
        [InlineData(RX8_CMD_TYPE.NOT_SYNC, "", "", "01 02 03")]
        [InlineData(RX8_CMD_TYPE.HALF_SYNC, "AA 55", "", "00 11 AA 55 01 02 03")]
        [InlineData(RX8_CMD_TYPE.FULL_SYNC, "AA", "0D", "22 AA 01 02 03 0D")]
        [InlineData(RX8_CMD_TYPE.HALF_SYNC, "AA AA 55", "", "AA AA AA 55 01 02 03 AA AA 55 09 09 09")]
        [InlineData(RX8_CMD_TYPE.FULL_SYNC, "AA AA 55", "0D", "AA AA AA 55 01 02 03 0D AA AA 55 09 09 09 0D")]
        public void RX8_FindsItsFrameAndLogsThePayload(RX8_CMD_TYPE type, string header, string tail, string stream)
        {
            RecordingLog log = new RecordingLog();
            CScriptEngine engine = Prepare("w 08 00 p", log, out _);
            SimulatedPort port = new SimulatedPort();
            port.QueueRX8(Hex(stream));
            // Sizing cmdSize this way always leaves a three-byte payload, which should be 01 02
            // 03.
            CommandInfoRX8 rx8 = RX8(port, type, header, tail, 3 + Hex(header).Length + Hex(tail).Length);

            RunCommands(engine, log, new List<CmdInfo> { rx8 });

            Assert.Equal(new[] { "01 02 03" }, log.Texts);
            Assert.Equal(0, log.DoneCode);
        }

        [Fact]
        public void RX8_OverflowEndsTheRun()
        {
            RecordingLog log = new RecordingLog();
            CScriptEngine engine = Prepare("w 08 00 p", log, out _);
            SimulatedPort port = new SimulatedPort();
            // One chunk of zeros, so the header AA never appears.
            port.QueueRX8(new byte[16385]);

            RunCommands(engine, log, new List<CmdInfo> { RX8(port, RX8_CMD_TYPE.HALF_SYNC, "AA", "", 4) });

            Assert.Empty(log.Texts);
            Assert.Equal(-1, log.DoneCode);
            Assert.Equal("Buffer overloaded! Can not synchronize with a slave!", log.DoneText);
        }

        /// <summary>
        /// Each frame is split over two RX8_ReadData calls. With HALF_SYNC and header "AA 55", the
        /// first chunk ends after AA and the second supplies 55 01 02, so the payload is 01 02
        /// (cmdSize 4 minus 2).
        /// </summary>
        [Theory]
        [InlineData(RX8_CMD_TYPE.HALF_SYNC, "AA 55", "", 4, "00 11 22 AA", "55 01 02", "01 02")]
        [InlineData(RX8_CMD_TYPE.FULL_SYNC, "AA", "0D", 4, "AA 01 02 FF AA", "03 04 0D", "03 04")]
        [InlineData(RX8_CMD_TYPE.FULL_SYNC, "AA", "0D 0A", 5, "33 AA 05 06 0D", "0A", "05 06")]
        [InlineData(RX8_CMD_TYPE.NOT_SYNC, "", "", 3, "07 08", "09 10", "07 08 09")]
        public void RX8_FramesSplitAcrossReads(RX8_CMD_TYPE type, string header, string tail, int cmdSize, string first, string second, string payload)
        {
            SimulatedPort port = new SimulatedPort();
            port.QueueRX8(Hex(first));
            port.QueueRX8(Hex(second));
            CommandInfoRX8 rx8 = RX8(port, type, header, tail, cmdSize);

            // Execute is called directly, with no engine or log, and 0 means the frame was filled.
            Assert.Equal(0, rx8.Execute());

            Assert.Equal(payload, string.Join(" ", rx8.dataOut.Select(b => b.ToString("X2"))));
        }
    }
}
