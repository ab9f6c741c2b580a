/*
 * Builds the per-message attribute structures and the signal and mode-signal structures of a CAN
 * message for the generated M data. CreateMessageAttributes turns one frame-to-triggering mapping
 * into a list of attribute structures (frame format, start value, send type, cycle, delay and
 * update timing). Each of those structures carries the message identifier. Each attribute name is
 * recorded in the channel's meta info and in the shared createdAttributes list, from which
 * CreateCanBusStruct later emits one definition and one default per distinct attribute. The signal
 * methods walk an IPDU's signal instances and append signal structures to a given message
 * structure, reporting problems as warnings in the channel's meta info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dSPACE.Common.BusData.Model.Interfaces;

namespace SynoBex
{
    internal partial class MMDataGenerator
    {
        #region Message creation methods

        #region Create Attributes

        /// <summary>
        /// Returns attribute structures in a fixed order. VFrameFormat comes first, then
        /// GenMsgStartValue when an IPDU is found. Next comes either GenMsgSendType "cyclic" with
        /// cycle, base, delay and GenMsgCycleTimeActive entries, or GenMsgSendType "triggered".
        /// Last come GenMsgUpdateTime and GenMsgUpdateNum for each event timing. Each structure is
        /// registered in createdAttributes and advances the status bar.
        /// </summary>
        private IList<MStructure.IMStructElement> CreateMessageAttributes(FrameToFrameTriggeringMapping messageElement,
            ChannelMetaInfo channelMetaInfo, int frameIndex)
        {
            IList<MStructure.IMStructElement> output = new List<MStructure.IMStructElement>();

            // Reused for every attribute: each section assigns a fresh structure from the factory
            // before filling it, so structures already added to output are not changed by later
            // sections.
            MStructure.Structure messageAttributes = null;
            #region Timings

            // Filled from the first IPDU triggering of the standard IPDU found below; they stay
            // null when no standard IPDU is found, which leads to the "triggered" send type later.
            IList<ICyclicControlledTiming> cyclicTimings = null;
            IList<IEventControlledTiming> eventTimings = null;

            #endregion

            #region CAN ID
            bool usedStandardId = false;

            // The identifier computed once here is the MsgId of every attribute of this message
            // and the key under which its frame warnings are logged.
            long usedCanId = GetCanMessageIdentifier(messageElement.Frame, 
                   messageElement.FrameTriggering, out usedStandardId, channelMetaInfo);
            #endregion

            #region VFrameFormat
            // StandardCAN is the default when the triggering does not state whether extended
            // addressing is used.
            string tempFrameFormat = "StandardCAN";
            string messageFrameFormat = tempFrameFormat;

            messageAttributes = factory.CreateStructure(StructureTypes.Attributes);

            string attributeName = Attributes.VFrameFormat.ToString();
            channelMetaInfo.AttributeAdded(attributeName);

            // An explicit ExtendedAddressing flag decides between ExtendedCAN and StandardCAN;
            // when the flag is unset the default stays and a warning is logged, but only for
            // frames that have a short name.
            if (messageElement.FrameTriggering.ExtendedAddressing_isSet)
            {
                if (messageElement.FrameTriggering.ExtendedAddressing)
                {
                    messageFrameFormat = "ExtendedCAN";
                }
                else
                {
                    messageFrameFormat = "StandardCAN";
                }
            }
            else
            {
                messageFrameFormat = tempFrameFormat;
                if (messageElement.Frame.ShortName_isSet)
                {

                    channelMetaInfo.AddFrameError(usedCanId,
                        string.Format(Properties.ErrorMessages.FrameFormatDefaultSet,
                        Attributes.VFrameFormat.ToString(), messageElement.MessageName, messageFrameFormat),
                        ErrorSeverity.Warning);
                }
            }

            // CAN FD behaviour appends a suffix to whichever base format was chosen, so an
            // extended FD frame yields "ExtendedCAN_FD" and a standard one "StandardCAN_FD".
            if (messageElement.FrameTriggering.CanFrameBehavior == ECanFrameTxBehavior.CANFDMessage)
            {
                messageFrameFormat += "_FD";
            }

            // The five elements shared by each attribute structure: the DefaultVal element holds
            // the value, MsgId ties it to this message, Name gives the attribute, Type marks it as
            // a message attribute and VarType gives the value type.
            messageAttributes.AddElement(new MStructure.StringAttribute("DefaultValString", messageFrameFormat));
            messageAttributes.AddElement(new MStructure.IntAttribute("MsgId", usedCanId));
            messageAttributes.AddElement(new MStructure.StringAttribute("Name", attributeName));
            messageAttributes.AddElement(new MStructure.IntAttribute("Type", (long)StructureTypes.Message));
            messageAttributes.AddElement(new MStructure.IntAttribute("VarType", (long)DataTypes.STRING));

            // Collected per bus; CreateCanBusStruct removes duplicates from this list later and
            // emits one definition and one default per entry, so registering the same attribute
            // for many messages is expected.
            createdAttributes.Add(new DefinedAttributeStruct(attributeName, Attributes.VFrameFormat));

            output.Add(messageAttributes);

            AdvanceStatusBar(messageAttributes);
            #endregion

            #region Unused Bit Pattern

            // A standard IPDU is taken directly, and a secured IPDU is unwrapped to its payload
            // when that payload is standard; any other kind leaves standardIPDU null and no
            // timings are read.
            IIPDUInstance ipdu = messageElement.IpduInstance;

            IStandardIPDU standardIPDU = null;

            // Messages without an IPDU instance get neither a start value nor any timings, so they
            // fall through to the "triggered" send type.
            if (ipdu != null)
            {
                if (ipdu.IPDU is IStandardIPDU)
                {
                    standardIPDU = (IStandardIPDU)ipdu.IPDU;
                }
                else if (ipdu.IPDU is ISecuredIPDU)
                {
                    ISecuredIPDU secIPDU = (ISecuredIPDU)ipdu.IPDU;

                    if (secIPDU.Payload != null && secIPDU.Payload.IPDU is IStandardIPDU)
                    {
                        standardIPDU = (IStandardIPDU)secIPDU.Payload.IPDU;
                    }
                }

                #region GenMsgCycleTimeActive
                // Only the first IPDU triggering is consulted: the loop breaks after copying its
                // cyclic and event timing lists, so timings on further triggerings never reach the
                // attributes.
                if (standardIPDU != null && standardIPDU.IPDUTriggerings != null)
                {
                    foreach (IIPDUTriggering ipduTriggering in standardIPDU.IPDUTriggerings)
                    {
                        cyclicTimings = ipduTriggering.CyclicControlledTimings;
                        eventTimings = ipduTriggering.EventControlledTimings;

                        break;
                    }
                }
                #endregion

                // Unlike the timing lookup, the start value also accepts a container IPDU
                // directly, and a secured IPDU contributes its payload IPDU of whatever type; an
                // IPDU of any other kind produces no GenMsgStartValue.
                if (ipdu.IPDU != null)
                {
                    IIPDU ipdu_used = null;

                    if (ipdu.IPDU is IStandardIPDU || ipdu.IPDU is IContainerIPDU)
                    {
                        ipdu_used = ipdu.IPDU;
                    }
                    else if (ipdu.IPDU is ISecuredIPDU securedPDU)
                    {
                        if (securedPDU.Payload != null)
                        {
                            ipdu_used = securedPDU.Payload.IPDU;
                        }
                    }

                    // A start value is written only when a usable IPDU and a frame triggering both
                    // exist; otherwise the list simply lacks GenMsgStartValue.
                    if (ipdu_used != null && messageElement.FrameTriggering != null)
                    {
                        messageAttributes = factory.CreateStructure(StructureTypes.Attributes);

                        attributeName = Attributes.GenMsgStartValue.ToString();
                        channelMetaInfo.AttributeAdded(attributeName);
                        // The pattern byte becomes a two-digit lowercase hex string, repeated once
                        // per payload byte and closed with "h"; while the pattern is unset the
                        // start value stays "0x".
                        int unusedBitPatternHex = 0;
                        string unusedBitPatternHexString = "0x";

                        string startValueCANAPE = "0x";

                        if (ipdu_used.UnusedBitPattern_isSet)
                        {
                            try
                            {
                                unusedBitPatternHex = ipdu_used.UnusedBitPattern;

                                // Values above 255 are folded back into byte range with modulo
                                // 255, e.g. 300 becomes 45; values up to 255 are kept as they are.
                                if (unusedBitPatternHex > 255)
                                {
                                    unusedBitPatternHex %= 255;
                                }

                                // Lowercase hex without prefix, e.g. 171 gives "ab";
                                // Convert.ToUInt32 on the decimal text throws for a negative
                                // pattern, and the catch below turns that into a warning.
                                unusedBitPatternHexString = String.Format("{0:x}", Convert.ToUInt32(unusedBitPatternHex.ToString()));

                                // Single hex digits are padded so each byte occupies two
                                // characters, e.g. 5 gives "05".
                                if (unusedBitPatternHex < 16)
                                {
                                    unusedBitPatternHexString = "0" + unusedBitPatternHexString;
                                }

                                // PayloadLength is divided by 8 with integer division, so 64
                                // yields 8 repetitions ("ffffffffffffffffh" for pattern 255) and
                                // leftover bits are dropped; without a payload length the "0x"
                                // prefix is kept and only "h" is appended.
                                if (ipdu_used.PayloadLength_isSet)
                                {
                                    startValueCANAPE = "";
                                    for (int i = 0; i < ipdu_used.PayloadLength/8; i++)
                                    {
                                        startValueCANAPE += unusedBitPatternHexString;
                                    }
                                }

                                startValueCANAPE += "h";

                            }
                            catch (Exception)
                            {
                                // After a conversion failure the warning is logged and the
                                // structure is still emitted with whatever start value text was
                                // built before the exception.
                                channelMetaInfo.AddFrameError(usedCanId, String.Format(Properties.ErrorMessages.HexConversionError, Attributes.GenMsgStartValue.ToString(), messageElement.MessageName), ErrorSeverity.Warning);
                            }
                        }
                        else
                        {
                            // An unset pattern logs the "0x" default as a warning and still emits
                            // the attribute.
                            channelMetaInfo.AddFrameError(usedCanId, String.Format(Properties.ErrorMessages.AttributeDefaultSet, Attributes.GenMsgStartValue.ToString(), messageElement.MessageName, startValueCANAPE), ErrorSeverity.Warning);
                        }

                        messageAttributes.AddElement(new MStructure.StringAttribute("DefaultValString", startValueCANAPE));
                        messageAttributes.AddElement(new MStructure.IntAttribute("MsgId", usedCanId));
                        messageAttributes.AddElement(new MStructure.StringAttribute("Name", attributeName));
                        messageAttributes.AddElement(new MStructure.IntAttribute("Type", (long)StructureTypes.Message));
                        messageAttributes.AddElement(new MStructure.IntAttribute("VarType", (long)DataTypes.STRING));

                        createdAttributes.Add(new DefinedAttributeStruct(attributeName, Attributes.GenMsgStartValue));

                        output.Add(messageAttributes);

                        AdvanceStatusBar(messageAttributes);
                    }
                }
            }
            #endregion

            #region Message cyclic attributes   
            // Send type and timing attributes are produced only when the frame triggering exists;
            // the cyclic branch applies when the first IPDU triggering had at least one cyclic
            // timing.
            if (messageElement.FrameTriggering != null)
            {
                if (cyclicTimings != null && cyclicTimings.Count > 0)
                {
                    messageAttributes = factory.CreateStructure(StructureTypes.Attributes);

                    // Stays at 1 in this method, so GetTimingIndex adds no suffix and every cyclic
                    // timing produces attributes named plainly GenMsgCycleTime and GenMsgBaseTime.
                    int idxDuplTiming = 1;
                    attributeName = Attributes.GenMsgSendType.ToString();
                    channelMetaInfo.AttributeAdded(attributeName);

                    messageAttributes.AddElement(new MStructure.StringAttribute("DefaultValString", "cyclic"));
                    messageAttributes.AddElement(new MStructure.IntAttribute("MsgId", usedCanId));
                    messageAttributes.AddElement(new MStructure.StringAttribute("Name", attributeName));
                    messageAttributes.AddElement(new MStructure.IntAttribute("Type", (long)StructureTypes.Message));
                    messageAttributes.AddElement(new MStructure.IntAttribute("VarType", (long)DataTypes.STRING));

                    createdAttributes.Add(new DefinedAttributeStruct( attributeName, Attributes.GenMsgSendType ));

                    output.Add(messageAttributes);

                    AdvanceStatusBar(messageAttributes);

                    // Becomes true once any cyclic timing has a repeating time value; it decides
                    // whether GenMsgCycleTimeActive is written as 1 or 0.
                    bool hasTiming = false;

                    foreach (ICyclicControlledTiming timing in cyclicTimings)
                    {
                        if (timing.RepeatingTime_isSet)
                        {
                            // Cycle time and base time receive the same value scaled by 1000, e.g.
                            // a repeating time value of 0.02 gives 20 for both attributes.
                            TimeRangeStruct repeatingTiming = timing.RepeatingTime;

                            if (repeatingTiming.Value_isSet)
                            {
                                hasTiming = true;

                                messageAttributes = factory.CreateStructure(StructureTypes.Attributes);

                                attributeName = Attributes.GenMsgCycleTime.ToString() + GetTimingIndex(idxDuplTiming);
                                channelMetaInfo.AttributeAdded(attributeName);
                                messageAttributes.AddElement(new MStructure.DoubleAttribute("DefaultValDouble", repeatingTiming.Value * 1000));
                                messageAttributes.AddElement(new MStructure.IntAttribute("MsgId", usedCanId));
                                messageAttributes.AddElement(new MStructure.StringAttribute("Name", attributeName));
                                messageAttributes.AddElement(new MStructure.IntAttribute("Type", (long)StructureTypes.Message));
                                messageAttributes.AddElement(new MStructure.IntAttribute("VarType", (long)DataTypes.FLOAT));

                                createdAttributes.Add(new DefinedAttributeStruct(attributeName, Attributes.GenMsgCycleTime));

                                output.Add(messageAttributes);

                                AdvanceStatusBar(messageAttributes);

                                messageAttributes = factory.CreateStructure(StructureTypes.Attributes);


                                attributeName = Attributes.GenMsgBaseTime.ToString() + GetTimingIndex(idxDuplTiming);
                                channelMetaInfo.AttributeAdded(attributeName);
                                messageAttributes.AddElement(new MStructure.DoubleAttribute("DefaultValDouble", repeatingTiming.Value * 1000));
                                messageAttributes.AddElement(new MStructure.IntAttribute("MsgId", usedCanId));
                                messageAttributes.AddElement(new MStructure.StringAttribute("Name", attributeName));
                                messageAttributes.AddElement(new MStructure.IntAttribute("Type", (long)StructureTypes.Message));
                                messageAttributes.AddElement(new MStructure.IntAttribute("VarType", (long)DataTypes.FLOAT));

                                createdAttributes.Add(new DefinedAttributeStruct(attributeName, Attributes.GenMsgBaseTime));

                                output.Add(messageAttributes);

                                AdvanceStatusBar(messageAttributes);
                            }
                        }
                        else
                        {
                            // A timing without a repeating time is reported and skipped entirely,
                            // including any starting time it carries.
                            string messageName = messageElement.MessageName;

                            channelMetaInfo.AddFrameError(usedCanId, string.Format(Properties.ErrorMessages.AttributeCyclingTime_RepeatingTimeMissing, messageName), ErrorSeverity.Warning);

                            continue;
                        }

                        // The starting time becomes GenMsgDelayTime, again scaled by 1000, e.g.
                        // 0.005 gives 5; one is emitted for each timing that sets it.
                        if (timing.StartingTime_isSet)
                        {
                            TimeRangeStruct startTiming = timing.StartingTime;

                            if (startTiming.Value_isSet)
                            {
                                messageAttributes = factory.CreateStructure(StructureTypes.Attributes);

                                attributeName = Attributes.GenMsgDelayTime.ToString();
                                channelMetaInfo.AttributeAdded(attributeName);
                                messageAttributes.AddElement(new MStructure.DoubleAttribute("DefaultValDouble", startTiming.Value * 1000));
                                messageAttributes.AddElement(new MStructure.IntAttribute("MsgId", usedCanId));
                                messageAttributes.AddElement(new MStructure.StringAttribute("Name", attributeName));
                                messageAttributes.AddElement(new MStructure.IntAttribute("Type", (long)StructureTypes.Message));
                                messageAttributes.AddElement(new MStructure.IntAttribute("VarType", (long)DataTypes.FLOAT));

                                createdAttributes.Add(new DefinedAttributeStruct(attributeName, Attributes.GenMsgDelayTime));

                                output.Add(messageAttributes);

                                AdvanceStatusBar(messageAttributes);
                            }
                        }
                    }

                    // Emitted after all timings: 1 when at least one cycle time was written, 0
                    // when every timing lacked a usable repeating time. Here the value element is
                    // added before MsgId and Name, unlike in the other attribute structures.
                    messageAttributes = factory.CreateStructure(StructureTypes.Attributes);
                    if (hasTiming)
                    {
                        messageAttributes.AddElement(new MStructure.DoubleAttribute("DefaultValDouble", 1));
                    }
                    else
                    {
                        messageAttributes.AddElement(new MStructure.DoubleAttribute("DefaultValDouble", 0));
                    }

                    attributeName = Attributes.GenMsgCycleTimeActive.ToString();
                    channelMetaInfo.AttributeAdded(attributeName);
                    messageAttributes.AddElement(new MStructure.IntAttribute("MsgId", usedCanId));
                    messageAttributes.AddElement(new MStructure.StringAttribute("Name", attributeName));
                    messageAttributes.AddElement(new MStructure.IntAttribute("Type", (long)StructureTypes.Message));
                    messageAttributes.AddElement(new MStructure.IntAttribute("VarType", (long)DataTypes.FLOAT));

                    createdAttributes.Add(new DefinedAttributeStruct( attributeName, Attributes.GenMsgCycleTimeActive));

                    output.Add(messageAttributes);

                    AdvanceStatusBar(messageAttributes);

                }
                else if (messageElement.FrameTriggering != null)
                {
                    // Without cyclic timings the message gets only the "triggered" send type; its
                    // MsgId comes from a second GetCanMessageIdentifier call with the same
                    // arguments.
                    messageAttributes = factory.CreateStructure(StructureTypes.Attributes);

                    attributeName = Attributes.GenMsgSendType.ToString();
                    channelMetaInfo.AttributeAdded(attributeName);

                    messageAttributes.AddElement(new MStructure.StringAttribute("DefaultValString", "triggered"));
                    messageAttributes.AddElement(new MStructure.IntAttribute("MsgId", GetCanMessageIdentifier(messageElement.Frame,
                         messageElement.FrameTriggering ,out usedStandardId, channelMetaInfo)));
                    messageAttributes.AddElement(new MStructure.StringAttribute("Name", attributeName));
                    messageAttributes.AddElement(new MStructure.IntAttribute("Type", (long)StructureTypes.Message));
                    messageAttributes.AddElement(new MStructure.IntAttribute("VarType", (long)DataTypes.STRING));

                    createdAttributes.Add(new DefinedAttributeStruct( attributeName, Attributes.GenMsgSendType));

                    output.Add(messageAttributes);

                    AdvanceStatusBar(messageAttributes);
                }
                #endregion

                #region Message attributes event
                // Each event timing adds one GenMsgUpdateTime and GenMsgUpdateNum pair,
                // independent of the cyclic branch, so a message can carry both cyclic and event
                // attributes.
                if (eventTimings != null && eventTimings.Count > 0)
                {
                    foreach (IEventControlledTiming eventTiming in eventTimings)
                    {
                        // MinimumDelay defaults to 0 with a warning when it or its value is unset;
                        // the stored default is the delay times 1000, e.g. 0.01 gives 10.
                        bool hasFrameDelay = false;
                        double frameDelay = 0;

                        messageAttributes = factory.CreateStructure(StructureTypes.Attributes);

                        attributeName = Attributes.GenMsgUpdateTime.ToString();
                        channelMetaInfo.AttributeAdded(attributeName);

                        if (eventTiming.MinimumDelay_isSet)
                        {
                            TimeRangeStruct timeRange = eventTiming.MinimumDelay;

                            if (timeRange.Value_isSet)
                            {
                                frameDelay = timeRange.Value;
                                hasFrameDelay = true;
                            }
                        }

                        if (!hasFrameDelay)
                        {
                            channelMetaInfo.AddFrameError(usedCanId,
               String.Format(Properties.ErrorMessages.AttributeDefaultSet, Attributes.GenMsgUpdateTime.ToString(),
                             messageElement.MessageName, frameDelay.ToString()),
               ErrorSeverity.Warning);
                        }

                        messageAttributes.AddElement(new MStructure.DoubleAttribute("DefaultValDouble", frameDelay * 1000));
                        messageAttributes.AddElement(new MStructure.IntAttribute("MsgId", usedCanId));
                        messageAttributes.AddElement(new MStructure.StringAttribute("Name", attributeName));
                        messageAttributes.AddElement(new MStructure.IntAttribute("Type", (long)StructureTypes.Message));
                        messageAttributes.AddElement(new MStructure.IntAttribute("VarType", (long)DataTypes.FLOAT));

                        createdAttributes.Add(new DefinedAttributeStruct(attributeName, Attributes.GenMsgUpdateTime));

                        output.Add(messageAttributes);

                        AdvanceStatusBar(messageAttributes);


                        // NumberOfRepeats defaults to 1 with a warning when the timing does not
                        // set it, and is stored as an INT attribute.
                        bool hasFrameRepeat = false;
                        int frameRepeat = 1;

                        messageAttributes = factory.CreateStructure(StructureTypes.Attributes);

                        attributeName = Attributes.GenMsgUpdateNum.ToString();
                        channelMetaInfo.AttributeAdded(attributeName);

                        if (eventTiming.NumberOfRepeats_isSet)
                        {
                            frameRepeat = eventTiming.NumberOfRepeats;
                            hasFrameRepeat = true;
                        }

                        if (!hasFrameRepeat)
                        {
                            channelMetaInfo.AddFrameError(usedCanId,
               String.Format(Properties.ErrorMessages.AttributeDefaultSet, Attributes.GenMsgUpdateNum.ToString(),
               messageElement.MessageName, frameRepeat.ToString()),
               ErrorSeverity.Warning);
                        }

                        messageAttributes.AddElement(new MStructure.IntAttribute("DefaultValInt", frameRepeat));
                        messageAttributes.AddElement(new MStructure.IntAttribute("MsgId", usedCanId));
                        messageAttributes.AddElement(new MStructure.StringAttribute("Name", attributeName));
                        messageAttributes.AddElement(new MStructure.IntAttribute("Type", (long)StructureTypes.Message));
                        messageAttributes.AddElement(new MStructure.IntAttribute("VarType", (long)DataTypes.INT));

                        createdAttributes.Add(new DefinedAttributeStruct(attributeName, Attributes.GenMsgUpdateNum));

                        output.Add(messageAttributes);

                        AdvanceStatusBar(messageAttributes);
                    }
                }

                #endregion

            }

            return output;
        }

        /// <summary>
        /// Suffix for numbered timing attributes: index 1 maps to an empty string so the first
        /// attribute keeps its plain name, and any other index maps to its decimal text, e.g. 2
        /// gives "2".
        /// </summary>
        private string GetTimingIndex(int timingIdx)
        {
            if (timingIdx == 1)
            {
                return string.Empty;
            }

            return timingIdx.ToString();
        }

        #endregion

        #region Create Signals

        /// <summary>
        /// Creates signals which have an given Layout
        /// </summary>
        private MStructure.Structure AddStandardSignals(IFrame messageElement,
            string usedMessageName,
            IStandardIPDU standardIpdu,
            MStructure.Structure message,
            long usedCanID,
            IFrameTriggering frameTriggering,
            ChannelMetaInfo channelMetaInfo,
            List<string> signalsAlreadyInMessage)
        {

            // Signals are appended in the IPDU's signal instance order and placed by their own
            // layout, so no data segment start bit or segment list is passed. Opaque endianness
            // selects the opaque builder. Instances that are neither plain signals nor signal
            // groups with an update bit position are ignored.
            foreach (ISignalInstance signalInstance in standardIpdu.SignalInstances)
            {
                if (signalInstance.Signal is IISignal)
                {
                    if (signalInstance.Layout.Endianness_isSet)
                    {
                        if (signalInstance.Layout.Endianness == EEndianness.OPAQUE)
                        {
                            message.AddListElement(CreateSignalStructOpaque(messageElement, message,
                                usedMessageName, signalInstance, usedCanID, frameTriggering, null,
                                channelMetaInfo, signalsAlreadyInMessage, null, null));

                            continue;
                        }
                    }

                    message.AddListElement(CreateSignalStruct(messageElement, message, usedMessageName,
                        signalInstance, usedCanID, frameTriggering, null, channelMetaInfo, signalsAlreadyInMessage, null, null));
                }
                else if (signalInstance.Signal is IISignalGroup && signalInstance.UpdateBitPosition_isSet)
                {
                    // A signal group is handled here only through its update bit, by
                    // AddUpdateBitSignals_SignalGroup, which is given the message structure;
                    // nothing is added to the message list at this point.
                    IISignalGroup signalGroup = (IISignalGroup)signalInstance.Signal;

                    AddUpdateBitSignals_SignalGroup(messageElement, message, usedCanID, usedMessageName, 
                        signalInstance,
                        signalGroup, channelMetaInfo, signalsAlreadyInMessage);
                }
            }

            return message;
        }

        /// <summary>
        /// Variant for IPDUs mapped through a static data segment. Each signal is located in one of
        /// the segment positions. Its start bit is then recomputed against the segments laid one
        /// after another and handed, with the sorted segment list, to the same builders as in
        /// AddStandardSignals.
        /// </summary>
        private MStructure.Structure AddStandardSignals_NonMaskedLayout(IFrame messageElement,
            string usedMessageName,
            IStandardIPDU standardIpdu,
            IStaticDataSegment staticDataSegment,
            MStructure.Structure message,
            long messageIdentifier,
            IFrameTriggering frameTriggering,
            ChannelMetaInfo channelMetaInfo,
            List<string> signalsAlreadyInMessage)
        {
            foreach (ISignalInstance signalInstance in standardIpdu.SignalInstances)
            {
                if (signalInstance.Signal is IISignal)
                {
                    IISignal signal = (IISignal)signalInstance.Signal;

                    // The segment positions are sorted by start bit for every signal, so the index
                    // found below and the offset sum both refer to this ordered list, not to the
                    // model's order.
                    List<IDataSegmentPosition> datasegmentPositions = staticDataSegment.DataSegmentPositions.OrderBy(x => x.Layout.StartBitPosition).ToList();

                    // the position where pattern controlled masked signals position where layed out
                    IDataSegmentPosition foundDsPosition = null;
                    // Returns an index into the sorted list and the matching position through
                    // foundDsPosition, or null when no segment matches the signal.
                    int? foundDSIndex = GetDataSegment(signalInstance, datasegmentPositions, out foundDsPosition);

                    // A signal matching no segment is reported and skipped, so the message simply
                    // lacks that signal.
                    if (foundDSIndex == null)
                    {
                        channelMetaInfo.AddFrameError(messageIdentifier,
                            string.Format(Properties.ErrorMessages.Signal_DataSegment_NotFound,
                            signal.ShortName, messageElement.ShortName), ErrorSeverity.Warning);

                        continue;
                    }

                    // Sum of the bit lengths of all segments before the found one, e.g. segments
                    // of 8 and 16 bits ahead of it give 24; it is passed with the segment position
                    // to CalculateStartbit.
                    int totalOffset = 0;

                    for (int d = 0; d < foundDSIndex; d++)
                    {
                        totalOffset += (int)datasegmentPositions[d].BitLength;
                    }

                    // May be null; the result is forwarded unchanged to the signal builders
                    // together with the sorted segment list.
                    int? signalDsStartBit = CalculateStartbit(foundDsPosition, signalInstance, totalOffset);

                    if (signalInstance.Layout.Endianness_isSet)
                    {
                        if (signalInstance.Layout.Endianness == EEndianness.OPAQUE)
                        {
                            message.AddListElement(CreateSignalStructOpaque(messageElement, message,
                                       usedMessageName, signalInstance, messageIdentifier, frameTriggering, null,
                                       channelMetaInfo, signalsAlreadyInMessage, signalDsStartBit, datasegmentPositions));

                            continue;
                        }
                    }

                    message.AddListElement(CreateSignalStruct(messageElement, message, usedMessageName,
                        signalInstance, messageIdentifier, frameTriggering, null, channelMetaInfo, 
                        signalsAlreadyInMessage, signalDsStartBit, datasegmentPositions));
                }
                else if (signalInstance.Signal is IISignalGroup && signalInstance.UpdateBitPosition_isSet)
                {
                    IISignalGroup signalGroup = (IISignalGroup)signalInstance.Signal;

                    AddUpdateBitSignals_SignalGroup(messageElement, message, messageIdentifier, usedMessageName, 
                        signalInstance,
                        signalGroup, channelMetaInfo, signalsAlreadyInMessage);
                }
            }

            return message;
        }

        /// <summary>
        /// Describes each segment twice: its normalized start and end bit inside the PDU, and its
        /// start and end bit when all segments are laid end to end in list order. For segments of 8
        /// and 4 bits normalized to 16 and 40, the result is (16,23,0,7) and (40,43,8,11).
        /// </summary>
        private List<Tuple<int, int, int, int>> GetDataSegmentDimensions(IList<IDataSegmentPosition> datasegmentPositions)
        {
            List<Tuple<int, int, int, int>> datasegmentPositionsDimensions = new List<Tuple<int, int, int, int>>();
            int i = 0;

            EConversionState convertedLayout = EConversionState.NoConversion;

            foreach (IDataSegmentPosition dataSegmentPosition in datasegmentPositions)
            {
                // Normalization uses the cluster bit order and bit counting fields, which
                // CreateCanBusStruct sets from the current cluster, so the result depends on that
                // method having run for this bus.
                int normalizedStartBit = (int)MuxSwitchChecker.NormalizeLayoutStartBitPositionInPdu(dataSegmentPosition.Layout,
                clusterIsHighLowBitOrder, clusterBitCountingPolicy, out convertedLayout);

                int endBit = normalizedStartBit + ((int)dataSegmentPosition.BitLength - 1);

                datasegmentPositionsDimensions.Add(new Tuple<int, int, int, int>(normalizedStartBit, endBit, i, i + (int)dataSegmentPosition.BitLength - 1));

                // Running packed offset for the next segment; a zero-length segment gets an end
                // bit one below its start in both coordinate pairs.
                i += (int)dataSegmentPosition.BitLength;
            }

            return datasegmentPositionsDimensions;
        }

        #endregion

        #region Create mode signal
        /// <summary>
        /// Creates the mode switch signal
        /// </summary>
        private MStructure.Structure AddModeSignals(IFrame messageElement,
            string usedMessageName,
            IMuxSwitch muxSwitch,
            MStructure.Structure message,
            long usedCanId,
            ChannelMetaInfo channelMetaInfo,
            List<string> signalsAlreadyInMessage)
        {
            MStructure.IMStructElement endianessAttribute = null;

            // These stay empty or zero when the mux switch lacks a bit length or layout, giving a
            // mode signal of length 0 at start bit 0.
            string signalName = string.Empty;
            string displayName = string.Empty;
            long modeSignalLength = 0;

            int modeStartBit = 0;
            
            // A null switch adds nothing and returns the message unchanged; a switch without a
            // multiplexed IPDU, or whose IPDU has no short name, is reported with ModeSignalError
            // and also adds no signal.
            if (muxSwitch != null)
            {
                if (muxSwitch.MultiplexedIPDU != null)
                {
                    if (muxSwitch.MultiplexedIPDU.ShortName_isSet)
                    {
                        MStructure.Structure signalAsList = factory.CreateStructure(StructureTypes.Signal);

                        // The mode signal is named after the multiplexed IPDU plus "_Mode";
                        // DisplayName keeps this full name even when Name is shortened or changed
                        // by the uniqueness check below.
                        signalName = muxSwitch.MultiplexedIPDU.ShortName + MODE_SIGNAL_SUFFIX;

                        displayName = signalName;

                        string nameChangedWarning = string.Empty;

                        // Names longer than 56 characters are shortened by ShortenName, which is
                        // given the suffix separately, and the old and new names are kept for a
                        // warning logged after the signal is registered.
                        if (signalName.Length > MAX_NAME_LENGTH)
                        {
                            signalName = ShortenName(muxSwitch.MultiplexedIPDU.ShortName, string.Empty, MODE_SIGNAL_SUFFIX, MAX_NAME_LENGTH);
                            nameChangedWarning = string.Format("To prevent names longer than " + MAX_NAME_LENGTH + " characters the signal name was changed from {0} to {1}",
                            muxSwitch.MultiplexedIPDU.ShortName + MODE_SIGNAL_SUFFIX, signalName);
                        }

                        // The uniqueness check runs on the possibly shortened name against the
                        // names already used in this message; the warning text was built before it
                        // and shows the shortened name.
                        signalName = MakeSignalNameUnique(signalName, signalsAlreadyInMessage, channelMetaInfo);

                        channelMetaInfo.SignalAdded(signalName);

                        if (nameChangedWarning != string.Empty)
                        {
                            channelMetaInfo.AddSignalError(nameChangedWarning, ErrorSeverity.Warning);
                        }

                        if (muxSwitch.BitLength_isSet)
                        {
                            modeSignalLength = muxSwitch.BitLength;
                        }

                        if (muxSwitch.Layout_isSet)
                        {
                            if (muxSwitch.Layout.Endianness_isSet)
                            {
                                // Opaque endianness only produces a warning; the endianness
                                // attribute is still built from it and the mode signal is still
                                // emitted.
                                if (muxSwitch.Layout.Endianness == EEndianness.OPAQUE)
                                {
                                    channelMetaInfo.AddFrameError(usedCanId,
                                        string.Format(Properties.ErrorMessages.ModeSignal_Endianness, signalName, usedMessageName),
                                        ErrorSeverity.Warning);
                                }

                                endianessAttribute = GetEndianessAttribute(muxSwitch.Layout.Endianness);
                            }

                            if (muxSwitch.Layout.StartBitPosition_isSet)
                            {
                                modeStartBit = muxSwitch.Layout.StartBitPosition;
                            }
                        }


                        signalAsList.AddElement(endianessAttribute);
                        signalAsList.AddElement(new MStructure.StringAttribute("Mode", "M"));
                        signalAsList.AddElement(new MStructure.StringAttribute("Name", signalName));
                        signalAsList.AddElement(new MStructure.StringAttribute("DisplayName", displayName));
                        signalAsList.AddElement(new MStructure.DoubleAttribute("MinValue", 0));
                        // The range covers every raw value of the switch width, e.g. 3 bits give 0
                        // to 7; with no bit length set the maximum is 2^0 - 1 = 0.
                        signalAsList.AddElement(new MStructure.DoubleAttribute("MaxValue", Math.Pow(2, (double)modeSignalLength) - 1));
                        // Offset 0 and scale 1 keep the physical value equal to the raw switch
                        // value.
                        signalAsList.AddElement(new MStructure.DoubleAttribute("Offset", 0));
                        signalAsList.AddElement(new MStructure.DoubleAttribute("Scale", 1));
                        signalAsList.AddElement(new MStructure.IntAttribute("Sign", 1));
                        signalAsList.AddElement(new MStructure.IntAttribute("Length", (int)modeSignalLength));
                        signalAsList.AddElement(new MStructure.IntAttribute("StartBit", modeStartBit));

                        message.AddListElement(signalAsList);
                    }
                    else
                    {
                        channelMetaInfo.AddFrameError(usedCanId,
                            string.Format(Properties.ErrorMessages.ModeSignalError, usedMessageName),
                            ErrorSeverity.Warning);
                    }
                }
                else
                {
                    channelMetaInfo.AddFrameError(usedCanId,
                        string.Format(Properties.ErrorMessages.ModeSignalError, usedMessageName),
                        ErrorSeverity.Warning);
                }
            }

            return message;
        }
        #endregion

        #endregion
    }
}
