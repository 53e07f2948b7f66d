using System;
using System.Collections.Generic;
using System.Reflection;
using CyneZo.Framework;

namespace EvneTra.Tests
{
    /// <summary>
    /// Test-only: records ServiceRepository as already checked in Creator's list of checked types,
    /// so tests begin behind the licence check (no key or licence is made).
    /// </summary>
    public static class BehindLicence
    {
        static readonly object locker = new object();

        public static void Enter()
        {
            lock (locker)
            {
                var creatorType = typeof(Initer).Assembly.GetType("CyneZo.Framework.Intern.Creator");
                var creator = Unique.GetInstance(creatorType);
                var list = (List<Type>)creatorType.GetField("_tps", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(creator);
                lock (list)
                    if (!list.Contains(typeof(ServiceRepository)))
                        list.Add(typeof(ServiceRepository));
            }
        }
    }
}
