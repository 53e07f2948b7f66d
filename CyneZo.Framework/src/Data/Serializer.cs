/*
 * Shared JSON and XML serializers behind one interface. The base class applies the optional filter
 * around each format's byte conversion, so the filter works the same way for both formats.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Serialization;

namespace CyneZo.Framework.Data
{
    /// <summary>
    /// The filter, if any, encodes the bytes after serializing and decodes them before
    /// deserializing.
    /// </summary>
    public interface ISerializer
    {
        byte[] Serialize(object o, IDataFilter f = null);
        T Deserialize<T>(byte[] b, IDataFilter f = null);
    }

    public static class Serializer
    {
        public static readonly ISerializer Json = new JsonSerializer();
        public static readonly ISerializer Xml = new XmlSerializer();

        /// <summary>
        /// Subclasses supply only the byte conversion, and the filter handling stays in the base.
        /// </summary>
        abstract class SerializerBase : ISerializer
        {
            public byte[] Serialize(object o, IDataFilter f = null)
            {
                var b = ToBytes(o);
                return f == null ? b : f.ApplyEncode(b);
            }

            public T Deserialize<T>(byte[] b, IDataFilter f = null)
            {
                // The cast throws InvalidCastException when the format yields an object that is
                // not a T.
                return (T)FromBytes(f == null ? b : f.ApplyDecode(b), typeof(T));
            }

            protected abstract byte[] ToBytes(object o);
            protected abstract object FromBytes(byte[] b, Type t);
        }

        class JsonSerializer : SerializerBase
        {
            protected override byte[] ToBytes(object o)
            {
                // Serializes by runtime type, so members of derived types are written, and a null
                // object becomes the JSON literal null.
                return System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(o, o == null ? typeof(object) : o.GetType());
            }

            protected override object FromBytes(byte[] b, Type t)
            {
                var o = System.Text.Json.JsonSerializer.Deserialize(b, t);
                // Deserializing to object yields a JsonElement, which is converted to plain values
                // here; typed targets pass through unchanged.
                return o is JsonElement ? ToValue((JsonElement)o) : o;
            }

            // An untyped value comes back as plain values: arrays as object[], numbers as long or double.
            static object ToValue(JsonElement e)
            {
                switch (e.ValueKind)
                {
                    case JsonValueKind.Array: return e.EnumerateArray().Select(ToValue).ToArray();
                    case JsonValueKind.String: return e.GetString();
                    // Integers that fit in a long stay exact and anything else becomes a double: 3
                    // gives 3L, and 2.5 gives a double.
                    case JsonValueKind.Number: long l; return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
                    case JsonValueKind.True: return true;
                    case JsonValueKind.False: return false;
                    case JsonValueKind.Null: return null;
                    // JSON objects are not converted and come back as JsonElement.
                    default: return e;
                }
            }
        }

        class XmlSerializer : SerializerBase
        {
            protected override byte[] ToBytes(object o)
            {
                using (var ms = new MemoryStream())
                {
                    // Written with the object's runtime type, so reading must ask for that same
                    // type.
                    new System.Xml.Serialization.XmlSerializer(o.GetType()).Serialize(ms, o);
                    return ms.ToArray();
                }
            }

            protected override object FromBytes(byte[] b, Type t)
            {
                using (var ms = new MemoryStream(b))
                    return new System.Xml.Serialization.XmlSerializer(t).Deserialize(ms);
            }
        }
    }
}
