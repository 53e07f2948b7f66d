/*
 * Adds a ForEach extension for any sequence and plain data classes for a menu of sections and
 * items. The extension sits in System.Collections.Generic, so it is in scope wherever that
 * namespace is imported.
 */
using System;
using System.Collections.Generic;

namespace System.Collections.Generic
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs action on each item at once, in enumeration order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            foreach (T item in enumeration)
            {
                action(item);
            }
        }
    }
}

namespace CyneZo.Mobile.Core.Menu
{
    public class MenuItem
    {
        public string Name { get; set; }
        public string Target { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }

        /// <summary>
        /// Returns only Name, so anything that shows items through ToString displays the name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    public class MenuSection
    {
        public string SectionTitle { get; set; }
        public MenuItem[] Items { get; set; }
    }

    public class MenuDefinition
    {
        public MenuSection[] Sections { get; set; }
    }
}
