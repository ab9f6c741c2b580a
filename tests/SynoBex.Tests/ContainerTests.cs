/*
 * Runs -get on container.arxml and edited copies of it, checking how container frames and the PDUs
 * they contain are written as CAN messages in the _AUX.m file. Each contained PDU becomes a pseudo
 * message listed after its container frame, with a pseudo ID above 32 bits. The container
 * attributes get both definitions and defaults.
 */
using Xunit;

namespace SynoBex.Tests
{
    public class ContainerTests
    {
        [Fact]
        public void GetWritesContainersContainedPseudoMessagesAndTheirAttributes()
        {
            using ProgramRunner runner = new ProgramRunner();

            Assert.Equal((int)ExceptionalExitCodes.Success, runner.Run("-get", ProgramRunner.DataFile("container.arxml"), runner.PathOf("Cntr.m"), "1"));

            string aux = runner.Read("Cntr_AUX.m");
            Assert.Contains("EVROLIAData.can.Message(1).Name = 'Cntr_ShortFrame';", aux);
            // The container frame's identifier 4096 (0x1000) keeps its flag bits: 0x80000000 +
            // 0x40000000 + 0x1000 = 3221229568.
            Assert.Contains("EVROLIAData.can.Message(1).ID = " + (0x80000000 + 0x40000000 + 0x1000) + ";", aux);
            Assert.Contains("EVROLIAData.can.Message(1).Signals(1).Name = 'Cntr_ShortContainer_sgn_1';", aux);
            Assert.Contains("EVROLIAData.can.Message(2).Name = 'Cntd_CtdA';", aux);
            // Pseudo IDs of contained PDUs lie above 32 bits, out of reach of any frame
            // identifier: 0x100000000 + 16 = 4294967312.
            Assert.Contains("EVROLIAData.can.Message(2).ID = " + (0x100000000 + 16) + ";", aux);
            Assert.Contains("EVROLIAData.can.Message(2).Signals.Name = 'SigA';", aux);
            Assert.Contains("EVROLIAData.can.Message(3).Name = 'Cntd_CtdB';", aux);
            Assert.Contains("EVROLIAData.can.Message(4).Name = 'Cntr_LongFrame';", aux);
            Assert.Contains("EVROLIAData.can.Message(5).Name = 'Cntd_CtdC';", aux);
            Assert.Contains("EVROLIAData.can.Message(6).Name = 'Cntr_StaticFrame';", aux);
            Assert.Contains("EVROLIAData.can.Message(8).Name = 'Cntd_CtdE';", aux);
            Assert.Contains("EVROLIAData.can.Message(8).ID = " + (0x100000000 + 4) + ";", aux);
            // Each container attribute must appear both as a definition (AttrName) and as a
            // default entry (Name).
            foreach (string attribute in new[] { "ContainerTimeout", "ContainerIPduTrigger", "ContainerIPduHeaderType", "ContainerIPduThresholdSize", "dSPACEIsContainerIPdu", "dSPACEIsContainedIPdu", "ContainedIPduCollectionSemantics", "PduCollectionTrigger", "ContainedIPduOffset", "ContainerIPduHeaderByteOrder", "GenMsgUpdateTime", "GenMsgUpdateNum" })
            {
                Assert.Contains("Name = '" + attribute + "';", aux);
                Assert.Contains("AttrName = '" + attribute + "';", aux);
            }
            Assert.Contains("DefaultValString = 'FIRST_CONTAINED_TRIGGER';", aux);
            Assert.Contains("DefaultValString = 'TRIGGER_NEVER';", aux);
            Assert.Contains("DefaultValString = 'BigEndian';", aux);
        }

        [Fact]
        public void ContainedPduWithoutTheHeaderIdOfItsContainerIsReported()
        {
            using ProgramRunner runner = new ProgramRunner();
            // Removing CtdB's short header ID leaves that contained PDU unresolvable. It is
            // reported in a Desc string, and its signal SigB is not written.
            string file = runner.Variant("container.arxml", ("<HEADER-ID-SHORT-HEADER>17</HEADER-ID-SHORT-HEADER>", string.Empty));

            runner.Run("-get", file, runner.PathOf("Cntr.m"), "1");

            string aux = runner.Read("Cntr_AUX.m");
            Assert.Contains("Desc = 'The HeaderID ''Cntd_CtdB'' of the referenced Signal I-PDU could not be resolved.", aux);
            Assert.DoesNotContain("Signals.Name = 'SigB';", aux);
        }

        [Fact]
        public void PseudoIdsAndNamesOfContainedPdusStayUnique()
        {
            using ProgramRunner runner = new ProgramRunner();
            string longName = new string('L', 60);
            // Changing long header 32 to 16 makes two contained PDUs share header 16. The
            // 60-character replacement for CtdB pushes the message name past its limit.
            string file = runner.Variant("container.arxml",
                ("<HEADER-ID-LONG-HEADER>32</HEADER-ID-LONG-HEADER>", "<HEADER-ID-LONG-HEADER>16</HEADER-ID-LONG-HEADER>"),
                ("CtdB", longName));

            runner.Run("-get", file, runner.PathOf("Cntr.m"), "1");

            string aux = runner.Read("Cntr_AUX.m");
            // The colliding pseudo ID gets a further bit, 0x200000000 + 0x100000000 + 16 =
            // 12884901904, so it differs from Message(2).
            Assert.Contains("EVROLIAData.can.Message(5).ID = " + (0x200000000 + 0x100000000 + 16) + ";", aux);
            // Cntd_ plus 60 letters is 65 characters. The expected name is cut to 56 by the same
            // helper, while DisplayName keeps the full name.
            string shortened = MMDataGenerator.ShortenName("Cntd_" + longName, string.Empty, string.Empty, 56);
            Assert.Equal(56, shortened.Length);
            Assert.Contains("EVROLIAData.can.Message(3).Name = '" + shortened + "';", aux);
            Assert.Contains("EVROLIAData.can.Message(3).DisplayName = 'Cntd_" + longName + "';", aux);

            // A standard frame with identifier 256, plus a second reference to CtdA's triggering,
            // makes the names collide. The expected name carries the identifier as four hex
            // digits, 256 = 0x0100.
            string standard = runner.Variant("container.arxml",
                ("EXTENDED", "STANDARD"),
                ("<IDENTIFIER>4096</IDENTIFIER>", "<IDENTIFIER>256</IDENTIFIER>"),
                ("/CtdCTrig</CONTAINED-PDU-TRIGGERING-REF>", "/CtdCTrig</CONTAINED-PDU-TRIGGERING-REF><CONTAINED-PDU-TRIGGERING-REF DEST=\"PDU-TRIGGERING\">/Net/Body/BodyChannel/CtdATrig</CONTAINED-PDU-TRIGGERING-REF>"));

            runner.Run("-get", standard, runner.PathOf("Standard.m"), "1");

            Assert.Contains("EVROLIAData.can.Message(2).Name = 'Cntd_CtdA_0100_00000000';", runner.Read("Standard_AUX.m"));
        }
    }
}
