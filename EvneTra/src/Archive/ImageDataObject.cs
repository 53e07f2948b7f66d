/*
 * Stores a document's image bytes under the same Id as its Document.
 */
using CyneZo.Framework.Mobile.Services;
using System;

namespace EvneTra.Archive
{
    public class ImageDataObject : IDataObject
    {
        public Guid Id { get; set; }
        public byte[] ImageData { get; set; }
    }
}
