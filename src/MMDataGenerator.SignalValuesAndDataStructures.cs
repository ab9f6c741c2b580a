/*
 * Helpers for MMDataGenerator that turn bus-model signal data into value ranges, bit lengths,
 * hashes and attribute structures, and that keep track of contained PDUs carried inside container
 * PDUs. MMDataStructure collects frames, containers and one ContainedDataStruct per contained PDU.
 * Its AddContained overloads derive a header ID and a name, build the entry, and give it a 49-bit
 * pseudo message identifier: the low part comes from the header ID and the high part counts
 * earlier entries with the same low part. Later lookups find entries again by triggering,
 * container and instance references or by identifier, and
 * CheckContainedsConsistencyOnMessageIdentifier reports whether any two identifiers clash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using SynoBex.MStructure;

namespace SynoBex
{
    internal partial class MMDataGenerator
    {
        /// <summary>
        /// Prefix for container message names, the counterpart of the contained prefix below.
        /// </summary>
        public static string MESSAGENAME_CNTR_PREFIX = "Cntr_";
        /// <summary>
        /// Prepended in AddContained to each contained PDU's pseudo-frame name.
        /// </summary>
        public static string MESSAGENAME_CNTD_PREFIX = "Cntd_";

        /// <summary>
        /// Gives the value range of an integer of bitLength bits: unsigned runs from 0 to 2^n − 1,
        /// signed from −2^(n−1) to 2^(n−1) − 1, so 8 bits give 0..255 or −128..127. Any Sign other
        /// than UNSIGNED or SIGNED leaves both outputs at 0; they are set first so the out
        /// parameters are always assigned.
        /// </summary>
        private void CalculateMinMaxValues(long bitLength, Sign sign, out double min, out double max)
        {
            min = 0;
            max = 0;
            if (sign == Sign.UNSIGNED)
            {
                // maximaler Wert = 2 hoch Bitanzahl - 1; minimaler Wert = 0;
                min = 0;
                max = Math.Pow(2, bitLength) - 1;
            }
            else if (sign == Sign.SIGNED)
            {
                min = -1 * Math.Pow(2, bitLength - 1);
                max = Math.Pow(2, bitLength - 1) - 1;
            }
        }
        /// <summary>
        /// Maps a base data type to its width in bits, grouping signed, unsigned and float types of
        /// equal size, so FLOAT32 yields 32 just like SINT32; any other type yields 0.
        /// </summary>
        private int GetBitlength(dSPACE.Common.BusData.Model.Interfaces.EDataType baseDataType)
        {
            int bitLength = 0;
            switch (baseDataType)
            {
                case dSPACE.Common.BusData.Model.Interfaces.EDataType.SINT8:
                case dSPACE.Common.BusData.Model.Interfaces.EDataType.UINT8:
                    bitLength = 8;
                    break;
                case dSPACE.Common.BusData.Model.Interfaces.EDataType.SINT16:
                case dSPACE.Common.BusData.Model.Interfaces.EDataType.UINT16:
                    bitLength = 16;
                    break;
                case dSPACE.Common.BusData.Model.Interfaces.EDataType.FLOAT32:
                case dSPACE.Common.BusData.Model.Interfaces.EDataType.SINT32:
                case dSPACE.Common.BusData.Model.Interfaces.EDataType.UINT32:
                    bitLength = 32;
                    break;
                case dSPACE.Common.BusData.Model.Interfaces.EDataType.FLOAT64:
                case dSPACE.Common.BusData.Model.Interfaces.EDataType.SINT64:
                case dSPACE.Common.BusData.Model.Interfaces.EDataType.UINT64:
                    bitLength = 64;
                    break;
                default:
                    bitLength = 0;
                    break;
            }
            return bitLength;
        }

        /// <summary>
        /// Returns true when a compu scale is not a plain linear formula (n0 + n1·x) / d0 and
        /// should be dropped: a non-zero numerator from index 2 on, a first denominator of zero, or
        /// a non-zero denominator from index 1 on. For example numerators [0, 0.5] with denominator
        /// [1] return false, while numerators [0, 1, 2] or denominator [0] return true.
        /// </summary>
        private bool CheckDiscardConversionFormula(dSPACE.Common.BusData.Model.Interfaces.ICompuScale compuScale)
        {
            // check for non zero compu numerator values beyond the second one
            if (compuScale.CompuNumerators_V_isSet && compuScale.CompuNumerators_V.Length > 1 && compuScale.CompuNumerators_V.Length >= 3)
            {
                for (int i = 2; i < compuScale.CompuNumerators_V.Length; i++)
                {
                    // Comparing against double.Epsilon treats only 0 and ±double.Epsilon as zero,
                    // so any larger coefficient, however small, counts.
                    if (Math.Abs(compuScale.CompuNumerators_V[i]) > double.Epsilon)
                    {
                        return true;
                    }
                }
            }
            // check for zero first compu Denominator
            if (compuScale.CompuDenominators_V_isSet)
            {
                // A zero first denominator would divide by zero, so the formula is rejected.
                if (Math.Abs(compuScale.CompuDenominators_V[0]) < double.Epsilon)
                {
                    return true;
                }

                // check for non zero second compu Denominator value
                if (compuScale.CompuDenominators_V_isSet && compuScale.CompuDenominators_V.Length >= 2)
                {
                    for (int i = 1; i < compuScale.CompuDenominators_V.Length; i++)
                    {
                        if (Math.Abs(compuScale.CompuDenominators_V[i]) > double.Epsilon)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the text with SHA-512 and returns the last checksumLength
        /// characters of its 128-character uppercase hex form; with checksumLength 8 the substring
        /// starts at 120. checksumLength must lie between 0 and 128, or Substring throws.
        /// </summary>
        public static string GetHashForString(String TextToHash, int checksumLength)
        {
            byte[] textToHashBytes = Encoding.UTF8.GetBytes(TextToHash);

            // Use input string to calculate SHA512 hash
            using (SHA512 hasher = SHA512.Create())
            {
                // BitConverter gives dash-separated hex pairs; removing the dashes leaves the 64
                // hash bytes as 128 hex digits, which is where the 128 in the substring offset
                // comes from.
                string hashString = BitConverter.ToString(hasher.ComputeHash(textToHashBytes)).Replace("-", "");

                // to shorten the hash string, since existing one is too long
                if (hashString != string.Empty)
                {
                    hashString = hashString.Substring(128 - checksumLength, checksumLength);
                }
                return hashString;
            }
        }

        /// <summary>
        /// Creates standard attribute for ErrorValue
        /// </summary>
        private SynoBex.MStructure.Structure CreateSignalErrorValueAttribute(
            dSPACE.Common.BusData.Model.Interfaces.IScaleConstraint constraint, 
            SignalDataStruct signalData,
            ChannelMetaInfo channelMetaInfo,
            bool errorValueIsPhysical
            )
        {
            // The error value placed in the structure is the constraint's lower limit, whichever
            // branch below runs.
            Structure attributes = factory.CreateStructure(StructureTypes.Attributes);
            var minVal = constraint.LowerLimit;
            var maxVal = constraint.UpperLimit;
            double errorValue;

            if (minVal == maxVal)
            {
                errorValue = minVal;
            }
            else
            {
                errorValue = minVal;
            }

            // A physical limit is converted back to a raw value with raw = (phys − offset) /
            // scale; phys 10, offset 2 and scale 0.5 give 16. scale and offset start as NaN in
            // SignalDataStruct, so unless both were set the value stays unconverted.
            if (errorValueIsPhysical)
            {
                if (!double.IsNaN(signalData.scale) && !double.IsNaN(signalData.offset))
                {
                    errorValue = (errorValue - signalData.offset) / signalData.scale;
                }
            }

            string errorValueStr = Attributes.GenSigErrorValue.ToString();
            // The attribute name, taken from the enum member GenSigErrorValue, is registered with
            // the channel meta info before the structure is filled.
            channelMetaInfo.AttributeAdded(errorValueStr);

            // The value is stored as text through double.ToString without a format, so its
            // formatting follows the current culture.
            attributes.AddElement(new StringAttribute("DefaultValString", errorValue.ToString()));
            // Message Id
            attributes.AddElement(new IntAttribute("MsgId", signalData.messageId));
            attributes.AddElement(new StringAttribute("Name", errorValueStr));
            // Attribute Type: signal attribute
            attributes.AddElement(new IntAttribute("Type", (long)StructureTypes.Signal));
            // Attribute variable type: string
            attributes.AddElement(new IntAttribute("VarType", (long)DataTypes.STRING));
            // Attribute "SignalName" saves name of signal
            attributes.AddElement(new StringAttribute("SignalName", signalData.signal.ShortName));
            return attributes;
        }

        /// <summary>
        /// Makes signal name in frame unique
        /// </summary>
        private string MakeSignalNameUnique(string signalName, List<string> signalsAlreadyInFrame, ChannelMetaInfo metaInfo)
        {
            // Makes each signal name unique within a frame and records it in
            // signalsAlreadyInFrame, which this method changes. On a clash the original name is
            // added again first, so count is the number of times it has now been requested.
            // 'Speed' present once becomes 'Speed_2', the next 'Speed' becomes 'Speed_3', and if a
            // suffixed name is already taken the suffix keeps rising.
            if (signalsAlreadyInFrame.Contains(signalName))
            {
                signalsAlreadyInFrame.Add(signalName);
                int count = signalsAlreadyInFrame.Count(x => { return x == signalName; });
                string newSignalName = signalName + "_" + count.ToString();
                while (signalsAlreadyInFrame.Contains(newSignalName))
                {
                    count++;
                    newSignalName = signalName + "_" + count.ToString();
                }
                signalsAlreadyInFrame.Add(newSignalName);

                // Each rename is reported as a warning on the frame, naming both the old and the
                // new signal name.
                metaInfo.AddFrameError(string.Format(Properties.ErrorMessages.RenamedSignalNameInFrame, signalName, "frame", newSignalName), ErrorSeverity.Warning);
                return newSignalName;
            }
            else
            {
                signalsAlreadyInFrame.Add(signalName);
                return signalName;
            }
        }

        /// <summary>
        /// Helper structure for storing signal predefined attributes
        /// </summary>
        private struct DefinedAttributeStruct
        {
            internal string name;
            internal Attributes attribute;
            public DefinedAttributeStruct(string name, Attributes attribute)
            {
                this.name = name;
                this.attribute = attribute;
            }
            /// <summary>
            /// Uses the enum member's name as the attribute name.
            /// </summary>
            public DefinedAttributeStruct(Attributes attribute)
            {
                this.name = attribute.ToString();
                this.attribute = attribute;
            }
        }

        /// <summary>
        /// Helper structure for storing signal data and references
        /// </summary>
        private struct SignalDataStruct
        {
            internal string signalName;
            internal dSPACE.Common.BusData.Model.Interfaces.IISignal signal;
            internal long messageId;
            internal double scale;
            internal double offset;
            internal bool isFreshOrAuth;

            /// <summary>
            /// scale and offset start as NaN to mark them unset; CreateSignalErrorValueAttribute
            /// applies them only when both hold numbers.
            /// </summary>
            public SignalDataStruct(string usedSignalName, dSPACE.Common.BusData.Model.Interfaces.IISignal signal, long messageId)
            {
                this.signalName = usedSignalName;
                this.signal = signal;
                this.messageId = messageId;
                this.scale = double.NaN;
                this.offset = double.NaN;
                isFreshOrAuth = false;
            }

            public SignalDataStruct(string usedSignalName, dSPACE.Common.BusData.Model.Interfaces.IISignal signal, long messageId, bool isFreshOrAuth)
            {
                this.signalName = usedSignalName;
                this.signal = signal;
                this.messageId = messageId;
                this.scale = double.NaN;
                this.offset = double.NaN;
                this.isFreshOrAuth = isFreshOrAuth;
            }
        }

        /// <summary>
        /// Links one contained PDU to the container frame, triggering, container PDU and instance
        /// that carry it, and holds its pseudo message identifier. The low part encodes the header
        /// ID, and the high part tells apart contained PDUs that share that low part.
        /// </summary>
        public class ContainedDataStruct
        {
            //Container

            public dSPACE.Common.BusData.Model.Interfaces.IFrame m_cntR_Frame;
            public dSPACE.Common.BusData.Model.Interfaces.IFrameTriggering m_cntR_FrameTriggering;
            public long m_cntR_messageIdentifier;
            public string m_cntR_messageName;
            public dSPACE.Common.BusData.Model.Interfaces.IContainerIPDU m_cntR_containerIPDU;
            public dSPACE.Common.BusData.Model.Interfaces.IIPDUInstance m_cntR_IPDUInstance;

            //Contained
            public long m_cntD_messageIdentifier;
            /// <summary>
            /// Low part: the header ID plus 2^32, with 2^31 added as well for IDs above 2047; set
            /// by SetMessageIdentifierLow.
            /// </summary>
            public long m_cntD_messageIdentifier_low;
            /// <summary>
            /// High part: the occurrence index among entries with the same low part, shifted left
            /// by 33 bits into the identifier.
            /// </summary>
            public long m_cntD_messageIdentifier_high;
            public long m_cntD_canID;

            public string m_cntD_messageName;
            /// <summary>
            /// Full prefixed name before any shortening; m_cntD_messageName holds the shortened
            /// form when m_cntD_isNameChanged is true.
            /// </summary>
            public string m_cntD_DisplayName = "";
            public string m_cntD_ID;
            public dSPACE.Common.BusData.Model.Interfaces.IIPDU m_cntD_IPDU;
            public dSPACE.Common.BusData.Model.Interfaces.IIPDUTriggering m_cntD_IIPDUTriggering;
            public bool m_cntD_isNameChanged;

            public long GetMessageIdentifier()
            {
                return m_cntD_messageIdentifier;
            }

            /// <summary>
            /// Combines the parts as (high &lt;&lt; 33) + low and keeps only the lower 49 bits
            /// (mask 2^49 − 1). It reads m_cntD_messageIdentifier_low, so SetMessageIdentifierLow
            /// must run first. Header ID 256 with high 1 gives 2^33 + 2^32 + 256 = 12884902144.
            /// </summary>
            public void SetMessageIdentifierHigh(long cntD_messageIdentifierHigh)
            {
                m_cntD_messageIdentifier_high = cntD_messageIdentifierHigh;
                long sq = m_cntD_messageIdentifier_high << 33;

                m_cntD_messageIdentifier = sq + m_cntD_messageIdentifier_low;
                m_cntD_messageIdentifier = m_cntD_messageIdentifier & 0x1FFFFFFFFFFFF;
            }

            /// <summary>
            /// IDs above 2047, beyond 11 bits, also get bit 31, and every ID gets bit 32: 256
            /// becomes 4294967552 and 3000 becomes 6442453944. This alone does not update
            /// m_cntD_messageIdentifier; SetMessageIdentifierHigh does.
            /// </summary>
            public void SetMessageIdentifierLow(long cntD_canID)
            {
                m_cntD_canID = cntD_canID;
                m_cntD_messageIdentifier_low = cntD_canID;
                if (cntD_canID > 2047)
                {
                    m_cntD_messageIdentifier_low += 2147483648;
                }
                m_cntD_messageIdentifier_low += 4294967296;
            }


            /// <summary>
            /// Fills the container side and the low identifier part; the high part is set
            /// afterwards by MMDataStructure.AddContained, which also replaces the message name.
            /// cntD_IPDUTriggering is dereferenced for its ID and IPDU, so it must not be null.
            /// </summary>
            public void SetContained(long cntR_messageIdentifier, string cntR_messageName, dSPACE.Common.BusData.Model.Interfaces.IFrame cntR_Frame, dSPACE.Common.BusData.Model.Interfaces.IFrameTriggering cntR_FrameTriggering, dSPACE.Common.BusData.Model.Interfaces.IIPDUInstance cntR_IPDUInstance, dSPACE.Common.BusData.Model.Interfaces.IContainerIPDU cntR_containerIPDU,
                long cntD_canID, string cntD_messageName, dSPACE.Common.BusData.Model.Interfaces.IIPDUTriggering cntD_IPDUTriggering)
            {
                m_cntR_messageIdentifier = cntR_messageIdentifier;
                m_cntR_messageName = cntR_messageName;
                m_cntR_Frame = cntR_Frame;
                m_cntR_FrameTriggering = cntR_FrameTriggering;
                m_cntR_IPDUInstance = cntR_IPDUInstance;
                m_cntR_containerIPDU = cntR_containerIPDU;

                this.SetMessageIdentifierLow(cntD_canID);

                m_cntD_IIPDUTriggering = cntD_IPDUTriggering;

                m_cntD_messageName = cntD_messageName;
                m_cntD_ID = cntD_IPDUTriggering.ID;
                m_cntD_IPDU = cntD_IPDUTriggering.IPDU;

            }


        }

        /// <summary>
        /// Collection of frames, container PDUs and contained-PDU entries for one channel.
        /// AddContained fills m_containedsData and every lookup scans it in order.
        /// GetContainedsData returns the list itself, so changes made by callers affect later
        /// lookups.
        /// </summary>
        public class MMDataStructure
        {
            private List<dSPACE.Common.BusData.Model.Interfaces.IFrame> m_frames;
            private dSPACE.Common.BusData.Model.Interfaces.IChannel m_currentChannelReference;
            private ChannelMetaInfo m_channelMetaInfo;
            private List<dSPACE.Common.BusData.Model.Interfaces.IContainerIPDU> m_containers;
            private List<ContainedDataStruct> m_containedsData;

            public MMDataStructure()
            {
                m_containedsData = new List<ContainedDataStruct>();
                m_frames = new List<dSPACE.Common.BusData.Model.Interfaces.IFrame>();
                m_containers = new List<dSPACE.Common.BusData.Model.Interfaces.IContainerIPDU>();

            }

            public List<ContainedDataStruct> GetContainedsData()
            {
                return m_containedsData;
            }

            public void AddFrame(dSPACE.Common.BusData.Model.Interfaces.IFrame f)
            {
                m_frames.Add(f);
            }
            public void AddContainer(dSPACE.Common.BusData.Model.Interfaces.IContainerIPDU c)
            {
                m_containers.Add(c);
            }
            /// <summary>
            /// The channel stored here is passed to the unique pseudo-frame name lookup in
            /// AddContained; until it is set, null is passed.
            /// </summary>
            public void SetChannel(dSPACE.Common.BusData.Model.Interfaces.IChannel c)
            {
                m_currentChannelReference = c;
            }

            /// <summary>
            /// Creates the entry for one contained PDU, gives it an identifier distinct from
            /// earlier entries with the same header ID, and gives it a prefixed unique name.
            /// </summary>
            public void AddContained(long cntR_messageIdentifier, string cntR_messageName, IList<dSPACE.Common.BusData.Model.Interfaces.IFrame> frames, dSPACE.Common.BusData.Model.Interfaces.IFrame cntR_Frame, dSPACE.Common.BusData.Model.Interfaces.IFrameTriggering cntR_FrameTriggering, dSPACE.Common.BusData.Model.Interfaces.IIPDUInstance cntR_IPDUInstance, dSPACE.Common.BusData.Model.Interfaces.IContainerIPDU cntR_containerIpdu,
                long cntD_canID, string cntD_messageName, dSPACE.Common.BusData.Model.Interfaces.IIPDUTriggering cntD_IPduTriggering)
            {

                ContainedDataStruct cntD = new ContainedDataStruct();
                cntD.SetContained(cntR_messageIdentifier, cntR_messageName, cntR_Frame, cntR_FrameTriggering, cntR_IPDUInstance, cntR_containerIpdu, cntD_canID, cntD_messageName, cntD_IPduTriggering);

                // The first entry with a given low part gets high 0; otherwise the largest high
                // among matching entries plus one is used. With matching entries at highs 0 and 1,
                // the new entry gets 2.
                long pseudoMessageIdentifier = 0;
                long higherWord = 0;
                foreach (ContainedDataStruct containedData in m_containedsData)
                {
                    if (containedData.m_cntD_messageIdentifier_low == cntD.m_cntD_messageIdentifier_low && containedData.m_cntD_messageIdentifier_high >= pseudoMessageIdentifier)
                    {
                        pseudoMessageIdentifier = containedData.m_cntD_messageIdentifier_high;
                        higherWord = 1;
                    }
                }
                cntD.SetMessageIdentifierHigh(pseudoMessageIdentifier + higherWord);

                // The name is made unique against the frames and earlier entries, then prefixed
                // with the contained prefix, and the full form is kept as the display name.
                string containedPseudoMessageName = FrameExtension.GetUniquePseudoFrameName(frames, cntD_messageName, cntR_FrameTriggering, cntD_canID, cntR_containerIpdu, cntD_IPduTriggering.IPDU, m_currentChannelReference, cntR_messageIdentifier, cntD.m_cntD_messageIdentifier_high, m_containedsData);
                containedPseudoMessageName = MESSAGENAME_CNTD_PREFIX + containedPseudoMessageName;
                cntD.m_cntD_DisplayName = containedPseudoMessageName;

                // Names longer than MAX_NAME_LENGTH are shortened and flagged, so
                // m_cntD_messageName may then differ from m_cntD_DisplayName.
                if (containedPseudoMessageName.Length > MAX_NAME_LENGTH)
                {
                    cntD.m_cntD_isNameChanged = true;
                    containedPseudoMessageName = ShortenName(containedPseudoMessageName, String.Empty, String.Empty, MAX_NAME_LENGTH);
                }

                // name for the pseudo frame
                cntD.m_cntD_messageName = containedPseudoMessageName;

                // add new entry
                m_containedsData.Add(cntD);
            }

            /// <summary>
            /// Derives the header ID and name of a contained PDU from its triggering and passes
            /// them to the overload above, where the header ID becomes the low identifier part.
            /// </summary>
            public void AddContained(IList<dSPACE.Common.BusData.Model.Interfaces.IFrame> frames, dSPACE.Common.BusData.Model.Interfaces.IFrame messageElement, dSPACE.Common.BusData.Model.Interfaces.IFrameTriggering usedFrameTriggering, dSPACE.Common.BusData.Model.Interfaces.IIPDUInstance IpduInstance, string cntR_messageName, long cntR_messageIdentifier, dSPACE.Common.BusData.Model.Interfaces.IContainerIPDU containerIpdu, dSPACE.Common.BusData.Model.Interfaces.IIPDUTriggering containedPduTriggering)
            {

                long headerId = 0;
                // When the header type is set to NONE, the PDU's offset is used as the header ID.
                // Otherwise the short header ID is preferred over the long one, and 0 is used if
                // neither is set.
                if (containerIpdu.HeaderType_isSet && containerIpdu.HeaderType == dSPACE.Common.BusData.Model.Interfaces.EContainerIPDUHeaderType.NONE)
                {
                    headerId = containedPduTriggering.IPDU.Offset;
                }
                else
                {
                    if (containedPduTriggering.IPDU.HeaderIdShortHeader_isSet)
                    {
                        headerId = containedPduTriggering.IPDU.HeaderIdShortHeader;
                    }
                    else if (containedPduTriggering.IPDU.HeaderIdLongHeader_isSet)
                    {
                        headerId = containedPduTriggering.IPDU.HeaderIdLongHeader;
                    }
                }

                string cntD_messageName;
                // A secured PDU is named after its payload PDU, unless it is flagged for use as a
                // cryptographic PDU; then its own name is used.
                if (containedPduTriggering.IPDU is dSPACE.Common.BusData.Model.Interfaces.ISecuredIPDU)
                {
                    dSPACE.Common.BusData.Model.Interfaces.ISecuredIPDU securedIPDU = (dSPACE.Common.BusData.Model.Interfaces.ISecuredIPDU)containedPduTriggering.IPDU;
                    cntD_messageName = securedIPDU.Payload.IPDU.ShortName;
                    if (securedIPDU.UseAsCryptographicIPdu_isSet && securedIPDU.UseAsCryptographicIPdu == true)
                    {
                        cntD_messageName = securedIPDU.ShortName;
                    }
                }
                else
                {
                    cntD_messageName = containedPduTriggering.IPDU.ShortName;
                }

                this.AddContained(cntR_messageIdentifier, cntR_messageName, frames, messageElement, usedFrameTriggering, IpduInstance, containerIpdu, headerId, cntD_messageName, containedPduTriggering);

            }

            /// <summary>
            /// Scans all entries and returns the identifier of the last one matching all three
            /// references, or 0 when none matches.
            /// </summary>
            public long GetContainedMessageIdentifier(dSPACE.Common.BusData.Model.Interfaces.IIPDUTriggering cntD_IIPDUTriggering, dSPACE.Common.BusData.Model.Interfaces.IFrameTriggering cntR_FrameTriggering, dSPACE.Common.BusData.Model.Interfaces.IIPDUInstance cntR_IPDUInstance)
            {
                long cntD_messageIdentifier = 0;

                foreach (ContainedDataStruct cntD in m_containedsData)
                {
                    if (cntD.m_cntD_IIPDUTriggering == cntD_IIPDUTriggering && cntD.m_cntR_FrameTriggering == cntR_FrameTriggering && cntD.m_cntR_IPDUInstance == cntR_IPDUInstance)
                    {
                        cntD_messageIdentifier = cntD.m_cntD_messageIdentifier;
                    }
                }
                return cntD_messageIdentifier;
            }

            /// <summary>
            /// The last matching entry wins; an empty string means no entry has this identifier.
            /// </summary>
            public string GetContainedMessageName(long cntD_messageIdentifier)
            {
                string cntD_messageName = String.Empty;

                foreach (ContainedDataStruct cntD in m_containedsData)
                {
                    if (cntD.m_cntD_messageIdentifier == cntD_messageIdentifier)
                    {
                        cntD_messageName = cntD.m_cntD_messageName;
                    }
                }
                return cntD_messageName;
            }

            /// <summary>
            /// Matches on the contained triggering alone, so if the same PDU sits in several
            /// containers, the name of the last added entry is returned.
            /// </summary>
            public string GetContainedMessageName(dSPACE.Common.BusData.Model.Interfaces.IIPDUTriggering cntD_IIPDUTriggering)
            {
                string cntD_messageName = String.Empty;

                foreach (ContainedDataStruct cntD in m_containedsData)
                {
                    if (cntD.m_cntD_IIPDUTriggering == cntD_IIPDUTriggering)
                    {
                        cntD_messageName = cntD.m_cntD_messageName;
                    }
                }
                return cntD_messageName;
            }

            /// <summary>
            /// Unlike the overloads above, all four references must match and the first matching
            /// entry is used; an empty string means no match.
            /// </summary>
            public string GetContainedMessageName(dSPACE.Common.BusData.Model.Interfaces.IIPDUTriggering cntD_IIPDUTriggering, dSPACE.Common.BusData.Model.Interfaces.IContainerIPDU cntD_containerIPDU, dSPACE.Common.BusData.Model.Interfaces.IFrameTriggering cntR_FrameTriggering, dSPACE.Common.BusData.Model.Interfaces.IIPDUInstance cntR_IPDUInstance)
            {
                string cntD_messageName = String.Empty;

                ContainedDataStruct cntDStruct = m_containedsData.Where(cntD => cntD.m_cntD_IIPDUTriggering == cntD_IIPDUTriggering
                    && cntD.m_cntR_containerIPDU == cntD_containerIPDU && cntD.m_cntR_FrameTriggering == cntR_FrameTriggering && cntD.m_cntR_IPDUInstance == cntR_IPDUInstance).FirstOrDefault();
                if (cntDStruct != null)
                {
                    cntD_messageName = cntDStruct.m_cntD_messageName;
                }
                return cntD_messageName;
            }

            /// <summary>
            /// Returns the first entry matching all four references, or null if there is none.
            /// </summary>
            public ContainedDataStruct GetContainedMessageStruct(dSPACE.Common.BusData.Model.Interfaces.IIPDUTriggering cntD_IIPDUTriggering, dSPACE.Common.BusData.Model.Interfaces.IContainerIPDU cntD_containerIPDU, dSPACE.Common.BusData.Model.Interfaces.IFrameTriggering cntR_FrameTriggering, dSPACE.Common.BusData.Model.Interfaces.IIPDUInstance cntR_IPDUInstance)
            {
                return m_containedsData.Where(cntD => cntD.m_cntD_IIPDUTriggering == cntD_IIPDUTriggering
                    && cntD.m_cntR_containerIPDU == cntD_containerIPDU && cntD.m_cntR_FrameTriggering == cntR_FrameTriggering && cntD.m_cntR_IPDUInstance == cntR_IPDUInstance).FirstOrDefault();
            }

            /// <summary>
            /// Compares every pair of entries, each also against itself, so a count above 1 means a
            /// duplicate identifier. Returns false on any clash and true for an empty list; the
            /// work grows with the square of the number of entries.
            /// </summary>
            public bool CheckContainedsConsistencyOnMessageIdentifier()
            {
                bool returnValue = true;

                foreach (ContainedDataStruct c in m_containedsData)
                {
                    long identifier = c.GetMessageIdentifier();
                    int count = 0;

                    foreach (ContainedDataStruct d in m_containedsData)
                    {
                        long identifier2 = d.GetMessageIdentifier();
                        if (identifier == identifier2)
                        {
                            count++;
                        }
                    }
                    if (count > 1)
                    {
                        returnValue = false;
                    }
                }
                return returnValue;
            }



        }



        /// <summary>
        /// helper structure to save the bit layout for the DBC format 
        /// </summary>
        private struct BitLayoutStruct
        {
            /// <summary>
            /// bit and type are single bytes, so each holds values from 0 to 255.
            /// </summary>
            public string name;
            public byte bit;
            public byte type;
        }

        private struct GtsSignalDataStruct
        {
            public string name;
            public string mode;
            public long startBit;
            public long length;
        }

    }

}
