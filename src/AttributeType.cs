using System;

namespace SynoBex
{
    /**
     * Enum class of the numbers written as "Type" (2 message, 3 signal attribute) and "VarType" (3 string) of an attribute.
     */
    enum AttributeType
    {
        _interface = 2,
        INT = 3,
        MESSAGE_MEMBER_VAR = 3
    }
}
