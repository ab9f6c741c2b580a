/*
 * Tests run -get on secoc.arxml and its variants and check Sec_AUX.m. They cover the SecOC data of
 * secured and cryptographic I-PDUs and the Motorola start bits of freshness, authenticator,
 * message link and secured header signals. They also cover clamping and range errors, the CAN FD
 * length correction, and which frame is taken as the authentic frame of a cryptographic PDU.
 */
using Xunit;

namespace SynoBex.Tests
{
    public class SecOcTests
    {
        [Fact]
        public void GetWritesSecuredAndCryptographicPdusWithTheirSecOcData()
        {
            using ProgramRunner runner = new ProgramRunner();

            // In this file Message(1) is the secured I-PDU, Message(3) the cryptographic PDU with
            // its message link and Message(4) the secured header with its container.
            Assert.Equal((int)ExceptionalExitCodes.Success, runner.Run("-get", ProgramRunner.DataFile("secoc.arxml"), runner.PathOf("Sec.m"), "1"));

            string aux = runner.Read("Sec_AUX.m");
            Assert.Contains("EVROLIAData.can.Message(1).Signals(1).Name = 'Speed';", aux);
            Assert.Contains("EVROLIAData.can.Message(1).SecOCData.DataID = 42;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).SecOCData.AuthInfoTxLength = 24;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).SecOCData.FreshnessValueLength = 32;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).SecOCData.FreshnessTimestampTimePeriodFactor = 10;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).SecOCData.KeyID = 5;", aux);
            // The acceptance window is written with a dot as decimal separator.
            Assert.Contains("EVROLIAData.can.Message(1).SecOCData.TimestampRxAcceptanceWindow = 0.2;", aux);
            Assert.Contains("EVROLIAData.can.Message(1).SecOCData.KeyAsString = '0x1122';", aux);
            Assert.Contains("EVROLIAData.can.Message(3).Signals(3).Name = 'Signal_LinkedPdu_MessageLinker';", aux);
            // 770 is AuthFrame's identifier; the last test adds frames with identifiers 771 and
            // 772 that must not be chosen instead.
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
            // The Motorola start bit is the top bit of the first byte: freshness at bit 32 lies in
            // byte 4, and 4 × 8 + 7 = 39.
            Assert.Contains("EVROLIAData.can.Message(1).Signals(2).StartBit = 39;", aux);
            // The authenticator at bit 40 lies in byte 5, giving 5 × 8 + 7 = 47.
            Assert.Contains("EVROLIAData.can.Message(1).Signals(3).StartBit = 47;", aux);
            // Cryptographic PDU: freshness, authenticator, then the message link.
            Assert.Contains("EVROLIAData.can.Message(3).Signals(1).StartBit = 7;", aux);
            Assert.Contains("EVROLIAData.can.Message(3).Signals(2).StartBit = 15;", aux);
            // The message link at bit 32 gives 39.
            Assert.Contains("EVROLIAData.can.Message(3).Signals(3).StartBit = 39;", aux);
            // Secured header of 8 bit before a 256 bit container.
            Assert.Contains("EVROLIAData.can.Message(4).Signals(1).StartBit = 7;", aux);
            // 8 header bits plus 256 container bits put the next signal at bit 264, byte 33, and
            // 33 × 8 + 7 = 271.
            Assert.Contains("EVROLIAData.can.Message(4).Signals(2).StartBit = 271;", aux);
        }

        [Fact]
        public void OutOfRangeValuesAndTooShortPayloadsAreReported()
        {
            using ProgramRunner runner = new ProgramRunner();
            // The DATA-ID goes past 65535, the secured PDU shrinks from 8 to 4 bytes, and the
            // frame length becomes 40.
            string file = runner.Variant("secoc.arxml",
                ("<DATA-ID>42</DATA-ID>", "<DATA-ID>70000</DATA-ID>"),
                ("</ADMIN-DATA>\n          <LENGTH>8</LENGTH>", "</ADMIN-DATA>\n          <LENGTH>4</LENGTH>"),
                ("<FRAME-LENGTH>64</FRAME-LENGTH>", "<FRAME-LENGTH>40</FRAME-LENGTH>"));

            runner.Run("-get", file, runner.PathOf("Sec.m"), "1");

            string aux = runner.Read("Sec_AUX.m");
            // The DataID is clamped to 65535, while the error text keeps the value from the file.
            Assert.Contains("EVROLIAData.can.Message(1).SecOCData.DataID = 65535;", aux);
            Assert.Contains("Message(1).Error(1).Desc = 'Authentication transformer chain 1: Length of Secured I-PDU ''70000'' minimum length property out of range.", aux);
            Assert.Contains("Message(1).Error(2).Desc = 'Authentication transformer chain 1: Length of Freshness Value and Authentication I-PDU is greater than length of Secured I-PDU", aux);
            Assert.Contains("EVROLIAData.can.Message(4).Size = 48;", aux);
            // 40 is not a CAN FD payload size, so it is raised to the next allowed size, 48.
            Assert.Contains("Message(4).Error(1).Desc = 'The DLC value ''40'' for frame with CAN-Id ''3221229568'' is not allowed for a CAN FD frame. DLC value set to allowed value ''48''.", aux);
        }

        [Fact]
        public void AuthenticFrameOfACryptographicPduIsTheOneSharingAPortBeforeOnesSharingTheEcu()
        {
            using ProgramRunner runner = new ProgramRunner();
            const string cryptoTriggering = "                  <CAN-FRAME-TRIGGERING>\n                    <SHORT-NAME>CryptoFrameTrig</SHORT-NAME>";
            const string cryptoFrame = "        <CAN-FRAME>\n          <SHORT-NAME>CryptoFrame</SHORT-NAME>";
            // The helper builds a standard CAN 2.0 frame triggering with the given port references
            // and identifier that triggers LinkedPduTrig. Each pair below inserts new text before
            // its anchor and keeps the anchor.
            string triggering(string name, string ports, int identifier) => "                  <CAN-FRAME-TRIGGERING><SHORT-NAME>" + name + "Trig</SHORT-NAME>" + ports + "<FRAME-REF DEST=\"CAN-FRAME\">/Net/" + name + "</FRAME-REF><PDU-TRIGGERINGS><PDU-TRIGGERING-REF-CONDITIONAL><PDU-TRIGGERING-REF DEST=\"PDU-TRIGGERING\">/Net/Body/BodyChannel/LinkedPduTrig</PDU-TRIGGERING-REF></PDU-TRIGGERING-REF-CONDITIONAL></PDU-TRIGGERINGS><CAN-ADDRESSING-MODE>STANDARD</CAN-ADDRESSING-MODE><CAN-FRAME-TX-BEHAVIOR>CAN-20</CAN-FRAME-TX-BEHAVIOR><IDENTIFIER>" + identifier + "</IDENTIFIER></CAN-FRAME-TRIGGERING>\n";
            // Each added frame is 8 bytes long and maps LinkedPdu at position 0.
            string frame(string name) => "        <CAN-FRAME><SHORT-NAME>" + name + "</SHORT-NAME><FRAME-LENGTH>8</FRAME-LENGTH><PDU-TO-FRAME-MAPPINGS><PDU-TO-FRAME-MAPPING><SHORT-NAME>" + name + "Map</SHORT-NAME><PACKING-BYTE-ORDER>MOST-SIGNIFICANT-BYTE-LAST</PACKING-BYTE-ORDER><PDU-REF DEST=\"I-SIGNAL-I-PDU\">/Net/LinkedPdu</PDU-REF><START-POSITION>0</START-POSITION></PDU-TO-FRAME-MAPPING></PDU-TO-FRAME-MAPPINGS></CAN-FRAME>\n";
            const string authFrameOut = "<FRAME-PORT-REF DEST=\"FRAME-PORT\">/Net/Sender/SenderConn/AuthFrameOut</FRAME-PORT-REF>";
            const string authFrameIn = "<FRAME-PORT-REF DEST=\"FRAME-PORT\">/Net/Receiver/ReceiverConn/AuthFrameIn</FRAME-PORT-REF>";

            // AuthFrame shares the crypto frame's outport; AuthFrameA, triggered before it, has no ports; AuthFrameB, after it, only the sending ECU.
            string sharedOutport = runner.Variant("secoc.arxml",
                ("                  <CAN-FRAME-TRIGGERING>\n                    <SHORT-NAME>AuthFrameTrig</SHORT-NAME>", triggering("AuthFrameA", string.Empty, 771) + "                  <CAN-FRAME-TRIGGERING>\n                    <SHORT-NAME>AuthFrameTrig</SHORT-NAME>"),
                (authFrameOut, "<FRAME-PORT-REF DEST=\"FRAME-PORT\">/Net/Sender/SenderConn/CryptoFrameOut</FRAME-PORT-REF>"),
                (cryptoTriggering, triggering("AuthFrameB", "<FRAME-PORT-REFS>" + authFrameOut + "</FRAME-PORT-REFS>", 772) + cryptoTriggering),
                (cryptoFrame, frame("AuthFrameA") + frame("AuthFrameB") + cryptoFrame));

            // Pairs apply in order: AuthFrame's outport reference is rewritten first, so the
            // AuthFrameB triggering inserted afterwards keeps the original reference.
            runner.Run("-get", sharedOutport, runner.PathOf("Out.m"), "1");

            string aux = runner.Read("Out_AUX.m");
            // The two added frames shift the cryptographic PDU from Message(3) to Message(5).
            // AuthFrame is still chosen over AuthFrameA, triggered earlier with no ports, and
            // AuthFrameB, which shares only the sending ECU.
            Assert.Contains("EVROLIAData.can.Message(5).SecOCData.AuthenticIpduMessageIdentifier = 770;", aux);
            Assert.Contains("EVROLIAData.can.Message(5).SecOCData.AuthenticIpduMessageName = 'AuthFrame';", aux);
            // No mismatch is reported for the chosen frame.
            Assert.DoesNotContain("do not match", aux);

            // AuthFrame shares the crypto frame's inport; AuthFrameB, after it, only the sending and receiving ECUs.
            string sharedInport = runner.Variant("secoc.arxml",
                (authFrameIn, "<FRAME-PORT-REF DEST=\"FRAME-PORT\">/Net/Receiver/ReceiverConn/CryptoFrameIn</FRAME-PORT-REF>"),
                (cryptoTriggering, triggering("AuthFrameB", "<FRAME-PORT-REFS>" + authFrameOut + authFrameIn + "</FRAME-PORT-REFS>", 772) + cryptoTriggering),
                (cryptoFrame, frame("AuthFrameB") + cryptoFrame));

            // This variant has the same file name as the one above and overwrites it, so the
            // earlier run had to come first.
            runner.Run("-get", sharedInport, runner.PathOf("In.m"), "1");

            aux = runner.Read("In_AUX.m");
            // Only one frame is added here, so the cryptographic PDU is Message(4). The shared
            // inport outweighs AuthFrameB, which shares both the sending and receiving ECUs.
            Assert.Contains("EVROLIAData.can.Message(4).SecOCData.AuthenticIpduMessageIdentifier = 770;", aux);
            Assert.Contains("EVROLIAData.can.Message(4).SecOCData.AuthenticIpduMessageName = 'AuthFrame';", aux);
        }
    }
}
