/*
 * A Label that shows its binding context as text, rendering a string that starts with "<a" as
 * underlined, optionally bold link text and keeping the quoted target so a click forwards it to a
 * CodeLabel parent.
 */
using System;
using Xamarin.Forms;

namespace EvneTra.UI.Controls
{
    public class XLabel : Label
    {
        public bool SingleLine { get; set; }

        public bool Underline { get; set; }

        public XLabel()
        {
        }

        public event EventHandler Clicked;

        private string navSource;

        public void FireClick(Point p)
        {
            if (Clicked != null)
            {
                Clicked(p, EventArgs.Empty);
            }

            // Forwarded only when a target was parsed and the direct parent is a CodeLabel.
            if (!String.IsNullOrEmpty(navSource) && Parent is CodeLabel)
                (Parent as CodeLabel).FireNavClick(navSource);
        }

        protected override void OnBindingContextChanged()
        {
            string str = BindingContext == null? string.Empty : BindingContext.ToString();
            Renderer(str);
        }

        private void Renderer(String str)
        {
            // Plain text keeps no link, underline or bold from an earlier binding.
            navSource = null;
            Underline = false;
            FontAttributes = FontAttributes.None;
            if (str.StartsWith("<a"))
            {
                try
                {
                    // Target lies between the first and last double quote, e.g. <a href="x">y</a>
                    // gives x.
                    int first = str.IndexOf('"') + 1;
                    int last = str.LastIndexOf('"');
                    navSource = str.Substring(first, last - first);
                    Underline = true;
                    first = str.IndexOf('>', last) + 1;
                    last = str.LastIndexOf("</a>");
                    str = str.Substring(first, last - first);
                    if (str.StartsWith("<b>"))
                    {
                        // Drops three characters for <b> and four for an assumed trailing </b>.
                        str = str.Substring(3, str.Length - 7);
                        FontAttributes = FontAttributes.Bold;
                    }
                }
                catch (System.Exception exc)
                {
                    // Missing quotes or </a> make Substring throw, and the label then shows the
                    // exception message.
                    str = exc.Message;
                }
            }
            Text = str;
        }
    }
}
