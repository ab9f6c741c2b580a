using System;

namespace SynoBex
{
    /**
     * Enum class of all used structure types.
     */
    enum StructureTypes
    {
        /// <summary>
        /// Numbering starts at 1 and the rest follow, so Clusters is 12.
        /// </summary>
        Node = 1,
        Message,
        Signal,
        SignalData,
        Attributes,
        AttrDefault,
        AttrDefine, 
        E2EProtection, 
        SecOCData, 
        GTSData,
        ECUSlave, 
        Clusters
    }
}
