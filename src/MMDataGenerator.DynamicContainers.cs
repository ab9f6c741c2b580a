/*
 * Turns each PDU inside a container IPDU into its own message structure and builds the
 * message-level attribute structures that go with it. ProcessContainerIpdu first writes the
 * container's own attributes. It then walks the contained PDU triggerings and skips, with a
 * warning, any that are containers themselves or lack the header ID the container's header type
 * needs. For each remaining PDU it records the frame in channelMetaInfo, fills in ID, name, size
 * and sender/receiver nodes, and checks its complete length against the container payload. It then
 * calls CreateContainedIpduAttributes and hands the message to the signal, multiplex, secured or
 * cryptographic handler that matches the PDU kind. CreateContainedIpduAttributes appends attribute
 * structures keyed by the contained header ID to exported_ContainerIPdu_Attributes and registers
 * most of them in createdAttributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dSPACE.Common.BusData.Model.Interfaces;
using SynoBex.MStructure;
using SynoBex.Properties;

namespace SynoBex
{
    internal partial class MMDataGenerator
    {
        /// <summary>
        /// Returns one message structure per contained PDU that passes the checks. The list is
        /// empty when the container has no contained triggerings or every one is skipped. Problems
        /// found along the way go to channelMetaInfo as frame errors rather than being thrown.
        /// </summary>
        private List<Structure> ProcessContainerIpdu(IFrame messageElement, string messageName, IContainerIPDU containerIpdu, Structure message, long messageIdentifier, IFrameTriggering usedFrameTriggering, ChannelMetaInfo channelMetaInfo, List<string> signalsInFrame, bool brsActive, IIPDUInstance ipduInstance)
        {
            List<Structure> createdMessagesInChannel = new List<Structure>();
            // Container-level attributes are written once, keyed by the container's
            // messageIdentifier, before any contained PDU is handled.
            CreateContainerIpduAttributes(containerIpdu, messageIdentifier, channelMetaInfo);

            //  current limitation, handling container-ipdu
            // only handles container-ipdu one level down
            // no handling of ipdu < container ipdu < container pdu
            foreach (IIPDUTriggering containedPduTriggering in containerIpdu.ContainedPDUTriggerings)
            {
                // A triggering with no IPDU is skipped silently, with no warning logged.
                if (null != containedPduTriggering.IPDU)
                {
                    long containedHeaderId = 0;
                    Structure containedMessage = factory.CreateStructure(StructureTypes.Message);

                    // Name and display data are both resolved from the same triggering, container,
                    // frame triggering and instance. containedData carries the display name and a
                    // flag for whether the name had to be changed.
                    string containedName = _mmData.GetContainedMessageName(containedPduTriggering, containerIpdu, usedFrameTriggering, ipduInstance);
                    ContainedDataStruct containedData = _mmData.GetContainedMessageStruct(containedPduTriggering, containerIpdu, usedFrameTriggering, ipduInstance);

                    // Only one level of nesting is handled. A contained container is reported
                    // against the outer frame's identifier and skipped before anything is recorded
                    // for it.
                    if (containedPduTriggering.IPDU is IContainerIPDU)
                    {
                        channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.ContainerIpdu_ReferencesContainerIpdu, messageName, containedName), ErrorSeverity.Warning);
                        continue;
                    }

                    // The header ID check runs only when the container declares a header type.
                    // Short headers need the short header ID; every other type needs the long one.
                    // Without a declared header type, no check is made.
                    if (containerIpdu.HeaderType_isSet)
                    {
                        if (containerIpdu.HeaderType == EContainerIPDUHeaderType.containerIPDUHeaderType_Short)
                        {
                            if (!containedPduTriggering.IPDU.HeaderIdShortHeader_isSet)
                            {
                                channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.ContainedIpdu_HeaderID_NotFound, containedName), ErrorSeverity.Warning);
                                continue;
                            }
                        }
                        else if (!containedPduTriggering.IPDU.HeaderIdLongHeader_isSet)
                        {
                            channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.ContainedIpdu_HeaderID_NotFound, containedName), ErrorSeverity.Warning);
                            continue;
                        }
                    }

                    // identifier of the contained pdu
                    containedHeaderId = _mmData.GetContainedMessageIdentifier(containedPduTriggering, usedFrameTriggering, ipduInstance);
                    // Registers the contained PDU in the channel metadata, with its header ID
                    // passed as both identifier arguments.
                    channelMetaInfo.FrameAdded(containedName, containedHeaderId, containedHeaderId);

                    // PayloadLength is divided by 8 with integer division, so 64 gives 8 and 12
                    // gives 1.
                    long messageSize = containedPduTriggering.IPDU.PayloadLength / 8;

                    // Senders come from the outer frame and its triggering, not from the contained
                    // PDU, so contained messages of the same container get the same sender list.
                    // The cast expects a CAN frame triggering; any other kind makes it throw
                    // InvalidCastException.
                    IList<IECU> singleMessageSendingEcus = GetSendingECUS(messageElement, (ICANFrameTriggering)usedFrameTriggering);
                    StringCellArrayAttribute singleMessageSender = new StringCellArrayAttribute("MsgSendNodes");
                    // ECUs without a short name are skipped and repeated names are added once.
                    // When there are no sending ECUs, the attribute holds a single empty string.
                    if (singleMessageSendingEcus != null && singleMessageSendingEcus.Count > 0)
                    {
                        foreach (var senderEcu in singleMessageSendingEcus)
                        {
                            if (senderEcu.ShortName_isSet && !singleMessageSender.ContainsValue(senderEcu.ShortName))
                            {
                                singleMessageSender.AddValue(senderEcu.ShortName);
                            }
                        }
                    }
                    else
                    {
                        singleMessageSender.AddValue(string.Empty);
                    }

                    // Receivers are collected the same way. When there are none, a warning is
                    // logged against the contained header ID and the attribute stays without
                    // values.
                    IList<IECU> singleMessageReceivingEcus = GetReceivingECUS(messageElement, (ICANFrameTriggering)usedFrameTriggering);
                    StringCellArrayAttribute singleMessageReceiver = new StringCellArrayAttribute("MsgReceiveNodes");
                    if (singleMessageReceivingEcus != null && singleMessageReceivingEcus.Count > 0)
                    {
                        foreach (var receiverEcu in singleMessageReceivingEcus)
                        {
                            if (receiverEcu.ShortName_isSet && !singleMessageReceiver.ContainsValue(receiverEcu.ShortName))
                            {
                                singleMessageReceiver.AddValue(receiverEcu.ShortName);
                            }
                        }
                    }
                    else
                    {
                        channelMetaInfo.AddFrameError(containedHeaderId, string.Format(ErrorMessages.ReceivingEcusOfMessageMissing, containedName), ErrorSeverity.Warning);
                    }

                    containedMessage.AddElement(new IntAttribute("ID", containedHeaderId));
                    containedMessage.AddElement(new StringAttribute("Name", containedName));
                    containedMessage.AddElement(new StringAttribute("DisplayName", containedData.m_cntD_DisplayName));
                    // The display name was shortened to respect MAX_NAME_LENGTH, so a warning
                    // reports both the display name and the full name.
                    if (containedData.m_cntD_isNameChanged)
                    {
                        channelMetaInfo.AddFrameError(containedHeaderId, string.Format(ErrorMessages.PreventMessageNamesLongerThan, MAX_NAME_LENGTH.ToString(), containedData.m_cntD_DisplayName, containedName),ErrorSeverity.Warning);
                    }
                    containedMessage.AddElement(new IntAttribute("Size", messageSize));
                    containedMessage.AddElement(singleMessageSender);
                    // SenderName takes the first sending ECU's short name. With no senders, the
                    // warning is raised under the contained header ID but names the outer
                    // messageName.
                    if (singleMessageSendingEcus.Count > 0)
                    {
                        containedMessage.AddElement(new StringAttribute("SenderName", singleMessageSendingEcus[0].ShortName));
                    }
                    else
                    {
                        channelMetaInfo.AddFrameError(containedHeaderId, string.Format(ErrorMessages.SendingEcusMissing, messageName), ErrorSeverity.Warning);
                    }

                    containedMessage.AddElement(singleMessageReceiver);
                    // Tags the message with a fixed "ContainedIPdu" comment.
                    containedMessage.AddElement(new StringAttribute("comment", @"ContainedIPdu"));
                    
                    // The message enters the result list before its signals are attached by the
                    // handlers below, so errors raised later still leave it in the list.
                    createdMessagesInChannel.Add(containedMessage);

                    // Calculate complete contained IPDU size including additional header and authentication
                    long authHeaderLength = 0;
                    // For a secured PDU, the authentication info and freshness value lengths are
                    // added to PayloadLength in the same unit before the size check.
                    if (containedPduTriggering.IPDU is ISecuredIPDU)
                    {
                        ISecuredIPDU auth = (ISecuredIPDU)containedPduTriggering.IPDU;
                        // authentication info + freshness counter length added to payload size
                        authHeaderLength = auth.AuthInfoTxLength + auth.FreshnessValueTxLength;
                    }
                    long completeLength = containedPduTriggering.IPDU.PayloadLength + authHeaderLength;
                    // The long-header branch compares against the container payload as is and logs
                    // an error. The short-header branch first adds 32 and only warns. With no
                    // header type set, no size check runs at all.
                    if (containerIpdu.HeaderType_isSet && containerIpdu.HeaderType == EContainerIPDUHeaderType.containerIPDUHeaderType_Long)
                    {
                        // max size of container PDU (excluding short header) exceeded
                        if (containerIpdu.PayloadLength < completeLength)
                        {
                            channelMetaInfo.AddFrameError(containedHeaderId, string.Format(ErrorMessages.ExceedingContainedIPDULength, containedName, containerIpdu.ShortName), ErrorSeverity.Error);
                        }
                    }
                    else if (containerIpdu.HeaderType_isSet && containerIpdu.HeaderType == EContainerIPDUHeaderType.containerIPDUHeaderType_Short)
                    {
                        // Example: a payload of 64 plus 24 auth and 8 freshness gives 96, which
                        // becomes 128 here. A container PayloadLength of 120 would then trigger
                        // the warning.
                        completeLength += 32;
                        // max size of container PDU (including short header) exceeded
                        if (containerIpdu.PayloadLength < completeLength)
                        {
                            // Since SystemDesk only takes the main payload length of the container pdu into account, we can not guarantee that this warning
                            // is applicable, so we change this to a warning only
                            channelMetaInfo.AddFrameError(containedHeaderId, string.Format(ErrorMessages.ExceedingContainedIPDULength, containedName, containerIpdu.ShortName), ErrorSeverity.Warning);
                        }
                    }

                    // Attributes are created for every contained PDU that reached this point,
                    // whatever its kind, and always after its size check.
                    CreateContainedIpduAttributes(containedHeaderId, containedPduTriggering, messageIdentifier, channelMetaInfo);

                    // standard static IPDU
                    if (containedPduTriggering.IPDU is IStandardIPDU)
                    {
                        // A standard PDU gets its signals added to the contained message and then
                        // its E2E protection data.
                        IStandardIPDU standardStaticIPDU = (IStandardIPDU)containedPduTriggering.IPDU;
                        AddStandardSignals(messageElement, containedName, standardStaticIPDU, containedMessage, containedHeaderId, usedFrameTriggering, channelMetaInfo, signalsInFrame);
                        AddE2EProtectionDataForStandardIPDU(containedMessage, containedName, containedHeaderId, standardStaticIPDU, null, channelMetaInfo);
                    }
                    // multiplex dynamic IPDU with signals for ContainedIpdu
                    else if (containedPduTriggering.IPDU is IMultiplexedIPDU)
                    {
                        IMultiplexedIPDU multiplexIpdu = (IMultiplexedIPDU)containedPduTriggering.IPDU;

                        // A false result means the multiplexed PDU could not be fully processed.
                        // The error names the multiplexed PDU, but the message stays in the
                        // returned list.
                        if (!ProcessMultiplexedIPDU(multiplexIpdu, ipduInstance, messageElement, containedName, containedMessage, containedHeaderId, usedFrameTriggering, channelMetaInfo, signalsInFrame, singleMessageReceiver))
                        {
                            channelMetaInfo.AddFrameError(containedHeaderId, String.Format(ErrorMessages.Multiplexed_IPDU_Incomplete, multiplexIpdu.ShortName), ErrorSeverity.Error);
                        }
                    }
                    // secured IPDU with signals from standard IPDU
                    else if (containedPduTriggering.IPDU is ISecuredIPDU)
                    {
                        ISecuredIPDU securedIpdu = (ISecuredIPDU)containedPduTriggering.IPDU;
                        // containerSecuredIpdu tells both secured handlers that this secured PDU
                        // sits inside a container. No prebuilt message structures are passed in.
                        bool containerSecuredIpdu = true;
                        List<IMStructElement> containedIPduMessageStructs = null;
                        // Only the HEADER_AUTHINFO header mode is processed. Within it, the
                        // cryptographic path needs UseAsCryptographicIPdu to be both set and true;
                        // otherwise the regular secured handling runs. containedName is passed by
                        // ref, so either handler may change it.
                        if (securedIpdu.UseSecuredPduHeader == ESecuredPduHeader.securedPduHeader_HEADER_AUTHINFO)
                        {
                            if (securedIpdu.UseAsCryptographicIPdu_isSet && securedIpdu.UseAsCryptographicIPdu)
                            {
                                ProcessCryptographicIpdu(messageElement, ref containedName, securedIpdu, containedMessage, containedHeaderId, messageName, messageIdentifier, usedFrameTriggering, channelMetaInfo, signalsInFrame, ipduInstance, singleMessageReceiver, containedIPduMessageStructs, false, containerSecuredIpdu, containerIpdu);
                            }
                            else
                            {
                                ProcessSecuredIpdu(messageElement, ref containedName, securedIpdu, containedMessage, containedHeaderId, usedFrameTriggering, channelMetaInfo, signalsInFrame, ipduInstance, singleMessageReceiver, containedIPduMessageStructs, false, containerSecuredIpdu);
                            }
                        }
                        else
                        {
                            // Any other secured PDU header mode is reported as an error, and no
                            // signals are added for this PDU.
                            channelMetaInfo.AddFrameError(containedHeaderId, string.Format(Properties.ErrorMessages.UnsupportedUseSecuredPduHeader, securedIpdu.ShortName, securedIpdu.UseSecuredPduHeader), ErrorSeverity.Error);
                        }
                    }
                }
            }
            return createdMessagesInChannel;
        }

        /// <summary>
        /// Builds attribute structures for one contained PDU, all keyed by usedheaderId and
        /// appended to exported_ContainerIPdu_Attributes in a fixed order. The order is start
        /// value, collection semantics, timeout, trigger, contained flag, container mapping, cyclic
        /// timings, then event timings. The contained flag and container mapping are always
        /// written; the others depend on which fields are set.
        /// </summary>
        private void CreateContainedIpduAttributes(long usedheaderId, IIPDUTriggering containedPduTriggering, long messageIdentifier, ChannelMetaInfo channelMetaInfo)
        {

            IIPDUTriggering pduTriggering;

            // Chooses where timing data is read from. A secured PDU whose own triggering has no
            // cyclic timings uses its payload's triggering; otherwise the contained triggering
            // itself is used. This choice affects only the timing sections at the end.
            if (containedPduTriggering.IPDU is ISecuredIPDU && containedPduTriggering.CyclicControlledTimings.Count == 0)
            {
                pduTriggering = ((ISecuredIPDU)containedPduTriggering.IPDU).Payload;
            }
            else
            {
                pduTriggering = containedPduTriggering;
            }

            #region static ipdu attribute unused bits
            // The start value attribute is only built for a standard PDU, or for a secured PDU
            // whose payload is a standard PDU.
            IStandardIPDU containedPdu = null;

            if (containedPduTriggering.IPDU is IStandardIPDU)
            {
                containedPdu = (IStandardIPDU)containedPduTriggering.IPDU;
            }
            else if (containedPduTriggering.IPDU is ISecuredIPDU)
            {
                var tmpPdu = (ISecuredIPDU)containedPduTriggering.IPDU;

                var tmpPayloadIpdu = tmpPdu.Payload.IPDU;

                if (tmpPayloadIpdu is IStandardIPDU)
                {
                    containedPdu = (IStandardIPDU)tmpPayloadIpdu;
                }
            }

            if (containedPdu != null)
            {
                Structure message = null;
                message = factory.CreateStructure(StructureTypes.Attributes);
                Attributes genMsg = Attributes.GenMsgStartValue;
                string name = genMsg.ToString();

                channelMetaInfo.AttributeAdded(name); //update logging

                // Both strings start as "0x". If the unused bit pattern is not set,
                // DefaultValString is written as "0x".
                int startValue = 0;
                string defaultValue = "0x";
                string defaultValString = "0x";
                if (containedPdu.UnusedBitPattern_isSet)
                {
                    try
                    {
                        startValue = containedPdu.UnusedBitPattern;
                        // Values above 255 are reduced modulo 255, so 256 becomes 1 and 510
                        // becomes 0, while 255 stays 255.
                        if (startValue > 255)
                        {
                            startValue = startValue % 255;
                        }
                        // Formats the value as lowercase hex, so 170 gives "aa". Going through a
                        // string into ToUInt32 throws for a negative value, which the empty catch
                        // absorbs, leaving DefaultValString at "0x".
                        defaultValue = string.Format("{0:x}", Convert.ToUInt32(startValue.ToString()));
                        if (startValue < 16)
                        {
                            // Single hex digits are padded to two characters, so 5 becomes "05".
                            defaultValue = "0" + defaultValue;
                        }
                        // The byte pattern is repeated once per whole byte of payload and then
                        // ends with "h". For example, pattern 255 with a 24-bit payload gives
                        // "ffffffh". Without a payload length the result is "0xh", and a payload
                        // under 8 bits gives just "h".
                        if (containedPdu.PayloadLength_isSet)
                        {
                            defaultValString = "";

                            for (int i = 0; i < containedPdu.PayloadLength / 8; i++)
                            {
                                defaultValString += defaultValue;
                            }
                        }
                        defaultValString += "h";
                    }
                    catch (Exception)
                    {
                    }
                }

                message.AddElement(new StringAttribute("DefaultValString", defaultValString));

                message.AddElement(new IntAttribute("MsgId", usedheaderId));
                message.AddElement(new StringAttribute("Name", name));
                message.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                message.AddElement(new IntAttribute("VarType", (long)DataTypes.STRING));
                exported_ContainerIPdu_Attributes.Add(message);

                // Registers the start value definition so the attribute definition is known
                // alongside the exported values.
                createdAttributes.Add(new DefinedAttributeStruct(name, Attributes.GenMsgStartValue));

            }
            #endregion

            #region pdu attribute CollectionSemantics

            // The collection semantics value is written as its enum text. Unlike the other
            // sections, it is not registered in createdAttributes.
            if (containedPduTriggering.IPDU.CollectionSemantics_isSet)
            {
                Structure message = null;
                message = factory.CreateStructure(StructureTypes.Attributes);

                Attributes genMsg = Attributes.ContainedIPduCollectionSemantics;
                string name = genMsg.ToString();

                channelMetaInfo.AttributeAdded(name); //update logging

                message.AddElement(new StringAttribute("DefaultValString", containedPduTriggering.IPDU.CollectionSemantics.ToString()));
                message.AddElement(new IntAttribute("MsgId", usedheaderId));
                message.AddElement(new StringAttribute("Name", name));
                message.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                message.AddElement(new IntAttribute("VarType", (long)DataTypes.STRING));
                exported_ContainerIPdu_Attributes.Add(message);
            }

            #endregion

            #region pdu attribute Timeout

            if (containedPduTriggering.IPDU.Timeout_isSet)
            {
                Structure message = null;
                message = factory.CreateStructure(StructureTypes.Attributes);

                Attributes genMsg = Attributes.ContainedIPduTimeout;
                string name = genMsg.ToString();

                channelMetaInfo.AttributeAdded(name); //update logging

                // The timeout is scaled by 1000 before export, so 0.5 becomes 500.
                message.AddElement(new DoubleAttribute("DefaultValDouble", containedPduTriggering.IPDU.Timeout * 1000));
                message.AddElement(new IntAttribute("MsgId", usedheaderId));
                message.AddElement(new StringAttribute("Name", name));
                message.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                message.AddElement(new IntAttribute("VarType", (long)DataTypes.FLOAT));
                exported_ContainerIPdu_Attributes.Add(message);

                createdAttributes.Add(new DefinedAttributeStruct(name, Attributes.ContainedIPduTimeout));
            }

            #endregion

            #region pdu attribute Trigger

            if (containedPduTriggering.IPDU.Trigger_isSet)
            {
                Structure message = null;
                message = factory.CreateStructure(StructureTypes.Attributes);

                Attributes genMsg = Attributes.PduCollectionTrigger;
                string name = genMsg.ToString();

                channelMetaInfo.AttributeAdded(name); //update logging

                // The trigger enum text is exported with a "TRIGGER_" prefix.
                message.AddElement(new StringAttribute("DefaultValString", "TRIGGER_" + containedPduTriggering.IPDU.Trigger.ToString()));
                message.AddElement(new IntAttribute("MsgId", usedheaderId));
                message.AddElement(new StringAttribute("Name", name));
                message.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                message.AddElement(new IntAttribute("VarType", (long)DataTypes.STRING));
                exported_ContainerIPdu_Attributes.Add(message);

                createdAttributes.Add(new DefinedAttributeStruct(name, Attributes.PduCollectionTrigger));
            }

            #endregion

            #region IPDU Attribute dSPACE Is Contained IPDU
            // this attribute is only created to provide the frame editor with information 
            // to ignore those values which are not part of the ContainerIPdu PDU frame
            // since it has no MapsTo information, it does only have a value if the signal 
            // is part of a contained IPDU
            Structure isContainedMessage = factory.CreateStructure(StructureTypes.Attributes);
            // Written for every contained PDU with value 1. It is the marker that separates
            // contained messages from ordinary ones.
            Attributes genIsContained = Attributes.dSPACEIsContainedIPdu;
            string isContainedName = genIsContained.ToString();

            channelMetaInfo.AttributeAdded(isContainedName);
            isContainedMessage.AddElement(new IntAttribute("DefaultValInt", 1));
            isContainedMessage.AddElement(new IntAttribute("MsgId", usedheaderId));
            isContainedMessage.AddElement(new StringAttribute("Name", isContainedName));
            isContainedMessage.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
            isContainedMessage.AddElement(new IntAttribute("VarType", (long)DataTypes.INT));
            this.exported_ContainerIPdu_Attributes.Add(isContainedMessage);
            createdAttributes.Add(new DefinedAttributeStruct(isContainedName, Attributes.dSPACEIsContainedIPdu));
            #endregion

            Structure mappingMessage = factory.CreateStructure(StructureTypes.Attributes);
            // Links the contained PDU to its container by storing the container frame's identifier
            // as the value.
            Attributes genMapping = Attributes.IPduContainerFrameMapping;
            string mappingName = genMapping.ToString();

            channelMetaInfo.AttributeAdded(mappingName); //update logging

            mappingMessage.AddElement(new IntAttribute("DefaultValInt", messageIdentifier));
            mappingMessage.AddElement(new IntAttribute("MsgId", usedheaderId));
            mappingMessage.AddElement(new StringAttribute("Name", mappingName));
            mappingMessage.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
            mappingMessage.AddElement(new IntAttribute("VarType", (long)DataTypes.INT));
            this.exported_ContainerIPdu_Attributes.Add(mappingMessage);

            createdAttributes.Add(new DefinedAttributeStruct(mappingName, Attributes.IPduContainerFrameMapping));

            #region ipdu tigger type cyclic or event
            //ipdu tiggered by cyclic or event create 3 Attributes
            var ipduCyclicPduTriggering = pduTriggering.IPDU.IPDUTriggerings.Where((trigg) => trigg.CyclicControlledTimings.Count > 0).Distinct();
            // The query selects the triggerings of the PDU chosen above that have cyclic timings.
            // It is evaluated lazily, so it runs once for Any and again for the foreach.
            if (ipduCyclicPduTriggering.Any())
            {
                //general send type Attribute
                Structure message = factory.CreateStructure(StructureTypes.Attributes);
                Attributes genSendType = Attributes.GenMsgSendType;
                string name = genSendType.ToString();
                channelMetaInfo.AttributeAdded(name); //update logging default value "cyclic" default type CAN_AT_STRING
                // A single send type attribute with value "cyclic" is written, however many cyclic
                // timings follow.
                message.AddElement(new StringAttribute("DefaultValString", "cyclic"));
                message.AddElement(new IntAttribute("MsgId", usedheaderId));
                message.AddElement(new StringAttribute("Name", name));
                message.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                message.AddElement(new IntAttribute("VarType", (long)DataTypes.STRING));
                exported_ContainerIPdu_Attributes.Add(message);

                createdAttributes.Add(new DefinedAttributeStruct(name, Attributes.GenMsgSendType));

                // i is shared across all cyclic triggerings and becomes the name suffix through
                // GetTimingIndex. It advances only for timings that have a repeating time, so a
                // timing without one gets no attributes and uses no index.
                int i = 1;
                foreach (var cyclicTriggering in ipduCyclicPduTriggering)
                {
                    //general cycletime Attribute
                    foreach (var cyclicTiming in cyclicTriggering.CyclicControlledTimings)
                    {
                        if (cyclicTiming.RepeatingTime_isSet && cyclicTiming.RepeatingTime.Value_isSet)
                        {
                            double cyclicTimingRepeatingTime = cyclicTiming.RepeatingTime.Value;

                            Structure message1 = factory.CreateStructure(StructureTypes.Attributes);
                            Attributes genCycleTime = Attributes.GenMsgCycleTime;
                            string name1 = genCycleTime.ToString() + GetTimingIndex(i);
                            channelMetaInfo.AttributeAdded(name1); //update logging
                            // Cycle time and base time both take the same repeating time scaled by
                            // 1000, so a 0.1 repeat gives 100 in each.
                            message1.AddElement(new DoubleAttribute("DefaultValDouble", cyclicTimingRepeatingTime * 1000));
                            message1.AddElement(new IntAttribute("MsgId", usedheaderId));
                            message1.AddElement(new StringAttribute("Name", name1));
                            message1.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                            message1.AddElement(new IntAttribute("VarType", (long)DataTypes.FLOAT));
                            this.exported_ContainerIPdu_Attributes.Add(message1);
                            createdAttributes.Add(new DefinedAttributeStruct(name1, Attributes.GenMsgCycleTime));

                            //general baseTime Attribute
                            Structure message2 = factory.CreateStructure(StructureTypes.Attributes);
                            Attributes genBaseTime = Attributes.GenMsgBaseTime;
                            string name2 = genBaseTime.ToString() + GetTimingIndex(i);
                            channelMetaInfo.AttributeAdded(name2); //update logging
                            message2.AddElement(new DoubleAttribute("DefaultValDouble", cyclicTimingRepeatingTime * 1000));
                            message2.AddElement(new IntAttribute("MsgId", usedheaderId));
                            message2.AddElement(new StringAttribute("Name", name2));
                            message2.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                            message2.AddElement(new IntAttribute("VarType", (long)DataTypes.FLOAT));
                            this.exported_ContainerIPdu_Attributes.Add(message2);
                            createdAttributes.Add(new DefinedAttributeStruct(name2, Attributes.GenMsgBaseTime));

                            //general delayTime Attribute
                            if (cyclicTiming.StartingTime_isSet && cyclicTiming.StartingTime.Value_isSet)
                            {
                                var cyclicStartTime = cyclicTiming.StartingTime;

                                Structure message3 = factory.CreateStructure(StructureTypes.Attributes);
                                Attributes genDelayTime = Attributes.GenMsgDelayTime;
                                string name3 = genDelayTime.ToString() + GetTimingIndex(i);
                                channelMetaInfo.AttributeAdded(name3); //update logging
                                message3.AddElement(new DoubleAttribute("DefaultValDouble", cyclicStartTime.Value * 1000));
                                message3.AddElement(new IntAttribute("MsgId", usedheaderId));
                                message3.AddElement(new StringAttribute("Name", name3));
                                message3.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                                message3.AddElement(new IntAttribute("VarType", (long)DataTypes.FLOAT));
                                this.exported_ContainerIPdu_Attributes.Add(message3);
                                createdAttributes.Add(new DefinedAttributeStruct(name3, Attributes.GenMsgDelayTime));
                            }

                            i++;
                        }
                    }
                }
            }

            //Update timing as MindestStartLevel Attribute
            var ipduEventPduTriggering = pduTriggering.IPDU.IPDUTriggerings.Where((trigg) => trigg.EventControlledTimings.Count > 0).Distinct();
            // Event timings keep their own counter starting at 1, independent of the cyclic one.
            // Every event timing produces an update-time and an update-count attribute, even when
            // its fields are unset.
            if (ipduEventPduTriggering.Any())
            {
                int i = 1;
                foreach (var eventTriggering in ipduEventPduTriggering)
                {
                    //general UpdateTime Attribute
                    foreach (var eventTiming in eventTriggering.EventControlledTimings)
                    {
                        // The minimum delay defaults to 0 when it or its value is unset, so the
                        // exported update time is then 0.
                        double eventTimingMinimumDelayValue = 0;
                        Structure message1 = factory.CreateStructure(StructureTypes.Attributes);
                        Attributes genUpdateTime = Attributes.GenMsgUpdateTime;
                        string name1 = genUpdateTime.ToString() + GetTimingIndex(i);

                        channelMetaInfo.AttributeAdded(name1); //update logging

                        if (eventTiming.MinimumDelay_isSet)
                        {
                            var eventTimingMinimumDelay = eventTiming.MinimumDelay;
                            if (eventTimingMinimumDelay.Value_isSet)
                            {
                                eventTimingMinimumDelayValue = eventTimingMinimumDelay.Value;
                            }
                        }

                        message1.AddElement(new DoubleAttribute("DefaultValDouble", eventTimingMinimumDelayValue * 1000));
                        message1.AddElement(new IntAttribute("MsgId", usedheaderId));
                        message1.AddElement(new StringAttribute("Name", name1));
                        message1.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                        message1.AddElement(new IntAttribute("VarType", (long)DataTypes.FLOAT));
                        this.exported_ContainerIPdu_Attributes.Add(message1);

                        createdAttributes.Add(new DefinedAttributeStruct(name1, Attributes.GenMsgUpdateTime));

                        //general UpdateTimes Attribute
                        int updateNumberValue = 1;
                        Structure message2 = factory.CreateStructure(StructureTypes.Attributes);
                        Attributes genUpdateNum = Attributes.GenMsgUpdateNum;
                        string name2 = genUpdateNum.ToString() + GetTimingIndex(i);
                        channelMetaInfo.AttributeAdded(name2); //update logging
                        // The repeat count defaults to 1 when NumberOfRepeats is not set.
                        if (eventTiming.NumberOfRepeats_isSet)
                        {
                            updateNumberValue = eventTiming.NumberOfRepeats;
                        }
                        message2.AddElement(new IntAttribute("DefaultValInt", updateNumberValue));
                        message2.AddElement(new IntAttribute("MsgId", usedheaderId));
                        message2.AddElement(new StringAttribute("Name", name2));
                        message2.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                        message2.AddElement(new IntAttribute("VarType", (long)DataTypes.INT));
                        this.exported_ContainerIPdu_Attributes.Add(message2);
                        createdAttributes.Add(new DefinedAttributeStruct(name2, Attributes.GenMsgUpdateNum));

                        // Advances the suffix for each event timing across all event triggerings.
                        i++;
                    }
                }
            }
            #endregion
        }
    }
}
