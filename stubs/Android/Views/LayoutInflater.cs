// Stands in for Android.Views.LayoutInflater: reads the layout XML the id names (see Resources) and builds the
// stand-in views it lists, with their ids (resolved in the same Resource class), tags and texts.
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) { return new LayoutInflater(context); }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public View Inflate(int resource, ViewGroup root) { return Inflate(Assembly.GetCallingAssembly(), resource, root); }

        internal View Inflate(Assembly caller, int resource, ViewGroup root)
        {
            Assembly owner;
            var name = Resources.NameOf(caller, "Layout", resource, out owner);
            XDocument doc;
            using (var s = Resources.Open(owner, "layout", name, "xml") ?? throw new Resources.NotFoundException(name))
                doc = XDocument.Load(s);
            var view = Create(doc.Root, owner);
            root?.AddView(view);
            return root ?? view;
        }

        View Create(XElement e, Assembly owner)
        {
            var n = e.Name.LocalName;
            var type = n.Contains('.')
                ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(n)).FirstOrDefault(t => t != null)
                : new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(p => typeof(View).Assembly.GetType(p + n)).FirstOrDefault(t => t != null);
            if (type == null) throw new InvalidOperationException("Binary XML file: Error inflating class " + n);
            // Only the id, tag and text attributes are applied, so inflated views get no
            // LayoutParameters; Android builds them from the layout attributes and the root.
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)e.Attribute(android + "id");
            if (id != null) view.Id = Resources.IdOf(owner, id.Substring(id.IndexOf('/') + 1));
            var tag = (string)e.Attribute(android + "tag");
            if (tag != null) view.Tag = tag;
            var text = (string)e.Attribute(android + "text");
            if (text != null && view is Widget.TextView tv) tv.Text = text;
            foreach (var c in e.Elements()) ((ViewGroup)view).AddView(Create(c, owner));
            return view;
        }
    }
}
