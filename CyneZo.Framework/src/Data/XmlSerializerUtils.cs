using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace CyneZo.Framework.Data
{
    public class XmlSerializerUtils
    {
        /// <summary>
        /// One serializer is cached per type, because building an XmlSerializer is expensive.
        /// </summary>
        static System.Collections.Generic.Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();

        /// <summary>
        /// The input must be Base64, as produced by ToXml.
        /// </summary>
        public static S FromXml<S>(string fs) where S : XmlSerializableObject<S>
        {
            return FromXml<S>(new MemoryStream(Convert.FromBase64String(fs)));
        }

        public static S FromXml<S>(Stream fs) where S : XmlSerializableObject<S>
        {
            var st = typeof(S);
            XmlSerializer ch;
            if (!serializers.TryGetValue(st, out ch))
            {
                ch = new XmlSerializer(typeof(S));
                serializers.Add(st, ch);
            }
            // Prohibiting DTDs makes a document that declares one throw instead of expanding
            // entities.
            S s = (S)ch.Deserialize(XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }));
            s.Deserialized();
            return s;
        }
    }
}
