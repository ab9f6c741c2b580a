/*
 * Runs -get on can.arxml and edited copies. It checks the CAN data in Bus_AUX.m and the wrapper
 * function in Bus.m: bus, nodes, messages, identifiers, signal scaling and layout, value tables,
 * attributes and error reports. Most edits remove or change one element so that a frame or signal
 * is dropped, renamed or flagged.
 */
using Xunit;

namespace SynoBex.Tests
{
    public class GetTests
    {
        [Fact]
        public void GetWritesNodesMessagesSignalsAttributesAndValueTables()
        {
            using ProgramRunner runner = new ProgramRunner();

            // The last argument selects the cluster, counted from 1. Cluster 1 of this file is
            // Body.
            int exitCode = runner.Run("-get", ProgramRunner.DataFile("can.arxml"), runner.PathOf("Bus.m"), "1");

            Assert.Equal((int)ExceptionalExitCodes.Success, exitCode);
            string aux = runner.Read("Bus_AUX.m");
            Assert.Contains("EVROLIAData.can.BusName = 'Body';", aux);
            Assert.Contains("EVROLIAData.can.BusSpeed = 500000;", aux);
            Assert.Contains("EVROLIAData.can.Node(3).NodeName = 'Brake';", aux);
            Assert.Contains("EVROLIAData.can.Message(1).ID = 291;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).MsgSendNodes = {'Engine'};", aux);
            Assert.Contains("EVROLIAData.can.Message(1).MsgReceiveNodes = {'Gateway'};", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(1).Scale = 0.25;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(1).Offset = -500;", aux);
            // The maximum follows from the 16-bit raw range and the linear scaling: 65535 × 0.25 −
            // 500 = 15883.75.
            Assert.Contains("EVROLIAData.can.Message(1).Signals(1).MaxValue = 15883.75;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(1).Unit = '1/min';", aux);
            Assert.Contains("EVROLIAData.can.SignalData.ValueNamePairs(3).Name = 'Reverse';", aux);
            Assert.Contains("EVROLIAData.can.SignalData.ValueNamePairs(3).Value = 15;", aux);
            Assert.Contains("DefaultValString = 'cyclic';", aux);
            Assert.Contains("Message(3).Error(1).Desc = 'Receiving ECUs of message ''DiagFd'' are missing,';", aux);
            Assert.Contains("Signal(1).Error(2).Desc = 'Initial value for signal ''BrakePressure'' initialized to the signal''s default value 0.';", aux);
            // Every Desc line must hold exactly one single-quoted MATLAB string, with each inner
            // quote doubled and ending in ';', so no message text can close the string early.
            Assert.All(aux.Split(Environment.NewLine).Where(line => line.Contains("Desc = ")), line => Assert.Matches("^[^']*Desc = '([^']|'')*';$", line));
            Assert.Contains("EVROLIAData.can.AttrDefine(4).AttrName = 'GenMsgCycleTime';", aux);
            Assert.Contains("EVROLIAData.can.AttrDefault(4).Name = 'GenMsgCycleTime';", aux);
            string main = runner.Read("Bus.m");
            Assert.StartsWith("function [EVROLIAData, busDataSize] = Bus(OPTS)", main);
            // Bus.m runs Bus_AUX.m by its full path and reports the frame count, here the three
            // frames of cluster Body.
            Assert.Contains("run('" + runner.PathOf("Bus_AUX.m") + "');", main);
            Assert.Contains("busDataSize(1).FrameCount = 3;", main);
            Assert.EndsWith("end" + Environment.NewLine, main);
        }

        [Fact]
        public void IdentifiersCarryTheExtendedCanFdAndBitRateSwitchBits()
        {
            using ProgramRunner runner = new ProgramRunner();

            runner.Run("-get", ProgramRunner.DataFile("can.arxml"), runner.PathOf("Bus.m"), "1");

            string aux = runner.Read("Bus_AUX.m");
            // Extended frames carry 0x80000000 above the identifier: 2147483648 + 74565 =
            // 2147558213. The FD frame DiagFd instead has 0x40000000 and 0x20000000 added to 1792.
            Assert.Contains("EVROLIAData.can.Message(2).ID = " + (0x80000000 + 74565) + ";", aux);
            Assert.Contains("EVROLIAData.can.Message(3).ID = " + (0x40000000 + 0x20000000 + 1792) + ";", aux);
            Assert.Contains("DefaultValString = 'ExtendedCAN';", aux);
            Assert.Contains("DefaultValString = 'StandardCAN_FD';", aux);
        }

        [Fact]
        public void FramesOfTheSameNameOnTheChannelAreNamedByTheirIdentifiers()
        {
            using ProgramRunner runner = new ProgramRunner();
            // The edit moves DiagFd into a new package and renames it EngineData, so two frames
            // share that name. Each is then named by its identifier in four hex digits: 291 =
            // 0x0123 and 1792 = 0x0700.
            string file = runner.Variant("can.arxml",
                ("<CAN-FRAME>\n          <SHORT-NAME>DiagFd</SHORT-NAME>", "</ELEMENTS>\n    </AR-PACKAGE>\n    <AR-PACKAGE>\n      <SHORT-NAME>FdFrames</SHORT-NAME>\n      <ELEMENTS>\n        <CAN-FRAME>\n          <SHORT-NAME>EngineData</SHORT-NAME>"),
                (">/Frames/DiagFd<", ">/FdFrames/EngineData<"));

            runner.Run("-get", file, runner.PathOf("Bus.m"), "1");

            string aux = runner.Read("Bus_AUX.m");
            Assert.Contains("EVROLIAData.can.Message(1).Name = 'EngineData_0123';", aux);
            Assert.Contains("EVROLIAData.can.Message(3).Name = 'EngineData_0700';", aux);
        }

        [Fact]
        public void FloatSignalKeepsTheLimitsOfItsCompuScale()
        {
            using ProgramRunner runner = new ProgramRunner();
            // Turning the 16-bit integer base type into a 32-bit IEEE754 float must leave the
            // limits at the compu scale's -500 and 15883.75.
            string file = runner.Variant("can.arxml", ("<BASE-TYPE-SIZE>16</BASE-TYPE-SIZE><BASE-TYPE-ENCODING>NONE</BASE-TYPE-ENCODING>", "<BASE-TYPE-SIZE>32</BASE-TYPE-SIZE><BASE-TYPE-ENCODING>IEEE754</BASE-TYPE-ENCODING>"));

            runner.Run("-get", file, runner.PathOf("Bus.m"), "1");

            string aux = runner.Read("Bus_AUX.m");
            Assert.Contains("EVROLIAData.can.Message(1).Signals(1).MinValue = -500;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(1).MaxValue = 15883.75;", aux);
        }

        [Fact]
        public void StartBitsKeepTheLsbOfIntelAndTheMsbOfMotorolaSignals()
        {
            using ProgramRunner runner = new ProgramRunner();

            runner.Run("-get", ProgramRunner.DataFile("can.arxml"), runner.PathOf("Bus.m"), "1");

            string aux = runner.Read("Bus_AUX.m");
            Assert.Contains("EVROLIAData.can.Message(1).Signals(1).LayoutType = 0;", aux);
            // The first signal's start bit 0 is its least significant bit. Gear, packed most
            // significant byte first, keeps START-POSITION 23 as start bit.
            Assert.Contains("EVROLIAData.can.Message(1).Signals(1).StartBit = 0;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(2).LayoutType = 1;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(2).StartBit = 23;", aux);
            Assert.Contains("EVROLIAData.can.Message(2).Signals.Sign = -1;", aux);
        }

        [Fact]
        public void FrameWithoutIdentifierOrWithExtendedIdentifierZeroIsLeftOutAndReported()
        {
            using ProgramRunner runner = new ProgramRunner();
            // Without its identifier, DiagFd is read as standard ID 0, dropped and reported, and
            // the run still returns Success.
            string file = runner.Variant("can.arxml", ("<IDENTIFIER>1792</IDENTIFIER>", string.Empty));

            Assert.Equal((int)ExceptionalExitCodes.Success, runner.Run("-get", file, runner.PathOf("Bus.m"), "1"));

            string aux = runner.Read("Bus_AUX.m");
            Assert.DoesNotContain("Name = 'DiagFd';", aux);
            Assert.Contains("Error(1).Desc = 'Incorrect CAN Id 0 defined. The extended flag is False in frame DiagFd.';", aux);

            // An extended identifier 0 is reported with the flag included (0x80000000 =
            // 2147483648), and BrakeStatus is dropped.
            string extendedZero = runner.Variant("can.arxml", ("<IDENTIFIER>74565</IDENTIFIER>", "<IDENTIFIER>0</IDENTIFIER>"));

            Assert.Equal((int)ExceptionalExitCodes.Success, runner.Run("-get", extendedZero, runner.PathOf("Zero.m"), "1"));

            aux = runner.Read("Zero_AUX.m");
            Assert.DoesNotContain("Name = 'BrakeStatus';", aux);
            Assert.Contains("Error(1).Desc = 'Incorrect CAN Id 2147483648 defined. The extended flag is True in frame BrakeStatus.';", aux);
        }

        [Fact]
        public void SignalWithoutStartPositionIsLeftOutWithItsValueTableAndAttributes()
        {
            using ProgramRunner runner = new ProgramRunner();
            // Removing Gear's START-POSITION drops the signal and its value table with it, so no
            // ValueNamePairs are written at all.
            string file = runner.Variant("can.arxml", ("<PACKING-BYTE-ORDER>MOST-SIGNIFICANT-BYTE-FIRST</PACKING-BYTE-ORDER><START-POSITION>23</START-POSITION>", "<PACKING-BYTE-ORDER>MOST-SIGNIFICANT-BYTE-FIRST</PACKING-BYTE-ORDER>"));

            runner.Run("-get", file, runner.PathOf("Bus.m"), "1");

            string aux = runner.Read("Bus_AUX.m");
            Assert.Contains("Message(1).Error(1).Desc = 'Missing Start Bit.';", aux);
            Assert.DoesNotContain("'Gear'", aux);
            Assert.DoesNotContain("ValueNamePairs", aux);
        }

        [Fact]
        public void SignalReachingPastItsPduIsReportedByTheEnabledCheck()
        {
            using ProgramRunner runner = new ProgramRunner();
            // Switching Gear to Intel order at start 62 makes it run past the end of its PDU,
            // which the error list reports.
            string file = runner.Variant("can.arxml", ("<PACKING-BYTE-ORDER>MOST-SIGNIFICANT-BYTE-FIRST</PACKING-BYTE-ORDER><START-POSITION>23</START-POSITION>", "<PACKING-BYTE-ORDER>MOST-SIGNIFICANT-BYTE-LAST</PACKING-BYTE-ORDER><START-POSITION>62</START-POSITION>"));

            runner.Run("-get", file, runner.PathOf("Bus.m"), "1");

            Assert.Contains("ErrorData.Error(1).Desc = 'The signal Gear reaches past the length of its PDU EngineDataPdu.';", runner.Read("Bus_AUX.m"));
            // An unknown message number makes FormatMessageText return a text with this prefix
            // rather than throw.
            Assert.StartsWith("An error occurred when trying to get the formatted message text: ", new BusDataAdapter(file).FormatMessageText(999, 1, 1, new System.Globalization.CultureInfo("en-US")));
        }

        [Fact]
        public void ClusterPastTheFileGivesSomethingWentWrong()
        {
            using ProgramRunner runner = new ProgramRunner();

            // The file has two CAN clusters, so index 3 fails with SomethingWentWrong, yet the
            // error is still written to Bus_AUX.m.
            Assert.Equal((int)ExceptionalExitCodes.SomethingWentWrong, runner.Run("-get", ProgramRunner.DataFile("can.arxml"), runner.PathOf("Bus.m"), "3"));
            Assert.Contains("EVROLIAData.can.ErrorData.Error(1).Desc = 'The cluster index 3 exceeds the number of CAN clusters (2) in the file.';", runner.Read("Bus_AUX.m"));
        }
    }
}
