/*
 * Holds one archived document's metadata, and the constructor gives each new instance a fresh Id.
 * The image lives in a separate ImageDataObject that shares that Id. Image is XmlIgnore, so it
 * stays out of the document's XML form and ArchiveService saves and loads it on its own.
 */
using CyneZo.Framework.Mobile.Services;
using EvneTra.Capture;
using System;
using System.Xml.Serialization;

namespace EvneTra.Archive
{
    public class Document : IDataObject
    {
        public DateTime CapturedAt;
        public DateTime SentAt;

        public Document()
        {
            Id = Guid.NewGuid();
        }

        public DocumentType DocType { get; set; }

        public Guid Id { get; set; }
        [XmlIgnore] public ImageDataObject Image { get; internal set; }

        public string Name { get; set; }

        public DocumentStatus Status { get; set; }

        public DateTime StatusChangedAt { get; set; }

        public byte[] Thumbnail;
        internal Document _DataObj;

        public void SetImage(byte[] img)
        {
            Image = new ImageDataObject { Id = this.Id, ImageData = img };
        }
    }
}
