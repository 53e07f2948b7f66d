/*
 * Holds one culture's strings by name, ignoring case; ResourceManager.Init fills it through the
 * internal dict.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CyneZo.Framework.Utils;

namespace CyneZo.Framework.Resource
{
    public class LanguageString
    {
        internal Dictionary<string, string> dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CultureInfo CultureInfo
        {
            get;
            internal set;
        }

        /// <summary>
        /// A missing name returns defaultValue, because TryGetValue sets str to null.
        /// </summary>
        public string GetString(string name, string defaultValue)
        {
            string str = string.Empty;
            dict.TryGetValue(name, out str);

            return str == null ? defaultValue : str;
        }

        public string GetString(string name)
        {
            // Falls back to the name itself, so a key with no translation shows as the key.
            return GetString(name, name);
        }
    }
}
