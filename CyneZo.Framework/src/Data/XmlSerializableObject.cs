/*
 * Base for classes that serialize themselves with XmlSerializer. The serializer for T is built in
 * each constructor, ToXmlBuffer writes this object's XML bytes, and ToXml returns them as Base64,
 * the form XmlSerializerUtils.FromXml reads back.
 */
using System;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace CyneZo.Framework.Data
{
    public class XmlSerializableObject<T>
    {
        XmlSerializer xml;
        public XmlSerializableObject()
        {
	        xml = new XmlSerializer(typeof(T));
        }
        
        public string ToXml()
        {
            return Convert.ToBase64String(this.ToXmlBuffer());
        }

        public byte[] ToXmlBuffer()
        {
            using (var str = new MemoryStream())
            {
                // The serializer is made for T, so this object must be a T; for another type
                // XmlSerializer throws.
                this.xml.Serialize(str, this);
                return str.ToArray();
            }
        }

        /// <summary>
        /// XmlSerializerUtils.FromXml calls this after all properties are read in.
        /// </summary>
        internal virtual void Deserialized()
        {
        }
    }
}
