/*
 * Builds a SecOC data structure for a secured IPDU and appends it to the given message structure;
 * a null secured IPDU adds nothing. Receive-side settings come from the in-ports of the secured
 * IPDU's triggerings, and a key string comes from its admin data. SecOC signal names are picked by
 * suffix from the frame's signal list. All values are then written as attributes, most with a
 * matching _isSet flag. For cryptographic IPDUs the authentic IPDU's message name is found through
 * frame triggerings whose ports match the used frame triggering. Range and length problems are
 * logged as warnings on the channel meta info and do not stop the output.
 */
using dSPACE.Common.BusData.Model.Interfaces;
using SynoBex.MStructure;
using SynoBex.Properties;

namespace SynoBex
{
    /// <summary>
    /// This class provides methods to write an arxml file into the MM data format.
    /// </summary>
    internal partial class MMDataGenerator
    {
        /// <summary>This method adds the SecOC data of a secured IPDU to the message structure.</summary>
        /// <param name="message">message structure</param>
        /// <param name="messageName">name of the message</param>
        /// <param name="authenticIpdu">the authentic IPDU of the message</param>
        /// <param name="securedIpdu">securedIpdu of the message</param>
        /// <param name="securedIpduInstance">securedIpduInstance</param>
        /// <param name="usedFrameTriggering">the used frame triggering</param>
        /// <param name="containerIpdu">the container ipdu of the message(if one exists)</param>
        /// <param name="channelMetaInfo">the channel meta infos</param>
        /// <param name="signalsInFrame">List of all signal names of the frame</param>
        /// <param name="signalCountPreSeOC">the number of signals without the SeOC signals (without freshness, auth, etc.)</param>
        /// <param name="AuthenticIpduMessageIdentifier">the authentic IPDU message identifier</param>
        /// <param name="mmData">the mmData</param>
        private void AddSecOcDataForIPDU(Structure message, string messageName, IIPDU authenticIpdu, ISecuredIPDU securedIpdu, IIPDUInstance securedIpduInstance,
        IFrameTriggering usedFrameTriggering, IContainerIPDU containerIpdu, ChannelMetaInfo channelMetaInfo, List<string> signalsInFrame, int signalCountPreSeOC, long AuthenticIpduMessageIdentifier, MMDataStructure mmData)
        {
            // With no secured IPDU nothing is added to the message, so callers may pass null for
            // plain IPDUs.
            if (securedIpdu != null)
            {
                // Each value below is paired with an _isSet flag, because the defaults (0, false,
                // 0.1) are also written out and only the flag tells them apart from configured
                // values.
                uint KeyId = 0;
                bool KeyId_isSet = false;
                bool RxSecurityVerification = false;
                bool RxSecurityVerification_isSet = false;
                double RxTimestampAcceptanceWindow = 0.1;
                bool RxTimestampAcceptanceWindow_isSet = false;
                // Collects the in-ports of every triggering of the secured IPDU, so the receive
                // settings can come from any port that sets them.
                IEnumerable<IInPort> inPorts = securedIpdu.IPDUTriggerings.SelectMany(ipduTrig => ipduTrig.InPorts);
                IEnumerable<IInPort> portKeyIdCheck = inPorts.Where(port => port.KeyId_isSet);
                if (portKeyIdCheck.Any())
                {
                    // The first port with a key ID wins, even if other ports set different IDs.
                    // Any() guarantees FirstOrDefault is not null here.
                    KeyId = portKeyIdCheck.FirstOrDefault()!.KeyId;
                    KeyId_isSet = true;
                }
                IEnumerable<IInPort> portRxSecurityVerificationCheck = inPorts.Where(port => port.RxSecurityVerification_isSet);
                if (portRxSecurityVerificationCheck.Any())
                {
                    // As with the key ID, the first port that sets the verification flag decides
                    // the value for the whole IPDU.
                    RxSecurityVerification = portRxSecurityVerificationCheck.FirstOrDefault()!.RxSecurityVerification;
                    RxSecurityVerification_isSet = true;
                }
                IEnumerable<IInPort> portTimestampAcceptancewindowsCheck = inPorts.Where(port => port.TimestampRxAcceptanceWindow_isSet);
                if (portTimestampAcceptancewindowsCheck.Any())
                {
                    // Unlike the other settings, the largest window over all ports is used. For
                    // example, ports with 0.05 and 0.2 give 0.2, and with no such port the default
                    // 0.1 stays.
                    RxTimestampAcceptanceWindow = portTimestampAcceptancewindowsCheck.Max(t => t.TimestampRxAcceptanceWindow);
                    RxTimestampAcceptanceWindow_isSet = true;
                }
                bool keyAsStringIsSet = false;
                string keyAsString = "0x00";
                if (securedIpdu.AdminData != null)
                {
                    // Looks only in special data groups with GID "PduSpecificSecOcValues" and only
                    // at elements with GID "PduSpecificKey" whose content is set. Groups without
                    // elements are skipped.
                    IEnumerable<ISpecialDataElement> keyAsStringSignalCheck =
                        securedIpdu.AdminData.SpecialDataGroups.Where(sdg => sdg.GID_isSet && sdg.GID.Equals("PduSpecificSecOcValues") &&
                                                                    sdg.SpecialDataElements.Any()).SelectMany(sdg => sdg.SpecialDataElements.Where(sde => sde.GID_isSet && sde.GID.Equals("PduSpecificKey"))).Where(sde => sde!.Content_isSet);
                    if (keyAsStringSignalCheck.Any())
                    {
                        // The first matching element's content replaces the default "0x00", which
                        // is otherwise written with KeyAsString_isSet as 0.
                        keyAsString = keyAsStringSignalCheck.FirstOrDefault()!.Content;
                        keyAsStringIsSet = true;
                    }
                }
                // Signal names stay empty strings unless the matching SecOC setting and a suffixed
                // signal are both present; the empty string is then written as the name.
                string authSgnName = "";
                string freshnessSgnName = "";
                string messageLinkerSgnName = "";
                string dataHeaderSgnName = "";
                int headerLengthTxFresBitLength = 0;
                // Derives the data position from the secured IPDU instance's layout start bit, LSB
                // flag, endianness and the instance IPDU's payload length. It is written later as
                // DataPosition.
                long startStartBitPosition = normalizeIPDUStartBitPosition(securedIpduInstance.Layout.StartBitPosition, securedIpduInstance.Layout.IsStartBitLsb,
                securedIpduInstance.Layout.Endianness, (int)securedIpduInstance.IPDU.PayloadLength);
                
                // If several signals end with the same suffix, the last one in signalsInFrame is
                // taken; list order therefore matters.
                string? freshSgnName = signalsInFrame.Where(signal => signal.EndsWith(FRESHNESS_SUFFIX)).ToList().LastOrDefault(); //last signal with freshness suffix
                string? authSgn = signalsInFrame.Where(signal => signal.EndsWith(AUTHENTICATOR_SUFFIX)).ToList().LastOrDefault(); //last signal with auth suffix
                string? msgLinkerSgn = signalsInFrame.Where(signal => signal.EndsWith(MESSAGELINKER_SUFFIX)).ToList().LastOrDefault(); //last signal with messagelink suffix
                string? headerSgn = signalsInFrame.Where(signal => signal.EndsWith(SECURED_HEADER_SUFFIX)).ToList().LastOrDefault(); //last signal with header suffix
                // A freshness signal name is kept only when a transmitted freshness length is set
                // and above zero, so a zero length yields an empty FreshnessSgnName.
                if (securedIpdu.FreshnessValueTxLength_isSet && securedIpdu.FreshnessValueTxLength > 0 && freshSgnName != null)
                {
                    freshnessSgnName = freshSgnName;
                }
                if (authSgn != null)
                {
                    authSgnName = authSgn;
                }
                // The message linker name needs both link length and link position to be set, the
                // same condition used later for the linker attributes.
                if (securedIpdu.MessageLinkLength_isSet && securedIpdu.MessageLinkPosition_isSet && msgLinkerSgn != null)
                {
                    messageLinkerSgnName = msgLinkerSgn;
                }
                // Only the _isSet flag of the secured header is checked here, not its value.
                if (securedIpdu.UseSecuredPduHeader_isSet && headerSgn != null)
                {
                    dataHeaderSgnName = headerSgn;
                }
                // Uses the class's factory field; it must be initialised before this method runs.
                Structure secOCDataStruct = factory!.CreateStructure(StructureTypes.SecOCData);
                secOCDataStruct.AddElement(new StringAttribute("AuthAlgorithm", securedIpdu.AuthAlgorithm));
                secOCDataStruct.AddElement(new IntAttribute("AuthAlgorithm_isSet", Convert.ToInt64(securedIpdu.AuthAlgorithm_isSet)));
                secOCDataStruct.AddElement(new IntAttribute("AuthInfoTxLength_isSet", Convert.ToInt64(securedIpdu.AuthInfoTxLength_isSet)));
                // Each tuple holds a display name for warnings, the attribute name and the value,
                // so the range check below can report and write each value.
                List<Tuple<string, string, uint>> uIntSecOCValuesList = new List<Tuple<string, string, uint>>();
                uIntSecOCValuesList.Add(Tuple.Create("Data ID", "DataID", securedIpdu.DataId));
                uIntSecOCValuesList.Add(Tuple.Create("Freshness Value ID", "FreshnessValueID", securedIpdu.FreshnessValueId));
                uIntSecOCValuesList.Add(Tuple.Create("Authentic Info Tx Length", "AuthInfoTxLength", securedIpdu.AuthInfoTxLength));
                uIntSecOCValuesList.Add(Tuple.Create("Freshness Value Length", "FreshnessValueLength", securedIpdu.FreshnessValueLength));
                uIntSecOCValuesList.Add(Tuple.Create("Freshness Value Tx Length", "FreshnessValueTxLength", securedIpdu.FreshnessValueTxLength));
                // These five values are written unchanged first. The loop below adds extra
                // attributes only for values outside the 16-bit range.
                secOCDataStruct.AddElement(new IntAttribute("DataID", securedIpdu.DataId));
                secOCDataStruct.AddElement(new IntAttribute("FreshnessValueID", securedIpdu.FreshnessValueId));
                secOCDataStruct.AddElement(new IntAttribute("AuthInfoTxLength", securedIpdu.AuthInfoTxLength));
                secOCDataStruct.AddElement(new IntAttribute("FreshnessValueLength", securedIpdu.FreshnessValueLength));
                secOCDataStruct.AddElement(new IntAttribute("FreshnessValueTxLength", securedIpdu.FreshnessValueTxLength));
                foreach (Tuple<string, string, uint> temp in uIntSecOCValuesList)
                {
                    // Each value is checked against the 16-bit unsigned range. A value of 70000
                    // logs a warning and appends an attribute of the same name set to 65535;
                    // values up to 65535 add nothing here.
                    if (temp.Item3 < ushort.MinValue)
                    {
                        string messageText = string.Format(ErrorMessages.SecOCAttributeOutOfRangeSecIPDU, temp.Item3,
                                                        temp.Item1, ushort.MinValue.ToString(), ushort.MaxValue.ToString(), ushort.MinValue.ToString());
                        channelMetaInfo.AddFrameError(messageText, ErrorSeverity.Warning);
                        secOCDataStruct.AddElement(new IntAttribute(temp.Item2, 0));
                    }
                    else if (temp.Item3 > ushort.MaxValue)
                    {
                        string messageText = string.Format(ErrorMessages.SecOCAttributeOutOfRangeSecIPDU, temp.Item3,
                                                        temp.Item1, ushort.MinValue.ToString(), ushort.MaxValue.ToString(), ushort.MaxValue.ToString());
                        channelMetaInfo.AddFrameError(messageText, ErrorSeverity.Warning);
                        secOCDataStruct.AddElement(new IntAttribute(temp.Item2, ushort.MaxValue));
                    }
                }
                secOCDataStruct.AddElement(new IntAttribute("DataID_isSet", Convert.ToInt64(securedIpdu.DataId_isSet)));
                secOCDataStruct.AddElement(new IntAttribute("FreshnessTimestampTimePeriodFactor", securedIpdu.FreshnessTimestampTimePeriodFactor));
                secOCDataStruct.AddElement(new IntAttribute("FreshnessTimestampTimePeriodFactor_isSet", Convert.ToInt64(securedIpdu.FreshnessTimestampTimePeriodFactor_isSet)));
                secOCDataStruct.AddElement(new IntAttribute("UseFreshnessTimestamp", Convert.ToInt64(securedIpdu.UseFreshnessTimestamp)));
                secOCDataStruct.AddElement(new IntAttribute("UseFreshnessTimestamp_isSet", Convert.ToInt64(securedIpdu.UseFreshnessTimestamp_isSet)));

                secOCDataStruct.AddElement(new IntAttribute("FreshnessValueID_isSet", Convert.ToInt64(securedIpdu.FreshnessValueId_isSet)));
                secOCDataStruct.AddElement(new IntAttribute("FreshnessValueLength_isSet", Convert.ToInt64(securedIpdu.FreshnessValueLength_isSet)));
                secOCDataStruct.AddElement(new IntAttribute("FreshnessValueTxLength_isSet", Convert.ToInt64(securedIpdu.FreshnessValueTxLength_isSet)));
                // DataPosition is the normalised start bit computed above, and DataLength is the
                // authentic IPDU's payload length, not the secured one's.
                secOCDataStruct.AddElement(new IntAttribute("DataPosition", startStartBitPosition));
                secOCDataStruct.AddElement(new IntAttribute("DataLength", authenticIpdu.PayloadLength));

                secOCDataStruct.AddElement(new IntAttribute("KeyID", KeyId));
                secOCDataStruct.AddElement(new IntAttribute("KeyID_isSet", Convert.ToInt64(KeyId_isSet)));
                secOCDataStruct.AddElement(new StringAttribute("KeyAsString", keyAsString));
                secOCDataStruct.AddElement(new IntAttribute("KeyAsString_isSet", Convert.ToInt64(keyAsStringIsSet)));

                secOCDataStruct.AddElement(new IntAttribute("RxSecurityVerification", Convert.ToInt64(RxSecurityVerification)));
                secOCDataStruct.AddElement(new IntAttribute("RxSecurityVerification_isSet", Convert.ToInt64(RxSecurityVerification_isSet)));
                // Written as a double attribute, unlike the other settings, so fractional windows
                // such as 0.1 keep their value.
                secOCDataStruct.AddElement(new DoubleAttribute("TimestampRxAcceptanceWindow", RxTimestampAcceptanceWindow));
                secOCDataStruct.AddElement(new IntAttribute("TimestampRxAcceptanceWindow_isSet", Convert.ToInt64(RxTimestampAcceptanceWindow_isSet)));

                secOCDataStruct.AddElement(new StringAttribute("AuthSgnName", authSgnName));
                secOCDataStruct.AddElement(new StringAttribute("FreshnessSgnName", freshnessSgnName));

                secOCDataStruct.AddElement(new IntAttribute("UseSecuredPduHeader_isSet", Convert.ToInt64(securedIpdu.UseSecuredPduHeader_isSet)));
                // The header attributes are written only when the header flag is set.
                // headerLengthTxFresBitLength stays 0 otherwise, which also keeps it out of the
                // length check below.
                if (securedIpdu.UseSecuredPduHeader_isSet)
                {
                    headerLengthTxFresBitLength = GetSecuredHeaderBitLength(securedIpdu);
                    // The helper's value is divided by 8 with integer division. For example, 16
                    // gives 2 and 12 gives 1.
                    secOCDataStruct.AddElement(new IntAttribute("UseSecuredPduHeader", headerLengthTxFresBitLength / 8));
                    secOCDataStruct.AddElement(new StringAttribute("HeaderSgnName", dataHeaderSgnName));
                }

                secOCDataStruct.AddElement(new IntAttribute("UseAsCryptographicIPdu", Convert.ToInt64(securedIpdu.UseAsCryptographicIPdu)));
                secOCDataStruct.AddElement(new IntAttribute("UseAsCryptographicIPdu_isSet", Convert.ToInt64(securedIpdu.UseAsCryptographicIPdu_isSet)));
                // Message link data and the authentic IPDU name are written only when the IPDU is
                // both flagged and configured as cryptographic.
                if (securedIpdu.UseAsCryptographicIPdu_isSet && securedIpdu.UseAsCryptographicIPdu)
                {
                    long messageLinkPositionIsSetValue = 0;
                    long messageLinkLength = 0;
                    long messageLinkPosition = 0;
                    long messageLinkPositionLSet = 0;
                    // Without both link length and position set, the four linker attributes are
                    // still written, but as zeros, and no MessageLinkerSgnName is added.
                    if (securedIpdu.MessageLinkLength_isSet && securedIpdu.MessageLinkPosition_isSet)
                    {
                        messageLinkPositionIsSetValue = Convert.ToInt64(securedIpdu.MessageLinkLength_isSet);
                        messageLinkLength = securedIpdu.MessageLinkLength;
                        messageLinkPosition = securedIpdu.MessageLinkPosition;
                        messageLinkPositionLSet = Convert.ToInt64(securedIpdu.MessageLinkPosition_isSet);
                        secOCDataStruct.AddElement(new StringAttribute("MessageLinkerSgnName", messageLinkerSgnName));
                    }
                    secOCDataStruct.AddElement(new IntAttribute("MessageLinkerLength", messageLinkLength));
                    secOCDataStruct.AddElement(new IntAttribute("MessageLinkerLength_isSet", messageLinkPositionIsSetValue));
                    secOCDataStruct.AddElement(new IntAttribute("MessageLinkerPosition", messageLinkPosition));
                    secOCDataStruct.AddElement(new IntAttribute("MessageLinkerPosition_isSet", messageLinkPositionLSet));
                    // Only a positive identifier writes the identifier and the resolved authentic
                    // IPDU name; zero or negative skips both.
                    if (AuthenticIpduMessageIdentifier > 0)
                    {
                        secOCDataStruct.AddElement(new IntAttribute("AuthenticIpduMessageIdentifier", AuthenticIpduMessageIdentifier));
                        string authenticIpdu1MessageName = securedIpdu.Payload.IPDU.ShortName;// Dummy value for having valid existing value
                        // This lookup result is the final name only if no instance of the payload
                        // IPDU has a frame with a set short name.
                        authenticIpdu1MessageName = mmData.GetContainedMessageName(AuthenticIpduMessageIdentifier);
                        // Every qualifying instance restarts the name from its frame's short name
                        // and reruns the search, so the last instance with a set short name
                        // decides the result.
                        foreach (IIPDUInstance authentIpduInstance in securedIpdu.Payload.IPDU.IPDUInstances)
                        {
                            if (authentIpduInstance.Frame.ShortName_isSet)
                            {
                                authenticIpdu1MessageName = authentIpduInstance.Frame.ShortName;
                                bool outportConnectionFound = false;
                                bool inportConnectionFound = false;
                                // The search walks the authentic IPDU's triggerings, not the
                                // current instance. It looks for a frame triggering that shares an
                                // out-port, or failing that an in-port, with the used frame
                                // triggering.
                                foreach (var ipduTriggering in authenticIpdu.IPDUTriggerings)
                                {
                                    if (ipduTriggering.FrameTriggerings.Count > 0)
                                    {
                                        foreach (var frameTriggering in ipduTriggering.FrameTriggerings)
                                        {
                                            var frame = frameTriggering.Frame;
                                            foreach (var usedOutport in usedFrameTriggering.OutPorts)
                                            {
                                                foreach (var outport in frameTriggering.OutPorts)
                                                {
                                                    // An exact out-port ID match fixes the name, and
                                                    // later out-port matches are ignored. An ECU
                                                    // connector match only sets the name while no exact
                                                    // match is known, so later connector matches can
                                                    // overwrite earlier ones.
                                                    if (usedOutport.ID == outport.ID && !outportConnectionFound)
                                                    {
                                                        // The cast requires every matching frame triggering
                                                        // to be a CAN frame triggering; any other type
                                                        // throws InvalidCastException.
                                                        authenticIpdu1MessageName = frame.GetUniqueFrameName((ICANFrameTriggering)frameTriggering);
                                                        outportConnectionFound = true;
                                                    }
                                                    else if (!outportConnectionFound && !inportConnectionFound && usedOutport.ECUConnector.ID == outport.ECUConnector.ID)
                                                    {
                                                        authenticIpdu1MessageName = frame.GetUniqueFrameName((ICANFrameTriggering)frameTriggering); // Case of ECU2ECU no directly connection
                                                    }
                                                }
                                            }
                                            // In-ports are searched only while no out-port match
                                            // has been found. Once an out-port matches, later
                                            // frame triggerings skip this search too.
                                            if (!outportConnectionFound)
                                            {
                                                foreach (var usedInport in usedFrameTriggering.InPorts)
                                                {
                                                    foreach (var inport in frameTriggering.InPorts)
                                                    {
                                                        // The same precedence as for out-ports applies: an
                                                        // exact in-port ID match is kept, while connector
                                                        // matches are replaced by later ones until an exact
                                                        // match is found.
                                                        if (usedInport.ID == inport.ID && !inportConnectionFound)
                                                        {
                                                            authenticIpdu1MessageName = frame.GetUniqueFrameName((ICANFrameTriggering)frameTriggering);
                                                            inportConnectionFound = true;
                                                        }
                                                        else if (!inportConnectionFound && usedInport.ECUConnector.ID == inport.ECUConnector.ID)
                                                        {
                                                            authenticIpdu1MessageName = frame.GetUniqueFrameName((ICANFrameTriggering)frameTriggering);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // The prefix depends on the instance's IPDU type, and it is
                                // applied before shortening, so the prefix counts toward
                                // MAX_NAME_LENGTH.
                                if (authentIpduInstance.IPDU is IContainerIPDU) { // Is ContainerIpdu means that name has CNTR_ as prefix
                                    authenticIpdu1MessageName = MESSAGENAME_CNTR_PREFIX + authenticIpdu1MessageName;
                                }
                                // Only names longer than MAX_NAME_LENGTH are passed to
                                // ShortenName, with empty prefix and suffix arguments.
                                if (authenticIpdu1MessageName.Length > MAX_NAME_LENGTH)
                                {
                                    authenticIpdu1MessageName = ShortenName(authenticIpdu1MessageName, string.Empty, string.Empty, MAX_NAME_LENGTH);
                                }
                            }
                        }
                        secOCDataStruct.AddElement(new StringAttribute("AuthenticIpduMessageName", authenticIpdu1MessageName));
                    }
                }
                // SecuredIPDULength is always written, but the length check below runs only when
                // the payload length is explicitly set.
                secOCDataStruct.AddElement(new IntAttribute("SecuredIPDULength", securedIpdu.PayloadLength));
                if (securedIpdu.PayloadLength_isSet)
                {
                    // The required length starts as authenticator plus freshness length. The
                    // header length from above and then either the link length or the authentic
                    // payload length are added. For example, 24 + 8 + 64 = 96 fits a secured
                    // payload of 96 but warns for 90.
                    long authenticIpduPayloadLength = Convert.ToInt64(securedIpdu.AuthInfoTxLength)
                                                    + Convert.ToInt64(securedIpdu.FreshnessValueTxLength);
                    if (securedIpdu.UseSecuredPduHeader_isSet)
                    {
                        authenticIpduPayloadLength += headerLengthTxFresBitLength;
                    }
                    string payloadLengthErrorMessageExtension;
                    // For cryptographic IPDUs the authentic payload is not counted, and the link
                    // length is added only when it is set. The header length is still included if
                    // the header flag is set.
                    if (securedIpdu.UseAsCryptographicIPdu_isSet && securedIpdu.UseAsCryptographicIPdu)
                    {
                        if (securedIpdu.MessageLinkLength_isSet)
                        {
                            authenticIpduPayloadLength += Convert.ToInt64(securedIpdu.MessageLinkLength);
                        }
                        payloadLengthErrorMessageExtension = string.Format(ErrorMessages.LengthOfFreshAuthMessLinkGESecIPDU,
                        securedIpdu.FreshnessValueTxLength.ToString(), securedIpdu.AuthInfoTxLength.ToString(), securedIpdu.MessageLinkLength.ToString(),
                        securedIpdu.PayloadLength.ToString());
                    }
                    else if (securedIpdu.UseSecuredPduHeader_isSet)
                    {
                        authenticIpduPayloadLength += Convert.ToInt64(authenticIpdu.PayloadLength);
                        payloadLengthErrorMessageExtension = string.Format(ErrorMessages.LengthOfHeaderFreshAuthAndAuthIPDUGESecIPDU,
                        headerLengthTxFresBitLength,
                        securedIpdu.FreshnessValueTxLength.ToString(), securedIpdu.AuthInfoTxLength.ToString(),
                        authenticIpdu.PayloadLength.ToString(), securedIpdu.PayloadLength.ToString());
                    }
                    else
                    {
                        authenticIpduPayloadLength += Convert.ToInt64(authenticIpdu.PayloadLength);
                        payloadLengthErrorMessageExtension = string.Format(ErrorMessages.LengthOfFreshAuthAndAuthIPDUGESecIPDU,
                        securedIpdu.FreshnessValueTxLength.ToString(), securedIpdu.AuthInfoTxLength.ToString(),
                        authenticIpdu.PayloadLength.ToString(), securedIpdu.PayloadLength.ToString());
                    }
                    // An oversized sum only adds a warning; the structure is still appended below.
                    if (authenticIpduPayloadLength > securedIpdu.PayloadLength)
                    {
                        channelMetaInfo.AddFrameError(payloadLengthErrorMessageExtension, ErrorSeverity.Warning);
                    }
                }
                // The finished structure is added as a list element, so each secured IPDU of a
                // message gets its own SecOC entry.
                message.AddListElement(secOCDataStruct);
            }
        }
    }
}
