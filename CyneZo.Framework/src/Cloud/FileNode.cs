/*
 * Describes one cloud file or folder as a plain data object holding flag attributes, content
 * bytes, timestamps, hash text and a list of child nodes, so a folder can carry a tree.
 */
using System;
using System.Collections.Generic;

namespace CyneZo.Framework.Cloud
{
    [Flags]
    public enum FileAttribute
    {
        /// <summary>
        /// Archiv is zero, so it is the value when no other flag is set, and HasFlag(Archiv) is
        /// true for every value.
        /// </summary>
        Archiv = 0,
        Readonly = 2,
        Hidden = 4,
        Encrypted = 8,
    }

    public class FileNode
    {
        public FileAttribute Attributes { get; set; }
        public string CloudName { get; set; }
        public byte[] Content { get; set; }
        public System.DateTime DateCreated { get; set; }
        public System.DateTime DateModified { get; set; }
        public string Description { get; set; }
        public bool IsDirectory { get; set; }
        public long Length { get; set; }
        public string MD5 { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public List<FileNode> SubNodes { get; set; }
        public string Tag { get; set; }
        public string Version { get; set; }

        public FileNode()
        {
        }
    }
}
