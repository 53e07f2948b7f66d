using System;
using System.Linq;
using System.Collections.Generic;

namespace CyneZo.Framework.Data
{
    /// <summary>
    /// Maps .NET types to NType and back through one ordered list, so the order of entries decides
    /// each lookup.
    /// </summary>
    public class TypeConverter
    {
        static List<Tuple<Type, NType>> maps;
        /// <summary>
        /// Several entries share a .NET type (DateTime four times, decimal twice), so the reverse
        /// lookup returns the first one listed: DateTime gives Date and decimal gives Currency.
        /// </summary>
        static TypeConverter ()
        {
            maps = new List<Tuple<Type, NType>>();
            maps.Add(new Tuple<Type,NType>(typeof(byte[]), NType.Binary));
            maps.Add(new Tuple<Type,NType>(typeof(byte), NType.Byte));
            maps.Add(new Tuple<Type,NType>(typeof(bool), NType.Boolean));
            maps.Add(new Tuple<Type,NType>(typeof(decimal), NType.Currency));
            maps.Add(new Tuple<Type,NType>(typeof(DateTime), NType.Date));
            maps.Add(new Tuple<Type,NType>(typeof(DateTime), NType.DateTime));
            maps.Add(new Tuple<Type,NType>(typeof(decimal), NType.Decimal));
            maps.Add(new Tuple<Type,NType>(typeof(double), NType.Double));
            maps.Add(new Tuple<Type,NType>(typeof(Guid), NType.Guid));
            maps.Add(new Tuple<Type,NType>(typeof(short), NType.Int16));
            maps.Add(new Tuple<Type,NType>(typeof(int), NType.Int32));
            maps.Add(new Tuple<Type,NType>(typeof(long), NType.Int64));
            maps.Add(new Tuple<Type,NType>(typeof(object), NType.Object));
            maps.Add(new Tuple<Type,NType>(typeof(float), NType.Single));
            maps.Add(new Tuple<Type,NType>(typeof(string), NType.String));
            maps.Add(new Tuple<Type,NType>(typeof(DateTime), NType.Time));
            maps.Add(new Tuple<Type,NType>(typeof(ushort), NType.UInt16));
            maps.Add(new Tuple<Type,NType>(typeof(uint), NType.UInt32));
            maps.Add(new Tuple<Type,NType>(typeof(ulong), NType.UInt64));
            // The non-generic Nullable helper class is the key here, so Nullable<int> and similar
            // types do not match this entry.
            maps.Add(new Tuple<Type,NType>(typeof(Nullable), NType.VarNumeric));
            maps.Add(new Tuple<Type,NType>(typeof(DateTime), NType.DateTime2));
        }

        /// <summary>
        /// Enum types are checked before the list is searched, so every enum maps to NType.Enum
        /// whatever its underlying type.
        /// </summary>
        public static NType GetType(Type type)
        {
            if (type.IsEnum)
                return NType.Enum;
            // Matching is by exact type. A subclass or an int? does not match its base or int
            // entry; a type with no entry gives None.
            return (from x in maps where x.Item1.Equals(type) select x.Item2).FirstOrDefault();
        }

        /// <summary>
        /// Returns the .NET type of the first entry with this NType, e.g. Time gives DateTime. None
        /// and Enum have no entry and give null.
        /// </summary>
        public static Type GetType(NType nType)
        {
            return (from x in maps where x.Item2.Equals(nType) select x.Item1).FirstOrDefault();
        }

        /// <summary>
        /// Value types get a zeroed instance (int gives 0, Guid gives Guid.Empty); reference types
        /// get null.
        /// </summary>
        public static object GetDefault(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            return null;
        }
    }
}
