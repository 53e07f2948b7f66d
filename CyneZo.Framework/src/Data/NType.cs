/*
 * Numbers the data types used by the data layer. TypeConverter maps .NET types to these values,
 * giving Enum for any enum type and None when no entry matches.
 */
using System;

namespace CyneZo.Framework.Data
{
    public enum NType : int
    {
        None = 0,
        Binary = 1,
        Byte = 2,
        Boolean = 3,
        Currency = 4,
        Date = 5,
        DateTime = 6,
        Decimal = 7,
        Double = 8,
        Guid = 9,
        Int16 = 10,
        Int32 = 11,
        Int64 = 12,
        Object = 13,
        Single = 14,
        String = 16,
        Time = 17,
        UInt16 = 18,
        UInt32 = 19,
        UInt64 = 20,
        VarNumeric = 21,
        DateTime2 = 26,
        Enum = 99,
    }
}
