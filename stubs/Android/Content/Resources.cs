// Stands in for Android.Content.Res (Resources, AssetManager) and Android.Util.DisplayMetrics. A resource id is
// resolved through the generated Resource class (nested Layout/Drawable/Id classes of aapt's numbers) of the
// calling assembly, then the file is read from that assembly's embedded resources: the part embeds its Resources/
// folder (e.g. LogicalName "Resources/layout/x.xml") and its Assets/ folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        // The device's display: one set of metrics, settable by a run or test.
        static readonly DisplayMetrics metrics = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1776, Density = 3 };
        public static Resources System { get; } = new Resources();
        public DisplayMetrics DisplayMetrics { get { return metrics; } }

        static readonly Dictionary<Assembly, Type> resourceClasses = new Dictionary<Assembly, Type>();

        static Type ResourceClass(Assembly asm)
        {
            lock (resourceClasses)
            {
                Type t;
                if (!resourceClasses.TryGetValue(asm, out t))
                {
                    Type[] types;
                    try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    resourceClasses[asm] = t = types.FirstOrDefault(x => x.Name == "Resource" && new[] { "Layout", "Drawable", "Id" }.Any(k => x.GetNestedType(k) != null));
                }
                return t;
            }
        }

        // Finds the name of an id of the given kind ("Layout", "Drawable", "Id"), first in the caller's Resource class.
        internal static string NameOf(Assembly caller, string kind, int id, out Assembly owner)
        {
            foreach (var asm in new[] { caller }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)))
            {
                var fields = ResourceClass(asm)?.GetNestedType(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static);
                var f = fields?.FirstOrDefault(x => x.FieldType == typeof(int) && (int)x.GetValue(null) == id);
                if (f != null) { owner = asm; return f.Name; }
            }
            throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        internal static int IdOf(Assembly owner, string name)
        {
            var f = ResourceClass(owner)?.GetNestedType("Id")?.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return f == null ? 0 : (int)f.GetValue(null);
        }

        // Opens an embedded file whose name ends with folder.name.ext, ignoring case; the folder may carry qualifiers
        // (drawable-hdpi, or drawable_hdpi as MSBuild names it).
        internal static Stream Open(Assembly owner, string folder, string name, params string[] exts)
        {
            foreach (var res in owner.GetManifestResourceNames())
            {
                var n = res.Replace('\\', '.').Replace('/', '.').ToLowerInvariant();
                foreach (var ext in exts)
                {
                    var tail = "." + name.ToLowerInvariant() + "." + ext;
                    if (!n.EndsWith(tail)) continue;
                    var dir = n.Substring(0, n.Length - tail.Length);
                    dir = dir.Substring(dir.LastIndexOf('.') + 1);
                    if (dir == folder || dir.StartsWith(folder + "-") || dir.StartsWith(folder + "_")) return owner.GetManifestResourceStream(res);
                }
            }
            return null;
        }

        internal static Stream OpenDrawable(Assembly caller, int id)
        {
            Assembly owner;
            var name = NameOf(caller, "Drawable", id, out owner);
            return Open(owner, "drawable", name, "png", "jpg", "jpeg", "gif") ?? throw new Resources.NotFoundException(name);
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        readonly Assembly owner;
        internal AssetManager(Assembly owner) { this.owner = owner; }

        public Stream Open(string fileName)
        {
            var n = "assets." + fileName.Replace('/', '.').ToLowerInvariant();
            var res = owner.GetManifestResourceNames().FirstOrDefault(x => x.Replace('\\', '.').Replace('/', '.').ToLowerInvariant().EndsWith(n));
            return res == null ? throw new FileNotFoundException(fileName) : owner.GetManifestResourceStream(res);
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }
}
