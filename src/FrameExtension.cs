/*
 * Builds frame and pseudo-frame names that stay unique on a channel by appending hexadecimal
 * identifiers when the plain name would clash. GetUniqueFrameName works from one CAN frame
 * triggering and compares it with the frame's other triggerings and with the other frames on that
 * channel. GetUniquePseudoFrameName runs several scans over container IPDUs, frames and frame
 * names on the channel, sharing one boolean flag across them. Only after the scans does it pick a
 * suffix, taken either from the CAN identifiers passed in or from the contained IPDU's header ID.
 * Both methods return the base name unchanged when no clash is found.
 */
using dSPACE.Common.BusData.Model.Interfaces;
using System;
using System.Linq;
using System.Collections.Generic;

namespace SynoBex
{
    public static class FrameExtension
    {

        /// <summary>
        /// Ermittlung eines eindeutigen Frame-Namens. Existiert im Frame-Cluster mehrmals die Frame-Nachricht, wird der Frame-Name mit eine HEX-Wert ergänzt.
        /// </summary>
        /// <param name="frame">frame</param>
        /// <param name="frameTriggering">frameTriggering</param>
        /// <returns></returns>
        public static string GetUniqueFrameName(this IFrame frame, ICANFrameTriggering frameTriggering)
        {
            // The short name is returned as it is when ShortName_isSet is false or when no clash
            // is found.
            string frameName = frame.ShortName;
            if (frame.ShortName_isSet)
            {                
                // The branch depends on whether this frame has another triggering, with a
                // different ID, on the same channel as the given one. If it does, the else branch
                // always appends the identifier, because the frame then appears more than once on
                // that channel.
                if (!frame.FrameTriggerings.Where(f => f.ID != frameTriggering.ID && f.Channel == frameTriggering.Channel).Any())
                {
                    if (frame.FrameTriggerings != null && frame.FrameTriggerings[0] != null)
                    {
                        IChannel channel = frameTriggering.Channel;
                        if (channel != null)
                        {
                            // With only one triggering on the channel, a suffix is needed only if
                            // a different frame (different ID) on the same channel has the same
                            // short name.
                            if (channel.FrameTriggerings.Where(ft => ft.Frame.ShortName == frame.ShortName && ft.Frame.ID != frame.ID).Any())
                            {
                                // When extended addressing is set and true, the identifier is
                                // written as eight hex digits plus 'X'; otherwise it gets at least
                                // four hex digits. For example, 'Foo' with standard identifier
                                // 0x123 gives 'Foo_0123', and with extended identifier 0x18DAF110
                                // gives 'Foo_18DAF110X'.
                                frameName = string.Join("_", frame.ShortName, (frameTriggering.ExtendedAddressing_isSet && frameTriggering.ExtendedAddressing) ? frameTriggering.Identifier.ToString("X8") + "X" : frameTriggering.Identifier.ToString("X4"));
                            }    
                        }                              
                    }
                }
                else
                {
                    // Uses the same suffix format as the single-triggering case, so both kinds of
                    // clash give the same name for the same identifier.
                    frameName = string.Join("_", new[] { frame.ShortName, (frameTriggering.ExtendedAddressing_isSet && frameTriggering.ExtendedAddressing) ? frameTriggering.Identifier.ToString("X8") + "X" : frameTriggering.Identifier.ToString("X4") });
                }                
            }
            return frameName;
        }

        /// <summary>
        /// Ermittlung eines eindeutigen Pseudo-Frame-Namens
        /// </summary>
        /// <param name="frames">frames</param>
        /// <param name="pseudoMessageName">pseudoMessageName</param>
        /// <param name="usedFrameTriggering">usedFrameTriggering</param>
        /// <param name="usedheaderId">usedheaderId</param>
        /// <param name="containerIpdu">containerIpdu</param>
        /// <param name="containedIpdu">containedIpdu</param>
        /// <param name="channel">channel</param>
        /// <param name="cntR_messageIdentifier">cntR_messageIdentifier</param>
        /// <param name="cntD_messageIdentifier">cntD_messageIdentifier</param>
        /// <param name="containedsData">Liste von ContainedData Strukturen</param>
        /// <returns>String mit gültigen Attributen</returns>
        internal static string GetUniquePseudoFrameName(IList<IFrame> frames, string pseudoMessageName, IFrameTriggering usedFrameTriggering, long usedheaderId, IContainerIPDU containerIpdu, IIPDU containedIpdu, IChannel channel, long cntR_messageIdentifier, long cntD_messageIdentifier, List<MMDataGenerator.ContainedDataStruct> containedsData )
        {            
            // The result stays equal to pseudoMessageName unless one of the scans below sets the
            // flag.
            string result = pseudoMessageName;
            // The flag records whether any scan below found a name clash; each later scan runs
            // only while it is still false.
            bool containedIpduIsContainerIpdu = false;
                      
            // Collects every container IPDU referenced from the channel's IPDU triggerings,
            // skipping triggerings without containers. The query is deferred, so each use below
            // enumerates it again.
            var containedInContainerIpdus = channel.IPDUTriggerings.Where(x => x.ContainerIPDUs != null).SelectMany(x => x.ContainerIPDUs);

            // First check: some container on the channel holds a different IPDU object with the
            // same short name as containedIpdu. The comparison is by reference, so the same IPDU
            // reached through another container does not count as a clash.
            containedIpduIsContainerIpdu = containedInContainerIpdus.Any(tmpContainerIPdu => tmpContainerIPdu.IPDUTriggerings.Where(x => x.IPDU != containedIpdu).Any(tmpContainedIpduTriggering => tmpContainedIpduTriggering.IPDU.ShortName == containedIpdu.ShortName));

            if (!containedIpduIsContainerIpdu)
            {
                // Second check: looks for any container other than containerIpdu that carries a
                // contained IPDU named exactly pseudoMessageName. The loop keeps running after a
                // match, and the flag can only turn true.
                foreach (IContainerIPDU containedContainerIPdu in containedInContainerIpdus.Where(cntR => cntR != containerIpdu))
                {
                    foreach (IIPDUTriggering containedIPduTrigger in containedContainerIPdu.ContainedPDUTriggerings)
                    {
                        if (containedIPduTrigger.IPDU.ShortName == pseudoMessageName)
                        {
                            containedIpduIsContainerIpdu = true;
                        }
                    }
                }
            }

            if (!containedIpduIsContainerIpdu)
            {
                // Third check: walks every frame triggered on this channel and looks inside the
                // IPDU instance it carries.
                foreach (IFrame frame in frames)
                {
                    // Only triggerings on the given channel are checked; other channels of a frame
                    // are ignored.
                    foreach (IFrameTriggering frameTriggering in frame.FrameTriggerings.Where(f => f.Channel == channel))
                    {
                        IIPDUInstance instance = null;
                        
                        // Prefers the frame's instance whose IPDU ID matches the IPDU of this
                        // frame triggering's first IPDU triggering. It falls back to the frame's
                        // first instance when there is no IPDU triggering, no IPDU on it, or no
                        // match. A frame without instances leaves instance null and is skipped.
                        if (frame.IPDUInstances.Count > 0)
                        {
                            if (frameTriggering.IPDUTriggerings.Count > 0)
                            {
                                if (frameTriggering.IPDUTriggerings.FirstOrDefault().IPDU != null)
                                {
                                    string ipduId = frameTriggering.IPDUTriggerings.FirstOrDefault().IPDU.ID;
                                    var instances = frame.IPDUInstances.Where(instance => instance.IPDU.ID == ipduId);
                                    if (instances.Count() > 0)
                                    {
                                        instance = instances.FirstOrDefault();
                                    }
                                    else
                                    {
                                        instance = frame.IPDUInstances.FirstOrDefault();
                                    }
                                }
                                else
                                {
                                    instance = frame.IPDUInstances.FirstOrDefault();
                                }
                            }
                            else
                            {
                                instance = frame.IPDUInstances.FirstOrDefault();
                            }
                        }
                        if (instance != null)
                        {
                            if (instance.IPDU is IContainerIPDU)
                            {
                                IContainerIPDU instanceContainerIpdu = (IContainerIPDU)instance.IPDU;
                                foreach (var IPDUTriggering in instanceContainerIpdu.ContainedPDUTriggerings)
                                {
                                    IIPDU instanceContainedIpdu = IPDUTriggering.IPDU;
                                    // Skips only the entry that is the message being named itself
                                    // (same frame triggering, container and contained IPDU); any
                                    // other entry with the same name counts as a clash.
                                    if (frameTriggering != usedFrameTriggering || instanceContainerIpdu != containerIpdu || instanceContainedIpdu != containedIpdu)
                                    {
                                        string containedName = string.Empty;
                                        // A secured contained IPDU is named after its payload
                                        // unless it is marked as a cryptographic IPDU, in which
                                        // case its own short name is used.
                                        if (IPDUTriggering.IPDU is ISecuredIPDU)
                                        {
                                            ISecuredIPDU secPdu = (ISecuredIPDU)IPDUTriggering.IPDU;                                            
                                            if (!secPdu.UseAsCryptographicIPdu_isSet || !secPdu.UseAsCryptographicIPdu)
                                            {
                                                containedName = secPdu.Payload.IPDU.ShortName;
                                            }
                                            else
                                            {
                                                containedName = secPdu.ShortName;
                                            }
                                               
                                        }
                                        else
                                        {
                                            containedName = instanceContainedIpdu.ShortName;
                                        }

                                        // The comparison is an exact, case-sensitive string match.
                                        if (containedName == pseudoMessageName)
                                        {
                                            containedIpduIsContainerIpdu = true;
                                        }
                                    }
                                }
                            }
                            else if (instance.IPDU is ISecuredIPDU)
                            {
                                // A secured instance that is not cryptographic is looked through
                                // to its payload. Only a container payload is scanned, with the
                                // same self-exclusion as above.
                                ISecuredIPDU instanceSecuredIpdu = (ISecuredIPDU)instance.IPDU;                                
                                if (!instanceSecuredIpdu.UseAsCryptographicIPdu_isSet || !instanceSecuredIpdu.UseAsCryptographicIPdu)
                                {
                                    if (instanceSecuredIpdu.Payload != null)
                                    {
                                        IIPDU payloadIpdu = instanceSecuredIpdu.Payload.IPDU;
                                        if (payloadIpdu is IContainerIPDU)
                                        {
                                            IContainerIPDU payloadContainerIpdu = (IContainerIPDU)payloadIpdu;
                                            foreach (var IPDUTriggering in payloadContainerIpdu.ContainedPDUTriggerings)
                                            {
                                                IIPDU payloadContainedIpdu = IPDUTriggering.IPDU;
                                                if (frameTriggering != usedFrameTriggering || payloadContainerIpdu != containerIpdu || payloadContainedIpdu != containedIpdu)
                                                {
                                                    string containedName = string.Empty;
                                                    if (IPDUTriggering.IPDU is ISecuredIPDU)
                                                    {
                                                        // Unlike the direct container case, a secured
                                                        // contained IPDU here is always named after its
                                                        // payload, whatever its cryptographic flag says.
                                                        containedName = ((ISecuredIPDU)IPDUTriggering.IPDU).Payload.IPDU.ShortName;
                                                    }
                                                    else
                                                    {
                                                        containedName = payloadContainedIpdu.ShortName;
                                                    }

                                                    if (containedName == pseudoMessageName)
                                                    {
                                                        containedIpduIsContainerIpdu = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    } 
                }
            }

            // Entweder der Frame-Bezeichner des message zu testende message wird verwendet oder
            // Es gibt einen Frame in dem der selbe Cnt_?-Frame (Identifier) mit anderem Pdu konfiguriert ist
            if (!containedIpduIsContainerIpdu && channel.FrameTriggerings.Any(frameTriggering => frameTriggering.Frame.ShortName == MMDataGenerator.MESSAGENAME_CNTD_PREFIX + pseudoMessageName))

            {
                // Last check: a frame on this channel already carries the CntD prefix followed by
                // this pseudo name.
                containedIpduIsContainerIpdu = true;
            }
            
            if (containedIpduIsContainerIpdu)
            {
                EContainerIPDUHeaderType headerType = EContainerIPDUHeaderType.Short;
                
                // A container with an explicit header type is suffixed from the CAN identifiers
                // passed in. In that case usedFrameTriggering must be an ICANFrameTriggering, or
                // the cast below throws InvalidCastException.
                if (containerIpdu.HeaderType_isSet)
                {                    
                    // Keeps the low 29 bits, the width of an extended CAN identifier. For example,
                    // cntR 0x80000123 becomes 0x123; with standard addressing, pseudo name 'Msg'
                    // and cntD 0x456, the result is 'Msg_0123_00000456'.
                    long messageIdentifier = cntR_messageIdentifier & 0x1FFFFFFF;

                    string frameId = (((ICANFrameTriggering)usedFrameTriggering).ExtendedAddressing_isSet && ((ICANFrameTriggering)usedFrameTriggering).ExtendedAddressing) ? messageIdentifier.ToString("X8") + "X" : messageIdentifier.ToString("X4");
                    
                    // Für Cnt-Rx- und Cnt-Tx-Message ist im CBDIs containedIpdu.HeaderIdLongHeader = containedIpdu.HeaderIdShortHeader == 0 deshalb muss der SNT-Tx-Identifier verwendet werden
                    result = string.Join("_", new[] { pseudoMessageName, frameId, cntD_messageIdentifier.ToString("X8") });
                }
                else
                {
                    // Without a header type, the long header is used only when its ID is set and
                    // the short one is not. Otherwise the short header ID is used, even if neither
                    // is set.
                    if (containedIpdu.HeaderIdLongHeader_isSet && !containedIpdu.HeaderIdShortHeader_isSet)
                    {
                        headerType = EContainerIPDUHeaderType.Long;
                    }

                    // Long header IDs are written as eight hex digits and short ones as six; for
                    // example, short header ID 0x12 for 'Msg' gives 'Msg_000012'.
                    result = string.Join("_", new[] { pseudoMessageName, headerType == EContainerIPDUHeaderType.Long ? containedIpdu.HeaderIdLongHeader.ToString("X8") : containedIpdu.HeaderIdShortHeader.ToString("X6") });
                }
            }

            return result;
        }
    }
}
