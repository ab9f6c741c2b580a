using System;

namespace SynoBex
{
    /**
     * Enum class of all valid CAN-FD Dlcs used in this script.
     */
    enum CANFD_DLCs
    {
        DLC_0 = 0, 
        DLC_1 = 1, 
        DLC_2 = 2, 
        DLC_3 = 3, 
        DLC_4 = 4, 
        DLC_5 = 5,  
        DLC_6 = 6,  
        DLC_7 = 7,  
        DLC_8 = 8,  
        /// <summary>
        /// Above 8 the values jump straight to 12, 16 and so on, so lengths such as 9 to 11 are not
        /// members.
        /// </summary>
        DLC_12 = 12,  
        DLC_16 = 16,   
        DLC_20 = 20,   
        DLC_24 = 24,   
        DLC_32 = 32,   
        DLC_48 = 48,   
        DLC_64 = 64   

    }
}
