/*
 * Builds signal structures for a message in two special cases: opaque signals longer than one
 * byte, which are split into unsigned little-endian 8-bit pieces plus a shorter remainder piece,
 * and secured IPDUs, for which header, freshness and authenticator signals are generated around
 * the authentic payload. Each generated Structure is appended to the given message, its name is
 * recorded in signalsAlreadyInMessage, and a SignalDataStruct is added to the shared
 * exportedSignals collection. Progress goes to channelMetaInfo and AdvanceStatusBar. Bad input is
 * reported as warnings on channelMetaInfo, not thrown. In the split and secured cases the builders
 * return null, so callers see their output only through these side effects.
 */
using SynoBex.MStructure;
using dSPACE.Common.BusData.Model.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SynoBex
{
    partial class MMDataGenerator
    {
        #region IPDU handling

        /// <summary>
        /// Shifts a start bit, given in one of four LSB/MSB and endianness conventions, back to the
        /// IPDU's first bit, using Length (the payload size in bits) for the byte span. Worked
        /// examples with Length 64: LSB little endian with 0 gives 0; MSB little endian with 63
        /// gives 63 - 56 - 7 = 0; LSB big endian with 56 gives 56 - 56 = 0; MSB big endian with 7
        /// gives 0.
        /// </summary>
        private int normalizeIPDUStartBitPosition(int initialStartBitPosition, bool IsStartBitLsb, EEndianness Endianness, int Length)
        {
            // Stays 0 if Endianness matches neither LittleEndian nor BigEndian, because no branch
            // then assigns it.
            int startBitPositionOffset = 0;

            // ByteOrder of the signal is Intel (little endian).
            if (IsStartBitLsb && Endianness == EEndianness.LittleEndian) // LSB + LittleEndian
            {
                startBitPositionOffset = initialStartBitPosition;
            }
            else if (!IsStartBitLsb && Endianness == EEndianness.LittleEndian) // MSB + LittleEndian
            {
                // The MSB of a little-endian block lies in its last byte, so the full bytes after
                // the first and the 7 bits inside that byte are subtracted.
                startBitPositionOffset = initialStartBitPosition - 8 * ((Length / 8) - 1) - 7;
            }

            // ByteOrder of the signal is Motorola (big endian).
            else if (IsStartBitLsb && Endianness == EEndianness.BigEndian) // LSB + BigEndian
            {
                // The LSB of a big-endian block lies in its last byte at bit 0 of that byte, so
                // only the byte span is subtracted.
                startBitPositionOffset = initialStartBitPosition - 8 * ((Length / 8) -1);
            }
            else if (!IsStartBitLsb && Endianness == EEndianness.BigEndian) // MSB + BigEndian
            {
                // The MSB of a big-endian block is bit 7 of the first byte.
                startBitPositionOffset = initialStartBitPosition - 7;
            }

            return startBitPositionOffset;
        }

        /// <summary>
        /// Reports whether a start bit sits on a byte edge for its convention: bit 0 of a byte when
        /// the start bit is the LSB, bit 7 when it is the MSB.
        /// </summary>
        private bool checkInstanceByteAlignment(int initialStartBitPosition, bool IsStartBitLsb)
        {
            bool bytewiseAligned = false;
            int  bitOffset4ByteAlignedInstance = 0;

            if (!IsStartBitLsb)
                bitOffset4ByteAlignedInstance = 7;

            // Examples: 16 with LSB gives 16 % 8 = 0, so true; 23 with MSB gives 7, so true; 23
            // with LSB gives false. A negative position has a negative C# remainder and so yields
            // false.
            if ((initialStartBitPosition % 8) == bitOffset4ByteAlignedInstance)
                bytewiseAligned = true;

            return bytewiseAligned;
        }
        #endregion

        /// <summary>
        /// Returns CreateSignalStruct's result for signals of up to 8 bits. Longer signals are
        /// split into 8-bit pieces and a remainder piece, and null is returned after they are
        /// appended to message. Null is also returned, after a warning, when the instance is null,
        /// its signal is not an IISignal, or it lacks a length, a nonzero length, a start bit or a
        /// short name.
        /// </summary>
        private IMStructElement CreateSignalStructOpaque(dSPACE.Common.BusData.Model.Interfaces.IFrame messageElement, Structure message, string usedMessageName, ISignalInstance signalInstance, long messageId, IFrameTriggering frameTriggering, string mode, ChannelMetaInfo channelMetaInfo, List<string> signalsAlreadyInMessage, int? convertedStartBit, IList<IDataSegmentPosition> dataSegmentPositions)
        {
            string signalName = string.Empty;

            // basic preconditions for further processing
            if (signalInstance == null || signalInstance.Signal is not IISignal signalObj)
                return null;

            // The message text depends on whether a name is available, so a missing length is
            // checked before the name check further below.
            if (!signalObj.BitLength_isSet)
            {
                if (signalInstance.Signal.ShortName_isSet)
                    channelMetaInfo.AddFrameError(messageId, string.Format(Properties.ErrorMessages.SignalLengthMissing, signalInstance.Signal.ShortName, usedMessageName), ErrorSeverity.Warning);
                else
                    channelMetaInfo.AddSignalError(string.Format(Properties.ErrorMessages.SignalLengthMissingNoSignalName, usedMessageName), ErrorSeverity.Warning);
                return null;
            }

            // Only this precondition also calls CurrentSignalDiscarded on channelMetaInfo; the
            // other early returns just add a warning.
            if (signalObj.BitLength == 0)
            {
                channelMetaInfo.AddFrameError(messageId, string.Format(Properties.ErrorMessages.SignalLengthIsZero, signalInstance.Signal.ShortName, usedMessageName), ErrorSeverity.Warning);
                channelMetaInfo.CurrentSignalDiscarded();
                return null;
            }

            // signalInstance.Layout is read here without a null check, so the layout must exist
            // for any instance that has an IISignal.
            if (signalInstance.Layout.StartBitPosition_isSet == false)
            {
                channelMetaInfo.AddFrameError(messageId, string.Format(Properties.ErrorMessages.MissingStartBit, usedMessageName), ErrorSeverity.Warning);
                return null;
            }

            if (signalInstance.Signal.ShortName_isSet == false)
            {
                channelMetaInfo.AddFrameError(messageId, string.Format(Properties.ErrorMessages.SignalNameMissing, usedMessageName), ErrorSeverity.Warning);
                return null;
            }

            // casting
            IISignal signal = (IISignal)signalInstance.Signal;

            uint sizeInBytes;
            uint remainingBits;
            sizeInBytes = 0;
            remainingBits = 0;

            // up to one byte length needs no splitting
            if (signal.BitLength <= 8)
            {
                // Signals of up to one byte keep their original encoding and take the normal path,
                // which also handles their receivers and update bits.
                return CreateSignalStruct(messageElement, message, usedMessageName, signalInstance, messageId, frameTriggering, mode, channelMetaInfo, signalsAlreadyInMessage, convertedStartBit, dataSegmentPositions);
            }

            //Receiver preparation
            StringCellArrayAttribute receivingNodes = new StringCellArrayAttribute("Receiver");

            // Receivers are collected once, and the same attribute object is attached to every
            // piece generated below.
            IList<IInPort> receivingPorts = null;
            if (signalInstance.InPorts.Count > 0)
                receivingPorts = signalInstance.InPorts;
            if (receivingPorts != null && receivingPorts.Count > 0)
            {
                foreach (IInPort receivingPort in receivingPorts)
                {
                    // An ECU counts only if it has a short name and its port carries this frame
                    // triggering. ContainsValue skips ECUs already listed when several ports lead
                    // to the same ECU.
                    if (receivingPort.ECUConnector != null && receivingPort.ECUConnector.ECU != null && receivingPort.ECUConnector.ECU.ShortName_isSet && receivingPort.FrameTriggerings.Contains(frameTriggering) && receivingNodes.ContainsValue(receivingPort.ECUConnector.ECU.ShortName) == false)
                        receivingNodes.AddValue(receivingPort.ECUConnector.ECU.ShortName);
                }
            }
            else
            {
                // An instance without in-ports still produces pieces. The receiver attribute is
                // then empty and a warning is recorded.
                channelMetaInfo.AddFrameError(messageId, string.Format(Properties.ErrorMessages.ReceivingEcusOfSignalMissing, signal.ShortName, usedMessageName), ErrorSeverity.Warning);
            }


            signalName = signal.ShortName;
            // The display name keeps the full short name, while the name used as identifier may be
            // shortened and made unique below.
            string displayName = signalName;
            string warningMessage = string.Empty;

            // The 54-character limit is applied to the base name before the "_n" suffixes are
            // appended.
            if (signalName.Length > 54)
            {
                signalName = ShortenName(signal.ShortName, string.Empty, string.Empty, 54);
                warningMessage = string.Format(Properties.ErrorMessages.PreventLongerNameThanNChars, 54.ToString(), signal.ShortName, signalName);
                channelMetaInfo.AddFrameError(messageId, warningMessage, ErrorSeverity.Warning);
            }

            // Only the base name goes through MakeSignalNameUnique. The suffixed piece names are
            // added to signalsAlreadyInMessage directly, so later names can be checked against
            // them.
            signalName = MakeSignalNameUnique(signalName, signalsAlreadyInMessage, channelMetaInfo);

            // Example: BitLength 20 gives sizeInBytes 2 and remainingBits 4. The pieces are Name_1
            // at S, Name_2 at S+8 and Name_3 at S+16 with 4 bits, where S is the start bit.
            sizeInBytes = (uint)(signal.BitLength / 8);
            remainingBits = (uint)signal.BitLength % 8;

            // since we are splitting the signal in 8bit pieces, the bit offset (if there is one) must also be 8 bits bigger in every apending signal
            // based on the first signals offset
            for (int i = 0; i < (long)sizeInBytes; i++)
            {
                // add one to not have the first signal end in _0 (bad practice)
                string newSignalName = signalName + "_" + (i + 1);
                string newDisplayName = displayName + "_" + (i + 1);
                // The name is recorded before the structure is built, so names generated later in
                // the same message see it as taken.
                signalsAlreadyInMessage.Add(newSignalName);
                Structure mSignal = factory.CreateStructure(StructureTypes.Signal);

                // Status bar info
                channelMetaInfo.SignalAdded(newSignalName);

                mSignal.AddElement(new StringAttribute("Name", newSignalName));
                mSignal.AddElement(new StringAttribute("DisplayName", newDisplayName));
                mSignal.AddElement(new StringAttribute("comment", string.Empty));
                // Every full piece is an unsigned 8-bit value with scale 1 and offset 0, so
                // MaxValue 255 covers its whole range.
                mSignal.AddElement(new IntAttribute("Length", 8));
                mSignal.AddElement(new StringAttribute("Mode", mode));
                // Pieces are always little endian regardless of the original signal's byte order,
                // so consecutive pieces sit at start bit plus multiples of 8.
                mSignal.AddElement(GetEndianessAttribute(EEndianness.LittleEndian));
                mSignal.AddElement(new IntAttribute("Sign", (long)Sign.UNSIGNED));
                mSignal.AddElement(new StringAttribute("Unit", string.Empty));
                mSignal.AddElement(new DoubleAttribute("Scale", 1.0));
                mSignal.AddElement(new DoubleAttribute("Offset", 0));
                mSignal.AddElement(new DoubleAttribute("MinValue", 0));
                mSignal.AddElement(new DoubleAttribute("MaxValue", 255));
                // A caller-supplied converted start bit takes precedence over the layout's raw
                // StartBitPosition.
                int startBitPosition = convertedStartBit ?? signalInstance.Layout.StartBitPosition;
                mSignal.AddElement(new IntAttribute("StartBit", (startBitPosition) + (i * 8)));
                mSignal.AddElement(receivingNodes);

                message.AddListElement(mSignal);
                GeneratedSignal generatedSignal = new GeneratedSignal()
                {
                    ShortName = newSignalName,
                    BitLength = 8
                };
                // Each piece is also registered in exportedSignals under the frame's messageId,
                // with a GeneratedSignal in place of the original IISignal.
                exportedSignals.Add(new SignalDataStruct(newSignalName, generatedSignal, messageId));
                
                // Status bar info
                AdvanceStatusBar(mSignal);
            }

            // add the remaining bits 
            if (remainingBits > 0)
            {
                // add one to not have the first signal end in _0 (bad practice)
                string newSignalName = signalName + "_" + (sizeInBytes + 1);
                // The remainder piece continues the numbering, so with 2 full bytes it becomes
                // Name_3.
                string newDisplayName = displayName + "_" + (sizeInBytes + 1);
                signalsAlreadyInMessage.Add(newSignalName);
                Structure mSignal = factory.CreateStructure(StructureTypes.Signal);

                // Status bar info
                channelMetaInfo.SignalAdded(newSignalName);

                mSignal.AddElement(new StringAttribute("Name", newSignalName));
                mSignal.AddElement(new StringAttribute("DisplayName", newDisplayName));
                mSignal.AddElement(new StringAttribute("comment", string.Empty));
                // The remainder is 1 to 7 bits long because it is BitLength % 8 and the block runs
                // only when it is positive.
                mSignal.AddElement(new IntAttribute("Length", remainingBits));
                mSignal.AddElement(new StringAttribute("Mode", mode));
                mSignal.AddElement(GetEndianessAttribute(EEndianness.LittleEndian));
                mSignal.AddElement(new IntAttribute("Sign", (long)Sign.UNSIGNED));
                mSignal.AddElement(new StringAttribute("Unit", string.Empty));
                mSignal.AddElement(new DoubleAttribute("Scale", 1.0));
                mSignal.AddElement(new DoubleAttribute("Offset", 0));
                mSignal.AddElement(new DoubleAttribute("MinValue", 0));
                // Example: 4 remaining bits give a MaxValue of 2^4 - 1 = 15.
                mSignal.AddElement(new DoubleAttribute("MaxValue", Math.Pow(2, remainingBits) - 1));
                int startBitPosition = convertedStartBit ?? signalInstance.Layout.StartBitPosition;
                // The remainder starts right after the last full byte. With a start bit of 10 and
                // 2 full bytes, it starts at 10 + 16 = 26.
                mSignal.AddElement(new IntAttribute("StartBit", (startBitPosition) + (sizeInBytes * 8)));
                mSignal.AddElement(receivingNodes);
                
                message.AddListElement(mSignal);
                GeneratedSignal generatedSignal = new GeneratedSignal()
                {
                    ShortName = newSignalName,
                    BitLength = remainingBits
                };
                exportedSignals.Add(new SignalDataStruct(newSignalName, generatedSignal, messageId));
                
                // Status bar info
                AdvanceStatusBar(mSignal);
            }

            // Warns that the signal was split, reporting the base name and the piece count. For 20
            // bits the count is 3; for 16 bits it is 2.
            channelMetaInfo.AddFrameError(messageId, string.Format(Properties.ErrorMessages.SplitedSignalWithOpaqueEndUsingIdenticalEncoding, signalName, (remainingBits > 0 ? sizeInBytes + 1 : sizeInBytes)), ErrorSeverity.Warning);

            // Update-bit signals are generated only for instances that define an update bit
            // position, and only after all pieces are added.
            if (signalInstance.UpdateBitPosition_isSet)
            {
                AddUpdateBitSignals(messageElement, usedMessageName, message, messageId, signalInstance, signal, channelMetaInfo, signalsAlreadyInMessage, dataSegmentPositions);
            }

            // Null is returned even though pieces were added; the caller receives them only
            // through message and exportedSignals.
            return null;
        }

        /// <summary>
        /// Generates signals for a secured IPDU. The layout is the optional secured header at the
        /// IPDU start, then the authentic payload, then the freshness value, then the
        /// authenticator, all big endian and unsigned. Each signal is created only when its setting
        /// applies. Null is returned in every path, with a warning for an unsupported authentic
        /// IPDU kind or a null secured IPDU.
        /// </summary>
        private Structure CreateSecOCSignals(Structure message, IIPDU authenticIpdu, ISecuredIPDU securedIpdu, IIPDUInstance securedIpduInstance, long messageId, StringCellArrayAttribute receivingNodes, ChannelMetaInfo channelMetaInfo, List<string> signalsAlreadyInMessage, bool isDynamicSecuredContainer)
        {
            // A null authenticIpdu also fails all three type tests, which is why the warning uses
            // null-conditional access for both names.
            if (!(authenticIpdu is IStandardIPDU) && !(authenticIpdu is IMultiplexedIPDU) && !(authenticIpdu is IContainerIPDU))
            {
                channelMetaInfo.AddFrameError(messageId, string.Format(Properties.ErrorMessages.SecuredIPDUWithUnsupportedAuthIPDUFormat, securedIpdu?.ShortName, authenticIpdu?.ShortName), ErrorSeverity.Warning);
                return null;
            }

            if (securedIpdu != null)
            {
                string commentText = "Generated signal for Secured IPDU";
                double minValue = 0;
                double maxValue = 0;
                Sign sign = Sign.UNSIGNED;

                // Both lengths are read before their _isSet flags are checked. They feed the
                // start-bit offsets below even when their signal is not generated.
                long freshnessLength = securedIpdu.FreshnessValueTxLength;
                long authenticatorLength = securedIpdu.AuthInfoTxLength;
                // For the secured ipdu, the secured header length shall be added to the security ipdu's length. 
                // According to AUTOSAR R20-XX specification - SWS_SecOC_00150 to SWS_SecOC_00158.
                long securedIpduStartBit = normalizeIPDUStartBitPosition(securedIpduInstance.Layout.StartBitPosition, securedIpduInstance.Layout.IsStartBitLsb, securedIpduInstance.Layout.Endianness, (int)securedIpduInstance.IPDU.PayloadLength);
                // Offsets are computed in bits from the normalized IPDU start. Example: start 0,
                // header 16 bits, authentic payload 64, freshness 8 gives raw positions 0, 80 and
                // 88 for header, freshness and authenticator, before conversion to big-endian
                // start bits.
                long startbitSecuredHeader = 0;
                startbitSecuredHeader = calculateBigEndianStartBit(securedIpduStartBit);
                // The header length is always included in the freshness offset, including when the
                // header signal is not generated in the next block.
                long startbitFreshness = calculateBigEndianStartBit(securedIpduStartBit + GetSecuredHeaderBitLength(securedIpdu) + authenticIpdu.PayloadLength);
                long startbitAuthInfo = calculateBigEndianStartBit(securedIpduStartBit + GetSecuredHeaderBitLength(securedIpdu) + authenticIpdu.PayloadLength + freshnessLength);

                //Receiver preparation
                receivingNodes.SetName("Receiver");
            
                // The header signal is generated only for a dynamic secured container with a
                // header mode that is set and not NONE. The non-short-circuit & evaluates both
                // operands, which does not change the result.
                if (securedIpdu.UseSecuredPduHeader_isSet & isDynamicSecuredContainer && securedIpdu.UseSecuredPduHeader != ESecuredPduHeader.NONE)
                {
                    // generate the secured header signal
                    string headerSignalNameWithMaxLength = GEN_SIGNAL_PREFIX + authenticIpdu.ShortName + SECURED_HEADER_SUFFIX;
                    string headerSignalDisplayNameWithMaxLength = headerSignalNameWithMaxLength;
                    string warningMessage = string.Empty;
                    // ShortenName receives the prefix and suffix separately, so the shortened
                    // result replaces the whole name within 54 characters.
                    if (headerSignalNameWithMaxLength.Length > 54)
                    {
                        string shortenPart = ShortenName(authenticIpdu.ShortName, GEN_SIGNAL_PREFIX, SECURED_HEADER_SUFFIX, 54);
                        warningMessage = string.Format(Properties.ErrorMessages.PreventLongerNameThanNChars, 54.ToString(), headerSignalNameWithMaxLength, shortenPart);
                        channelMetaInfo.AddFrameError(messageId, warningMessage, ErrorSeverity.Warning);
                        headerSignalNameWithMaxLength = shortenPart;
                    }

                    // Uniqueness is enforced after shortening, because shortening can make two
                    // names collide.
                    headerSignalNameWithMaxLength = MakeSignalNameUnique(headerSignalNameWithMaxLength, signalsAlreadyInMessage, channelMetaInfo);


                    uint headerLength = 0;
                    // The header length comes from GetSecuredHeaderBitLength, the same value used
                    // in the offsets above, so the header signal and the later positions agree.
                    headerLength = (uint)GetSecuredHeaderBitLength(securedIpdu);
                    CalculateMinMaxValues(headerLength, sign, out minValue, out maxValue);

                    Structure mHeaderSignal = factory.CreateStructure(StructureTypes.Signal);

                    // Status bar info
                    channelMetaInfo.SignalAdded(headerSignalNameWithMaxLength);

                    mHeaderSignal.AddElement(new StringAttribute("comment", commentText));
                    // All generated SecOC signals of this call share the one receivingNodes object
                    // that the caller passed in and that was renamed above.
                    mHeaderSignal.AddElement(receivingNodes);
                    mHeaderSignal.AddElement(GetEndianessAttribute(EEndianness.BigEndian));
                    mHeaderSignal.AddElement(new StringAttribute("Mode", string.Empty));
                    mHeaderSignal.AddElement(new IntAttribute("Length", headerLength));
                    mHeaderSignal.AddElement(new DoubleAttribute("MinValue", minValue));
                    mHeaderSignal.AddElement(new DoubleAttribute("MaxValue", maxValue));
                    mHeaderSignal.AddElement(new DoubleAttribute("Offset", 0));
                    mHeaderSignal.AddElement(new DoubleAttribute("Scale", 1));
                    mHeaderSignal.AddElement(new StringAttribute("Unit", string.Empty));
                    mHeaderSignal.AddElement(new StringAttribute("Name", headerSignalNameWithMaxLength));
                    mHeaderSignal.AddElement(new StringAttribute("DisplayName", headerSignalDisplayNameWithMaxLength));
                    mHeaderSignal.AddElement(new IntAttribute("Sign", (long)sign));
                    mHeaderSignal.AddElement(new IntAttribute("StartBit", startbitSecuredHeader));

                    message.AddListElement(mHeaderSignal);
                    GeneratedSignal generatedSignal = new GeneratedSignal()
                    {
                        ShortName = headerSignalNameWithMaxLength,
                        BitLength = headerLength
                    };
                    // The header is exported with the flag false, while the freshness and
                    // authenticator signals pass true.
                    exportedSignals.Add(new SignalDataStruct(headerSignalNameWithMaxLength, generatedSignal, messageId, false));

                    // Status bar info
                    AdvanceStatusBar(mHeaderSignal);
                }


                // Freshness needs both a set length and a positive length. A zero or unset length
                // skips the signal but still leaves freshnessLength in the authenticator offset.
                if (securedIpdu.FreshnessValueTxLength_isSet && freshnessLength > 0)
                {
                    // generate the freshness value signal
                    string freshnessSignalNameWithMaxLength = GEN_SIGNAL_PREFIX + authenticIpdu.ShortName + FRESHNESS_SUFFIX;
                    string freshnessSignalDisplayNameWithMaxLength = freshnessSignalNameWithMaxLength;
                    // Min and max are derived from the bit length and the unsigned sign, computed
                    // before the name is shortened because they do not depend on it.
                    CalculateMinMaxValues(freshnessLength, sign, out minValue, out maxValue);

                    string warningMessage = string.Empty;
                    if (freshnessSignalNameWithMaxLength.Length > 54)
                    {
                        string shortenPart = ShortenName(authenticIpdu.ShortName, GEN_SIGNAL_PREFIX, FRESHNESS_SUFFIX, 54);
                        warningMessage = string.Format(Properties.ErrorMessages.PreventLongerNameThanNChars, 54.ToString(), freshnessSignalNameWithMaxLength, shortenPart);
                        channelMetaInfo.AddFrameError(messageId, warningMessage, ErrorSeverity.Warning);
                        freshnessSignalNameWithMaxLength = shortenPart;
                    }
                    // Suffix and prefix differ per signal, so the header, freshness and
                    // authenticator names of one IPDU only collide after shortening.
                    freshnessSignalNameWithMaxLength = MakeSignalNameUnique(freshnessSignalNameWithMaxLength, signalsAlreadyInMessage, channelMetaInfo);

                    Structure mFreshnessSignal = factory.CreateStructure(StructureTypes.Signal);

                    // Status bar info
                    channelMetaInfo.SignalAdded(freshnessSignalNameWithMaxLength);

                    mFreshnessSignal.AddElement(new StringAttribute("comment", commentText));
                    mFreshnessSignal.AddElement(receivingNodes);
                    mFreshnessSignal.AddElement(GetEndianessAttribute(EEndianness.BigEndian));
                    mFreshnessSignal.AddElement(new StringAttribute("Mode", string.Empty));
                    mFreshnessSignal.AddElement(new IntAttribute("Length", freshnessLength));
                    mFreshnessSignal.AddElement(new DoubleAttribute("MinValue", minValue));
                    mFreshnessSignal.AddElement(new DoubleAttribute("MaxValue", maxValue));
                    mFreshnessSignal.AddElement(new DoubleAttribute("Offset", 0));
                    mFreshnessSignal.AddElement(new DoubleAttribute("Scale", 1));
                    mFreshnessSignal.AddElement(new StringAttribute("Unit", string.Empty));
                    mFreshnessSignal.AddElement(new StringAttribute("Name", freshnessSignalNameWithMaxLength));
                    mFreshnessSignal.AddElement(new StringAttribute("DisplayName", freshnessSignalDisplayNameWithMaxLength));
                    mFreshnessSignal.AddElement(new IntAttribute("Sign", (long)sign));
                    mFreshnessSignal.AddElement(new IntAttribute("StartBit", startbitFreshness));
                    message.AddListElement(mFreshnessSignal);
                    GeneratedSignal generatedSignal = new GeneratedSignal()
                    {
                        ShortName = freshnessSignalNameWithMaxLength,
                        BitLength = freshnessLength
                    };
                    // The freshness signal is exported with the same messageId as its frame, so it
                    // is grouped with the message's other signals.
                    exportedSignals.Add(new SignalDataStruct(freshnessSignalNameWithMaxLength, generatedSignal, messageId, true));

                    // Status bar info
                    AdvanceStatusBar(mFreshnessSignal);
                }

                // Follows the same pattern as freshness: a set and positive authenticator length
                // is required, and the signal starts right after the freshness value.
                if (securedIpdu.AuthInfoTxLength_isSet && authenticatorLength > 0)
                {
                    // generate the authenticator signal
                    minValue = 0;
                    // The reset values match what sign already holds, so min and max depend only
                    // on authenticatorLength in the next call.
                    maxValue = 0;
                    sign = Sign.UNSIGNED;
                    string authSignalNameWithMaxLength = GEN_SIGNAL_PREFIX + authenticIpdu.ShortName + AUTHENTICATOR_SUFFIX;
                    string authSignalDisplayNameWithMaxLength = authSignalNameWithMaxLength;
                    CalculateMinMaxValues(authenticatorLength, sign, out minValue, out maxValue);

                    string warningMessage = string.Empty;
                    if (authSignalNameWithMaxLength.Length > 54)
                    {
                        string shortenPart = ShortenName(authenticIpdu.ShortName, GEN_SIGNAL_PREFIX, AUTHENTICATOR_SUFFIX, 54);
                        warningMessage = string.Format(Properties.ErrorMessages.PreventLongerNameThanNChars, 54.ToString(), authSignalNameWithMaxLength, shortenPart);
                        channelMetaInfo.AddFrameError(messageId, warningMessage, ErrorSeverity.Warning);
                        authSignalNameWithMaxLength = shortenPart;
                    }
                    authSignalNameWithMaxLength = MakeSignalNameUnique(authSignalNameWithMaxLength, signalsAlreadyInMessage, channelMetaInfo);

                    Structure mAuthSignal = factory.CreateStructure(StructureTypes.Signal);

                    // Status bar info
                    channelMetaInfo.SignalAdded(authSignalNameWithMaxLength);

                    mAuthSignal.AddElement(new StringAttribute("comment", commentText));
                    mAuthSignal.AddElement(receivingNodes);
                    mAuthSignal.AddElement(GetEndianessAttribute(EEndianness.BigEndian));
                    mAuthSignal.AddElement(new StringAttribute("Mode", string.Empty));
                    mAuthSignal.AddElement(new IntAttribute("Length", authenticatorLength));
                    mAuthSignal.AddElement(new DoubleAttribute("MinValue", minValue));
                    mAuthSignal.AddElement(new DoubleAttribute("MaxValue", maxValue));
                    mAuthSignal.AddElement(new DoubleAttribute("Offset", 0));
                    mAuthSignal.AddElement(new DoubleAttribute("Scale", 1));
                    mAuthSignal.AddElement(new StringAttribute("Unit", string.Empty));
                    mAuthSignal.AddElement(new StringAttribute("Name", authSignalNameWithMaxLength));
                    mAuthSignal.AddElement(new StringAttribute("DisplayName", authSignalDisplayNameWithMaxLength));
                    mAuthSignal.AddElement(new IntAttribute("Sign", (long)sign));
                    // startbitAuthInfo includes both the header length and freshnessLength,
                    // whichever of the earlier signals were generated.
                    mAuthSignal.AddElement(new IntAttribute("StartBit", startbitAuthInfo));
                    message.AddListElement(mAuthSignal);
                    GeneratedSignal generatedSignal = new GeneratedSignal()
                    {
                        ShortName = authSignalNameWithMaxLength,
                        BitLength = authenticatorLength
                    };
                    exportedSignals.Add(new SignalDataStruct(authSignalNameWithMaxLength, generatedSignal, messageId, true));

                    // Status bar info
                    AdvanceStatusBar(mAuthSignal);
                }
            }
            else
            {
                // The message name is passed as both the first and the third format argument.
                channelMetaInfo.AddFrameError(messageId, string.Format(Properties.ErrorMessages.SecuredIPDUIsNull, message.GetName(), messageId.ToString(), message.GetName()), ErrorSeverity.Warning);
            }

            // The result is always null. The generated signals reach the caller only through
            // message and exportedSignals.
            return null;
        }
    }
}
