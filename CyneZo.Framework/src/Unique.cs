/*
 * Keeps one instance per type in a static dictionary and creates it on first request under a lock.
 * By default it builds through the type's single non-public instance constructor after Creator's
 * license check, which Creator itself skips. With usePublicConstructor it calls the public
 * parameterless constructor instead and skips the check. A constructor that throws is wrapped in
 * TypeInitializationException and nothing is cached, so the next call tries again.
 */
using System;
using System.Collections.Generic;

namespace CyneZo.Framework
{
    public class Unique
    {
        private static Type ct = typeof(global::CyneZo.Framework.Intern.Creator);

        public static T GetInstance<T>(bool usePublicConstructor = false)
        {
            return (T)GetInstance(typeof(T), usePublicConstructor);
        }

        public static object GetInstance(Type type, bool usePublicConstructor = false)
        {
            lock (instances)
            {
                object item = null;
                // The flag matters only on the first request for a type; later calls return the
                // cached instance whatever is passed.
                if (!instances.TryGetValue(type, out item))
                {
                    if (usePublicConstructor)
                    {
                        item = Activator.CreateInstance(type);
                    }
                    else
                    {
                        if (type != ct)
                            GetInstance<global::CyneZo.Framework.Intern.Creator>().Check(type);

                        var cs = type.GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                        if (cs != null && cs.Length == 1)
                        {
                            try
                            {
                                item = cs[0].Invoke(null);
                            }
                            catch (Exception exp)
                            {
                                throw new TypeInitializationException(type.FullName, exp);
                            }
                        }
                        else
                            throw new InvalidOperationException("The private constructor can not be found.");
                    }

                    instances.Add(type, item);
                }

                return item;
            }
        }

        private static Dictionary<Type, object> instances = new Dictionary<Type, object>();
    }
}
