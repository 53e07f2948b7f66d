/*
 * Packs call parameters as JSON through a data filter and unpacks them through the same kind of
 * filter.
 */
using CyneZo.Framework.Data;
using CyneZo.Framework.Encryption;

namespace CyneZo.Framework.Utils
{
    public static class NetServiceParameterHelper
    {
        static object[] Empty = new object[0];

        public static object ToObject(byte[] filtered, IDataFilter filter)
        {
            return Serializer.Json.Deserialize<object>(filtered, filter);
        }

        public static byte[] ToByteArray(IDataFilter filter, params object[] paras)
        {
            // Null params become an empty array, so an empty array is serialized instead of null.
            return Serializer.Json.Serialize(paras == null ? Empty : paras, filter);
        }
    }
}
