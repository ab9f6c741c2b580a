/*
 * Turns one signal instance of a bus frame into a Signal structure for the message export, or
 * returns null and marks the signal discarded when its name, bit length, start bit or scale/offset
 * conversion cannot be used. The single method reads the name, description, length, receivers,
 * sign, scale/offset, limits and unit from the signal's coding, then the start bit from its
 * layout. Each fallback or missing value is reported as a warning through channelMetaInfo. A
 * SignalDataStruct for the signal is appended to the shared exportedSignals list and removed again
 * when the start bit turns out to be missing. Attributes are added in this order, and any value
 * not found by the end gets a default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SynoBex.MStructure;
using SynoBex.Properties;
using dSPACE.Common.BusData.Model.Interfaces;


namespace SynoBex
{
    internal partial class MMDataGenerator
    {
        /// <summary>
        /// Returns the filled Signal structure, or null after calling
        /// channelMetaInfo.CurrentSignalDiscarded(). Only signals of type IISignal get a name,
        /// length, receivers, coding and exportedSignals entry. Any other signal gets only a Mode,
        /// a start bit and defaults. signalsAlreadyInMessage is used to make the name unique within
        /// the message. A non-null convertedStartBit takes precedence over every start bit computed
        /// from the layout.
        /// </summary>
        private IMStructElement CreateSignalStruct(IFrame messageElement, Structure message,
                                       string usedMessageName, ISignalInstance signalInstance, long messageId,
                                       IFrameTriggering frameTriggering, string mode, ChannelMetaInfo channelMetaInfo,
                                       List<string> signalsAlreadyInMessage, int? convertedStartBit, IList<IDataSegmentPosition> dataSegmentPositions)
        {
            // The structure is built up attribute by attribute. Nothing is returned until all
            // checks have passed, so a discarded signal leaves no partial structure behind.
            Structure signalStruct = factory.CreateStructure(StructureTypes.Signal);

            // name stays empty when the signal has no system signal, so the later warnings and the
            // SignalDataStruct then use an empty name.
            string name = string.Empty;
            bool nameSetForSignal = false;
            // minSet becomes true only when both limits come from the same source. A single found
            // limit leaves it false, which matters for the float default near the end.
            bool minSet = false;
            double minValue = 0;
            double maxValue = 0;
            bool unitSet = false;
            bool signSet = false;
            Sign sign = Sign.UNSIGNED;
            bool compuMethodSet = false;
            ICompuMethod cm = null;
            // Set when the chosen conversion is a text table. It then suppresses the "default
            // scale/offset" warning even though no scale was read.
            bool discardedSoHavntFoundIsSet = false;
            // Identity conversion by default: physical = raw * 1 + 0. These values are written
            // when no compu method supplies others.
            double offset = 0;
            double scale = 1;
            bool startBitPositionIsSet = false;
            // Stays at the enum default unless the coded type carries a base data type. It is
            // compared with IEEE754_SINGLE at the end to choose float limits.
            EDataType baseDataType = default(EDataType);
            // Mode is the first attribute of every signal structure, discarded or not. It also
            // decides below whether IPDU start bit offsets are applied.
            signalStruct.AddElement(new StringAttribute("Mode", mode));

            // All name, coding and bookkeeping steps apply only to IISignal instances.
            if (signalInstance.Signal is IISignal)
            {
                IISignal iSignal = (IISignal)signalInstance.Signal;

                // set name
                if (iSignal.SystemSignal != null)
                {
                    // Name and description are read only when a system signal exists. Without one,
                    // no Name, DisplayName or comment attribute is added and the method continues
                    // with the length.
                    ISystemSignal sysSig = iSignal.SystemSignal;

                    // A missing short name discards the whole signal in the else branch below.
                    if (iSignal.ShortName_isSet)
                    {
                        name = iSignal.ShortName;

                        string shortName = name;
                        string warning = string.Empty;

                        // Overlong names are cut by ShortenName. The warning records the name
                        // before and after shortening, and that name may still change once more
                        // when it is made unique.
                        if (name.Length > MAX_NAME_LENGTH)
                        {
                            name = ShortenName(iSignal.ShortName, string.Empty, string.Empty, MAX_NAME_LENGTH);

                            warning = string.Format("To prevent names longer than " + MAX_NAME_LENGTH +
                                                    " characters the signal name was changed from {0} to {1}",
                                                    iSignal.ShortName, name);
                        }

                        // nameSetForSignal later selects warning texts that include the signal
                        // name and enables the default-value warnings.
                        nameSetForSignal = true;
                        // The unique name is both written as Name and registered with
                        // channelMetaInfo. Later signals of the same message are then checked
                        // against it.
                        name = MakeSignalNameUnique(name, signalsAlreadyInMessage, channelMetaInfo);
                        signalStruct.AddElement(new StringAttribute("Name", name));
                        // DisplayName keeps the full short name from the source even when Name was
                        // shortened or made unique.
                        signalStruct.AddElement(new StringAttribute("DisplayName", shortName));
                        channelMetaInfo.SignalAdded(name);

                        // The shortening warning is logged only after the signal has been
                        // registered.
                        if (warning != string.Empty)
                        {
                            channelMetaInfo.AddSignalError(warning, ErrorSeverity.Warning);
                        }
                    }
                    else
                    {
                        // No short name: a warning with the message name is logged and null is
                        // returned before any other attribute or bookkeeping.
                        channelMetaInfo.AddSignalError(string.Format(ErrorMessages.SignalNameMissing, usedMessageName), ErrorSeverity.Warning);
                        channelMetaInfo.CurrentSignalDiscarded();
                        return null;
                    }

                    // set comment
                    bool englishFound = false;
                    string description = string.Empty;

                    // The description picks the last entry whose language starts with "EN"
                    // (case-insensitive), else the first entry. For languages DE, EN, en-US the
                    // en-US text wins because the loop never breaks. For DE, FR the DE text is
                    // used.
                    if (sysSig.Description_isSet)
                    {
                        DescriptionStruct[] ds = sysSig.Description;

                        if (ds.Length > 0)
                        {
                            for (int i = 0; i < ds.Length; i++)
                            {
                                if (ds[i].Language_isSet)
                                {
                                    if (ds[i].Language.ToUpper().StartsWith("EN"))
                                    {
                                        description = ds[i].Description;
                                        englishFound = true;
                                    }
                                }
                            }

                            if (!englishFound)
                            {
                                description = ds[0].Description;
                            }
                        }
                    }


                    // A comment attribute is always added when a system signal exists, empty if no
                    // description was found.
                    signalStruct.AddElement(new StringAttribute("comment", description));
                }

                //set length
                if (iSignal.BitLength_isSet)
                {
                    // The bit length is narrowed to int for the Length attribute. A length of zero
                    // or below discards the signal with a frame error.
                    long val = iSignal.BitLength;

                    if (val > 0)
                    {
                        signalStruct.AddElement(new IntAttribute("Length", (int)val));
                    }
                    else
                    {
                        channelMetaInfo.AddFrameError(messageId, string.Format(ErrorMessages.SignalLengthIsZero, iSignal.ShortName, usedMessageName), ErrorSeverity.Warning);
                        channelMetaInfo.CurrentSignalDiscarded();
                        return null;
                    }
                }
                else
                {
                    // A missing bit length always discards the signal. The warning names the
                    // signal when the system signal has a short name and uses the no-name text
                    // otherwise.
                    if (iSignal.SystemSignal != null && iSignal.SystemSignal.ShortName_isSet)
                    {
                        nameSetForSignal = true;
                        channelMetaInfo.AddFrameError(messageId, string.Format(ErrorMessages.SignalLengthMissing, iSignal.ShortName, usedMessageName), ErrorSeverity.Warning);
                    }

                    if (!nameSetForSignal)
                    {
                        channelMetaInfo.AddSignalError(string.Format(ErrorMessages.SignalLengthMissingNoSignalName, usedMessageName),
                            ErrorSeverity.Warning);
                    }

                    channelMetaInfo.CurrentSignalDiscarded();
                    return null;
                }

                // Ggf Autiliary Signals dazubauen
                if (signalInstance.UpdateBitPosition_isSet)
                {
                    // Auxiliary update-bit signals are added to the same message and
                    // signalsAlreadyInMessage before this signal's own attributes continue. Their
                    // names therefore take part in the same uniqueness check.
                    AddUpdateBitSignals(messageElement, usedMessageName, message, messageId,
                                        signalInstance, iSignal, channelMetaInfo, signalsAlreadyInMessage, dataSegmentPositions);
                }

                // set receiver
                StringCellArrayAttribute receiver = new StringCellArrayAttribute("Receiver");

                // Receivers are the ECU short names of in-ports whose frame triggerings include
                // this frame's triggering. The same ECU name is added only once.
                IList<IInPort> inPorts = null;
                if (signalInstance.InPorts.Count > 0)
                {
                    inPorts = signalInstance.InPorts;
                }

                if (inPorts != null && inPorts.Count > 0)
                {
                    foreach (IInPort ip in inPorts)
                    {
                        if (ip.ECUConnector != null)
                        {
                            if (ip.ECUConnector.ECU != null && ip.ECUConnector.ECU.ShortName_isSet)
                            {
                                if (ip.FrameTriggerings.Contains(frameTriggering))
                                {
                                    if (!receiver.ContainsValue(ip.ECUConnector.ECU.ShortName))
                                    {
                                        receiver.AddValue(ip.ECUConnector.ECU.ShortName);
                                    }

                                    // The shared receiver attribute is added each time a matching
                                    // in-port is found, after its value has been added.
                                    signalStruct.AddElement(receiver);
                                }
                            }
                        }
                    }
                }
                else if (nameSetForSignal)
                {
                    // No in-ports at all: only a warning is logged and no Receiver attribute is
                    // added.
                    channelMetaInfo.AddSignalError(messageId, iSignal.ShortName, string.Format(ErrorMessages.ReceivingEcusOfSignalMissing, name, usedMessageName), ErrorSeverity.Warning);
                }
                else
                {
                    channelMetaInfo.AddSignalError(messageId, iSignal.ShortName, string.Format(ErrorMessages.ReceivingEcusOfSignalMissingNoSignalName, usedMessageName), ErrorSeverity.Warning);
                }

                // Without coding, the signal keeps sign UNSIGNED, scale 1 and offset 0, and the
                // defaults below report this.
                if (iSignal.Coding != null)
                {
                    // set sign
                    if (iSignal.Coding.CodedType_isSet)
                    {
                        // A base data type decides the sign through GetSignInformationForSignal.
                        // Otherwise the sign is guessed from the first VALID constraint, internal
                        // constraints first, then physical ones.
                        if (iSignal.Coding.CodedType.BaseDataType_isSet)
                        {
                            baseDataType = iSignal.Coding.CodedType.BaseDataType;
                            sign = GetSignInformationForSignal(baseDataType, iSignal.Coding);
                        }
                        else
                        {
                            bool Ready = false;
                            sign = Sign.UNKNOWN;

                            foreach (var item in iSignal.Coding.InternalConstraints)
                            {
                                if (item.ValidityType == EScaleConstraintValidityType.VALID)
                                {
                                    double up = 0;
                                    if (item.LowerLimit_isSet)
                                    {
                                        up = item.LowerLimit;
                                    }
                                    // A negative lower limit gives the integer -1 cast to Sign,
                                    // any other or missing lower limit gives 1. For a limit of
                                    // -128 the value is -1.
                                    sign = (Sign)(up < 0 ? -1 : 1);
                                    Ready = true;
                                    channelMetaInfo.AddSignalError(string.Format(ErrorMessages.Signal_Sign_From_InternalConstraints, name, usedMessageName),
                                            ErrorSeverity.Warning);
                                    break;
                                }
                            }
                            // Physical constraints are consulted only when no VALID internal
                            // constraint was found.
                            if (!Ready)
                            {
                                foreach (var item in iSignal.Coding.PhysicalConstraints)
                                {
                                    if (item.ValidityType == EScaleConstraintValidityType.VALID)
                                    {
                                        double up = 0;

                                        if (item.LowerLimit_isSet)
                                        {
                                            up = item.LowerLimit;
                                            // The lower limit is mapped with the current offset
                                            // and scale. At this point these still hold their
                                            // initial values 0 and 1, so a limit of -5 stays -5
                                            // and yields -1.
                                            up = (up - offset) / scale;
                                        }
                                        sign = (Sign)(up < 0 ? -1 : 1);
                                        channelMetaInfo.AddSignalError(string.Format(ErrorMessages.Signal_Sign_From_Physical_Constraints, name, usedMessageName),
                                            ErrorSeverity.Warning);
                                        break;
                                    }
                                }
                            }
                        }

                        // If no constraint settled the sign, it falls back to UNSIGNED with
                        // signSet false. The end of the method then writes it and logs
                        // SignDefaultSet.
                        if (sign != Sign.UNKNOWN)
                        {
                            signalStruct.AddElement(new IntAttribute("Sign", (int)sign));
                            signSet = true;
                        }
                        else
                        {
                            sign = Sign.UNSIGNED;
                            signSet = false;
                        }
                    }

                    // set scale and offset
                    if (iSignal.Coding.CompuMethods != null)
                    {
                        // discardMapping ends up true only when every numerator-bearing scale that
                        // was checked failed CheckDiscardConversionFormula. In that case the
                        // signal is discarded after the scale loop.
                        bool discardMapping = false;

                        // Compu methods are scanned in order, and the first one that produces a
                        // scale/offset stops the scan.
                        foreach (ICompuMethod compuMethod in iSignal.Coding.CompuMethods)
                        {
                            // Only methods not marked IsInterpreted are considered at all.
                            if (!compuMethod.IsInterpreted)
                            {
                                // count is the number of scales with a non-empty numerator array.
                                // It is used only for the "first linear encoding is used" warning.
                                int count = compuMethod.CompuScales
                                    .Where(compuScale => (compuScale.CompuNumerators_V_isSet && compuScale.CompuNumerators_V.Length != 0)).Count();

                                // A method without scales can only matter as an IDENTICAL
                                // conversion. The first such method is kept in cm and later used
                                // for the unit and to suppress the default scale warning.
                                if (compuMethod.CompuScales == null || compuMethod.CompuScales.Count == 0)
                                {
                                    if ((compuMethod.Category_isSet && compuMethod.Category.ToUpper().StartsWith(ECompuMethodCategory.IDENTICAL.ToString())) ||
                                                (compuMethod.InterpretedCategory != ECompuMethodCategory.UNKNOWN &&
                                                 compuMethod.InterpretedCategory == ECompuMethodCategory.IDENTICAL))
                                    {
                                        if (cm == null)
                                        {
                                            cm = compuMethod;
                                        }
                                    }
                                }
                                else
                                {
                                    // Each scale is classified by its method's category string
                                    // (prefix, upper-cased) or interpreted category. There are
                                    // three outcomes: linear-like categories read numerators, text
                                    // tables stop this method, and anything else writes defaults
                                    // and stops.
                                    foreach (ICompuScale compuScale in compuMethod.CompuScales)
                                    {
                                        // The string test also accepts the category name UNKNOWN
                                        // and COMPU_VTAB. The interpreted-category test excludes
                                        // UNKNOWN.
                                        if ((compuMethod.Category_isSet) && (
                                               (compuMethod.Category.ToUpper().StartsWith(ECompuMethodCategory.LINEAR.ToString())) ||
                                              (compuMethod.Category.ToUpper().StartsWith(ECompuMethodCategory.SCALE_RATIONAL.ToString())) ||
                                              (compuMethod.Category.ToUpper().StartsWith(ECompuMethodCategory.SIGNEDLINEAR.ToString())) ||
                                              (compuMethod.Category.ToUpper().StartsWith(ECompuMethodCategory.UNSIGNEDLINEAR.ToString())) ||
                                              (compuMethod.Category.ToUpper().StartsWith(ECompuMethodCategory.UNKNOWN.ToString())) ||
                                              (compuMethod.Category.ToUpper().StartsWith(ECompuMethodCategory.TEXTFORMULA.ToString())) ||
                                              compuMethod.Category.ToUpper().StartsWith(ECompuMethodCategory.COMPU_VTAB.ToString()))
                                           ||
                                             (compuMethod.InterpretedCategory != ECompuMethodCategory.UNKNOWN && (
                                              (compuMethod.InterpretedCategory == ECompuMethodCategory.LINEAR) ||
                                              (compuMethod.InterpretedCategory == ECompuMethodCategory.SCALE_RATIONAL) ||
                                              (compuMethod.InterpretedCategory == ECompuMethodCategory.SIGNEDLINEAR) ||
                                              (compuMethod.InterpretedCategory == ECompuMethodCategory.UNSIGNEDLINEAR) ||
                                              (compuMethod.InterpretedCategory == ECompuMethodCategory.TEXTFORMULA) ||
                                              (compuMethod.InterpretedCategory == ECompuMethodCategory.COMPU_VTAB))))
                                        {
                                            // Verify Numerator and Denominators
                                            if (compuScale.CompuNumerators_V_isSet && compuScale.CompuNumerators_V.Length > 1)
                                            {
                                                // A scale rejected by CheckDiscardConversionFormula
                                                // is skipped, and the next scale of the same method
                                                // gets a chance.
                                                discardMapping = CheckDiscardConversionFormula(compuScale);
                                                if (discardMapping) { continue; }//unsupported CompuScale

                                                // Numerators are [offset, factor], each divided by
                                                // the first denominator when one is set. Numerators
                                                // [2, 0.5] with denominator [2] give offset 1 and
                                                // scale 0.25, so physical = raw * 0.25 + 1.
                                                offset = compuScale.CompuNumerators_V[0];
                                                scale = compuScale.CompuNumerators_V[1];

                                                if (compuScale.CompuDenominators_V_isSet)
                                                {
                                                    offset = offset / compuScale.CompuDenominators_V[0];
                                                    scale = scale / compuScale.CompuDenominators_V[0];
                                                }

                                                // Any scale type other than TEXT_TO_SCALE resets to
                                                // the identity conversion and warns, but still
                                                // counts as a set compu method.
                                                if (compuScale.CompuScaleType_isSet && compuScale.CompuScaleType != ECompuScaleType.TEXT_TO_SCALE)
                                                {
                                                    offset = 0;
                                                    scale = 1;
                                                    channelMetaInfo.AddSignalError(messageId, name, string.Format(ErrorMessages.CompuScaleTypeIsUnsupported,
                                                                    compuScale.CompuScaleType.ToString(), iSignal.ShortName, usedMessageName), ErrorSeverity.Warning);
                                                }

                                                // A zero factor would make every physical value
                                                // equal the offset, so scale is forced to 1 with a
                                                // warning.
                                                if (scale == 0)
                                                {
                                                    channelMetaInfo.AddSignalError(
                                                      messageId, name, string.Format(ErrorMessages.Signal_Scale_IsZero, iSignal.ShortName, usedMessageName),
                              ErrorSeverity.Warning);
                                                    scale = 1;
                                                }

                                                // Scale and Offset are written here, so the defaults
                                                // at the end are skipped because compuMethodSet is
                                                // true.
                                                signalStruct.AddElement(new DoubleAttribute("Scale", scale));
                                                signalStruct.AddElement(new DoubleAttribute("Offset", offset));

                                                compuMethodSet = true;

                                                // The scale's own limits are raw values. For
                                                // TEXT_TO_SCALE they are converted: with scale 0.25
                                                // and offset 1, raw 0..255 becomes 1..64.75.
                                                if (compuScale.LowerLimit_isSet && compuScale.UpperLimit_isSet)
                                                {
                                                    minValue = compuScale.LowerLimit;
                                                    maxValue = compuScale.UpperLimit;
                                                    minSet = true;

                                                    if (compuScale.CompuScaleType == ECompuScaleType.TEXT_TO_SCALE)
                                                    {
                                                        minValue = minValue * scale + offset;
                                                        maxValue = maxValue * scale + offset;
                                                    }
                                                }
                                                else
                                                {
                                                    // Without both scale limits, four sources are tried
                                                    // in order, each only while neither limit has been
                                                    // found. Compu-method internal constraints
                                                    // (converted), compu-method physical constraints
                                                    // (taken as they are), coding internal constraints
                                                    // (converted) and coding physical constraints (taken
                                                    // as they are).
                                                    bool minValueSet = false;
                                                    bool maxValueSet = false;

                                                    // Only SCALE constraints with PHYSICAL validity are
                                                    // used here, and their limits go through raw * scale
                                                    // + offset.
                                                    foreach (IScaleConstraint constraint in compuMethod.InternalConstraints
                                                        .Where(constraint => (constraint.ConstraintType == EScaleConstraintType.SCALE
                                                                       && constraint.ValidityType == EScaleConstraintValidityType.PHYSICAL)))
                                                    {
                                                        if (constraint.LowerLimit_isSet)
                                                        {
                                                            minValue = constraint.LowerLimit;
                                                            minValue = minValue * scale + offset;
                                                            minValueSet = true;
                                                        }

                                                        if (constraint.UpperLimit_isSet)
                                                        {
                                                            maxValue = constraint.UpperLimit;
                                                            maxValue = maxValue * scale + offset;
                                                            maxValueSet = true;
                                                        }

                                                        if (maxValueSet & minValueSet)
                                                        {
                                                            minSet = true;
                                                            break;
                                                        }
                                                    }

                                                    // Limits from these physical constraints are already
                                                    // physical, so they are not converted.
                                                    if (!minValueSet && !maxValueSet)
                                                    {
                                                        foreach (IScaleConstraint constraint in compuMethod.PhysicalConstraints
                                                                    .Where(constraint => (constraint.ConstraintType == EScaleConstraintType.INTERNAL &&
                                                                     constraint.ValidityType == EScaleConstraintValidityType.PHYSICAL)))
                                                        {
                                                            if (constraint.LowerLimit_isSet)
                                                            {
                                                                minValue = constraint.LowerLimit;
                                                                minValueSet = true;
                                                            }


                                                            if (constraint.UpperLimit_isSet)
                                                            {
                                                                maxValue = constraint.UpperLimit;
                                                                maxValueSet = true;
                                                            }

                                                            if (maxValueSet & minValueSet)
                                                            {
                                                                minSet = true;
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    // Limits from the signal coding's own constraints
                                                    // are reported with a warning, since they do not
                                                    // come from the compu method.
                                                    if (!minValueSet && !maxValueSet
                                                               && iSignal.Coding.InternalConstraints != null && iSignal.Coding.InternalConstraints.Count > 0)
                                                    {
                                                        foreach (IScaleConstraint constraint in iSignal.Coding.InternalConstraints
                                                                .Where(constraint => (constraint.ConstraintType == EScaleConstraintType.SCALE &&
                                                                constraint.ValidityType == EScaleConstraintValidityType.VALID)
                                                                ))
                                                        {
                                                            if (constraint.LowerLimit_isSet)
                                                            {
                                                                minValue = constraint.LowerLimit;
                                                                minValue = minValue * scale + offset;
                                                                minValueSet = true;
                                                            }

                                                            if (constraint.UpperLimit_isSet)
                                                            {
                                                                maxValue = constraint.UpperLimit;
                                                                maxValue = maxValue * scale + offset;
                                                                maxValueSet = true;
                                                            }

                                                            if (maxValueSet & minValueSet)
                                                            {
                                                                minSet = true;
                                                                break;
                                                            }
                                                        }

                                                        if (minSet)
                                                        {
                                                            channelMetaInfo.AddSignalError(messageId, name, string.Format(ErrorMessages.UpperAndLowerSignalLimitsFromIntConstraints,
                                                                    iSignal.ShortName), ErrorSeverity.Warning);
                                                        }
                                                    }

                                                    if (!minValueSet && !maxValueSet
                                                                && iSignal.Coding.PhysicalConstraints != null && iSignal.Coding.PhysicalConstraints.Count > 0)
                                                    {
                                                        foreach (IScaleConstraint constraint in iSignal.Coding.PhysicalConstraints
                                                    .Where(constraint => (constraint.ConstraintType == EScaleConstraintType.INTERNAL &&
                                                    constraint.ValidityType == EScaleConstraintValidityType.VALID)
                                                    ))
                                                        {
                                                            if (constraint.LowerLimit_isSet)
                                                            {
                                                                minValue = constraint.LowerLimit;
                                                                minValueSet = true;
                                                            }

                                                            if (constraint.UpperLimit_isSet)
                                                            {
                                                                maxValue = constraint.UpperLimit;
                                                                maxValueSet = true;
                                                            }

                                                            if (maxValueSet & minValueSet)
                                                            {
                                                                minSet = true;
                                                                break;
                                                            }
                                                        }

                                                        if (minSet)
                                                        {
                                                            channelMetaInfo.AddSignalError(messageId, name, string.Format("Since the lower and upper limits of the signal {0} where missing in the compu method they have been taken from the physical constraints in the signal coding.",
                                                                    iSignal.ShortName), ErrorSeverity.Warning);
                                                        }
                                                    }


                                                    // Whatever is still missing becomes 0. Only one
                                                    // warning is given: both missing, lower missing or
                                                    // upper missing.
                                                    if (!minValueSet && !maxValueSet)
                                                    {
                                                        minValue = 0;
                                                        maxValue = 0;
                                                        channelMetaInfo.AddSignalError(messageId, name, string.Format("The lower and upper limits of the signal {0} have not been found.",
                                                                   iSignal.ShortName), ErrorSeverity.Warning);
                                                    }
                                                    else if (!minValueSet)
                                                    {
                                                        minValue = 0;
                                                        channelMetaInfo.AddSignalError(messageId, name, string.Format(ErrorMessages.CompuScaleMissingLowerLimit,
                                                                compuScale.ShortLabel, iSignal.ShortName), ErrorSeverity.Warning);
                                                    }
                                                    else if (!maxValueSet)
                                                    {
                                                        maxValue = 0;
                                                        channelMetaInfo.AddSignalError(messageId, name, string.Format(ErrorMessages.CompuScaleMissingUpperLimit,
                                                            compuScale.ShortLabel, iSignal.ShortName), ErrorSeverity.Warning);
                                                    }
                                                }

                                                if (!compuMethodSet) { continue; }

                                                // Reached only after a usable scale, so a rejected
                                                // earlier scale no longer discards the signal.
                                                discardMapping = false;

                                                // Several numerator-bearing scales exist, but only
                                                // this first usable one is applied.
                                                if (count > 1)
                                                {
                                                    channelMetaInfo.AddSignalError(string.Format(ErrorMessages.CompuMethodFirstLinearEncodingIsUsed,
                                                    compuMethod.ShortName, count.ToString()), ErrorSeverity.Warning);
                                                }

                                                // Recommended or mandatory COMPU-METHOD? Linear and Scale-Linear are preferred
                                                if (!iSignal.Coding.CompuMethods.Where(cm => (cm.Category != "TEXTTABLE" &&
                                                                cm.Category != "TAB_NOINTP" &&
                                                                cm.InterpretedCategory != ECompuMethodCategory.TEXTTABLE &&
                                                                cm.InterpretedCategory != ECompuMethodCategory.TAB_NOINTP &&
                                                                cm != compuMethod)).Any())
                                                {
                                                    // The scan ends after the first usable scale. When
                                                    // the coding has further methods that are not text
                                                    // tables, a warning notes that only this one was
                                                    // used.
                                                    break;
                                                }

                                                channelMetaInfo.AddSignalError(string.Format(
                                                      ErrorMessages.Signal_MultipleCompuMethods,
                                                      iSignal.ShortName, usedMessageName, compuMethod.ShortName), ErrorSeverity.Warning);
                                                break;
                                            }
                                        }
                                        else if ((compuMethod.Category_isSet &&
                                          (compuMethod.Category.ToUpper().StartsWith(ECompuMethodCategory.TEXTTABLE.ToString()))) ||
                                                     ((compuMethod.Category_isSet &&
                                                        (compuMethod.Category.ToUpper().StartsWith(ECompuMethodCategory.TAB_NOINTP.ToString()))) ||
                                                      ((compuMethod.InterpretedCategory != ECompuMethodCategory.UNKNOWN &&
                                         compuMethod.InterpretedCategory == ECompuMethodCategory.TEXTTABLE) ||
                                        (compuMethod.InterpretedCategory != ECompuMethodCategory.UNKNOWN &&
                                         compuMethod.InterpretedCategory == ECompuMethodCategory.TAB_NOINTP))))
                                        {
                                            // A text table supplies no scale or offset, so this
                                            // method is left and the next compu method is tried.
                                            // The flag keeps the default-scale warning quiet
                                            // later.
                                            discardedSoHavntFoundIsSet = true;
                                            break;
                                        }
                                        else
                                        {
                                            // Unsupported categories write identity Scale and
                                            // Offset with a warning naming the category string, or
                                            // the interpreted category when no string is set.
                                            string categorySet = compuMethod.Category_isSet ? compuMethod.Category : compuMethod.InterpretedCategory.ToString();

                                            signalStruct.AddElement(new DoubleAttribute("Scale", 1));
                                            signalStruct.AddElement(new DoubleAttribute("Offset", 0));
                                            channelMetaInfo.AddSignalError(messageId, name, string.Format(ErrorMessages.CompuScaleTypeIsUnsupported,
                                                categorySet, iSignal.ShortName, usedMessageName), ErrorSeverity.Warning);
                                            break;
                                        }
                                    }

                                    // Every checked scale of this method was rejected, so the
                                    // conversion cannot be represented and the signal is dropped.
                                    if (discardMapping)
                                    {
                                        channelMetaInfo.AddFrameError(messageId, 
                                            string.Format(ErrorMessages.ScaleOffsetConversionNotSupported,
                                                          name, usedMessageName), ErrorSeverity.Warning);
                                        channelMetaInfo.CurrentSignalDiscarded();
                                        return null;
                                    }

                                    //Aus Compu... unit vom siggy setzen//
                                    if (compuMethodSet)
                                    {
                                        // The unit comes from the compu method's display name,
                                        // then its short name (with a UnitDefaultSet warning),
                                        // then the coding unit's display or short name.
                                        if (compuMethod.Unit != null && compuMethod.Unit.DisplayName_isSet && !unitSet)
                                        {
                                            signalStruct.AddElement(new StringAttribute("Unit", compuMethod.Unit.DisplayName));
                                            unitSet = true;
                                        }
                                        else if (compuMethod.Unit != null && compuMethod.Unit.ShortName_isSet && !unitSet)
                                        {
                                            signalStruct.AddElement(new StringAttribute("Unit", compuMethod.Unit.ShortName));
                                            unitSet = true;

                                            if (nameSetForSignal)
                                            {
                                                channelMetaInfo.AddSignalError(messageId, iSignal.ShortName,
                                                                                string.Format(
                                                                                    ErrorMessages.UnitDefaultSet, name, usedMessageName,
                                                                                    compuMethod.Unit.ShortName), ErrorSeverity.Warning);
                                            }
                                        }
                                        else if (!unitSet && iSignal.Coding.Unit != null)
                                        {
                                            if (iSignal.Coding.Unit.DisplayName_isSet)
                                            {
                                                signalStruct.AddElement(new StringAttribute("Unit", iSignal.Coding.Unit.DisplayName));
                                                unitSet = true;
                                            }

                                            else if (iSignal.Coding.Unit.ShortName_isSet)
                                            {
                                                signalStruct.AddElement(new StringAttribute("Unit", iSignal.Coding.Unit.ShortName));
                                                unitSet = true;
                                            }
                                        }
                                    }
                                }

                                // Once one method supplied scale and offset, later compu methods
                                // are ignored.
                                if (compuMethodSet)
                                {
                                    break;
                                }
                            }
                        }
                    }

                }



                // When no unit was found yet, the unit of a remembered IDENTICAL compu method is
                // used, with the same display-name-then-short-name order.
                if (!unitSet && cm != null)
                {
                    if (cm.Unit != null)
                    {
                        if (cm.Unit.DisplayName_isSet)
                        {
                            signalStruct.AddElement(new StringAttribute("Unit", cm.Unit.DisplayName));
                            unitSet = true;
                        }
                        else if (cm.Unit.ShortName_isSet)
                        {
                            signalStruct.AddElement(new StringAttribute("Unit", cm.Unit.ShortName));
                            unitSet = true;

                            if (nameSetForSignal)
                            {
                                channelMetaInfo.AddSignalError(messageId, iSignal.ShortName,
                                                                string.Format(
                                                                    ErrorMessages.UnitDefaultSet, name, usedMessageName,
                                                                    cm.Unit.ShortName), ErrorSeverity.Warning);
                            }
                        }
                    }
                }

                // The exported record keeps the default 0/1 conversion unless a compu method set
                // offset and scale.
                SignalDataStruct signalInfo = new SignalDataStruct(name, iSignal, messageId);

                if (compuMethodSet)
                {
                    signalInfo.offset = offset;
                    signalInfo.scale = scale;
                }

                // Appended before the start bit is checked. A missing start bit removes this entry
                // again below.
                this.exportedSignals.Add(signalInfo);

                AdvanceStatusBar(signalStruct);
            }

            // set startBit
            if (signalInstance.Layout_isSet)
            {
                // Endianness is written as an attribute only when the layout sets it.
                if (signalInstance.Layout.Endianness_isSet)
                {
                    signalStruct.AddElement(GetEndianessAttribute(signalInstance.Layout.Endianness));
                }
                if (signalInstance.Layout.StartBitPosition_isSet)
                {
                    // The IPDU's start bit is added only when some IPDU instance has a
                    // non-negative start bit and mode is null or empty. Otherwise the signal's own
                    // start bit is used.
                    if (signalInstance.StandardIPDU.IPDUInstances.Any(x => x.Layout.StartBitPosition_isSet && x.Layout.StartBitPosition >= 0) && String.IsNullOrEmpty(mode))
                    {
                        // OPAQUE endianness skips the IPDU offset and takes the signal's start bit
                        // directly.
                        if (!signalInstance.Layout.Endianness_isSet || signalInstance.Layout.Endianness != EEndianness.OPAQUE)
                        {
                           if (signalInstance.StandardIPDU.IPDUInstances.Count > 0)
                            {
                                // The first IPDU instance with a non-negative start bit is used;
                                // Any above guarantees one exists.
                                var ipduInstance = signalInstance.StandardIPDU.IPDUInstances.First(x => (x.Layout.StartBitPosition_isSet && x.Layout.StartBitPosition >= 0));
                                int ipduStartBitPosition = ipduInstance.Layout.StartBitPosition;
                                int signalStartBit = signalInstance.Layout.StartBitPosition;
                                int signalOffsetForInversion = 0;
                            
                                // normalizeIPDUStartBitPosition turns the IPDU start bit into an
                                // offset from its bit order, endianness and payload length.
                                signalOffsetForInversion = normalizeIPDUStartBitPosition(ipduStartBitPosition, ipduInstance.Layout.IsStartBitLsb, ipduInstance.Layout.Endianness, (int)ipduInstance.IPDU.PayloadLength);
                                // The offset is added to the signal's start bit: an offset of 16
                                // and a signal start bit of 3 give 19. A non-null
                                // convertedStartBit such as 40 replaces the sum.
                                int calculatedStartBit = convertedStartBit ?? signalOffsetForInversion + signalStartBit;
                                signalStruct.AddElement(new IntAttribute("StartBit", calculatedStartBit));
                                startBitPositionIsSet = true;
                            }
                        }
                        else
                        {
                            signalStruct.AddElement(new IntAttribute("StartBit", convertedStartBit ?? signalInstance.Layout.StartBitPosition));
                            startBitPositionIsSet = true;
                        }
                    }
                    else
                    {
                        signalStruct.AddElement(new IntAttribute("StartBit", convertedStartBit ?? signalInstance.Layout.StartBitPosition));
                        startBitPositionIsSet = true;
                    }

                }
            }

            // Without a start bit the signal cannot be placed in the frame, so it is discarded.
            // The exportedSignals entry appended above is removed only when it is still the last
            // entry and refers to this signal.
            if (!startBitPositionIsSet)
            {
                channelMetaInfo.AddFrameError(messageId, string.Format(ErrorMessages.MissingStartBit, usedMessageName), ErrorSeverity.Warning);
                channelMetaInfo.CurrentSignalDiscarded();
                if (exportedSignals.Count > 0 && exportedSignals.Last().signal == signalInstance.Signal)
                {
                    exportedSignals.RemoveAt(exportedSignals.Count - 1);
                }
                return null;
            }
            
            // Without a compu method, the identity conversion is written. The default warning is
            // skipped for unnamed signals, text tables and IDENTICAL methods.
            if (!compuMethodSet)
            {
                signalStruct.AddElement(new DoubleAttribute("Scale", scale));
                signalStruct.AddElement(new DoubleAttribute("Offset", offset));

                if (nameSetForSignal && !discardedSoHavntFoundIsSet && cm == null)
                {
                    channelMetaInfo.AddSignalError(messageId, name, string.Format(
                        ErrorMessages.ScaleOffsetDefaultSet, name, usedMessageName), ErrorSeverity.Warning);
                }
            }

            // Unit is always present, possibly empty.
            if (!unitSet)
            {
                signalStruct.AddElement(new StringAttribute("Unit", string.Empty));
            }

            // A float signal without a complete pair of limits gets the range 0..1 instead of the
            // zeros written above.
            if (!minSet && baseDataType == EDataType.IEEE754_SINGLE)
            {
                minValue = 0;
                maxValue = +1;
            }

            // MinValue and MaxValue are always written, even when both are 0.
            signalStruct.AddElement(new DoubleAttribute("MinValue", minValue));
            signalStruct.AddElement(new DoubleAttribute("MaxValue", maxValue));

            // When no sign was determined, UNSIGNED is written, and the warning is logged only for
            // named signals.
            if (!signSet)
            {
                signalStruct.AddElement(new IntAttribute("Sign", (int)sign));

                if (nameSetForSignal)
                {
                    channelMetaInfo.AddSignalError(messageId, name, string.Format(
                                                   ErrorMessages.SignDefaultSet, name,
                                                   usedMessageName), ErrorSeverity.Warning);
                }
            }

            // Reaching here means the signal passed every check and carries all attributes.
            return signalStruct;
        }
    }
}
