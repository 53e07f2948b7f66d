// Stands in for Java.Lang.Object (the peer base of every Android class) and Android.Runtime's binding types.
using System;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable { IntPtr Handle { get; } }
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        static long next;
        object boxed;

        public Object() { Handle = new IntPtr(System.Threading.Interlocked.Increment(ref next)); }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { Handle = handle; }

        public IntPtr Handle { get; private set; }

        public void Dispose()
        {
            if (Handle == IntPtr.Zero) return;
            Dispose(true);
            Handle = IntPtr.Zero;
        }

        protected virtual void Dispose(bool disposing) { }

        // Java boxes values given where an object is expected (view tags, extras).
        public static implicit operator Object(int value) { return new Object { boxed = value }; }
        public static implicit operator Object(string value) { return value == null ? null : new Object { boxed = value }; }
        public static explicit operator int(Object value) { return (int)value.boxed; }

        public override bool Equals(object obj) { return boxed != null ? obj is Object o && Equals(boxed, o.boxed) : ReferenceEquals(this, obj); }
        public override int GetHashCode() { return boxed?.GetHashCode() ?? base.GetHashCode(); }
    }
}

namespace Java.IO
{
    public class IOException : Exception { }

    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }
        public bool Delete()
        {
            // A directory returns false and is left in place, because File.Exists only finds
            // files, whereas Java also deletes an empty directory.
            if (!System.IO.File.Exists(AbsolutePath)) return false;
            System.IO.File.Delete(AbsolutePath);
            return true;
        }
    }
}
