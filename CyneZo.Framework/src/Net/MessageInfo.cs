/*
 * Carries one user message and converts it to and from XML with one shared XmlSerializer, either
 * as raw bytes or as Base64 text of those bytes.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

namespace CyneZo.Framework.Net
{
    public class MessageInfo
    {
        static XmlSerializer xml = new XmlSerializer(typeof(MessageInfo));

        public Guid UserId
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        public string Link
        {
            get;
            set;
        }

        public MessageType MessageType
        {
            get;
            set;
        }

        public MessageDirection Direction
        {
            get;
            set;
        }

        public DateTime SendedAt
        {
            get;
            set;
        }

        public DateTime ReadedAt
        {
            get;
            set;
        }

        /// <summary>
        /// The copy leaves UserId and ReadedAt at their defaults and stamps SendedAt with the local
        /// current time, so it becomes a new message with the same content.
        /// </summary>
        public MessageInfo Clone()
        {
            return new MessageInfo()
            {
                Title = this.Title,
                Message = this.Message,
                Link = this.Link,
                MessageType = this.MessageType,
                Direction = this.Direction,
                SendedAt = DateTime.Now
            };
        }

        public string ToXml()
        {
            // Base64 of the XML bytes, which FromXml(string) reverses.
            return Convert.ToBase64String(ToXmlBuffer());
        }

        public byte[] ToXmlBuffer()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                xml.Serialize(ms, this);
                return ms.ToArray();
            }
        }

        public static MessageInfo FromXml(String str)
        {
            // Expects the Base64 text from ToXml; text that is not Base64 makes Convert throw
            // FormatException.
            return FromXml(new MemoryStream(Convert.FromBase64String(str)));
        }

        public static MessageInfo FromXml(Stream stm)
        {
            return xml.Deserialize(stm) as MessageInfo;
        }
    }
}
