/*
 * Decides whether a multiplexed PDU's switch field shares bits with a signal, and whether the
 * PDU's static and dynamic data segments fit inside their PDUs. An instance holds the switch
 * layout, its width and two cluster settings. CheckOverlapping and
 * CheckOverlapping_NonMaskedLayout bring the switch and signal start bits into a common numbering
 * through NormalizeLayoutStartBitPositionInPdu, which for certain endianness and counting-policy
 * combinations mirrors a bit within its byte. They then compare inclusive bit ranges. The static
 * helpers CheckIsMaskedLayout and EndiannessOfSegmentsIsEqual examine a whole multiplexed PDU and
 * use no instance state.
 */
using dSPACE.Common.BusData.Model.Interfaces;
using System;
using System.Linq;

namespace SynoBex
{
    /// <summary>
    /// Checks for overlapping of the Multiplex-Switch with the static or dynamic datasegments of the iPdu.
    /// </summary>
    internal class MuxSwitchChecker
    {
        /// <summary>
        /// Gets or sets the Layout of the Multiplexer.
        /// </summary>
        public LayoutStruct Layout { get; set; }

        /// <summary>
        /// Gets or sets the Bitlength of the Multiplexer.
        /// </summary>
        public int BitLength { get; set; }

        /// <summary>
        /// Gets or sets a boolean if the Cluster uses the Endianess High-to-Low.
        /// </summary>
        public bool clusterIsHighLowBitOrder { get; set; }

        /// <summary>
        /// Gets or sets the BitCountingPolicy the Cluster uses.
        /// </summary>
        public EBitCountingPolicy clusterBitCountingPolicy { get; set; }

        /// <summary>
        /// Stores the switch layout and width with the cluster settings; every normalization this
        /// instance performs passes the two cluster values to NormalizeLayoutStartBitPositionInPdu,
        /// the first one as its isDecreasingBitOrder argument.
        /// </summary>
        public MuxSwitchChecker(LayoutStruct layout, int bitLength, bool clusterIsHighLowBitOrder, EBitCountingPolicy clusterBitCountingPolicy)
        {
            this.Layout = layout;
            this.BitLength = bitLength;
            this.clusterIsHighLowBitOrder = clusterIsHighLowBitOrder;
            this.clusterBitCountingPolicy = clusterBitCountingPolicy;
        }

        /// <summary>
        /// Checks for overlapping of the Multiplex-Switch with the given signal instance.
        /// </summary>
        /// <param name="signalInstance">The signal instance.</param>
        public bool CheckOverlapping(ISignalInstance signalInstance)
        {
            // Starts from the raw positions; the branches below overwrite whichever start bits
            // need normalizing.
            int signalStartBit = signalInstance.Layout.StartBitPosition;
            int signalBitLength = 0;
            int muxSwitchStartBit = this.Layout.StartBitPosition;
            int signalEndBit = -1;
            int muxSwitchEndBit = -1;

            // Only an IISignal supplies a length; any other signal keeps length 0, and the
            // Math.Max clamps below then make its range the single start bit.
            if (signalInstance.Signal is IISignal signal)
            {
                signalBitLength = (int)signal.BitLength;
            }

            if (signalInstance.Layout.Endianness == this.Layout.Endianness)
            {
                // Both HighToLow: both start bits are normalized with the same cluster settings so
                // they share one numbering, and each end is start plus width minus one, e.g. start
                // 8 with 4 bits gives 8..11.
                if (signalInstance.Layout.Endianness == EEndianness.HighToLow)
                {
                    EConversionState conversionState = EConversionState.NoConversion;
                    muxSwitchStartBit = (int)MuxSwitchChecker.NormalizeLayoutStartBitPositionInPdu(
                        this.Layout,
                        this.clusterIsHighLowBitOrder,
                        this.clusterBitCountingPolicy,
                        out conversionState);

                    conversionState = EConversionState.NoConversion;
                    signalStartBit = (int)MuxSwitchChecker.NormalizeLayoutStartBitPositionInPdu(
                        signalInstance.Layout,
                        this.clusterIsHighLowBitOrder,
                        this.clusterBitCountingPolicy,
                        out conversionState);

                    signalEndBit = signalStartBit + Math.Max(signalBitLength - 1, 0);
                    muxSwitchEndBit = muxSwitchStartBit + Math.Max(this.BitLength - 1, 0);
                }
                else
                {
                    // Both LowToHigh: raw start positions are compared directly, and
                    // muxSwitchStartBit still holds the raw value from its initialization.
                    signalEndBit = signalStartBit + Math.Max(signalBitLength - 1, 0);
                    muxSwitchEndBit = this.Layout.StartBitPosition + Math.Max(this.BitLength - 1, 0);
                }

                return this.CheckIsOverlapping(
                    signalStartBit,
                    signalEndBit,
                    muxSwitchStartBit,
                    muxSwitchEndBit);
            }
            else
            {
                // Mixed endianness: only the HighToLow side is normalized, and parts of its range
                // are then mirrored within their byte to compare against the other side's raw
                // numbering.
                if (this.Layout.Endianness == EEndianness.HighToLow)
                {
                    EConversionState conversionState = EConversionState.NoConversion;

                    muxSwitchStartBit = (int)MuxSwitchChecker.NormalizeLayoutStartBitPositionInPdu(
                        this.Layout,
                        this.clusterIsHighLowBitOrder,
                        this.clusterBitCountingPolicy,
                        out conversionState);

                    // The switch end comes from the normalized start and is then mirrored, while
                    // the start is reset to the raw position; e.g. normalized start 8 with 4 bits
                    // ends at 11, which ConvertBitCountingPolicy maps to 12.
                    muxSwitchEndBit = muxSwitchStartBit + Math.Max(this.BitLength - 1, 0);
                    muxSwitchEndBit = MuxSwitchChecker.ConvertBitCountingPolicy(muxSwitchEndBit);
                    muxSwitchStartBit = this.Layout.StartBitPosition;

                    signalEndBit = signalStartBit + Math.Max(signalBitLength - 1, 0);
                }
                else
                {
                    // Switch LowToHigh, signal HighToLow: the switch stays raw, while the signal
                    // start is normalized, its end computed, and both ends mirrored;
                    // CheckIsOverlapping reorders the pair if mirroring inverts it.
                    muxSwitchEndBit = this.Layout.StartBitPosition + Math.Max(this.BitLength - 1, 0);

                    EConversionState conversionState = EConversionState.NoConversion;
                    signalStartBit = (int)MuxSwitchChecker.NormalizeLayoutStartBitPositionInPdu(
                        signalInstance.Layout,
                        this.clusterIsHighLowBitOrder,
                        this.clusterBitCountingPolicy,
                        out conversionState);

                    signalEndBit = signalStartBit + Math.Max(signalBitLength - 1, 0);
                    signalEndBit = MuxSwitchChecker.ConvertBitCountingPolicy(signalEndBit);
                    signalStartBit = MuxSwitchChecker.ConvertBitCountingPolicy(signalStartBit);
                }

                return this.CheckIsOverlapping(
                    signalStartBit,
                    signalEndBit,
                    muxSwitchStartBit,
                    muxSwitchEndBit);
            }
        }

        /// <summary>
        /// Treats both ranges as inclusive and reorders each pair first, so callers may pass the
        /// ends in either order.
        /// </summary>
        private bool CheckIsOverlapping(int signalStartBit, int signalLastBit, int muxSwitchStartBit, int muxSwitchLastBit)
        {
            if (signalStartBit > signalLastBit)
            {
                int temp = signalStartBit;
                signalStartBit = signalLastBit;
                signalLastBit = temp;
            }

            if (muxSwitchStartBit > muxSwitchLastBit)
            {
                int temp = muxSwitchLastBit;
                muxSwitchLastBit = muxSwitchStartBit;
                muxSwitchStartBit = temp;
            }

            // The four containment tests together catch any shared bit, edges included: signal
            // 8..15 and switch 15..18 overlap on bit 15, while 0..7 and 8..11 do not.
            if (signalStartBit >= muxSwitchStartBit && signalStartBit <= muxSwitchLastBit)
            {
                return true;
            }

            if (muxSwitchStartBit >= signalStartBit && muxSwitchStartBit <= signalLastBit)
            {
                return true;
            }

            if (signalLastBit >= muxSwitchStartBit && signalLastBit <= muxSwitchLastBit)
            {
                return true;
            }

            if (muxSwitchLastBit >= signalStartBit && muxSwitchLastBit <= signalLastBit)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Variant that always normalizes the switch start and lets the caller supply an already
        /// corrected signal start bit.
        /// </summary>
        public bool CheckOverlapping_NonMaskedLayout(ISignalInstance signalInstance, int? correctedStartBit)
        {
            // A supplied correctedStartBit is taken as is and skips the normalization step below.
            int signalStartBit = correctedStartBit ?? signalInstance.Layout.StartBitPosition;
            int signalBitLength = 0;
            if(signalInstance.Signal is IISignal signal)
            {
                signalBitLength = (int)signal.BitLength;
            }

            EConversionState conversionState = EConversionState.NoConversion;
            int muxSwitchStartBit = (int)MuxSwitchChecker.NormalizeLayoutStartBitPositionInPdu(
                        this.Layout,
                        this.clusterIsHighLowBitOrder,
                        this.clusterBitCountingPolicy,
                        out conversionState);

            // Unlike CheckOverlapping there is no clamp here, so a BitLength of 0 puts the end one
            // below the start.
            int muxSwitchEndBit = muxSwitchStartBit + (this.BitLength - 1);

            if (correctedStartBit == null)
            {
                conversionState = EConversionState.NoConversion;
                signalStartBit = (int)MuxSwitchChecker.NormalizeLayoutStartBitPositionInPdu(
                            signalInstance.Layout,
                            this.clusterIsHighLowBitOrder,
                            this.clusterBitCountingPolicy,
                            out conversionState);
            }

            // A HighToLow signal start is mirrored within its byte after normalization, and also
            // when correctedStartBit was supplied.
            if (signalInstance.Layout.Endianness == EEndianness.HighToLow)
            {
                signalStartBit = MuxSwitchChecker.ConvertBitCountingPolicy(signalStartBit);
            }

            int signalEndBit = signalStartBit + (signalBitLength - 1);

            // Two inclusive ranges are disjoint only if the switch ends before the signal starts
            // or starts after it ends.
            if (muxSwitchEndBit < signalStartBit || muxSwitchStartBit > signalEndBit)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false as soon as a segment does not fit its PDU; the dynamic segment is checked
        /// first, then the static one.
        /// </summary>
        internal static bool CheckIsMaskedLayout(IMultiplexedIPDU multiplexedIpdu, bool clusterIsHighLowBitOrder, EBitCountingPolicy clusterBitCountingPolicy)
        {
            if (multiplexedIpdu.DynamicDataSegment != null)
            {
                if (multiplexedIpdu.DynamicDataSegment.SwitchedIPDUInstances.Count() > 0)
                {
                    // Collects the distinct payload lengths of the switched PDUs that have an
                    // IPDU.
                    var pduCases = multiplexedIpdu.DynamicDataSegment.SwitchedIPDUInstances
                        .Where(x => x.IPDU != null)
                        .Select(x => x.IPDU.PayloadLength).Distinct();

                    if (pduCases.Any())
                    {
                        // Switched PDUs of differing payload lengths make the result false at
                        // once.
                        if(pduCases != null && pduCases.Count() > 1)
                        {
                            return false;
                        }

                        // The summed BitLength of all dynamic segment positions must not exceed
                        // the single shared payload length.
                        long maxSegmentSize = multiplexedIpdu.DynamicDataSegment.DataSegmentPositions.Select(x => x.BitLength).Sum();

                        if (pduCases.First() < maxSegmentSize)
                        {
                            return false;
                        }
                    }
                }

                EConversionState conversionState = EConversionState.NoConversion;

                if (multiplexedIpdu.DynamicDataSegment.DataSegmentPositions.Count() > 0)
                {

                    // Picks the position with the highest raw start bit (the first one if several
                    // tie) and computes its end from the normalized start, e.g. normalized 16 with
                    // 8 bits ends at 23.
                    var highestStartBitDynamic = multiplexedIpdu.DynamicDataSegment.DataSegmentPositions.Select(x => x.Layout.StartBitPosition).Max();
                    var dynamicSegmentPositionWithHighestStartbit = multiplexedIpdu.DynamicDataSegment.DataSegmentPositions.First(x => x.Layout.StartBitPosition == highestStartBitDynamic);
                    var dynamicSegmentWithHighestStartbitEndPos = MuxSwitchChecker.NormalizeLayoutStartBitPositionInPdu(dynamicSegmentPositionWithHighestStartbit.Layout, clusterIsHighLowBitOrder, clusterBitCountingPolicy, out conversionState) + dynamicSegmentPositionWithHighestStartbit.BitLength - 1;

                    if (multiplexedIpdu.DynamicDataSegment.SwitchedIPDUInstances.Any(x => x.IPDU != null))
                    {
                        // The first non-null IPDU stands for all of them because the check above
                        // left at most one distinct payload length.
                        var maxLength = multiplexedIpdu.DynamicDataSegment.SwitchedIPDUInstances.Where(x => x.IPDU != null)
                        .ToArray()[0].IPDU.PayloadLength - 1;

                        if (dynamicSegmentWithHighestStartbitEndPos > maxLength)
                        {
                            return false;
                        }
                    }
                }
            }

            // The static segment is checked only when its instance and IPDU are both set;
            // otherwise it cannot make the result false.
            if(multiplexedIpdu.StaticDataSegment != null)
            {
                if(multiplexedIpdu.StaticDataSegment.StaticIPDUInstance != null && multiplexedIpdu.StaticDataSegment.StaticIPDUInstance.IPDU != null)
                {
                    var maxLength = multiplexedIpdu.StaticDataSegment.StaticIPDUInstance.IPDU.PayloadLength;
                    var maxSegmentSize = multiplexedIpdu.StaticDataSegment.DataSegmentPositions.Select(x => x.BitLength).Sum();

                    // The summed BitLength of the static positions is compared directly with the
                    // static PDU's payload length.
                    if(maxSegmentSize > maxLength)
                    {
                        return false;
                    }

                    EConversionState conversionState = EConversionState.NoConversion;
                    if (multiplexedIpdu.StaticDataSegment.DataSegmentPositions.Count() > 0)
                    {
                        var highestStartBitStatic = multiplexedIpdu.StaticDataSegment.DataSegmentPositions.Select(x => x.Layout.StartBitPosition).Max();
                        var staticSegmentPositionWithHighestStartbit = multiplexedIpdu.StaticDataSegment.DataSegmentPositions.First(x => x.Layout.StartBitPosition == highestStartBitStatic);
                        // Same end computation as for the dynamic segment; the last usable
                        // position is payload length minus one.
                        var staticSegmentWithHighestStartbitEndPos = MuxSwitchChecker.NormalizeLayoutStartBitPositionInPdu(staticSegmentPositionWithHighestStartbit.Layout, clusterIsHighLowBitOrder, clusterBitCountingPolicy, out conversionState) + staticSegmentPositionWithHighestStartbit.BitLength - 1;

                        var staticPduMaxLength = multiplexedIpdu.StaticDataSegment.StaticIPDUInstance.IPDU.PayloadLength - 1;

                        if (staticSegmentWithHighestStartbitEndPos > staticPduMaxLength)
                        {
                            return false;
                        }
                    }
                }
            }

            // Reached also when both segments are null, which counts as fitting.
            return true;
        }

        /// <summary>
        /// Mirrors a bit inside its byte, e.g. 10 is byte 1, bit 2, giving 2 * 8 - 1 - 2 = 13;
        /// applying it twice returns the input.
        /// </summary>
        internal static int ConvertBitCountingPolicy(int bitPosition)
        {
            int byteIndex = (bitPosition / 8) + 1;
            int bitIndex = bitPosition % 8;
            return (byteIndex * 8) - 1 - bitIndex;
        }

        /// <summary>
        /// Returns the start bit, mirrored within its byte only for the endianness, counting-policy
        /// and IsStartBitLsb combinations below, and reports through conversionState whether that
        /// happened.
        /// </summary>
        internal static long NormalizeLayoutStartBitPositionInPdu(LayoutStruct layout, bool isDecreasingBitOrder, EBitCountingPolicy bitCountingPolicy, out EConversionState conversionState)
        {
            conversionState = EConversionState.NoConversion;
            long convertedBitPos = 0;

            if (layout.Endianness_isSet && layout.StartBitPosition_isSet)
            {
                EEndianness endianness = layout.Endianness;
                int oldStartBitPos = layout.StartBitPosition;
                convertedBitPos = oldStartBitPos;
                // The two cluster bit orders select mirrored sets of combinations: each endianness
                // pairs with the opposite counting policy when isDecreasingBitOrder is true.
                if (!isDecreasingBitOrder)
                {
                    if (endianness == EEndianness.LowToHigh && bitCountingPolicy == EBitCountingPolicy.Lsb0 && layout.IsStartBitLsb ||
                        endianness == EEndianness.HighToLow && bitCountingPolicy == EBitCountingPolicy.Msb0 && !layout.IsStartBitLsb)
                    {
                        convertedBitPos = ConvertBitPosition(oldStartBitPos, out conversionState);
                    }
                }
                else
                {
                    if (endianness == EEndianness.LowToHigh && bitCountingPolicy == EBitCountingPolicy.Msb0 && layout.IsStartBitLsb ||
                        endianness == EEndianness.HighToLow && bitCountingPolicy == EBitCountingPolicy.Lsb0 && !layout.IsStartBitLsb)
                    {
                        convertedBitPos = ConvertBitPosition(oldStartBitPos, out conversionState);
                    }
                }

                // Automatic counting mirrors every HighToLow layout; it starts again from the raw
                // position, so no double mirroring happens.
                if (bitCountingPolicy == EBitCountingPolicy.Automatic && layout.Endianness == EEndianness.HighToLow)
                {
                    convertedBitPos = ConvertBitPosition(oldStartBitPos, out conversionState);
                }
                return convertedBitPos;
            }
            else
            {
                // Without both endianness and start bit set, the result is 0 with
                // MissingLayoutInformation.
                conversionState = EConversionState.MissingLayoutInformation;
            }

            return convertedBitPos;
        }

        /// <summary>
        /// Same byte-internal mirroring as ConvertBitCountingPolicy on long values, e.g. 3 becomes
        /// 0 + (8 - 4) = 4, and it always reports ConversionExecuted.
        /// </summary>
        private static long ConvertBitPosition(long bitPosition, out EConversionState conversionState)
        {
            conversionState = EConversionState.ConversionExecuted;
            return (bitPosition - (bitPosition % 8)) + (8 - ((bitPosition % 8) + 1));
        }

        /// <summary>
        /// True only when the switch and every static and dynamic segment position have an
        /// endianness set and all of them equal the switch's endianness.
        /// </summary>
        internal static bool EndiannessOfSegmentsIsEqual(IMultiplexedIPDU multiplexedIpdu)
        {
            if (multiplexedIpdu.MuxSwitch.Layout_isSet == false
                || multiplexedIpdu.MuxSwitch.Layout.Endianness_isSet == false)
            {
                return false;
            }

            var endianness = multiplexedIpdu.MuxSwitch.Layout.Endianness;
            // A null or empty segment is skipped and adds no condition.
            if (multiplexedIpdu.DynamicDataSegment != null && multiplexedIpdu.DynamicDataSegment.DataSegmentPositions != null && multiplexedIpdu.DynamicDataSegment.DataSegmentPositions.Any())
            {
                foreach (IDataSegmentPosition dataSegmentPosition in multiplexedIpdu.DynamicDataSegment.DataSegmentPositions)
                {
                    if (dataSegmentPosition.Layout_isSet == false
                        || dataSegmentPosition.Layout.Endianness_isSet == false)
                    {
                        return false;
                    }

                    if (dataSegmentPosition.Layout.Endianness != endianness)
                    {
                        return false;
                    }
                }
            }

            if (multiplexedIpdu.StaticDataSegment != null && multiplexedIpdu.StaticDataSegment.DataSegmentPositions != null && multiplexedIpdu.StaticDataSegment.DataSegmentPositions.Any())
            {
                foreach (IDataSegmentPosition dataSegmentPosition in multiplexedIpdu.StaticDataSegment.DataSegmentPositions)
                {
                    if (dataSegmentPosition.Layout_isSet == false
                        || dataSegmentPosition.Layout.Endianness_isSet == false)
                    {
                        return false;
                    }

                    if (dataSegmentPosition.Layout.Endianness != endianness)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
