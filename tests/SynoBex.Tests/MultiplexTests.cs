/*
 * Tests run -get on mux.arxml, or on variants made by replacing text in it, and read the Mux_AUX.m
 * file written beside the given Mux.m. They check signal order, names, start bits and mode tags of
 * a multiplexed I-PDU and the update bits of a second message. They also check the error
 * descriptions for signals outside any segment, for an alternative without a switch code and for
 * an unresolved I-PDU reference. Each test owns a ProgramRunner folder, so equal output names do
 * not collide.
 */
using Xunit;

namespace SynoBex.Tests
{
    public class MultiplexTests
    {
        [Fact]
        public void GetWritesModeSignalsDynamicAndStaticSignalsAndUpdateBits()
        {
            using ProgramRunner runner = new ProgramRunner();

            Assert.Equal((int)ExceptionalExitCodes.Success, runner.Run("-get", ProgramRunner.DataFile("mux.arxml"), runner.PathOf("Mux.m"), "1"));

            string aux = runner.Read("Mux_AUX.m");
            Assert.Contains("EVROLIAData.can.Message(1).Signals(1).Name = 'Temperature';", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(1).StartBit = 8;", aux);
            // The selector signal is tagged 'M'; Torque and Pressure carry 'm1' and 'm2', and
            // Pressure is the alternative whose SELECTOR-FIELD-CODE 2 the last test removes.
            Assert.Contains("EVROLIAData.can.Message(1).Signals(2).Mode = 'M';", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(2).Name = 'MuxPdu_Mode';", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(2).Length = 4;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(2).StartBit = 0;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(3).Mode = 'm1';", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(3).Name = 'Torque';", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(4).Mode = 'm2';", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(4).Name = 'Pressure';", aux);
            // Update bits are written as signals named with the _UB suffix, each with its own
            // start bit; Signals(3) of this message is not checked here.
            Assert.Contains("EVROLIAData.can.Message(2).Signals(1).Name = 'StatusPdu_UB';", aux);
            Assert.Contains("EVROLIAData.can.Message(2).Signals(1).StartBit = 63;", aux);
            Assert.Contains("EVROLIAData.can.Message(2).Signals(2).Name = 'ValidSys_UB';", aux);
            Assert.Contains("EVROLIAData.can.Message(2).Signals(2).StartBit = 7;", aux);
            Assert.Contains("EVROLIAData.can.Message(2).Signals(4).Name = 'StatusSysGroup_UB';", aux);
            Assert.Contains("EVROLIAData.can.Message(2).Signals(4).StartBit = 15;", aux);
        }

        [Fact]
        public void AlternativesOfDifferentLengthsAreLaidIntoTheirSegment()
        {
            using ProgramRunner runner = new ProgramRunner();
            // ModeAPdu shrinks to 1 byte and ModeBPdu to 2, and start positions move to 0. The
            // last pair uses the surrounding XML so that only the position 8 directly before
            // ModeAPdu changes, since Replace rewrites every match.
            string file = runner.Variant("mux.arxml",
                ("<SHORT-NAME>ModeAPdu</SHORT-NAME><LENGTH>8</LENGTH>", "<SHORT-NAME>ModeAPdu</SHORT-NAME><LENGTH>1</LENGTH>"),
                ("<SHORT-NAME>ModeBPdu</SHORT-NAME><LENGTH>8</LENGTH>", "<SHORT-NAME>ModeBPdu</SHORT-NAME><LENGTH>2</LENGTH>"),
                ("<START-POSITION>16</START-POSITION>", "<START-POSITION>0</START-POSITION>"),
                ("<START-POSITION>8</START-POSITION></I-SIGNAL-TO-I-PDU-MAPPING></I-SIGNAL-TO-PDU-MAPPINGS>\n        </I-SIGNAL-I-PDU>\n        <I-SIGNAL-I-PDU>\n          <SHORT-NAME>ModeAPdu", "<START-POSITION>0</START-POSITION></I-SIGNAL-TO-I-PDU-MAPPING></I-SIGNAL-TO-PDU-MAPPINGS>\n        </I-SIGNAL-I-PDU>\n        <I-SIGNAL-I-PDU>\n          <SHORT-NAME>ModeAPdu"));

            runner.Run("-get", file, runner.PathOf("Mux.m"), "1");

            string aux = runner.Read("Mux_AUX.m");
            Assert.Contains("EVROLIAData.can.Message(1).Signals(1).StartBit = 8;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(3).Name = 'Torque';", aux);
            // Both alternatives start at position 0 of their own PDU but come out at bit 16, while
            // the static Temperature keeps bit 8.
            Assert.Contains("EVROLIAData.can.Message(1).Signals(3).StartBit = 16;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(4).StartBit = 16;", aux);
        }

        [Fact]
        public void SignalsAndUpdateBitsOutsideTheSegmentsAreReportedAndTheFollowingSignalsKept()
        {
            using ProgramRunner runner = new ProgramRunner();
            // Besides the same shrinking, this variant adds a Counter mapping at position 0 ahead
            // of ModeAPdu. It places a Valid signal at position 20 before TorqueMap and gives
            // Torque an update bit at position 20.
            string file = runner.Variant("mux.arxml",
                ("<SHORT-NAME>ModeAPdu</SHORT-NAME><LENGTH>8</LENGTH>", "<SHORT-NAME>ModeAPdu</SHORT-NAME><LENGTH>1</LENGTH>"),
                ("<SHORT-NAME>ModeBPdu</SHORT-NAME><LENGTH>8</LENGTH>", "<SHORT-NAME>ModeBPdu</SHORT-NAME><LENGTH>2</LENGTH>"),
                ("<START-POSITION>16</START-POSITION>", "<START-POSITION>0</START-POSITION>"),
                ("</START-POSITION></I-SIGNAL-TO-I-PDU-MAPPING></I-SIGNAL-TO-PDU-MAPPINGS>\n        </I-SIGNAL-I-PDU>\n        <I-SIGNAL-I-PDU>\n          <SHORT-NAME>ModeAPdu", "</START-POSITION></I-SIGNAL-TO-I-PDU-MAPPING><I-SIGNAL-TO-I-PDU-MAPPING><SHORT-NAME>CounterMap</SHORT-NAME><I-SIGNAL-REF DEST=\"I-SIGNAL\">/Net/Counter</I-SIGNAL-REF><PACKING-BYTE-ORDER>MOST-SIGNIFICANT-BYTE-LAST</PACKING-BYTE-ORDER><START-POSITION>0</START-POSITION></I-SIGNAL-TO-I-PDU-MAPPING></I-SIGNAL-TO-PDU-MAPPINGS>\n        </I-SIGNAL-I-PDU>\n        <I-SIGNAL-I-PDU>\n          <SHORT-NAME>ModeAPdu"),
                ("<I-SIGNAL-TO-PDU-MAPPINGS><I-SIGNAL-TO-I-PDU-MAPPING><SHORT-NAME>TorqueMap</SHORT-NAME>", "<I-SIGNAL-TO-PDU-MAPPINGS><I-SIGNAL-TO-I-PDU-MAPPING><SHORT-NAME>ValidMap</SHORT-NAME><I-SIGNAL-REF DEST=\"I-SIGNAL\">/Net/Valid</I-SIGNAL-REF><PACKING-BYTE-ORDER>MOST-SIGNIFICANT-BYTE-LAST</PACKING-BYTE-ORDER><START-POSITION>20</START-POSITION></I-SIGNAL-TO-I-PDU-MAPPING><I-SIGNAL-TO-I-PDU-MAPPING><SHORT-NAME>TorqueMap</SHORT-NAME>"),
                ("/Net/Torque</I-SIGNAL-REF><PACKING-BYTE-ORDER>MOST-SIGNIFICANT-BYTE-LAST</PACKING-BYTE-ORDER><START-POSITION>0</START-POSITION>", "/Net/Torque</I-SIGNAL-REF><PACKING-BYTE-ORDER>MOST-SIGNIFICANT-BYTE-LAST</PACKING-BYTE-ORDER><START-POSITION>0</START-POSITION><UPDATE-INDICATION-BIT-POSITION>20</UPDATE-INDICATION-BIT-POSITION>"));

            runner.Run("-get", file, runner.PathOf("Mux.m"), "1");

            string aux = runner.Read("Mux_AUX.m");
            // Errors are numbered in the order they are found. The signals that can be placed
            // still appear, renumbered without gaps, so Counter becomes Signals(1).
            Assert.Contains("Message(1).Error(1).Desc = 'Position of signal ''Temperature'' cannot be determined (Data Segment not found) in I-Pdu ''MuxFrame''.';", aux);
            Assert.Contains("Message(1).Error(2).Desc = 'Position of signal ''Valid'' cannot be determined (Data Segment not found) in I-Pdu ''MuxFrame''.';", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(1).Name = 'Counter';", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(3).Name = 'Torque';", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(4).Name = 'Pressure';", aux);
            // The update bit of Torque lies outside the segment too: it has no start bit and is left out.
            Assert.Contains("Message(1).Error(3).Desc = 'Missing Start Bit.';", aux);
            Assert.DoesNotContain("TorqueSys_UB", aux);
        }

        [Fact]
        public void AlternativeWithoutSwitchCodeIsReported()
        {
            using ProgramRunner runner = new ProgramRunner();
            // Replacing the selector code with an empty string drops the whole element from the
            // variant file.
            string file = runner.Variant("mux.arxml", ("<SELECTOR-FIELD-CODE>2</SELECTOR-FIELD-CODE>", string.Empty));

            runner.Run("-get", file, runner.PathOf("Mux.m"), "1");

            string aux = runner.Read("Mux_AUX.m");
            Assert.Contains("Desc = 'One ore more SwitchCodes of Multiplexed I-PDU ''MuxPdu'' are missing,';", aux);
            // Only the text before ErrorData is searched, so an error description cannot satisfy
            // the check. If ErrorData were absent, IndexOf would return -1 and Substring would
            // throw.
            Assert.DoesNotContain("'Pressure'", aux.Substring(0, aux.IndexOf("ErrorData")));

            // Both alternative references point to names the file does not define; only the first
            // skipped reference is checked below.
            string unresolved = runner.Variant("mux.arxml",
                (">/Net/ModeAPdu</I-PDU-REF><INITIAL", ">/Net/MissingA</I-PDU-REF><INITIAL"),
                (">/Net/ModeBPdu</I-PDU-REF><INITIAL", ">/Net/MissingB</I-PDU-REF><INITIAL"));

            // An unresolved reference is only reported in the AUX file: the run still exits with
            // Success.
            Assert.Equal((int)ExceptionalExitCodes.Success, runner.Run("-get", unresolved, runner.PathOf("Unresolved.m"), "1"));
            Assert.Contains("Desc = 'The reference /Net/MissingA (I-PDU-REF) could not be resolved and was skipped.';", runner.Read("Unresolved_AUX.m"));
        }
    }
}
