/*
 * Runs -get on e2e_gts.arxml and edited copies. It checks the end-to-end protection block written
 * for the first message and the global time sync data for the second: domain, master, timing, data
 * ID lists and per-slave settings. The edits remove values, or the whole master, to show which
 * defaults and warnings the program supplies.
 */
using Xunit;

namespace SynoBex.Tests
{
    public class E2eGtsTests
    {
        [Fact]
        public void GetWritesEndToEndProtectionAndGlobalTimeData()
        {
            using ProgramRunner runner = new ProgramRunner();

            Assert.Equal((int)ExceptionalExitCodes.Success, runner.Run("-get", ProgramRunner.DataFile("e2e_gts.arxml"), runner.PathOf("Time.m"), "1"));

            string aux = runner.Read("Time_AUX.m");
            Assert.Contains("EVROLIAData.can.Message(1).E2EProtection.Name = 'E2EProtection';", aux);
            Assert.Contains("EVROLIAData.can.Message(1).E2EProtection.ProfileName = 'PROFILE_01';", aux);
            // ID lists are written as MATLAB cell arrays with a comma between entries.
            Assert.Contains("EVROLIAData.can.Message(1).E2EProtection.DataIDs = {100, 101};", aux);
            Assert.Contains("EVROLIAData.can.Message(1).E2EProtection.DataIDMode = 1;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).E2EProtection.DataLength = 32;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).E2EProtection.SyncCounterInit = 3;", aux);
            Assert.Contains("EVROLIAData.can.Message(2).Signals(1).Name = 'Type';", aux);
            Assert.Contains("EVROLIAData.can.Message(2).Signals(6).Name = 'SyncUnsecuredTimeSec';", aux);
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.DomainID = 3;", aux);
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.MasterName = 'Master';", aux);
            // SyncTxPeriod takes the master's SYNC-PERIOD of 0.2 unchanged.
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.SyncTxPeriod = 0.2;", aux);
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.DebounceTime = 0.03;", aux);
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.SyncDataIDList = {10, 11};", aux);
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.FupDataIDList = {20, 21};", aux);
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.FupTimeout = 0.7;", aux);
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.ECUSlave(1).Name = 'SlaveA';", aux);
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.ECUSlave(1).SequenceCounterJumpWidth = 2;", aux);
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.ECUSlave(2).Name = 'SlaveB';", aux);
        }

        [Fact]
        public void ProtectionPositionsAreOffsetByThePduStartBit()
        {
            using ProgramRunner runner = new ProgramRunner();

            runner.Run("-get", ProgramRunner.DataFile("e2e_gts.arxml"), runner.PathOf("Time.m"), "1");

            string aux = runner.Read("Time_AUX.m");
            // The expected positions are bit positions in the frame, with the PDU's start bit
            // added, not positions relative to the PDU. The counter sits 8 bits after the CRC (72
            // − 64).
            Assert.Contains("EVROLIAData.can.Message(1).E2EProtection.DataOffset = 64;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).E2EProtection.CRCPosition = 64;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).E2EProtection.CounterPosition = 72;", aux);
        }

        [Fact]
        public void ValuesTheFileLeavesOutGetTheProgramsDefaultsAndWarnings()
        {
            using ProgramRunner runner = new ProgramRunner();
            // Removing DEBOUNCE-TIME 0.03 and SYNC-LOSS-TIMEOUT 1.5 makes the program fall back to
            // 0.04 and 2 and add a warning.
            string file = runner.Variant("e2e_gts.arxml", ("<DEBOUNCE-TIME>0.03</DEBOUNCE-TIME>", string.Empty), ("<SYNC-LOSS-TIMEOUT>1.5</SYNC-LOSS-TIMEOUT>", string.Empty));

            runner.Run("-get", file, runner.PathOf("Time.m"), "1");

            string aux = runner.Read("Time_AUX.m");
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.DebounceTime = 0.04;", aux);
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.SyncLossTimeout = 2;", aux);
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.ECUSlave(2).RxCrcValidated = 1;", aux);
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.ECUSlave(2).SequenceCounterJumpWidth = 5;", aux);
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.ECUSlave(2).TimeLeapPastThreshold = 1;", aux);
            // The warning is matched by its tail, including the closing quote and semicolon of the
            // MATLAB string.
            Assert.Contains("supports only debouncing time, not repeating time. No settings for debounce time are available. Currently set to 3.';", aux);

            // The replacement text must match the master block exactly, indentation and newlines
            // included, so reformatting the data file would leave this edit without effect.
            string withoutMaster = runner.Variant("e2e_gts.arxml", ("<MASTER><GLOBAL-TIME-CAN-MASTER>\n            <COMMUNICATION-CONNECTOR-REF DEST=\"CAN-COMMUNICATION-CONNECTOR\">/Net/Master/MasterConn</COMMUNICATION-CONNECTOR-REF>\n            <SYNC-PERIOD>0.2</SYNC-PERIOD>\n            <CRC-SECURED>CRC-NOT-SUPPORTED</CRC-SECURED>\n          </GLOBAL-TIME-CAN-MASTER></MASTER>", string.Empty));

            runner.Run("-get", withoutMaster, runner.PathOf("NoMaster.m"), "1");

            aux = runner.Read("NoMaster_AUX.m");
            // Without a master the program writes a placeholder master name, while DebounceTime
            // still comes from the file's 0.03.
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.MasterName = 'RTICANMM_dummy_master';", aux);
            Assert.Contains("EVROLIAData.can.Message(2).GTSData.DebounceTime = 0.03;", aux);
        }
    }
}
