/*
 * Converts between enum types by matching member names.
 */
using System;

namespace CyneZo.Framework.Utils
{
    public class EnumConverter
    {
        public static EmTrg Convert<EmSrc, EmTrg>(EmSrc value)
        {
            // Matching ignores case; a name missing from the target enum makes Enum.Parse throw
            // ArgumentException.
            return (EmTrg)Enum.Parse(typeof(EmTrg), value.ToString(), true);
        }
    }
}
