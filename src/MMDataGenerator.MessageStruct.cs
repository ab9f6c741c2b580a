/*
 * Turns one CAN frame from the bus data model into message structures for the adCAN structure
 * output, with one message for each CAN frame triggering on the channel now being generated.
 * CreateMessageStruct first resolves the hardware ID and rejects any ID that clashes with a
 * message already recorded in exportedMessages. It then sets the names, sender and receiver nodes,
 * size and comment, and passes the chosen IPDU instance to standard, multiplexed, container or
 * secured IPDU processing. Every accepted message is appended to exportedMessages, so the clash
 * check relies on this shared list growing as frames are handled one after another; CAN-FD bit
 * rate switch data is gathered in exported_CANFD_BRS_Attributes along the way. Problems go to the
 * ChannelMetaInfo as global or frame errors and warnings instead of being thrown, and
 * ProcessMultiplexedIPDU checks a multiplexed IPDU's segments before choosing a masked or
 * non-masked signal layout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using dSPACE.Common.BusData.Model.Interfaces;
using SynoBex.MStructure;

using ErrorMessages = SynoBex.Properties.ErrorMessages;

namespace SynoBex
{
    /// <summary>
    /// Private class for creating adCAN structure files.
    /// </summary>
    internal partial class MMDataGenerator
    {
        #region MM Structures generation

        //MM Structure

        /// <summary>
        /// Creates a message structure for the given <paramref name="messageElement"/>.
        /// The following attributes will be created: 
        /// ID, Name, comment, described in ASAM MCD-2 DEV
        /// SenderName, MsgSendNodes, MsgReceiveNodes, Size, described in ASAM MCD-2 CAN
        /// Next to these attributes, the Signals structure is created, which contains all the signals of the message
        /// </summary>
        /// <param name="messageElement">the frame object from the TAE object model</param>
        /// <param name="channelMetaInfo">the meta info for errors and warnings</param>
        /// <returns>the created structure object</returns>
        private List<IMStructElement> CreateMessageStruct(
                IFrame messageElement,
                ChannelMetaInfo channelMetaInfo)
        {
            // Holds each accepted message structure, followed by the sub-structures built for its
            // container or secured IPDU content. It stays empty when no CAN triggering on the
            // current channel yields a message, but the method returns null instead when an ID,
            // name or payload check discards the frame.
            List<IMStructElement> containerList = new List<IMStructElement>();

            // The frame is still exported with several IPDU instances; only one instance is chosen
            // further below, so this warning is the only trace of the others.
            if (messageElement.IPDUInstances.Count > 1)
            {
                string messageName = messageElement.ShortName;
                channelMetaInfo.AddGlobalError(string.Format(
                    ErrorMessages.MultipleIPDUInstanceAtTheFrame,
                    messageName), ErrorSeverity.Warning);
            }

            // Only triggerings on currentChannelReference are handled, so a frame placed on
            // several channels yields messages only for the channel being generated; a triggering
            // that is not a CAN triggering passes through the loop without output.
            foreach (IFrameTriggering frameTriggering in messageElement.FrameTriggerings.Where(f => f.Channel == currentChannelReference))
            {
                List<IMStructElement> subcontainers = new List<IMStructElement>();

                if (frameTriggering is ICANFrameTriggering)
                {
                    Structure message = factory.CreateStructure(StructureTypes.Message);
                    // here we get the real hardware can id
                    bool idSet = false;
                    // The ID is derived from this frame triggering, so one frame can produce
                    // different IDs on different triggerings; idSet reports whether any ID could
                    // be found.
                    long messageIdentifier = GetCanMessageIdentifier(messageElement, (ICANFrameTriggering)frameTriggering, messageElement.ShortName, out idSet, channelMetaInfo);
                    // Returning null leaves the whole method, so structures already built for
                    // earlier triggerings of this frame are not returned either, and the caller
                    // must expect null as well as an empty list.
                    if (!idSet)
                    {
                        //No ID defined -> just skip the message
                        return null;
                    }
                    // The new ID is compared with the ID recomputed for each message exported so
                    // far. On the first match an error naming both frames and their triggering
                    // short names is reported, and this triggering produces no message. A rejected
                    // triggering is not added to exportedMessages, so later triggerings with the
                    // same ID are still compared against the message that was exported first.
                    bool idMessageError = false;

                    // check if there is a multi instance id assignment create an error
                    foreach (FrameToFrameTriggeringMapping exportedMessage in exportedMessages)
                    {
                        bool isIDFromexportedMessageSet = false;
                        // The exported entry's ID is recomputed from its own frame and triggering
                        // through the same lookup, so both sides follow the same identifier rules;
                        // entries whose lookup finds no ID are passed over.
                        long exportedMessageIdentifier = GetCanMessageIdentifier(exportedMessage.Frame, exportedMessage.FrameTriggering, exportedMessage.Frame.ShortName, out isIDFromexportedMessageSet, channelMetaInfo);
                        if (isIDFromexportedMessageSet)
                        {
                            if (messageIdentifier == exportedMessageIdentifier)
                            {
                                // The ID printed in the error is the raw Identifier of this
                                // triggering, or 0 when it is unset, not the derived
                                // messageIdentifier.
                                long canid = 0;
                                if (frameTriggering.Identifier_isSet)
                                {
                                    canid = Convert.ToInt64(frameTriggering.Identifier);
                                }
                                string from = FrameExtension.GetUniqueFrameName(messageElement, (ICANFrameTriggering)frameTriggering);
                                string fromInstance = string.Empty;
                                if (frameTriggering.ShortName_isSet)
                                {
                                    fromInstance = frameTriggering.ShortName;
                                }
                                string to = FrameExtension.GetUniqueFrameName(exportedMessage.Frame, exportedMessage.FrameTriggering);
                                string toInstance = string.Empty;
                                if (exportedMessage.FrameTriggering.ShortName_isSet)
                                {
                                    toInstance = exportedMessage.FrameTriggering.ShortName;
                                }
                                channelMetaInfo.AddGlobalError(string.Format(ErrorMessages.MultipleFrameTriggeringUsingTheSameID, to, toInstance, canid.ToString(), from, fromInstance), ErrorSeverity.Error);
                                idMessageError = true;
                                // Only the first clash is reported for each triggering.
                                break;
                            }

                        }
                    }
                    if (!idMessageError)
                    {
                        // The derived ID is the first attribute of the structure, and later frame
                        // errors are keyed by this same value.
                        message.AddElement(new IntAttribute("ID", messageIdentifier));

                        string uniqueFrameName;
                        string messageDisplayName = string.Empty;
                        List<string> warningsAppendix;

                        // A frame without a short name cannot be named, so the else branch reports
                        // it, marks it discarded and ends the method with null.
                        if (messageElement.ShortName_isSet)
                        {
                            // Warnings collected here are reported only after FrameAdded below has
                            // registered the frame under messageIdentifier.
                            warningsAppendix = new List<string>();

                            // unique frame name
                            uniqueFrameName = FrameExtension.GetUniqueFrameName(messageElement, (ICANFrameTriggering)frameTriggering);

                            // original application name must be unique
                            if (uniqueFrameName != messageElement.ShortName)
                            {
                                warningsAppendix.Add(Properties.ErrorMessages.Frame_Name_NotUnique);
                            }

                            // DisplayName keeps the full unique name, while Name may be shortened
                            // below; messageDisplayName keeps that full text so the length warning
                            // can show the old and new names together.
                            messageDisplayName = uniqueFrameName;

                            message.AddElement(new StringAttribute("DisplayName", messageDisplayName));

                            // prevent the message names to have a length that exeeds the maximum name length
                            // canape does not support longer names
                            if (uniqueFrameName.Length > MAX_NAME_LENGTH)
                            {
                                // ShortenName is called with empty prefix and suffix and cuts the
                                // name to at most MAX_NAME_LENGTH, so Name and DisplayName differ
                                // only for names that are too long.
                                uniqueFrameName = ShortenName(uniqueFrameName, string.Empty, string.Empty, MAX_NAME_LENGTH);

                                channelMetaInfo.AddFrameError(messageIdentifier, string.Format(Properties.ErrorMessages.PreventMessageNamesLongerThan, MAX_NAME_LENGTH.ToString(), messageDisplayName, uniqueFrameName), ErrorSeverity.Warning);
                            }

                            message.AddElement(new StringAttribute("Name", uniqueFrameName));

                            // Registers the name under messageIdentifier, which is passed twice;
                            // for container IPDUs, FrameUpdateName below later renames this entry.
                            channelMetaInfo.FrameAdded(uniqueFrameName, messageIdentifier, messageIdentifier);

                            // set all collected warnings
                            if (warningsAppendix.Count > 0)
                            {
                                foreach (string warningsAppendixElement in warningsAppendix)
                                {
                                    channelMetaInfo.AddFrameError(messageIdentifier, warningsAppendixElement, ErrorSeverity.Warning);
                                }
                            }

                        }
                        else
                        {
                            channelMetaInfo.AddGlobalError(ErrorMessages.FrameMissing, ErrorSeverity.Warning);
                            // The current frame is marked discarded before null is returned, so
                            // the meta info does not count it as exported.
                            channelMetaInfo.CurrentFrameDiscarded();
                            return null;
                        }

                        // MsgSendNodes lists each sending ECU's short name once, skipping ECUs
                        // whose name is unset. For example, ECUs A, B and A give the values A and
                        // B.
                        IEnumerable<IECU> sendingECUS = GetSendingECUS(messageElement, (ICANFrameTriggering)frameTriggering);
                        StringCellArrayAttribute msgSendNodes = new StringCellArrayAttribute("MsgSendNodes");
                        bool canFD_BrsFound = false;
                        bool gsBrsActive = false;
                        // Both flags stay false unless the triggering uses CAN-FD transport;
                        // gsBrsActive is also handed on to container and secured IPDU processing
                        // further below.
                        GetCanBitRateSwitch((ICANFrameTriggering)frameTriggering, out canFD_BrsFound, out gsBrsActive);

                        if (sendingECUS != null && sendingECUS.Count() > 0)
                        {
                            foreach (IECU ecu in sendingECUS)
                            {
                                if (ecu.ShortName_isSet)
                                {
                                    if (!msgSendNodes.ContainsValue(ecu.ShortName))
                                    {
                                        msgSendNodes.AddValue(ecu.ShortName);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no known sender, the cell array holds one empty string instead
                            // of no entries at all.
                            msgSendNodes.AddValue(string.Empty);
                        }
                        message.AddElement(msgSendNodes);
                        if (canFD_BrsFound)
                        {
                            // For CAN-FD triggerings a pair of the ID and 1 or 0 for the bit rate
                            // switch is recorded; Convert.ToInt32 turns true into 1 and false into
                            // 0. The ID is looked up again through the overload that takes no
                            // name.
                            long canMsgId = GetCanMessageIdentifier(messageElement, (ICANFrameTriggering)frameTriggering, out idSet, channelMetaInfo);
                            exported_CANFD_BRS_Attributes.Add(new Tuple<long, int>(Convert.ToInt64(canMsgId), Convert.ToInt32(gsBrsActive)));

                        }
                        /*
                         * Sender node of a ADCAN Message shall be the sender if this frame triggering is active. 
                        */
                        if (sendingECUS.Count() > 0)
                        {
                            // Only the first sending ECU in the returned order becomes SenderName;
                            // any further senders appear only in MsgSendNodes.
                            message.AddElement(new StringAttribute("SenderName", sendingECUS.First().ShortName));
                        }
                        else
                        {
                            channelMetaInfo.AddFrameError(messageIdentifier, string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.ErrorMessages.SendingEcusMissing, uniqueFrameName), ErrorSeverity.Warning);
                        }

                        // Receivers are deduplicated the same way as senders, but no empty
                        // placeholder is added. An empty MsgReceiveNodes is still attached with a
                        // warning, and this attribute is later passed to the GTS, multiplexed and
                        // secured IPDU processing.
                        IEnumerable<IECU> receivingECUS = GetReceivingECUS(messageElement, (ICANFrameTriggering)frameTriggering);
                        StringCellArrayAttribute msgReceiveNodes = new StringCellArrayAttribute("MsgReceiveNodes");
                        if (receivingECUS != null && receivingECUS.Count() > 0)
                        {
                            foreach (IECU ecu in receivingECUS)
                            {
                                if (ecu.ShortName_isSet)
                                {
                                    if (!msgReceiveNodes.ContainsValue(ecu.ShortName))
                                    {
                                        msgReceiveNodes.AddValue(ecu.ShortName);
                                    }
                                }
                            }
                        }
                        else
                        {
                            channelMetaInfo.AddFrameError(messageIdentifier, string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.ErrorMessages.ReceivingEcusOfMessageMissing, uniqueFrameName), ErrorSeverity.Warning);
                        }
                        message.AddElement(msgReceiveNodes);

                        // Worked cases: a PayloadLength of 8 gives Size 8; a set length of 0
                        // reports a warning, discards the frame and returns null; an unset length
                        // gives Size 8 along with a warning.
                        if (messageElement.PayloadLength_isSet)
                        {
                            if (messageElement.PayloadLength > 0)
                            {
                                message.AddElement(new IntAttribute("Size", messageElement.PayloadLength));
                            }
                            else
                            {
                                channelMetaInfo.AddGlobalError(string.Format(System.Globalization.CultureInfo.InvariantCulture, ErrorMessages.FramePayloadIsZero, uniqueFrameName), ErrorSeverity.Warning);
                                channelMetaInfo.CurrentFrameDiscarded();
                                return null;
                            }
                        }
                        else
                        {
                            message.AddElement(new IntAttribute("Size", 8));
                            channelMetaInfo.AddFrameError(messageIdentifier, string.Format(System.Globalization.CultureInfo.InvariantCulture, ErrorMessages.FrameSizeDefaultSet, uniqueFrameName), ErrorSeverity.Warning);
                        }

                        // One name list is shared by every signal-building call below for this
                        // message, while the container counter signals get lists of their own.
                        List<string> signalsInFrame = new List<string>();

                        // e.g. Which IPduInstance should we per default use
                        IIPDUInstance ipduInstance = null;

                        // only if there are IPDUInstances associated with this message
                        if (messageElement.IPDUInstances.Count != 0)
                        {
                            //If there is no IPDU triggering we take the first one
                            if (frameTriggering.IPDUTriggerings.Count == 0)
                            {
                                ipduInstance = messageElement.IPDUInstances.FirstOrDefault();
                            }
                            else
                            {
                                // this is a heuristic, if there are more the first one is used, what is the right one?
                                IIPDUTriggering ipduTriggering = frameTriggering.IPDUTriggerings.FirstOrDefault();
                                if (ipduTriggering.IPDU != null)
                                {
                                    // Picks the instance whose IPDU ID matches the first IPDU
                                    // triggering. For example, with instances A (IPDU 1) and B
                                    // (IPDU 2) and a first triggering pointing at IPDU 2, B is
                                    // used; if the triggering points at an IPDU with no instance,
                                    // or has no IPDU, A is used.
                                    var ipduId = ipduTriggering.IPDU.ID;
                                    IEnumerable<IIPDUInstance> stcIpduInstances = messageElement.IPDUInstances.Where(instance => instance.IPDU.ID == ipduId);

                                    if (stcIpduInstances.Count() > 0)
                                    {
                                        ipduInstance = stcIpduInstances.FirstOrDefault();
                                    }
                                    else
                                    {
                                        ipduInstance = messageElement.IPDUInstances.FirstOrDefault();
                                    }
                                }
                                else
                                {
                                    ipduInstance = messageElement.IPDUInstances.FirstOrDefault();
                                }
                            }
                        }

                        // no provided ipduInstance: only the frame data is written
                        if (ipduInstance != null)
                        {
                            // The update bit signal is added only for standard and multiplexed
                            // IPDUs, and before the alignment and start bit checks, so it is
                            // present even when the IPDU content is skipped below.
                            if (ipduInstance.UpdateBitPosition_isSet)
                            {
                                if (ipduInstance.IPDU is IStandardIPDU || ipduInstance.IPDU is IMultiplexedIPDU)
                                {
                                    if (ipduInstance.IPDU != null)
                                    {
                                        AddUpdateBitSignal_IPDU(ipduInstance, message, messageIdentifier, channelMetaInfo, signalsInFrame);
                                    }
                                }
                            }


                            // A start bit that is not byte aligned only raises a warning;
                            // processing goes on with the same layout.
                            if (!checkInstanceByteAlignment(ipduInstance.Layout.StartBitPosition, ipduInstance.Layout.IsStartBitLsb))
                            {
                                string errorMessage = string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.ErrorMessages.InstanceNotByteAligned, uniqueFrameName);
                                channelMetaInfo.AddFrameError(messageIdentifier, errorMessage, ErrorSeverity.Warning);
                            }

                            bool skipIpdu = false;
                            if (ipduInstance.IPDU != null)
                            {
                                int startBitPosition = ipduInstance.Layout.StartBitPosition;
                                // The normalized position is computed from the start bit, its bit
                                // numbering, the endianness and the IPDU payload length. A
                                // negative result is reported with both raw and normalized
                                // positions, and the IPDU's content is then skipped while the
                                // message itself is still exported.
                                int normalizedStartPos = normalizeIPDUStartBitPosition(startBitPosition, ipduInstance.Layout.IsStartBitLsb, ipduInstance.Layout.Endianness, (int)ipduInstance.IPDU.PayloadLength);
                                if (normalizedStartPos < 0)
                                {
                                    channelMetaInfo.AddFrameError(messageIdentifier, string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.ErrorMessages.WrongEndianessStartBitPosition, ipduInstance.ShortName, startBitPosition, normalizedStartPos, uniqueFrameName), ErrorSeverity.Error);
                                    skipIpdu = true;
                                }
                            }

                            if (!skipIpdu)
                            {
                                if (ipduInstance.IPDU is IStandardIPDU)
                                {
                                    // process standard IPDU's
                                    IStandardIPDU ipdu = (IStandardIPDU)ipduInstance.IPDU;

                                    // For GTS PDUs the signals come from CreateGtsSignals, and
                                    // time domain data is added for each global time domain of
                                    // each IPDU triggering of this IPDU, not only the one used by
                                    // this frame.
                                    if (ipdu.PDUType_isSet && ipdu.PDUType == EPDUType.Gts)
                                    {
                                        message.AddListElement(CreateGtsSignals(message, ipdu, messageIdentifier, msgReceiveNodes, channelMetaInfo, signalsInFrame));

                                        foreach (IGlobalTimeDomain timeDomain in ipdu.IPDUTriggerings.SelectMany(ipduTriggering => ipduTriggering.GlobalTimeDomains))
                                        {
                                            AddGtsDataForStandardIPDU(message, messageIdentifier, timeDomain, channelMetaInfo);
                                        }
                                    }
                                    // PDU does not contain signals and with that is handled as a precompiled = raw PDU
                                    else if (ipdu.SignalInstances.Count == 0 && ipdu.PayloadLength_isSet)
                                    {
                                        // A standard IPDU with no signal instances but a set
                                        // payload length gets a single generated signal named with
                                        // GEN_SIGNAL_PREFIX instead of modelled signals.
                                        message.AddListElement(CreateSignalStructSynthetic(messageElement, message, ipduInstance, ipdu, messageIdentifier, GEN_SIGNAL_PREFIX, string.Empty, channelMetaInfo, signalsInFrame, false, false));
                                    }
                                    else
                                    {
                                        // AddStandardSignals returns the structure to go on with,
                                        // which replaces message, and E2E protection data is added
                                        // to that returned structure. A signal-less IPDU whose
                                        // payload length is unset also ends up in this branch.
                                        message = AddStandardSignals(messageElement, uniqueFrameName, ipdu, message, messageIdentifier, (ICANFrameTriggering)frameTriggering, channelMetaInfo, signalsInFrame);

                                        AddE2EProtectionDataForStandardIPDU(message, uniqueFrameName, messageIdentifier, ipdu, ipduInstance, channelMetaInfo);
                                    }
                                }
                                else if (ipduInstance.IPDU is IMultiplexedIPDU)
                                {
                                    IMultiplexedIPDU ipdu = (IMultiplexedIPDU)ipduInstance.IPDU;

                                    if (!ProcessMultiplexedIPDU(ipdu,
                                            ipduInstance,
                                            messageElement,
                                            uniqueFrameName,
                                            message,
                                            messageIdentifier,
                                            (ICANFrameTriggering)frameTriggering,
                                            channelMetaInfo,
                                            signalsInFrame,
                                            msgReceiveNodes))
                                    {
                                        // A rejected multiplexed IPDU adds no mux signals, and the
                                        // message gets an error together with a Size of 8.
                                        channelMetaInfo.AddFrameError(messageIdentifier, string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.ErrorMessages.Multiplexed_IPDU_Incomplete, ipdu.ShortName), ErrorSeverity.Error);
                                        // since data layout is unknown we allow up to 8 byte long data
                                        message.AddElement(new IntAttribute("Size", 8));
                                    }
                                }
                                else if (ipduInstance.IPDU is IContainerIPDU)
                                {
                                    IContainerIPDU ipdu = (IContainerIPDU)ipduInstance.IPDU;

                                    // since we do have a container ipdu we know that the messagecount
                                    // value is represented using a generated signal, we have to change
                                    // the name of the message to a generated name e.g.
                                    // MSG_MessageName_Cntr
                                    uniqueFrameName = MESSAGENAME_CNTR_PREFIX + uniqueFrameName;
                                    // For example, a frame named X is renamed
                                    // MESSAGENAME_CNTR_PREFIX followed by X. The new DisplayName
                                    // and Name attributes come after those set earlier, and
                                    // FrameUpdateName renames the entry that FrameAdded
                                    // registered. The possibly shortened name is what the
                                    // container processing and exportedMessages receive.
                                    messageDisplayName = uniqueFrameName;
                                    message.AddElement(new StringAttribute("DisplayName", messageDisplayName));

                                    if (uniqueFrameName.Length > MAX_NAME_LENGTH)
                                    {
                                        uniqueFrameName = ShortenName(uniqueFrameName, string.Empty, string.Empty, MAX_NAME_LENGTH);

                                        channelMetaInfo.AddFrameError(messageIdentifier, string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.ErrorMessages.PreventMessageNamesLongerThan, MAX_NAME_LENGTH.ToString(), messageDisplayName, uniqueFrameName), ErrorSeverity.Warning);
                                    }

                                    message.AddElement(new StringAttribute("Name", uniqueFrameName));
                                    // update canape's frame entry 
                                    channelMetaInfo.FrameUpdateName(uniqueFrameName, messageIdentifier);

                                    // static
                                    if (ipdu.HeaderType_isSet && ipdu.HeaderType == EContainerIPDUHeaderType.Static)
                                    {
                                        // The counter signal gets its own name list, so it does
                                        // not enter signalsInFrame. The contained IPDUs are built
                                        // with signalsInFrame and returned as separate structures
                                        // in subcontainers, which follow the message in the
                                        // result.
                                        List<string> signalsInContainerFrame = new List<string>();

                                        // Add MessageCount Signal to the message
                                        message.AddListElement(CreateSignalStructSynthetic(messageElement, message, ipduInstance, ipdu, messageIdentifier, GEN_CNTR_SIGNAL_PREFIX, GEN_CNTR_SIGNAL_SUFFIX, channelMetaInfo, signalsInContainerFrame, true, false));

                                        subcontainers.AddRange(ProcessStaticContainerIpdu(
                                            messageElement,
                                            uniqueFrameName,
                                            ipdu,
                                            message,
                                            messageIdentifier,
                                            (ICANFrameTriggering)frameTriggering,
                                            channelMetaInfo,
                                            signalsInFrame,
                                            gsBrsActive,
                                            ipduInstance));
                                    }
                                    else if (ipdu.HeaderType_isSet)
                                    {
                                        // Any header type that is set but not Static is handled
                                        // here through ProcessContainerIpdu, which otherwise works
                                        // the same way as the static case.
                                        List<string> signalsInContainerFrame = new List<string>();

                                        // Add MessageCount Signal to the message
                                        message.AddListElement(CreateSignalStructSynthetic(messageElement, message, ipduInstance, ipdu, messageIdentifier, GEN_CNTR_SIGNAL_PREFIX, GEN_CNTR_SIGNAL_SUFFIX, channelMetaInfo, signalsInContainerFrame, true, false));

                                        subcontainers.AddRange(ProcessContainerIpdu(
                                            messageElement,
                                            uniqueFrameName,
                                            ipdu,
                                            message,
                                            messageIdentifier,
                                            (ICANFrameTriggering)frameTriggering,
                                            channelMetaInfo,
                                            signalsInFrame,
                                            gsBrsActive,
                                            ipduInstance));
                                    }
                                    else if (!ipdu.HeaderType_isSet)
                                    {
                                        // Without a header type only an error and the counter
                                        // signal are produced; no contained IPDU yields a
                                        // structure.
                                        channelMetaInfo.AddFrameError(messageIdentifier,
                                            string.Format(CultureInfo.InvariantCulture,
                                                ErrorMessages.ContainerIpdu_HeaderType_Missing,
                                                ipdu.ShortName), ErrorSeverity.Error);

                                        List<string> signalsInContainerFrame = new List<string>();

                                        message.AddListElement(CreateSignalStructSynthetic(messageElement,
                                            message, ipduInstance, ipdu, messageIdentifier,
                                            GEN_CNTR_SIGNAL_PREFIX, GEN_CNTR_SIGNAL_SUFFIX, channelMetaInfo,
                                            signalsInContainerFrame, true, false));
                                    }

                                    // container IPDU: Contained IPDUs shall not be introduced for Rx-processing
                                    if (ipdu.RxAcceptContainedIPDU_isSet
                                        && ipdu.RxAcceptContainedIPDU == ERxAcceptContainedIPDU.Configure)
                                    {
                                        // Configure for RxAcceptContainedIPDU only raises a
                                        // warning; the contained IPDUs have already been processed
                                        // above.
                                        channelMetaInfo.AddFrameError(messageIdentifier,
                                            string.Format(CultureInfo.InvariantCulture,
                                                ErrorMessages.RxAcceptContainedIPDUAcceptConfigure, ipdu.ShortName),
                                                ErrorSeverity.Warning);
                                    }
                                }
                                else if (ipduInstance.IPDU is ISecuredIPDU)
                                {
                                    ISecuredIPDU ipdu = (ISecuredIPDU)ipduInstance.IPDU;

                                    bool secIdNotIncluded = false;

                                    // Enum.IsDefined passes only values that are named members of
                                    // ESecuredPduHeader; any other numeric value leads to an
                                    // error, and no content is built for this IPDU.
                                    if (Enum.IsDefined(typeof(ESecuredPduHeader), ipdu.UseSecuredPduHeader))
                                    {
                                        if (ipdu.UseAsCryptographicIPdu_isSet && ipdu.UseAsCryptographicIPdu)
                                        {
                                            // uniqueFrameName is passed both by ref and by value.
                                            // The by-value argument is read before the call, so it
                                            // keeps the name as it was, while any change made
                                            // through ref reaches the exportedMessages entry
                                            // below. secIdNotIncluded is always false here.
                                            ProcessCryptographicIpdu(
                                                messageElement,
                                                ref uniqueFrameName,
                                                ipdu,
                                                message,
                                                messageIdentifier,
                                                uniqueFrameName,
                                                messageIdentifier,
                                                (ICANFrameTriggering)frameTriggering,
                                                channelMetaInfo,
                                                signalsInFrame,
                                                ipduInstance,
                                                msgReceiveNodes,
                                                subcontainers,
                                                gsBrsActive,
                                                secIdNotIncluded,
                                                null);
                                        }
                                        else
                                        {
                                            ProcessSecuredIpdu(
                                                messageElement,
                                                ref uniqueFrameName,
                                                ipdu,
                                                message,
                                                messageIdentifier,
                                                (ICANFrameTriggering)frameTriggering,
                                                channelMetaInfo,
                                                signalsInFrame,
                                                ipduInstance,
                                                msgReceiveNodes,
                                                subcontainers,
                                                gsBrsActive,
                                                secIdNotIncluded);
                                        }
                                    }
                                    else
                                    {
                                        channelMetaInfo.AddFrameError(messageIdentifier,
                                            string.Format(CultureInfo.InvariantCulture,
                                                ErrorMessages.UnsupportedUseSecuredPduHeader,
                                                ipdu.ShortName, ipdu.UseSecuredPduHeader), ErrorSeverity.Error);
                                    }
                                }
                            }
                        }

                        // The comment uses the last description whose language starts with EN when
                        // upper-cased, so "en-US" and "EN" both match and a later match overrides
                        // an earlier one. With no match the first entry is used, and with none set
                        // an empty comment attribute is still added.
                        bool descriptionSet = false;

                        //Frame comment
                        string frameDescription = string.Empty;
                        if (messageElement.Description_isSet)
                        {
                            DescriptionStruct[] aDescriptionStructs = messageElement.Description;
                            if (aDescriptionStructs.Length > 0)
                            {
                                for (int i = 0; i < aDescriptionStructs.Length; i++)
                                {
                                    if (aDescriptionStructs[i].Language_isSet && aDescriptionStructs[i].Language.ToUpper().StartsWith("EN"))
                                    {
                                        frameDescription = aDescriptionStructs[i].Description;
                                        descriptionSet = true;
                                    }
                                }
                                if (!descriptionSet)
                                {
                                    frameDescription = aDescriptionStructs[0].Description;
                                }
                            }
                        }
                        message.AddElement(new StringAttribute("comment", frameDescription));



                        // The status bar is advanced once for each exported message.
                        AdvanceStatusBar(message);

                        // Recording the mapping here lets every later triggering and frame check
                        // against this ID. It happens for each message that passed the ID, name
                        // and payload checks, even when IPDU processing reported errors or was
                        // skipped.
                        exportedMessages.Add(new FrameToFrameTriggeringMapping(messageElement, (ICANFrameTriggering)frameTriggering, ipduInstance, uniqueFrameName));
                        containerList.Add(message);
                        // The order is the message first, then the structures built for its
                        // contained or secured content.
                        containerList.AddRange(subcontainers);
                    }
                }
            }

            // The list holds the messages from every accepted CAN triggering of this frame on the
            // current channel.
            return containerList;
        }



        /// <summary>
        /// This method checks if the FrameTriggering provides CAN-FD behavior
        /// </summary>
        /// <param name="CANFrameTriggering">The CAN frame triggering to be tested</param>
        /// <param name="foundCanFD_BRS">true if would provide CAN-FD behavior</param>
        /// <param name="brsActive">true if bit rate switch active</param>
        private void GetCanBitRateSwitch(ICANFrameTriggering CANFrameTriggering, out bool foundCanFD_BRS, out bool brsActive)
        {
            // Both outputs start false, so triggerings that are not CAN-FD report neither. For
            // TransportCanFd, foundCanFD_BRS is true even when TxBitRateSwitch is false, so the
            // caller then records an entry with 0.
            foundCanFD_BRS = false;
            brsActive = false;
            if (CANFrameTriggering.CanFrameBehavior == ECanFrameTxBehavior.TransportCanFd)
            {
                brsActive = CANFrameTriggering.TxBitRateSwitch;
                foundCanFD_BRS = true;
            }
        }

        /// <summary>
        /// Processes the multiplexed IPDU signals.
        /// Incomplete data segments are rejected, otherwise the signals are processed
        /// using either the masked or the non-masked layout.
        /// </summary>
        /// <param name="multiplexedIpdu">Mux Ipdu</param>
        /// <param name="ipduInstance">IPDU instance</param>
        /// <param name="messageElement">the message handle</param>
        /// <param name="messageName">the name of the message</param>
        /// <param name="message">the message struct</param>
        /// <param name="messageIdentifier">the id of the message</param>
        /// <param name="usedFrameTriggering">FrameTriggering</param>
        /// <param name="channelMetaInfo">the channel meta info</param>
        /// <param name="signalsInFrame">the signals already contained in the frame</param>
        /// <param name="receivingNodes">the receiving nodes of the message</param>
        /// <returns>true on success</returns>
        private bool ProcessMultiplexedIPDU(
                IMultiplexedIPDU multiplexedIpdu,
                IIPDUInstance ipduInstance,
                IFrame messageElement,
                string messageName,
                Structure message,
                long messageIdentifier,
                IFrameTriggering usedFrameTriggering,
                ChannelMetaInfo channelMetaInfo,
                List<string> signalsInFrame,
                StringCellArrayAttribute receivingNodes)
        {
            // Validation comes before any signal processing, and a false return leads the caller
            // to report the IPDU as incomplete.
            if (multiplexedIpdu.StaticDataSegment == null && multiplexedIpdu.DynamicDataSegment == null)
            {
                return false;
            }

            if (multiplexedIpdu.StaticDataSegment == null && multiplexedIpdu.DynamicDataSegment != null)
            {
                // A count is never negative, so the first test rejects any dynamic-only IPDU
                // without switched IPDU instances, and the second rejects one with switched
                // instances but no positions. A dynamic-only IPDU passes only with at least one
                // position and one switched instance.
                if (multiplexedIpdu.DynamicDataSegment.DataSegmentPositions.Count() >= 0 && multiplexedIpdu.DynamicDataSegment.SwitchedIPDUInstances.Count() == 0)
                {
                    return false;
                }
                if (multiplexedIpdu.DynamicDataSegment.DataSegmentPositions.Count() == 0 && multiplexedIpdu.DynamicDataSegment.SwitchedIPDUInstances.Count() > 0)
                {
                    return false;
                }
            }
            else if (multiplexedIpdu.StaticDataSegment != null && multiplexedIpdu.DynamicDataSegment == null)
            {
                // A static-only IPDU needs at least one data segment position.
                if (multiplexedIpdu.StaticDataSegment.DataSegmentPositions.Count() == 0)
                {
                    return false;
                }
            }
            else if (multiplexedIpdu.StaticDataSegment != null && multiplexedIpdu.DynamicDataSegment != null)
            {
                // With both segments, one or more static positions pass whatever the dynamic
                // segment holds; otherwise the dynamic-only rules apply. For example, 0 static
                // positions with 2 dynamic positions and 3 switched instances passes, but 0 static
                // and 0 dynamic positions with 3 switched instances is rejected.
                if (multiplexedIpdu.StaticDataSegment.DataSegmentPositions.Count() == 0 && multiplexedIpdu.DynamicDataSegment.DataSegmentPositions.Count() >= 0 && multiplexedIpdu.DynamicDataSegment.SwitchedIPDUInstances.Count() == 0)
                {
                    return false;
                }
                if (multiplexedIpdu.StaticDataSegment.DataSegmentPositions.Count() == 0 && multiplexedIpdu.DynamicDataSegment.DataSegmentPositions.Count() == 0 && multiplexedIpdu.DynamicDataSegment.SwitchedIPDUInstances.Count() > 0)
                {
                    return false;
                }
            }

            // The layout check uses this generator's cluster fields clusterIsHighLowBitOrder and
            // clusterBitCountingPolicy, and the method returns true after either layout is
            // processed once validation has passed.
            if (MuxSwitchChecker.CheckIsMaskedLayout(multiplexedIpdu, this.clusterIsHighLowBitOrder, this.clusterBitCountingPolicy))
            {
                ProcessMuxPDUSignals_MaskedLayout(multiplexedIpdu, ipduInstance, messageElement, messageName, message, messageIdentifier, usedFrameTriggering, channelMetaInfo, signalsInFrame, receivingNodes);
                return true;
            }

            ProcessMuxPDUSignals_NonMaskedLayout(multiplexedIpdu, ipduInstance, messageElement, messageName, message, messageIdentifier, usedFrameTriggering, channelMetaInfo, signalsInFrame, receivingNodes);
            return true;
        }
       #endregion
    }
}
