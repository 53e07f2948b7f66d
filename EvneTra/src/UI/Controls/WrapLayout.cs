using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace EvneTra.UI.Controls
{
    /// <summary>
    /// Lays its children out in a row (Horizontal) or column (Vertical) and starts a new line when
    /// the next child would not fit. Children are made from ItemTemplate, with the item as their
    /// BindingContext, as the items source reports added items.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        IEnumerable itemsSource;

        public DataTemplate ItemTemplate { get; set; }

        public StackOrientation Orientation { get; set; }

        public double Spacing { get; set; }

        /// <summary>
        /// Setting the source only follows its changes; items already in it are added when a
        /// change reports them.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)itemsSource).CollectionChanged -= OnCollectionChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)value).CollectionChanged += OnCollectionChanged;
            }
        }

        protected virtual void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
                Children.Clear();
            if (e.OldItems != null)
                for (int i = 0; i < e.OldItems.Count; i++)
                    Children.RemoveAt(e.OldStartingIndex);
            if (e.NewItems != null)
                foreach (var item in e.NewItems)
                {
                    var view = (View)ItemTemplate.CreateContent();
                    view.BindingContext = item;
                    Children.Add(view);
                }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(Arrange(0, 0, widthConstraint, heightConstraint, false));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(x, y, width, height, true);
        }

        /// <summary>
        /// Walks the visible children along the orientation, wrapping at the constraint; a line
        /// is as thick as its thickest child. Returns the size used.
        /// </summary>
        Size Arrange(double x, double y, double width, double height, bool layout)
        {
            bool row = Orientation == StackOrientation.Horizontal;
            double limit = row ? width : height, along = 0, across = 0, line = 0, used = 0;
            foreach (var child in Children)
            {
                if (!child.IsVisible)
                    continue;
                var size = child.Measure(width, height).Request;
                double alongSize = row ? size.Width : size.Height, acrossSize = row ? size.Height : size.Width;
                if (along > 0 && along + alongSize > limit)
                {
                    across += line + Spacing;
                    along = line = 0;
                }
                if (layout)
                    LayoutChildIntoBoundingRegion(child, row ? new Rectangle(x + along, y + across, alongSize, acrossSize) : new Rectangle(x + across, y + along, acrossSize, alongSize));
                used = Math.Max(used, along + alongSize);
                along += alongSize + Spacing;
                line = Math.Max(line, acrossSize);
            }
            across += line;
            return row ? new Size(used, across) : new Size(across, used);
        }
    }
}
