/*
 * Public entry to Creator's license state: Init loads a key and a license, and CheckService tests
 * one service id against them.
 */
using System;
using CyneZo.Framework.Intern;

namespace CyneZo.Framework
{
    public sealed class Initer
    {
        public static void CheckService(Guid id)
        {
            Unique.GetInstance<Creator>().Check(id);
        }

        public static void Init(string key, byte[] lic)
        {
            // The key is stored first because storing the license decodes it at once with that
            // key.
            Creator.SetKey(key);
            Creator.SetLicenseFile(lic);
        }
    }
}
