/*
 * Flag levels that can be combined. Verbose is Info, Warning and Error together, which is 7, and
 * does not include Monitor or Debug.
 */
using System;

namespace CyneZo.Framework.Logging
{
    [Flags]
    public enum LogLevel : int
    {
        Info = 1,
        Warning = 2,
        Error = 4,
        Monitor = 8,
        Debug = 16,
        Verbose = (Info | Warning | Error)
    }
}
