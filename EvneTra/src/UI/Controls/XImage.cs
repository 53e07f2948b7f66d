/*
 * A view that carries an image source string and optional raw bytes, and notifies listeners
 * whenever Source is assigned.
 */
using System;
using Xamarin.Forms;


namespace EvneTra.UI.Controls
{
    public class XImage : View
    {
        string source;

        public XImage() : base()
        {

        }

        public event EventHandler SourceChanged;

        public String Source
        {
            get
            {
                return source;
            }
            set
            {
                // The event fires on every assignment, even when the new value equals the old one.
                source = value;
                if (SourceChanged != null)
                {
                    SourceChanged(this, EventArgs.Empty);
                }
            }
        }
        public Byte[] SourceData { get; set; }
    }
}
