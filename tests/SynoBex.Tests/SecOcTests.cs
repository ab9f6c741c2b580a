using Xunit;

namespace SynoBex.Tests
{
    public class SecOcTests
    {
        [Fact]
        public void GetWritesSecuredAndCryptographicPdusWithTheirSecOcData()
        {
            using ProgramRunner runner = new ProgramRunner();

            Assert.Equal((int)ExceptionalExitCodes.Success, runner.Run("-get", ProgramRunner.DataFile("secoc.arxml"), runner.PathOf("Sec.m"), "1"));

            string aux = runner.Read("Sec_AUX.m");
            Assert.Contains("EVROLIAData.can.Message(1).Signals(1).Name = 'Speed';", aux);
            Assert.Contains("EVROLIAData.can.Message(1).SecOCData.DataID = 42;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).SecOCData.AuthInfoTxLength = 24;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).SecOCData.FreshnessValueLength = 32;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).SecOCData.FreshnessTimestampTimePeriodFactor = 10;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).SecOCData.KeyID = 5;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).SecOCData.TimestampRxAcceptanceWindow = 0.2;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).SecOCData.KeyAsString = '0x1122';", aux);
            Assert.Contains("EVROLIAData.can.Message(3).Signals(3).Name = 'Signal_LinkedPdu_MessageLinker';", aux);
            Assert.Contains("EVROLIAData.can.Message(3).SecOCData.AuthenticIpduMessageIdentifier = 770;", aux);
            Assert.Contains("EVROLIAData.can.Message(3).SecOCData.AuthenticIpduMessageName = 'AuthFrame';", aux);
            Assert.Contains("EVROLIAData.can.Message(4).Signals(1).Name = 'Signal_HdrContainer_Header';", aux);
            Assert.Contains("EVROLIAData.can.Message(4).SecOCData.UseSecuredPduHeader = 1;", aux);
            Assert.Contains("EVROLIAData.can.Message(4).SecOCData.HeaderSgnName = 'Signal_HdrContainer_Header';", aux);
        }

        [Fact]
        public void FreshnessAuthenticatorAndMessageLinkerFollowTheirPayloadInMotorolaOrder()
        {
            using ProgramRunner runner = new ProgramRunner();

            runner.Run("-get", ProgramRunner.DataFile("secoc.arxml"), runner.PathOf("Sec.m"), "1");

            string aux = runner.Read("Sec_AUX.m");
            // Secured PDU: 32 bit authentic PDU, then freshness (bit 32) and authenticator (bit 40), MSB first.
            Assert.Contains("EVROLIAData.can.Message(1).Signals(2).Name = 'Signal_AuthPdu_Freshness';", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(2).StartBit = 39;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(3).StartBit = 47;", aux);
            // Cryptographic PDU: freshness, authenticator, then the message link.
            Assert.Contains("EVROLIAData.can.Message(3).Signals(1).StartBit = 7;", aux);
            Assert.Contains("EVROLIAData.can.Message(3).Signals(2).StartBit = 15;", aux);
            Assert.Contains("EVROLIAData.can.Message(3).Signals(3).StartBit = 39;", aux);
            // Secured header of 8 bit before a 256 bit container.
            Assert.Contains("EVROLIAData.can.Message(4).Signals(1).StartBit = 7;", aux);
            Assert.Contains("EVROLIAData.can.Message(4).Signals(2).StartBit = 271;", aux);
        }

        [Fact]
        public void OutOfRangeValuesAndTooShortPayloadsAreReported()
        {
            using ProgramRunner runner = new ProgramRunner();
            string file = runner.Variant("secoc.arxml",
                ("<DATA-ID>42</DATA-ID>", "<DATA-ID>70000</DATA-ID>"),
                ("</ADMIN-DATA>\n          <LENGTH>8</LENGTH>", "</ADMIN-DATA>\n          <LENGTH>4</LENGTH>"));

            runner.Run("-get", file, runner.PathOf("Sec.m"), "1");

            string aux = runner.Read("Sec_AUX.m");
            Assert.Contains("EVROLIAData.can.Message(1).SecOCData.DataID = 65535;", aux);
            Assert.Contains("Message(1).Error(1).Desc = 'Authentication transformer chain 1: Length of Secured I-PDU ''70000'' minimum length property out of range.", aux);
            Assert.Contains("Message(1).Error(2).Desc = 'Authentication transformer chain 1: Length of Freshness Value and Authentication I-PDU is greater than length of Secured I-PDU", aux);
        }
    }
}
