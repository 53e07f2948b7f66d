/*
 * Shows an array of strings as a wrapping row of centred labels, one per item, built through
 * WrapLayout's item template. Every label the template creates is kept in a list, so later
 * FontColor and FontSize changes reach labels that already exist. New labels pick up the current
 * values when they are created. Assigning Text rebuilds everything, and FireNavClick raises
 * SourceClicked with the clicked string as the sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace EvneTra.UI.Controls
{
    class CodeLabel : WrapLayout
    {
        /// <summary>
        /// Holds the labels created by the template for the current Text. It is cleared together
        /// with Children so that stale labels are not restyled.
        /// </summary>
        List<Label> labels;

        public CodeLabel()
        {
            labels = new List<Label>();
            this.ItemTemplate = new DataTemplate(() =>
            {
                // The template reads fontSize and fontColor when each label is created. Setting
                // them before Text means labels are born styled.
                var label = new XLabel
                {
                    FontSize = fontSize,
                    TextColor = fontColor,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };
                labels.Add(label);
                return label;
            });
            Orientation = StackOrientation.Horizontal;
            VerticalOptions = LayoutOptions.Center;
        }

        internal event EventHandler SourceClicked;

        Color fontColor;
        internal Color FontColor
        {
            get 
            { 
                return fontColor; 
            }
            set 
            {
                // Existing labels are updated here; the field change below affects labels created
                // later.
                labels.ForEach(x => x.TextColor = value);
                fontColor = value; 
            }
        }
        double fontSize;
        internal double FontSize
        {
            get { return fontSize; }
            set
            {
                labels.ForEach(x => x.FontSize = value);
                fontSize = value;
            }
        }
        string[] text;
        internal string[] Text
        {
            get { return text; }
            set
            {
                // Clearing Children and labels first drops the previous items. A null array throws
                // when the collection is built.
                text = value;
                Children.Clear();
                labels.Clear();
                this.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<string>(text);
                // tell WrapLayout to update its layout
                OnCollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, text.ToList()));
            }
        }

        internal void FireNavClick(string src)
        {
            // Does nothing when there are no subscribers. The handler receives src as sender
            // rather than this control.
            if (SourceClicked != null)
            {
                SourceClicked(src, EventArgs.Empty);
            }
        }
    }
}
