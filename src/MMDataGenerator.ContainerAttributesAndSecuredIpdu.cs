/*
 * Turns container and secured IPDUs of a bus description into exported attribute and signal
 * structures. The attribute builders each create one Attributes-typed Structure per set property,
 * tagged with a message id, name, Message type and value type. They append it to
 * exported_ContainerIPdu_Attributes and report the name to the channel's meta info, and the
 * static-attribute variants also record it in createdAttributes. ProcessSecuredIpdu dispatches on
 * the type of the secured IPDU's payload and adds the payload's signals to the message, then SecOC
 * signals when securing is allowed; container payloads go on to static or dynamic container
 * processing, whose results land in containedIPduMessageStructs. Problems found on the way are
 * reported as frame warnings or errors on channelMetaInfo instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using dSPACE.Common.BusData.Model.Interfaces;
using SynoBex.Properties;
using SynoBex.MStructure;

namespace SynoBex
{
    partial class MMDataGenerator
    {
        /// <summary>
        /// Emits the offset and the update-indication bit position of one contained IPDU as message
        /// attributes keyed by usedheaderId rather than messageIdentifier, so each entry belongs to
        /// the contained PDU's header id. Each attribute is written only when its property is set.
        /// </summary>
        void AttachStaticContainedIpduAttributes(long usedheaderId, IContainerIPDU containerIpdu, IIPDUTriggering containedPduTriggering, long messageIdentifier, ChannelMetaInfo channelMetaInfo)
        {
            if (containedPduTriggering.IPDU.Offset_isSet)
            {
                uint offset = containedPduTriggering.IPDU.Offset;
                Structure newStructElement = factory.CreateStructure(StructureTypes.Attributes);
                var name = Attributes.ContainedIPduOffset.ToString();
                channelMetaInfo.AttributeAdded(name);
                newStructElement.AddElement(new IntAttribute("DefaultValInt", offset));
                newStructElement.AddElement(new IntAttribute("MsgId", usedheaderId));
                newStructElement.AddElement(new StringAttribute("Name", name));
                newStructElement.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                newStructElement.AddElement(new IntAttribute("VarType", (long)DataTypes.INT));
                exported_ContainerIPdu_Attributes.Add(newStructElement);
                // Unlike the container-level attributes built in CreateContainerIpduAttributes,
                // this one is also listed in createdAttributes together with its Attributes enum
                // value.
                createdAttributes.Add(new DefinedAttributeStruct(name, Attributes.ContainedIPduOffset));
            }
            // A position of 9999 is treated like an unset one and produces no attribute.
            if (containedPduTriggering.IPDU.UpdateIndicationBitPosition_isSet && containedPduTriggering.IPDU.UpdateIndicationBitPosition != 9999)
            {
                int value = (int)containedPduTriggering.IPDU.UpdateIndicationBitPosition;
                Structure newStructElement2 = factory.CreateStructure(StructureTypes.Attributes);
                var name = Attributes.ContainedIPduUpdateIndicationBitPosition.ToString();
                channelMetaInfo.AttributeAdded(name);
                newStructElement2.AddElement(new IntAttribute("DefaultValInt", value));
                newStructElement2.AddElement(new IntAttribute("MsgId", usedheaderId));
                newStructElement2.AddElement(new StringAttribute("Name", name));
                newStructElement2.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                newStructElement2.AddElement(new IntAttribute("VarType", (long)DataTypes.INT));
                exported_ContainerIPdu_Attributes.Add(newStructElement2);
                createdAttributes.Add(new DefinedAttributeStruct(name, Attributes.ContainedIPduUpdateIndicationBitPosition));
            }
        }

        /// <summary>
        /// Emits the message-level attributes of a container IPDU under messageIdentifier. Timeout,
        /// trigger, header type and threshold size are written only when set, while the marker with
        /// value 1 and the header byte order are written every time. None of these are added to
        /// createdAttributes.
        /// </summary>
        private void CreateContainerIpduAttributes(IContainerIPDU containerIpdu, long messageIdentifier, ChannelMetaInfo channelMetaInfo)
        {
            if (containerIpdu.ContainerTimeout_isSet)
            {
                Structure newStructElement = factory.CreateStructure(StructureTypes.Attributes);
                var name = Attributes.ContainerTimeout.ToString();
                channelMetaInfo.AttributeAdded(name);
                // The timeout is stored as a FLOAT scaled by 1000, e.g. a value of 0.02 becomes
                // 20.0.
                newStructElement.AddElement(new DoubleAttribute("DefaultValDouble", (double)containerIpdu.ContainerTimeout * 1e3));
                newStructElement.AddElement(new IntAttribute("MsgId", messageIdentifier));
                newStructElement.AddElement(new StringAttribute("Name", name));
                newStructElement.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                newStructElement.AddElement(new IntAttribute("VarType", (long)DataTypes.FLOAT));
                exported_ContainerIPdu_Attributes.Add(newStructElement);

            }
            if (containerIpdu.ContainerTrigger_isSet)
            {
                Structure newStructElement = factory.CreateStructure(StructureTypes.Attributes);
                var name = Attributes.ContainerIPduTrigger.ToString();
                channelMetaInfo.AttributeAdded(name);
                // Enum-valued properties such as the trigger are exported by their ToString name
                // with STRING as the value type.
                newStructElement.AddElement(new StringAttribute("DefaultValString", containerIpdu.ContainerTrigger.ToString()));
                newStructElement.AddElement(new IntAttribute("MsgId", messageIdentifier));
                newStructElement.AddElement(new StringAttribute("Name", name));
                newStructElement.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                newStructElement.AddElement(new IntAttribute("VarType", (long)DataTypes.STRING));
                exported_ContainerIPdu_Attributes.Add(newStructElement);
            }
            {
                Structure newStructElement = factory.CreateStructure(StructureTypes.Attributes);
                var name = Attributes.dSPACEIsContainerIPdu.ToString();
                channelMetaInfo.AttributeAdded(name);
                newStructElement.AddElement(new IntAttribute("DefaultValInt", 1));
                newStructElement.AddElement(new IntAttribute("MsgId", messageIdentifier));
                newStructElement.AddElement(new StringAttribute("Name", name));
                newStructElement.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                newStructElement.AddElement(new IntAttribute("VarType", (long)DataTypes.INT));
                exported_ContainerIPdu_Attributes.Add(newStructElement);
            }
            if (containerIpdu.HeaderType_isSet)
            {
                Structure newStructElement = factory.CreateStructure(StructureTypes.Attributes);
                var name = Attributes.ContainerIPduHeaderType.ToString();
                channelMetaInfo.AttributeAdded(name);
                newStructElement.AddElement(new StringAttribute("DefaultValString", containerIpdu.HeaderType.ToString()));
                newStructElement.AddElement(new IntAttribute("MsgId", messageIdentifier));
                newStructElement.AddElement(new StringAttribute("Name", name));
                newStructElement.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                newStructElement.AddElement(new IntAttribute("VarType", (long)DataTypes.STRING));
                exported_ContainerIPdu_Attributes.Add(newStructElement);
            }
            if (containerIpdu.ThresholdSize_isSet)
            {
                Structure newStructElement = factory.CreateStructure(StructureTypes.Attributes);
                var name = Attributes.ContainerIPduThresholdSize.ToString();
                channelMetaInfo.AttributeAdded(name);
                newStructElement.AddElement(new IntAttribute("DefaultValInt", (long)containerIpdu.ThresholdSize));
                newStructElement.AddElement(new IntAttribute("MsgId", messageIdentifier));
                newStructElement.AddElement(new StringAttribute("Name", name));
                newStructElement.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                newStructElement.AddElement(new IntAttribute("VarType", (long)DataTypes.INT));
                exported_ContainerIPdu_Attributes.Add(newStructElement);
            }
            // The header byte order is a system-wide setting and is read from the first system
            // only; with no systems, or when that system has no value set, the string of
            // Endianness_Unknown is exported.
            ICollection<ISystem> systems = dataModel.GetSystems();

            EEndianness nByteOrder = EEndianness.Endianness_Unknown;
            string byteOrderUsed = nByteOrder.ToString();
            // Any() guards FirstOrDefault, so system is not null below.
            if (systems.Any())
            {
                ISystem system = systems.FirstOrDefault();
                if (system.ContainerIPDUHeaderByteOrder_isSet)
                {
                    nByteOrder = system.ContainerIPDUHeaderByteOrder;
                    byteOrderUsed = nByteOrder.ToString();
                }
            }
            // Written regardless of the lookup outcome, so the byte-order attribute is present for
            // every container message handled here.
            Structure newStructElement2 = factory.CreateStructure(StructureTypes.Attributes);
            var name2 = Attributes.ContainerIPduHeaderByteOrder.ToString();
            channelMetaInfo.AttributeAdded(name2);
            newStructElement2.AddElement(new StringAttribute("DefaultValString", byteOrderUsed));
            newStructElement2.AddElement(new IntAttribute("MsgId", messageIdentifier));
            newStructElement2.AddElement(new StringAttribute("Name", name2));
            newStructElement2.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
            newStructElement2.AddElement(new IntAttribute("VarType", (long)DataTypes.STRING));
            exported_ContainerIPdu_Attributes.Add(newStructElement2);
        }

        /// <summary>
        /// Emits the container's unused bit pattern as an INT message attribute when it is set, and
        /// records it in createdAttributes like the contained-IPDU attributes.
        /// </summary>
        private void AttachStaticContainerIpduAttributes(IContainerIPDU containerIpdu, long messageIdentifier, ChannelMetaInfo channelMetaInfo)
        {
            if (containerIpdu.UnusedBitPattern_isSet)
            {
                int value = containerIpdu.UnusedBitPattern;
                Structure newStructElement = factory.CreateStructure(StructureTypes.Attributes);
                var name = Attributes.ContainerUnusedBitPattern.ToString();
                channelMetaInfo.AttributeAdded(name);
                newStructElement.AddElement(new IntAttribute("DefaultValInt", value));
                newStructElement.AddElement(new IntAttribute("MsgId", messageIdentifier));
                newStructElement.AddElement(new StringAttribute("Name", name));
                newStructElement.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                newStructElement.AddElement(new IntAttribute("VarType", (long)DataTypes.INT));
                exported_ContainerIPdu_Attributes.Add(newStructElement);
                createdAttributes.Add(new DefinedAttributeStruct(name, Attributes.ContainerUnusedBitPattern));
            }
        }

        /// <summary>
        /// Returns true as soon as any frame on the current channel carries an IPDU instance whose
        /// IPDU is a container IPDU; a channel with no frame triggerings, or none with such
        /// instances, yields false.
        /// </summary>
        private bool CheckForExistingContainerIPdus()
        {
            foreach (IFrameTriggering usedFrameTriggering in currentChannelReference.FrameTriggerings)
            {
                // Only the instance's own IPDU type is tested, so a container that sits inside a
                // secured IPDU's payload does not count here.
                if (usedFrameTriggering.Frame.IPDUInstances.Any((ipdu) => ipdu.IPDU is IContainerIPDU))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the signals of a secured IPDU's payload and, when allowed, its SecOC signals and
        /// data to message. Results reach the caller through message, signalsInFrame,
        /// containedIPduMessageStructs and the ref messageName, which is rewritten for container
        /// payloads; every path returns null. Standard, multiplexed and container payloads are
        /// handled, and any other payload type is only reported.
        /// </summary>
        private List<Structure> ProcessSecuredIpdu
                    (
                    IFrame messageElement,
                    ref string messageName,
                    ISecuredIPDU securedIpdu,
                    Structure message,
                    long messageIdentifier,
                    IFrameTriggering usedFrameTriggering,
                    ChannelMetaInfo channelMetaInfo,
                    List<string> signalsInFrame,
                    IIPDUInstance securedIpduInstance,
                    StringCellArrayAttribute receivingNodes,
                    List<IMStructElement> containedIPduMessageStructs,
                    bool brsActive,
                    bool securedIPDUisContained
                    )
        {
            //extract payload
            if (securedIpdu.Payload != null)
            {
                IIPDU containedIpdu = securedIpdu.Payload.IPDU;
                bool securingAllowed = true; // securing at all allowed (not completely deactivated via AuthInfotxLength = 0)
                // An explicitly set AuthInfoTxLength of 0 disables SecOC for this IPDU, but the
                // payload's own signals are still added; an unset length leaves securing allowed.
                if (securedIpdu.AuthInfoTxLength_isSet && securedIpdu.AuthInfoTxLength == 0)
                {
                    securingAllowed = false;
                    channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.AuthInfoTxLengthSetToZero), ErrorSeverity.Warning);
                }

                if (containedIpdu is IStandardIPDU)
                {
                    #region ********** StandardIPDU ***********************
                    // A secured PDU header is only acted on for dynamic containers, so setting it
                    // here is reported and otherwise ignored.
                    if (securedIpdu.UseSecuredPduHeader_isSet)
                    {
                        channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.SecureHeaderOnNonDynamicContainerIPDU, securedIpdu.ShortName), ErrorSeverity.Warning);
                    }
                    IStandardIPDU cipdu = (IStandardIPDU)containedIpdu;
                    //containedIpdu: standard ipdu
                    AddStandardSignals(messageElement,messageName, cipdu, message, messageIdentifier, usedFrameTriggering, channelMetaInfo, signalsInFrame);

                    if (securingAllowed == true)
                    {
                        // The count taken before the SecOC signals are added marks where they
                        // start in signalsInFrame and is handed to AddSecOcDataForIPDU.
                        int countSignalsBeforeAddingSecOCSignals = signalsInFrame.Count();
                        message.AddListElement(CreateSecOCSignals(message, cipdu, securedIpdu, securedIpduInstance, messageIdentifier, receivingNodes, channelMetaInfo, signalsInFrame, false));

                        AddSecOcDataForIPDU(message, messageName, cipdu, securedIpdu, securedIpduInstance, usedFrameTriggering, null, channelMetaInfo, signalsInFrame, countSignalsBeforeAddingSecOCSignals, 0, _mmData);
                    }

                    // E2E protection data is added whether or not securing is allowed.
                    AddE2EProtectionDataForStandardIPDU(message, messageName, messageIdentifier, cipdu, securedIpduInstance, channelMetaInfo);
                }
                #endregion ****** ENDE STANDARDIPDU *****************************************
                else if (containedIpdu is IMultiplexedIPDU)
                {
                    #region ############ Multiplexed IPDU ##################
                    if (securedIpdu.UseSecuredPduHeader_isSet)
                    {
                        channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.SecureHeaderOnNonDynamicContainerIPDU, securedIpdu.ShortName), ErrorSeverity.Warning);
                    }
                    //Put all signals in one struct and add security signals
                    IMultiplexedIPDU multiplexedIpdu = (IMultiplexedIPDU)containedIpdu;
                    // SecOC signals are only added when the multiplexed IPDU was processed
                    // completely; otherwise only an error is logged here.
                    if (ProcessMultiplexedIPDU(multiplexedIpdu, securedIpduInstance, messageElement, messageName, message, messageIdentifier, usedFrameTriggering,
                        channelMetaInfo, signalsInFrame, receivingNodes))
                    {
                        if (securingAllowed == true)
                        {
                            int countSignalsBeforeAddingSecOCSignals = signalsInFrame.Count();
                            message.AddListElement(CreateSecOCSignals(message, multiplexedIpdu, securedIpdu, securedIpduInstance, messageIdentifier, receivingNodes, channelMetaInfo, signalsInFrame, false));

                            AddSecOcDataForIPDU(message, messageName, multiplexedIpdu, securedIpdu, securedIpduInstance, usedFrameTriggering, null, channelMetaInfo, signalsInFrame, countSignalsBeforeAddingSecOCSignals, 0, _mmData);
                        }
                    }
                    else
                    {
                        channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.Multiplexed_IPDU_Incomplete, multiplexedIpdu.ShortName), ErrorSeverity.Error);
                    }
                    #endregion ########### ENDE MULTIPLEXED IPDU ########################
                }
                else if (containedIpdu is IContainerIPDU)
                {
                    #region ************ CONTAINER IPDU ******************************
                    // A container is handled only when this secured IPDU is not itself contained;
                    // a contained secured IPDU wrapping another container is reported as a warning
                    // and nothing is added.
                    if (securedIPDUisContained == false)
                    {
                        IContainerIPDU cIpdu = (IContainerIPDU)containedIpdu;

                        // The container prefix is applied through the ref parameter, so the caller
                        // also sees the new name.
                        messageName = MESSAGENAME_CNTR_PREFIX + messageName;

                        // DisplayName gets the full prefixed name before any shortening, while
                        // Name below may hold the shortened one.
                        message.AddElement(new StringAttribute("DisplayName", messageName));
                        if (messageName.Length > MAX_NAME_LENGTH)
                        {
                            var tooLongMessageName = messageName;
                            messageName = ShortenName(messageName, string.Empty, string.Empty, MAX_NAME_LENGTH);
                            channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.PreventMessageNamesLongerThan, MAX_NAME_LENGTH.ToString(), tooLongMessageName, messageName), ErrorSeverity.Warning);
                        }
                        message.AddElement(new StringAttribute("Name", messageName));
                        // The channel meta info is updated with the final, possibly shortened,
                        // name.
                        channelMetaInfo.FrameUpdateName(messageName, messageIdentifier);
                        #region ###### STATIC CONTAINERIPDU ##########
                        // Static containers: the header flag is only warned about, SecOC signals
                        // are added when allowed, and then a synthetic signal struct for the
                        // container and the structs from ProcessStaticContainerIpdu follow.
                        if (cIpdu.HeaderType_isSet && cIpdu.HeaderType == EContainerIPDUHeaderType.Static)
                        {
                            if (securedIpdu.UseSecuredPduHeader_isSet)
                            {
                                channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.SecureHeaderOnNonDynamicContainerIPDU, securedIpdu.ShortName), ErrorSeverity.Warning);
                            }

                            //remaining size for secoc signals should be byte aligned
                            if ((securedIpdu.FreshnessValueTxLength + securedIpdu.AuthInfoTxLength) % 8 != 0)
                            {
                                // Freshness value and authenticator together must fill whole
                                // bytes, e.g. 24 + 64 = 88 bits passes while 28 + 64 = 92 does
                                // not; failing this only disables securing.
                                channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.FreshnesAuthNotByteAligned, securedIpdu.FreshnessValueTxLength, securedIpdu.AuthInfoTxLength), ErrorSeverity.Warning);
                                securingAllowed = false;
                            }

                            // End position of the secured content: the instance's normalized start
                            // bit plus the container payload, freshness value and authenticator
                            // lengths, e.g. 0 + 64 + 8 + 24 = 96.
                            long secondStructStartBit = normalizeIPDUStartBitPosition(securedIpduInstance.Layout.StartBitPosition, securedIpduInstance.Layout.IsStartBitLsb, securedIpduInstance.Layout.Endianness, (int)securedIpduInstance.IPDU.PayloadLength);
                            secondStructStartBit += cIpdu.PayloadLength + securedIpdu.FreshnessValueTxLength + securedIpdu.AuthInfoTxLength;

                            // If the secured IPDU's declared payload length is below that end
                            // position, e.g. 80 against 96, securing is disabled but the container
                            // is still processed.
                            if (securedIpdu.PayloadLength < secondStructStartBit)
                            {
                                channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.SecuredIPDUPayloadTooSmall, cIpdu.PayloadLength, securedIpdu.FreshnessValueTxLength, securedIpdu.AuthInfoTxLength, securedIpdu.PayloadLength), ErrorSeverity.Warning);
                                securingAllowed = false;
                            }

                            if (securingAllowed == true)
                            {
                                message.AddListElement(CreateSecOCSignals(message, cIpdu, securedIpdu, securedIpduInstance, messageIdentifier, receivingNodes, channelMetaInfo, signalsInFrame, false));

                                // Here the count is read after CreateSecOCSignals has run, so it
                                // includes the SecOC signals, unlike the standard and multiplexed
                                // branches, which read it before.
                                AddSecOcDataForIPDU(message, messageName, cIpdu, securedIpdu, securedIpduInstance, usedFrameTriggering, null, channelMetaInfo, signalsInFrame, signalsInFrame.Count(), 0, _mmData);
                            }

                            // The synthetic struct for the container is added whether securing
                            // happened or not, and its contained IPDUs are then collected for the
                            // caller.
                            message.AddListElement(CreateSignalStructSynthetic(messageElement, message, securedIpduInstance, cIpdu, messageIdentifier, GEN_CNTR_SIGNAL_PREFIX, GEN_CNTR_SIGNAL_SUFFIX, channelMetaInfo, signalsInFrame, true, true));
                            containedIPduMessageStructs.AddRange(ProcessStaticContainerIpdu(messageElement, messageName, cIpdu, message, messageIdentifier, usedFrameTriggering, channelMetaInfo, signalsInFrame, brsActive, securedIpduInstance));

                        }
                        #endregion ########## END STATIC CONTAINER IPDU #####################
                        #region ######## Dynamic Container IPDU ################################
                        else if (cIpdu.HeaderType_isSet)
                        {
                            // Dynamic containers: compute the bytes needed up to the end of the
                            // secured content, including the secured PDU header when one is used,
                            // and grow the frame to a valid CAN FD length if needed.
                            long secondStructStartBit = normalizeIPDUStartBitPosition(securedIpduInstance.Layout.StartBitPosition, securedIpduInstance.Layout.IsStartBitLsb, securedIpduInstance.Layout.Endianness, (int)securedIpduInstance.IPDU.PayloadLength);
                            secondStructStartBit += cIpdu.PayloadLength + securedIpdu.FreshnessValueTxLength + securedIpdu.AuthInfoTxLength;

                            long securedIPDUHeaderLength = 0;

                            // With the header flag set but a header length of 0, the whole IPDU is
                            // abandoned; without the flag only a warning is logged and processing
                            // goes on with no header bits.
                            if (securedIpdu.UseSecuredPduHeader_isSet)
                            {
                                securedIPDUHeaderLength = GetSecuredHeaderBitLength(securedIpdu);

                                if (securedIPDUHeaderLength == 0)
                                {
                                    channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.SecuringDynamicContainer_NO_HEADER, cIpdu.ShortName), ErrorSeverity.Warning);
                                    return null;
                                }
                            }
                            else
                            {
                                channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.SecuringDynamicContainer_NO_HEADER, cIpdu.ShortName), ErrorSeverity.Warning);
                            }

                            secondStructStartBit += securedIPDUHeaderLength;

                            // Bits are rounded up to whole bytes, e.g. 0 + 128 + 8 + 24 + 32 = 192
                            // bits gives 24 bytes, and 193 bits would give 25.
                            secondStructStartBit = (long)Math.Ceiling(secondStructStartBit / 8.0);
                            //maximum allowed CAN-FD DLC
                            long maxDLCValue = (int)Enum.GetValues(typeof(CANFD_DLCs)).Cast<CANFD_DLCs>().Last();

                            // maxDLCValue is the largest CANFD_DLCs value, since Enum.GetValues
                            // lists members in ascending value order; a need beyond it aborts the
                            // IPDU with an error before anything is added.
                            if (secondStructStartBit > maxDLCValue)
                            {
                                channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.RequiredFrameLengthExceedsMaxDLC, messageName, secondStructStartBit, maxDLCValue, secondStructStartBit - maxDLCValue), ErrorSeverity.Error);
                                return null;
                            }

                            // ensure space for authInfoTx & triplet
                            if (messageElement.PayloadLength * 8 < securedIPDUHeaderLength + cIpdu.PayloadLength + securedIpdu.FreshnessValueTxLength + securedIpdu.AuthInfoTxLength)
                            {
                                // The frame is raised to the smallest DLC value that holds the
                                // required bytes; the ascending enum order makes the first match
                                // the smallest, and the earlier max check ensures one exists. The
                                // size test counts header and lengths but not the start bit, while
                                // the target size includes it.
                                foreach (CANFD_DLCs canFdDlc in Enum.GetValues(typeof(CANFD_DLCs)))
                                {
                                    if ((int)canFdDlc >= secondStructStartBit)
                                    {
                                        messageElement.PayloadLength = (int)canFdDlc;
                                        message.AddElement(new IntAttribute("Size", (int)canFdDlc));
                                        break;
                                    }
                                }
                                channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.FrameHoldingSecuredDynamicContainerTooSmall, securedIpdu.ShortName, cIpdu.ShortName), ErrorSeverity.Warning);
                            }

                            // A payload length that is not a CANFD_DLCs value is rounded up to the
                            // next defined one, and a warning records the old and new lengths; if
                            // no defined value is large enough, the length stays unchanged but the
                            // warning is still logged.
                            if (!Enum.IsDefined(typeof(CANFD_DLCs), (CANFD_DLCs)(int)messageElement.PayloadLength))
                            {
                                long notAllowedPayloadLength = messageElement.PayloadLength;
                                foreach (CANFD_DLCs canFdDlc in Enum.GetValues(typeof(CANFD_DLCs)))
                                {
                                    if ((int)canFdDlc >= messageElement.PayloadLength)
                                    {
                                        messageElement.PayloadLength = (int)canFdDlc;
                                        message.AddElement(new IntAttribute("Size", (int)canFdDlc));
                                        break;
                                    }
                                }
                                channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.NotAllowedCANFDDLCValue, notAllowedPayloadLength, messageIdentifier, messageElement.PayloadLength), ErrorSeverity.Warning);
                            }

                            //remaining size for secoc signals should be byte aligned
                            if ((securedIpdu.FreshnessValueTxLength + securedIpdu.AuthInfoTxLength) % 8 != 0)
                            {
                                channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.FreshnesAuthNotByteAligned, securedIpdu.FreshnessValueTxLength, securedIpdu.AuthInfoTxLength), ErrorSeverity.Warning);
                                securingAllowed = false;
                            }

                            if (securingAllowed == true)
                            {
                                // The final argument is true here and false in every other
                                // CreateSecOCSignals call of this method.
                                message.AddListElement(CreateSecOCSignals(message, cIpdu, securedIpdu, securedIpduInstance, messageIdentifier, receivingNodes, channelMetaInfo, signalsInFrame, true));

                                AddSecOcDataForIPDU(message, messageName, cIpdu, securedIpdu, securedIpduInstance, usedFrameTriggering, null, channelMetaInfo, signalsInFrame, signalsInFrame.Count(), 0, _mmData);
                            }

                            message.AddListElement(CreateSignalStructSynthetic(messageElement, message, securedIpduInstance, cIpdu, messageIdentifier, GEN_CNTR_SIGNAL_PREFIX, GEN_CNTR_SIGNAL_SUFFIX, channelMetaInfo, signalsInFrame, true, true));
                            // Dynamic containers are processed by ProcessContainerIpdu rather than
                            // by the static variant.
                            containedIPduMessageStructs.AddRange(ProcessContainerIpdu(messageElement, messageName, cIpdu, message, messageIdentifier, usedFrameTriggering, channelMetaInfo, signalsInFrame, brsActive, securedIpduInstance));
                        }
                        else if (!cIpdu.HeaderType_isSet)
                        {
                            // Without a header type the container is neither secured nor
                            // processed; only the renaming above has taken effect.
                            channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.ContainerIpdu_HeaderType_Missing, cIpdu.ShortName), ErrorSeverity.Error);
                        }
                        #endregion ####### DYNAMIC CONTAINER IPDU ####################################
                    }
                    else
                    {
                        channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.ContainerIpdu_ReferencesContainerIpdu, messageName, securedIpdu.ShortName), ErrorSeverity.Warning);
                    }
                    #endregion ********** END CONTAINER IPDU *****************************
                }//if (containedIpdu is IContainerIPDU)
                else
                {
                    // Case: SECURED IPDU references another SECURED IPDU. No support by AUTOSAR specification
                    channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.SecuredIPDUWithUnsupportedAuthIPDUFormat, securedIpdu.ShortName, containedIpdu.ShortName), ErrorSeverity.Warning);
                }

                // The payload's structures have already been added to message and the passed-in
                // collections, so null is returned after every handled case.
                return null;
            }
            else
            {
                // Without a payload nothing is added to message; only a warning names the secured
                // IPDU.
                channelMetaInfo.AddFrameError(messageIdentifier, string.Format(ErrorMessages.AuthIPDUInSecIPDUNotSet, securedIpdu.ShortName), ErrorSeverity.Warning);
                return null;
            }
        }
    }
}
