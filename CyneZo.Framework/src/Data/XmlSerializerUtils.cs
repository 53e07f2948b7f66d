/*
 * Reads XmlSerializableObject subclasses back from Base64 text or a stream. It keeps one
 * XmlSerializer per type in a static dictionary, creating it on first use, and calls each result's
 * Deserialized hook before returning it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace CyneZo.Framework.Data
{
    public class XmlSerializerUtils
    {
        static System.Collections.Generic.Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();

        public static S FromXml<S>(string base64) where S : XmlSerializableObject<S>
        {
            // The whole decoded document is held in a MemoryStream before parsing.
            return FromXml<S>(new MemoryStream(Convert.FromBase64String(base64)));
        }

        public static S FromXml<S>(Stream fs) where S : XmlSerializableObject<S>
        {
            var type = typeof(S);
            XmlSerializer serializer;
            if (!serializers.TryGetValue(type, out serializer))
            {
                serializer = new XmlSerializer(typeof(S));
                serializers.Add(type, serializer);
            }
            // DTD processing is prohibited, so a document with a DOCTYPE makes the reader throw
            // instead of being parsed.
            S s = (S)serializer.Deserialize(XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }));
            // This runs last, so the hook sees every deserialized property already set.
            s.Deserialized();
            return s;
        }
    }
}
