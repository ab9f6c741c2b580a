/*
 * Builds the signal structures for multiplexed frames and adds them to a message Structure created
 * through factory: a mode (switch) signal, the signals of each switched PDU, and one-bit
 * update-bit signals. Mode-dependent signals come in two layouts. The masked layout keeps each
 * signal's own position. The non-masked layout finds the dynamic data segment that holds the
 * signal with GetDataSegment and recomputes its start bit with CalculateStartbit from the bits of
 * the segments ahead of it; update bits follow the same mapping through
 * CalculateStartbit_UpdateBit when segment positions are passed. Generated names longer than
 * MAX_NAME_LENGTH are cut with ShortenName, made unique against signalsAlreadyInMessage and
 * registered in ChannelMetaInfo, which also collects the warnings; the positioning helpers share
 * the cluster bit order and counting policy fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using dSPACE.Common.BusData.Model.Interfaces;
using SynoBex.MStructure;

namespace SynoBex
{
    /// <summary>
    /// Class for the OutportMM generation
    /// </summary>
    internal partial class MMDataGenerator
    {
        #region Methods
        /// <summary>
        /// Appends one mode signal, described by the mux switch, to message and returns that same
        /// message; when the switch has no multiplexed PDU short name, only a frame warning is
        /// recorded and message is returned unchanged.
        /// </summary>
        private Structure AddModeSignals_NonMaskedLayout(IFrame messageElement, string usedMessageName,
            IMuxSwitch muxSwitch, Structure message,
            long usedCanId, ChannelMetaInfo channelMetaInfo,
            List<string> signalsAlreadyInMessage)
        {
            // Stays null unless the switch layout sets an endianness, and is added to the signal
            // either way.
            IMStructElement structElement = null;
            string modeSignalName = string.Empty;
            string modeSignalDisplayName = string.Empty;
            // Stays 0 when the switch has no bit length, which gives Length 0 and MaxValue 0
            // below.
            long modeBitLength = 0;
            int startbit = 0;


            // The mode signal is named after the multiplexed PDU, so all three parts of the chain
            // must be present before anything is built.
            if (muxSwitch != null && muxSwitch.MultiplexedIPDU != null && muxSwitch.MultiplexedIPDU.ShortName_isSet)
            {
                Structure switchSignal = factory.CreateStructure(StructureTypes.Signal);

                // DisplayName is taken here, before shortening and uniqueness, so it keeps the
                // full suffixed name while Name may change.
                modeSignalName = muxSwitch.MultiplexedIPDU.ShortName + MODE_SIGNAL_SUFFIX;
                modeSignalDisplayName = modeSignalName;

                string addError = string.Empty;
                // Over-long names are cut to MAX_NAME_LENGTH and the rename is reported as a
                // warning, using the same text pattern as the update-bit methods.
                if (modeSignalName.Length > MAX_NAME_LENGTH)
                {
                    modeSignalName = ShortenName(muxSwitch.MultiplexedIPDU.ShortName, string.Empty, MODE_SIGNAL_SUFFIX, MAX_NAME_LENGTH);
                    
                    addError = string.Format("To prevent names longer than " + MAX_NAME_LENGTH.ToString() + " characters the signal name was changed from {0} to {1}", 
                        muxSwitch.MultiplexedIPDU.ShortName + MODE_SIGNAL_SUFFIX, modeSignalName);
                }
                // Uniqueness is checked after shortening, because cutting the name can make it
                // collide with a signal already in the message.
                modeSignalName = MakeSignalNameUnique(modeSignalName, signalsAlreadyInMessage, channelMetaInfo);
                
                // Registers the final name with the channel before the rename warning is added.
                channelMetaInfo.SignalAdded(modeSignalName);

                if (addError != string.Empty)
                {
                    channelMetaInfo.AddSignalError(addError, ErrorSeverity.Warning);
                }
                

                if (muxSwitch.BitLength_isSet == true)
                {
                    modeBitLength = (long)muxSwitch.BitLength;
                }

                // Use the properties of Layout to get the corresponding bit positions and Endianness
                // for all muxSwitch.Layout_isSet == True cases
                if (muxSwitch.Layout_isSet)
                {
                    if (muxSwitch.Layout.Endianness_isSet)
                    {
                        // An opaque byte order only produces a warning; the endianness attribute
                        // is still set from it below.
                        if (muxSwitch.Layout.Endianness == EEndianness.OpaqueByteOrder)
                        {
                            channelMetaInfo.AddFrameError(usedCanId,
                              string.Format(SynoBex.Properties.ErrorMessages.ModeSignal_Endianness,
                              modeSignalName, usedMessageName), ErrorSeverity.Warning);
                        }
                        //          =>  If opaque is used for mode signals, the mode field semantic is not able to deserialize these - 
                        //              so for now every access on AsrG2 should fail. Modesignal with paycode inside wouldnt work - 
                        //              because the mode signal would no longer be aligned 

                        structElement = GetEndianessAttribute(muxSwitch.Layout.Endianness);
                    }

                    if (muxSwitch.Layout.StartBitPosition_isSet)
                    {
                        // The raw start bit is kept when the layout sets no position, and
                        // otherwise is taken from the layout.
                        startbit = muxSwitch.Layout.StartBitPosition;

                        // Converts the start bit only when the counting policy and the cluster bit
                        // order disagree: LSB counting with high-low order, or MSB counting
                        // without it. The other two combinations keep the layout value.
                        if ((clusterBitCountingPolicy == EBitCountingPolicy.BitCountingPolicyIsLSB && clusterIsHighLowBitOrder)
                        || (clusterBitCountingPolicy == EBitCountingPolicy.BitCountingPolicyIsMSB && !clusterIsHighLowBitOrder))
                        {
                            startbit = MuxSwitchChecker.ConvertBitCountingPolicy(startbit);
                        }
                    }
                }

                switchSignal.AddElement(structElement);
                
                // The constant Mode value "M" marks this structure as the mode signal; the signals
                // of each mode are given an "m" plus switch code label instead.
                switchSignal.AddElement(new StringAttribute("Mode", "M"));
                switchSignal.AddElement(new StringAttribute("Name", modeSignalName));
                switchSignal.AddElement(new StringAttribute("DisplayName", modeSignalDisplayName));
                switchSignal.AddElement(new DoubleAttribute("MinValue", 0));
                // An unsigned range covering every switch code that fits in the field; for
                // example, a 4-bit switch gives 2^4 - 1 = 15.
                switchSignal.AddElement(new DoubleAttribute("MaxValue", System.Math.Pow(2, modeBitLength) - 1));
                switchSignal.AddElement(new DoubleAttribute("Offset", 0));
                switchSignal.AddElement(new DoubleAttribute("Scale", 1));
                // Sign is written as 1 here, as it is for the one-bit update-bit signals.
                switchSignal.AddElement(new IntAttribute("Sign", 1));
                switchSignal.AddElement(new IntAttribute("Length", modeBitLength));
                switchSignal.AddElement(new IntAttribute("StartBit", startbit));

                message.AddListElement(switchSignal);
            }
            else
            {
                // Reached when the switch, its multiplexed PDU or the PDU short name is missing;
                // no mode signal is added.
                channelMetaInfo.AddFrameError(usedCanId, string.Format(SynoBex.Properties.ErrorMessages.ModeSignalError, usedMessageName), ErrorSeverity.Warning);
            }

            return message;
        }

        /// <summary>
        /// Masked-layout variant: each signal of the standard PDU keeps its own layout position.
        /// Only the start bit and segment arguments differ from the non-masked variant: this one
        /// passes null for both.
        /// </summary>
        private Structure AddModeDependentSignals(IFrame messageElement, string usedMessageName, IStandardIPDU standardIpdu,
                                                  Structure message, long usedCanId, IFrameTriggering frameTriggering, long switchCode,
                                                  ChannelMetaInfo channelMetaInfo, MuxSwitchChecker muxSwitch,
                                                  List<string> signalsAlreadyInMessage)
        {
            // write all signals defined in the contained PDU
            string labelSuffix = "m" + switchCode.ToString();
            foreach (ISignalInstance inst in standardIpdu.SignalInstances)
            {
                // Only instances whose signal is an IISignal are handled; other instances are
                // skipped without a warning.
                if (inst.Signal as IISignal != null)
                {
                    IISignal signal = (IISignal)inst.Signal;
                    // Instances whose ISignal has no system signal are also skipped silently.
                    if (signal.SystemSignal != null)
                    {
                        // Signal may not overlap with mux switch to ensure correct deserialization
                        if (!muxSwitch.CheckOverlapping(inst))
                        {
                            // Opaque byte order needs its own structure builder; every other or
                            // unset endianness goes through CreateSignalStruct.
                            if (inst.Layout.Endianness_isSet && inst.Layout.Endianness == EEndianness.OpaqueByteOrder)
                            {
                                message.AddListElement(CreateSignalStructOpaque(messageElement, message, usedMessageName, inst, usedCanId, frameTriggering, labelSuffix, channelMetaInfo, signalsAlreadyInMessage, null, null));
                            }
                            else
                            {
                                message.AddListElement(CreateSignalStruct(messageElement, message, usedMessageName, inst, usedCanId, frameTriggering, labelSuffix, channelMetaInfo, signalsAlreadyInMessage, null, null));
                            }
                        }
                        else
                        {
                            // An overlapping signal is not added and is reported as a warning
                            // naming the signal, the switch code and the message.
                            channelMetaInfo.AddFrameError(usedCanId,
                                     string.Format(SynoBex.Properties.ErrorMessages.SignalIntersectsWithMuxSwitch,
                                     signal.ShortName, switchCode.ToString(), usedMessageName), ErrorSeverity.Warning);
                        }
                    }
                }
            }

            return message;
        }


        /// <summary>
        /// Non-masked variant: a signal's position in the PDU is mapped into the switched PDU's
        /// dynamic data segments, and its start bit is recomputed before the signal is built.
        /// </summary>
        private Structure AddModeDependentSignals_NonMaskedLayout(IFrame messageElement, string usedMessageName,
            ISwitchedIPDUInstance switchedIpduInstance, Structure message,
            long usedCanId, IFrameTriggering frameTriggering,
            ChannelMetaInfo channelMetaInfo, MuxSwitchChecker muxSwitch,
            List<string> signalsAlreadyInMessage)
        {
            long switchCode = switchedIpduInstance.SwitchCode;
            // The contained PDU must be a standard IPDU; any other type makes this cast throw an
            // InvalidCastException.
            IStandardIPDU standardIpdu = (IStandardIPDU)switchedIpduInstance.IPDU;

            // write all signals defined in the contained PDU
            string labelSuffix = "m" + switchCode.ToString();
            foreach (ISignalInstance inst in standardIpdu.SignalInstances)
            {
                if (inst.Signal as IISignal != null)
                {
                    IISignal signal = (IISignal)inst.Signal;

                    IDataSegmentPosition usedDataSegment = null;
                    // Segments are sorted by layout start bit so that a list index matches the
                    // order of segments in the PDU, which the bit count below relies on. The sort
                    // is redone for every signal instance.
                    IList<IDataSegmentPosition> dataSegment_pos = switchedIpduInstance.DynamicDataSegment.DataSegmentPositions.OrderBy(x => x.Layout.StartBitPosition).ToList();
                    // Returns the index of the segment that fully contains the signal and hands
                    // that segment back through usedDataSegment.
                    int? segmentPosition = GetDataSegment(inst, dataSegment_pos, out usedDataSegment);
                    // A signal outside every segment cannot be placed, so it gets a warning and is
                    // skipped.
                    if (!segmentPosition.HasValue)
                    {
                        channelMetaInfo.AddFrameError(usedCanId, string.Format(SynoBex.Properties.ErrorMessages.Signal_DataSegment_NotFound, signal.ShortName, messageElement.ShortName), ErrorSeverity.Warning);
                        continue;
                    }
                    
                    // Usagebits in DataSegment
                    int usedBitsInSegment = 0;
                    // Adds up the lengths of all segments ahead of the found one; for example,
                    // earlier segments of 8 and 16 bits give 24.
                    for (int i = 0; i < segmentPosition; i++)
                    {
                        usedBitsInSegment += (int)dataSegment_pos[i].BitLength;
                    }

                    // Calculation of the new start Bits for the signals
                    int? NonMaskedLayout_StartBitPosition = CalculateStartbit(usedDataSegment, inst, usedBitsInSegment);

                    // The segment lookup and start bit are computed before this check, so
                    // instances without a system signal are also skipped silently, but only after
                    // that work.
                    if (signal.SystemSignal != null)
                    {
                        // Signal may not overlap with mux switch to ensure correct deserialization
                        if (!muxSwitch.CheckOverlapping_NonMaskedLayout(inst, NonMaskedLayout_StartBitPosition))
                        {
                            if (inst.Layout.Endianness_isSet)
                            {
                                if (inst.Layout.Endianness == EEndianness.OpaqueByteOrder)
                                {
                                    message.AddListElement(CreateSignalStructOpaque(messageElement, message, usedMessageName, inst, usedCanId, frameTriggering, labelSuffix, channelMetaInfo, signalsAlreadyInMessage, NonMaskedLayout_StartBitPosition, dataSegment_pos));
                                    // continue stops the opaque signal from also being added by
                                    // the CreateSignalStruct call below.
                                    continue;
                                }
                            }
                            // Builds the signal at the recomputed start bit; the sorted segment
                            // list is passed along for the update-bit placement.
                            message.AddListElement(CreateSignalStruct(messageElement, message, usedMessageName, inst, usedCanId, frameTriggering, labelSuffix, channelMetaInfo, signalsAlreadyInMessage, NonMaskedLayout_StartBitPosition, dataSegment_pos));
                        }
                        else
                        {
                            channelMetaInfo.AddFrameError(usedCanId,
                                     string.Format(SynoBex.Properties.ErrorMessages.SignalIntersectsWithMuxSwitch,
                                     signal.ShortName, switchCode.ToString(), usedMessageName), ErrorSeverity.Warning);
                        }
                    }
                }
            }
            return message;
        }

        /// <summary>
        /// Analyzes the DataSegments and sets Offset, Bitlength, StartBit
        /// </summary>
        /// <param name="signalInstance">Signal which content is supposed to be packed</param>
        /// <param name="dataSegmentPositions">Datasegments containing the signal and other content (eg. MuxSwitch)</param>
        /// <param name="usedSegment">Return of the used Datasegment</param>
        /// <returns></returns>
        private int? GetDataSegment(ISignalInstance signalInstance, IList<IDataSegmentPosition> dataSegmentPositions, out IDataSegmentPosition usedSegment)
        {
            usedSegment = null;
            IISignal signal = (IISignal)signalInstance.Signal;
            // Each tuple holds an index, an offset and the first and last bit of a segment, all
            // taken from GetDataSegmentDimensions.
            List<Tuple<int, int, int, int>> dataSegmentDimensions = GetDataSegmentDimensions(dataSegmentPositions); //Tuple<Index, Offset, BitStart, BitEnd>
            if (dataSegmentDimensions == null || !dataSegmentDimensions.Any())
            {
                return null;
            }
            EConversionState conversionState = EConversionState.NoConversion;
            // Normalizing puts the signal into the same bit numbering as the segment bounds, based
            // on the cluster bit order and counting policy; the conversion state is not used.
            int normalizedSignalStartPositionInPdu = (int)MuxSwitchChecker.NormalizeLayoutStartBitPositionInPdu(signalInstance.Layout, clusterIsHighLowBitOrder, clusterBitCountingPolicy, out conversionState);
            // Inclusive end bit: a signal starting at 10 with length 4 ends at 13.
            int normalizedSignalEndPositionInPdu = normalizedSignalStartPositionInPdu + ((int)signal.BitLength - 1);  // signalInstance.BitLength - 1 since BA index starts with 0
            for (int i = 0; i < dataSegmentDimensions.Count; i++)
            {
                // Requires the whole signal to fit within one segment. With bounds 8 to 15, a
                // signal from 10 to 13 matches, and one from 14 to 17 does not.
                if (dataSegmentDimensions[i].Item3 <= normalizedSignalStartPositionInPdu && dataSegmentDimensions[i].Item4 >= normalizedSignalEndPositionInPdu)
                {
                    // The same index selects from dataSegmentPositions, so the dimension list and
                    // the position list are read as parallel lists.
                    usedSegment = dataSegmentPositions[i];
                    return i;
                }
            }
            return null;
        }





        /// <summary>
        /// Calculates the startbit for signals which are not masked
        /// </summary>
        /// <param name="segment">DataSegment of the signal to be packed</param>
        /// <param name="signalInstance">Signal itself</param>
        /// <param name="usedBitsInSegment">Used bits of all prior packaged signals</param>
        /// <returns></returns>
        private int? CalculateStartbit(IDataSegmentPosition segment, ISignalInstance signalInstance, int usedBitsInSegment)
        {
            EConversionState conversionState = EConversionState.NoConversion;
            // Segment and signal start bits are normalized the same way, so they can be subtracted
            // directly.
            int segmentStartPosition = (int)MuxSwitchChecker.NormalizeLayoutStartBitPositionInPdu(segment.Layout, clusterIsHighLowBitOrder, clusterBitCountingPolicy, out conversionState);

            EConversionState conversionStateSignal = EConversionState.NoConversion;
            int normalizedSignalPositionInPdu = (int)MuxSwitchChecker.NormalizeLayoutStartBitPositionInPdu(signalInstance.Layout, clusterIsHighLowBitOrder, clusterBitCountingPolicy, out conversionStateSignal);

            // On the Endianness affects how the startbit of the signal is calculated;
            // Consider the (2,2), (1,1), (2,1), (1,2) cases
            if (signalInstance.Layout.Endianness == EEndianness.BigEndian && segment.Layout.Endianness == EEndianness.BigEndian)
            {
                // For example, a segment starting at 16, a signal at 40 and 8 bits in earlier
                // segments give 16 + (40 - 8) = 48 before conversion.
                int calculatedStartBit = segmentStartPosition + (normalizedSignalPositionInPdu - usedBitsInSegment);
                return MuxSwitchChecker.ConvertBitCountingPolicy(calculatedStartBit);
            }
            else if (signalInstance.Layout.Endianness == EEndianness.LittleEndian && segment.Layout.Endianness == EEndianness.LittleEndian)
            {
                // A little-endian signal returns the sum as it is, without conversion.
                return segmentStartPosition + (normalizedSignalPositionInPdu - usedBitsInSegment);
            }
            else if (signalInstance.Layout.Endianness == EEndianness.BigEndian && segment.Layout.Endianness == EEndianness.LittleEndian)
            {
                // The big-endian signal in a little-endian segment uses the same sum and
                // conversion as the big-endian and big-endian case.
                int calculatedStartBit = segmentStartPosition + (normalizedSignalPositionInPdu - usedBitsInSegment);
                return MuxSwitchChecker.ConvertBitCountingPolicy(calculatedStartBit);
            }
            else if (signalInstance.Layout.Endianness == EEndianness.LittleEndian && segment.Layout.Endianness == EEndianness.BigEndian)
            {
                // Likewise, a little-endian signal in a big-endian segment matches the
                // little-endian and little-endian case.
                return segmentStartPosition + (normalizedSignalPositionInPdu - usedBitsInSegment);
            }
            // Reached when either endianness is neither big nor little endian, for example opaque
            // or unset; callers treat null as an unknown start bit.
            return null;
        }

        /// <summary>
        /// Calculates the Startbit for UpdateBits
        /// </summary>
        /// <param name="dataSegmentPositions">All usable DataSegments</param>
        /// <param name="signalInstance">The specific signal (to get its UpdateBitPosition)</param>
        /// <returns>The startbit for the UpdateBit with regard to the DataSegments</returns>
        private int? CalculateStartbit_UpdateBit(IList<IDataSegmentPosition> dataSegmentPositions, ISignalInstance signalInstance)
        {

            IDataSegmentPosition usedSegment = null;
            int? usedSegmentIndex = null;

            List<Tuple<int, int, int, int>> dataSegmentDimensions = GetDataSegmentDimensions(dataSegmentPositions); //Tuple<Index, Offset, BitStart, BitEnd>
            if (dataSegmentDimensions != null && dataSegmentDimensions.Any())
            {
                // Check the update bit location against the DataSegments

                EConversionState conversionState = EConversionState.NoConversion;
                // The signal's layout is taken with only the start position replaced by the
                // update-bit position, so normalization uses the signal's byte order for the
                // update bit.
                LayoutStruct UpdateBitPosition = signalInstance.Layout;
                UpdateBitPosition.StartBitPosition = (int)signalInstance.UpdateBitPosition;
                int normalizedUpdateBitStartPositionInPdu = (int)MuxSwitchChecker.NormalizeLayoutStartBitPositionInPdu(UpdateBitPosition, clusterIsHighLowBitOrder, clusterBitCountingPolicy, out conversionState);


                for (int i = 0; i < dataSegmentDimensions.Count; i++)
                {
                    // A one-bit test: the segment matches when its first and last bits enclose the
                    // normalized update-bit position.
                    if (dataSegmentDimensions[i].Item3 <= normalizedUpdateBitStartPositionInPdu
                    && dataSegmentDimensions[i].Item4 >= normalizedUpdateBitStartPositionInPdu) //container startBit + length - 1 >= updatebitStartbit
                    {
                        usedSegment = dataSegmentPositions[i];
                        usedSegmentIndex = i;
                        break;
                    }
                }
            }




            // Counts the bits in segments ahead of the found one, in the order of the list passed
            // in. When no segment was found the index is null, the comparison is false and the
            // loop does not run.
            int usedBitsInSegment = 0;
            int segmentPosition = 0;
            while (segmentPosition < usedSegmentIndex)
            {
                usedBitsInSegment += (int)dataSegmentPositions[segmentPosition].BitLength;
                segmentPosition += 1;
            }

            // An update bit outside every segment, or an empty segment list, gives null.
            if (usedSegment == null)
            {
                return null;
            }

            EConversionState conversionStateSegment = EConversionState.NoConversion;
            int normalizedSegmentStartPositionInPdu = (int)MuxSwitchChecker.NormalizeLayoutStartBitPositionInPdu(usedSegment.Layout, clusterIsHighLowBitOrder, clusterBitCountingPolicy, out conversionStateSegment);

            EConversionState conversionStateUB = EConversionState.NoConversion;
            // Builds the update-bit layout a second time, from the same inputs as above, to get
            // its normalized position for the formula below.
            LayoutStruct UpdateBitPositionPdu = signalInstance.Layout;
            UpdateBitPositionPdu.StartBitPosition = (int)signalInstance.UpdateBitPosition;
            int normalizedUpdateBitPositionInPdu = (int)MuxSwitchChecker.NormalizeLayoutStartBitPositionInPdu(UpdateBitPositionPdu, clusterIsHighLowBitOrder, clusterBitCountingPolicy, out conversionStateUB);



            // On the Endianness affects how the startbit of the signal is calculated;
            // Consider the (2,2), (1,1), (2,1), (1,2) cases
            if (signalInstance.Layout.Endianness == EEndianness.BigEndian && usedSegment.Layout.Endianness == EEndianness.BigEndian)
            {
                // Same formula as for signals: for example, a segment starting at 0, an update bit
                // at 20 and 12 bits in earlier segments give 0 + (20 - 12) = 8, then converted for
                // a big-endian signal.
                int calculatedStartBit = normalizedSegmentStartPositionInPdu + (normalizedUpdateBitPositionInPdu - usedBitsInSegment);
                return MuxSwitchChecker.ConvertBitCountingPolicy(calculatedStartBit);
            }
            else if (signalInstance.Layout.Endianness == EEndianness.LittleEndian && usedSegment.Layout.Endianness == EEndianness.LittleEndian)
            {
                // A little-endian signal keeps the computed value without conversion, as it does
                // for the other segment endianness.
                return normalizedSegmentStartPositionInPdu + (normalizedUpdateBitPositionInPdu - usedBitsInSegment);
            }
            else if (signalInstance.Layout.Endianness == EEndianness.BigEndian && usedSegment.Layout.Endianness == EEndianness.LittleEndian)
            {
                int calculatedStartBit = normalizedSegmentStartPositionInPdu + (normalizedUpdateBitPositionInPdu - usedBitsInSegment);
                return MuxSwitchChecker.ConvertBitCountingPolicy(calculatedStartBit);
            }
            else if (signalInstance.Layout.Endianness == EEndianness.LittleEndian && usedSegment.Layout.Endianness == EEndianness.BigEndian)
            {
                return normalizedSegmentStartPositionInPdu + (normalizedUpdateBitPositionInPdu - usedBitsInSegment);
            }

            // An endianness other than big or little endian on the signal or segment gives null,
            // which the caller reports as a missing start bit.
            return null;
        }




        /// <summary>
        /// Adds update bit signals. The update bit signals are added after
        /// the normal signals. The start and bit length of the update bit
        /// signals are not corrected. The task is done by the cluster indexer.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        private Structure AddUpdateBitSignals(IFrame messageElement, string usedMessageName, Structure message, long messageId,
                                              ISignalInstance signalInstance, IISignal iSignal, ChannelMetaInfo channelMetaInfo,
                                              List<string> signalsAlreadyInMessage, IList<IDataSegmentPosition> dataSegmentPositions)
        {
            Structure updateBitSignal = null;

            // Without a system signal short name no update bit is built; a warning is recorded
            // using the mode-signal error text.
            if (iSignal.SystemSignal.ShortName_isSet)
            {
                // create the update bit signal
                updateBitSignal = factory.CreateStructure(StructureTypes.Signal);

                // The update-bit name is built from the system signal's short name, not from the
                // ISignal instance.
                string signalName = iSignal.SystemSignal.ShortName + UPDATE_BIT_SUFFIX;
                string signalDisplayName = signalName;

                string addError = string.Empty;
                if (signalName.Length > MAX_NAME_LENGTH)
                {
                    signalName = ShortenName(iSignal.SystemSignal.ShortName, string.Empty, UPDATE_BIT_SUFFIX, MAX_NAME_LENGTH);

                    addError = string.Format("To prevent names longer than " + MAX_NAME_LENGTH.ToString() + " characters the signal name was changed from {0} to {1}",
                                                iSignal.SystemSignal.ShortName + UPDATE_BIT_SUFFIX, signalName);
                }

                // Uniqueness is checked after shortening, because a cut name can collide with one
                // already in the message.
                signalName = MakeSignalNameUnique(signalName, signalsAlreadyInMessage, channelMetaInfo);

                // The name is registered here, before the start bit is known; if placement fails
                // below, the channel is told through CurrentSignalDiscarded.
                channelMetaInfo.SignalAdded(signalName);

                if (addError != string.Empty)
                {
                    channelMetaInfo.AddSignalError(addError, ErrorSeverity.Warning);
                }

                // The same fixed comment is written on every generated update-bit signal.
                string signalComment = "Automatically generated signal";

                updateBitSignal.AddElement(new StringAttribute("Name", signalName));
                updateBitSignal.AddElement(new StringAttribute("DisplayName", signalDisplayName));

                updateBitSignal.AddElement(new StringAttribute("comment", signalComment));
                // A single bit with little-endian byte order and a range of 0 to 1.
                updateBitSignal.AddElement(new IntAttribute("Length", 1));
                updateBitSignal.AddElement(GetEndianessAttribute(EEndianness.LittleEndian));
                updateBitSignal.AddElement(new IntAttribute("Sign", 1));

                // the unit has to be always specified (printed), if no unit is specified, the reader will take the identifier.
                updateBitSignal.AddElement(new StringAttribute("Unit", string.Empty));

                // export scaling information
                updateBitSignal.AddElement(new DoubleAttribute("Scale", 1.0));
                updateBitSignal.AddElement(new DoubleAttribute("Offset", 0.0));

                updateBitSignal.AddElement(new DoubleAttribute("MinValue", 0));
                updateBitSignal.AddElement(new DoubleAttribute("MaxValue", 1));

                // we must specify a startbit, else RTModelGenerator can not create
                // data types for the bitfiled (length 1).
                if (signalInstance.UpdateBitPosition_isSet == true)
                {
                    // Segment positions are passed only for the non-masked layout; in that case
                    // the raw update-bit position must be moved into the segment layout.
                    if (dataSegmentPositions != null)
                    {
                        int? updatebit_startbit = CalculateStartbit_UpdateBit(dataSegmentPositions, signalInstance); // also aims to move startbits into DataSegments
                        if (updatebit_startbit.HasValue)
                        {
                            updateBitSignal.AddElement(new IntAttribute("StartBit", (long)updatebit_startbit));
                        }
                        else
                        {
                            // The update bit lies in no segment, or its endianness case is not
                            // handled, so the signal is dropped with a warning and null is
                            // returned before it is added to message.
                            channelMetaInfo.AddFrameError(messageId, string.Format(SynoBex.Properties.ErrorMessages.MissingStartBit, usedMessageName), ErrorSeverity.Warning);
                            channelMetaInfo.CurrentSignalDiscarded();
                            return null;
                        }
                    }
                    else
                    {
                        // Without segments the raw position from the signal instance is used
                        // unchanged.
                        updateBitSignal.AddElement(new IntAttribute("StartBit", (long)signalInstance.UpdateBitPosition));
                    }
                }
                else
                {
                    // An unset update-bit position falls back to bit 0, so a StartBit attribute is
                    // always written.
                    updateBitSignal.AddElement(new IntAttribute("StartBit", (long)0));
                }

                // The structure is added only after its start bit is set, so a failed placement
                // leaves message unchanged.
                message.AddListElement(updateBitSignal);

                // export signal exporter information
                UpdateBitSignal exportedUpdateBitSignal = new UpdateBitSignal();
                exportedUpdateBitSignal.ShortName = signalName;
                exportedUpdateBitSignal.BitLength = 1;
                // Also records the generated signal in exportedSignals under its final name and
                // message id, with a bit length of 1.
                this.exportedSignals.Add(new SignalDataStruct(signalName, exportedUpdateBitSignal, messageId));

                AdvanceStatusBar(updateBitSignal);
            }
            else
            {
                channelMetaInfo.AddSignalError(string.Format(SynoBex.Properties.ErrorMessages.ModeSignalError, usedMessageName), ErrorSeverity.Warning);
            }
            return updateBitSignal;
        }


        /// <summary>
        /// Adds update bit signals for signal groups. The update bit signals are added after
        /// the normal signals. The start and bit length of the update bit
        /// signals are not corrected. The task is done by the cluster indexer.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        private Structure AddUpdateBitSignals_SignalGroup(IFrame messageElement, Structure message, long messageId, string usedMessageName,
                                                          ISignalInstance signalInstance, IISignalGroup iSignalGroup, ChannelMetaInfo channelMetaInfo, List<string> signalsAlreadyInMessage)
        {
            Structure updateBitSignal = null;

            // create the update bit signal
            if (iSignalGroup.SystemSignalGroup.ShortName_isSet)
            {
                // The structure is created only when the group name is set; otherwise null is
                // returned after a warning.
                updateBitSignal = factory.CreateStructure(StructureTypes.Signal);
                string signalName = iSignalGroup.SystemSignalGroup.ShortName + UPDATE_BIT_SUFFIX;
                string signalDisplayName = signalName;

                string addError = string.Empty;
                if (signalName.Length > MAX_NAME_LENGTH)
                {
                    signalName = ShortenName(iSignalGroup.SystemSignalGroup.ShortName, string.Empty, UPDATE_BIT_SUFFIX, MAX_NAME_LENGTH);

                    addError = string.Format("To prevent names longer than " + MAX_NAME_LENGTH.ToString() + " characters the signal name was changed from {0} to {1}",
                                              iSignalGroup.SystemSignalGroup.ShortName + UPDATE_BIT_SUFFIX, signalName);
                }

                // Shortening, uniqueness and registration follow the same order as for
                // single-signal update bits.
                signalName = MakeSignalNameUnique(signalName, signalsAlreadyInMessage, channelMetaInfo);

                channelMetaInfo.SignalAdded(signalName);

                if (addError != string.Empty)
                {
                    channelMetaInfo.AddSignalError(addError, ErrorSeverity.Warning);
                }

                string signalComment = "Automatically generated signal";

                updateBitSignal.AddElement(new StringAttribute("Name", signalName));
                updateBitSignal.AddElement(new StringAttribute("DisplayName", signalDisplayName));
                updateBitSignal.AddElement(new StringAttribute("comment", signalComment));
                // Same fixed attributes as a single-signal update bit: one bit, little endian, a
                // range of 0 to 1, scale 1 and offset 0.
                updateBitSignal.AddElement(new IntAttribute("Length", 1));
                updateBitSignal.AddElement(GetEndianessAttribute(EEndianness.LittleEndian));
                updateBitSignal.AddElement(new IntAttribute("Sign", 1));

                // the unit has to be always specified (printed), if no unit is specified, the reader will take the identifier.
                updateBitSignal.AddElement(new StringAttribute("Unit", string.Empty));

                // export scaling information
                updateBitSignal.AddElement(new DoubleAttribute("Scale", 1.0));
                updateBitSignal.AddElement(new DoubleAttribute("Offset", 0.0));

                updateBitSignal.AddElement(new DoubleAttribute("MinValue", 0));
                updateBitSignal.AddElement(new DoubleAttribute("MaxValue", 1));

                // we must specify a startbit, else RTModelGenerator can not create
                // data types for the bitfiled (length 1).
                if (signalInstance.UpdateBitPosition_isSet == true)
                {
                    // Unlike the ISignal variant, the position is not mapped into data segments.
                    updateBitSignal.AddElement(new IntAttribute("StartBit", (long)signalInstance.UpdateBitPosition));
                }
                else
                {
                    // An unset update-bit position falls back to bit 0.
                    updateBitSignal.AddElement(new IntAttribute("StartBit", (long)0));
                }

                message.AddListElement(updateBitSignal);

                // export signal exporter information
                UpdateBitSignal exportedUpdateBitSignal = new UpdateBitSignal();
                exportedUpdateBitSignal.ShortName = signalName;
                exportedUpdateBitSignal.BitLength = 1;
                // The group's update bit is recorded in exportedSignals in the same way as a
                // single-signal update bit.
                this.exportedSignals.Add(new SignalDataStruct(signalName, exportedUpdateBitSignal, messageId));

                AdvanceStatusBar(updateBitSignal);
            }
            else
            {
                channelMetaInfo.AddSignalError(string.Format(SynoBex.Properties.ErrorMessages.ModeSignalError, usedMessageName), ErrorSeverity.Warning);
            }

            return updateBitSignal;
        }

        /// <summary>
        /// Shortens a name to the maximum length by replacing its end with a hash of the name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="prefix">The prefix.</param>
        /// <param name="suffix">The suffix.</param>
        /// <param name="maxLength">Maximum length of the name.</param>
        /// <returns></returns>
        public static string ShortenName(string name, string prefix, string suffix, int maxLength)
        {
            // The prefix and suffix are added only when shortening happens; a name that already
            // fits is returned without them.
            string retName = name;

            if (prefix.Length + name.Length + suffix.Length > maxLength)
            {
                string hash = GetHashForString(name, 8);
                // Reserves 8 characters for the hash; for example, maxLength 32, an empty prefix
                // and a 3-character suffix keep the first 21 characters of the name.
                int length = maxLength - prefix.Length - suffix.Length - 8;

                // The hash is computed from the whole original name, so two names sharing the same
                // first characters still end up with different hash parts.
                retName = prefix + name.Substring(0, length) + hash + suffix;
            }
            return retName;
        }
        #endregion
    }
}
