// Stands in for Android.Views.View and ViewGroup: a tree of views with bounds, layout passes (RequestLayout runs
// one on the main thread), measure specs, focus, visibility, tags/ids and the click/touch/focus events. Nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Android.Views
{
    public interface IViewParent : IJavaObject { }
    public interface ISurfaceHolder : IJavaObject { }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum FocusSearchDirection { Up = 33, Down = 130 }
    public enum MeasureSpecMode { Unspecified = 0, AtMost = int.MinValue, Exactly = 0x40000000 }
    public enum DescendantFocusability { BeforeDescendants = 0x20000, AfterDescendants = 0x40000, BlockDescendants = 0x60000 }

    [Flags]
    public enum GravityFlags { Center = 17, Fill = 119 }

    public class View : Java.Lang.Object
    {
        static View focused;
        static readonly HashSet<View> pendingLayout = new HashSet<View>();

        bool forceLayout, laidOut;
        int minHeight;
        float tx, ty;
        ViewStates visibility;
        ViewGroup.LayoutParams layoutParams;

        public View(Context context) { Context = context; }
        public View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public Content.Res.Resources Resources { get { return Context?.Resources ?? Content.Res.Resources.System; } }
        public Java.Lang.Object Tag { get; set; }
        public int Id { get; set; }
        public IViewParent Parent { get; internal set; }
        public Drawable Background { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool Selected { get; set; }
        public bool LongClickable { get; set; }
        /// <summary>
        /// Always null here; Android returns the window's token while the view is attached.
        /// </summary>
        public OS.IBinder WindowToken { get { return null; } }

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width { get { return Right - Left; } }
        public int Height { get { return Bottom - Top; } }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        /// <summary>
        /// Both minimums ignore the background here, and the width one is always 0; Android takes
        /// the larger of the set minimum and the background's minimum size.
        /// </summary>
        protected int SuggestedMinimumWidth { get { return 0; } }
        protected int SuggestedMinimumHeight { get { return minHeight; } }

        public float GetX() { return Left + tx; }
        public float GetY() { return Top + ty; }
        public void SetX(float x) { tx = x - Left; }
        public void SetY(float y) { ty = y - Top; }
        public void SetMinimumHeight(int h) { minHeight = h; }
        /// <summary>
        /// Padding is dropped here; Android stores it and uses it when measuring and placing
        /// content.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }

        public ViewGroup.LayoutParams LayoutParameters
        {
            get { return layoutParams; }
            set { layoutParams = value; RequestLayout(); }
        }

        public ViewStates Visibility
        {
            get { return visibility; }
            set { if (visibility != value) { visibility = value; OnVisibilityChanged(this, value); } }
        }

        protected virtual void OnVisibilityChanged(View changedView, [GeneratedEnum] ViewStates visibility) { }

        public void SetBackground(Drawable background) { Background = background; }
        public void SetBackgroundDrawable(Drawable background) { Background = background; }
        public virtual void SetBackgroundColor(Color color) { Background = new ColorDrawable(color); }

        public void Layout(int l, int t, int r, int b)
        {
            bool changed = !laidOut || l != Left || t != Top || r != Right || b != Bottom;
            Left = l; Top = t; Right = r; Bottom = b;
            laidOut = true;
            if (changed || forceLayout)
            {
                forceLayout = false;
                OnLayout(changed, l, t, r, b);
            }
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        /// <summary>
        /// Calls OnMeasure every time with no check; Android skips it when specs and layout
        /// requests are unchanged, and throws if OnMeasure did not call SetMeasuredDimension.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) { OnMeasure(widthMeasureSpec, heightMeasureSpec); }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(GetDefaultSize(SuggestedMinimumWidth, widthMeasureSpec), GetDefaultSize(SuggestedMinimumHeight, heightMeasureSpec));
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }

        public static int GetDefaultSize(int size, int measureSpec)
        {
            return MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec);
        }

        public static int ResolveSize(int size, int measureSpec)
        {
            int specSize = MeasureSpec.GetSize(measureSpec);
            switch (MeasureSpec.GetMode(measureSpec))
            {
                case MeasureSpecMode.AtMost: return Math.Min(size, specSize);
                case MeasureSpecMode.Exactly: return specSize;
                default: return size;
            }
        }

        // Marks this view and its parents for layout; the pass runs on the main thread, from the top view down.
        public void RequestLayout()
        {
            View top = this;
            forceLayout = true;
            while (top.Parent is View p) { p.forceLayout = true; top = p; }
            lock (pendingLayout)
                if (!pendingLayout.Add(top)) return;
            // The posted pass only calls Layout again on the top view with its current bounds;
            // Android measures the tree before laying it out.
            OS.Looper.Post(() =>
            {
                lock (pendingLayout) pendingLayout.Remove(top);
                if (top.laidOut && top.Handle != IntPtr.Zero) top.Layout(top.Left, top.Top, top.Right, top.Bottom);
            });
        }

        /// <summary>
        /// These do nothing here; on Android, Invalidate schedules a redraw and StartAnimation runs
        /// the animation on the view.
        /// </summary>
        public void Invalidate() { }
        public void SetWillNotDraw(bool willNotDraw) { }
        public void DestroyDrawingCache() { }
        public void StartAnimation(Animations.Animation animation) { }
        public virtual void Draw(Canvas canvas) { OnDraw(canvas); }
        protected virtual void OnDraw(Canvas canvas) { }

        public void GetLocationOnScreen(int[] location)
        {
            float x = 0, y = 0;
            for (View v = this; v != null; v = v.Parent as View) { x += v.GetX(); y += v.GetY(); }
            location[0] = (int)x;
            location[1] = (int)y;
        }

        internal virtual void OnDetached() { if (focused == this) focused = null; }
        internal static View Focused { get { return focused; } }

        public bool RequestFocus() { return RequestFocus(FocusSearchDirection.Down); }

        // The device is in touch mode: only views focusable in touch mode take focus.
        public virtual bool RequestFocus(FocusSearchDirection direction)
        {
            // Enabled and the ancestors' focus blocking are not checked here; Android refuses
            // focus to a disabled view or one under a BlockDescendants parent.
            if (!Focusable || !FocusableInTouchMode || visibility != ViewStates.Visible) return false;
            if (focused == this) return true;
            var old = focused;
            focused = this;
            old?.OnFocusChanged(false, direction, null);
            OnFocusChanged(true, direction, null);
            return true;
        }

        protected virtual void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            FocusChange?.Invoke(this, new FocusChangeEventArgs(gainFocus));
        }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public bool PerformLongClick()
        {
            var e = new LongClickEventArgs();
            LongClick?.Invoke(this, e);
            return LongClick != null && e.Handled;
        }

        // A touch goes to the Touch handlers, or else to OnTouchEvent.
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch == null || !Enabled) return OnTouchEvent(e);
            var args = new TouchEventArgs(e);
            Touch(this, args);
            // When the handlers leave Handled false, Android goes on to OnTouchEvent; this stub
            // returns false without calling it.
            return args.Handled;
        }

        /// <summary>
        /// Always false here; Android's default handles presses and clicks for clickable views and
        /// returns true for them.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) { return false; }

        public virtual View FindViewWithTag(Java.Lang.Object tag) { return tag != null && tag.Equals(Tag) ? this : null; }

        public T FindViewById<T>(int id) where T : View { return FindById(id) as T; }
        internal virtual View FindById(int id) { return Id == id ? this : null; }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static View Inflate(Context context, int resource, ViewGroup root)
        {
            return LayoutInflater.From(context).Inflate(System.Reflection.Assembly.GetCallingAssembly(), resource, root);
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, [GeneratedEnum] MeasureSpecMode mode) { return (size & 0x3FFFFFFF) | (int)mode; }
            public static MeasureSpecMode GetMode(int measureSpec) { return (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000)); }
            public static int GetSize(int measureSpec) { return measureSpec & 0x3FFFFFFF; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(MotionEvent e) { Event = e; }
            public bool Handled { get; set; } = true;
            public MotionEvent Event { get; }
        }

        public class LongClickEventArgs : EventArgs { public bool Handled { get; set; } = true; }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public DescendantFocusability DescendantFocusability { get; set; } = DescendantFocusability.BeforeDescendants;
        public int ChildCount { get { return children.Count; } }
        public View GetChildAt(int index) { return index >= 0 && index < children.Count ? children[index] : null; }
        public int IndexOfChild(View child) { return children.IndexOf(child); }

        public void AddView(View child)
        {
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            children.Add(child);
            child.Parent = this;
            RequestLayout();
        }

        public void RemoveView(View child)
        {
            if (!children.Remove(child)) return;
            child.Parent = null;
            child.OnDetached();
            RequestLayout();
        }

        public void RemoveAllViews() { foreach (var c in children.ToArray()) RemoveView(c); }

        internal override void OnDetached()
        {
            base.OnDetached();
            foreach (var c in children.ToArray()) c.OnDetached();
        }

        public override bool RequestFocus(FocusSearchDirection direction)
        {
            switch (DescendantFocusability)
            {
                case DescendantFocusability.BlockDescendants: return base.RequestFocus(direction);
                // Children are always tried first to last here; Android tries them last to first
                // for Up.
                case DescendantFocusability.AfterDescendants: return children.Exists(c => c.RequestFocus(direction)) || base.RequestFocus(direction);
                default: return base.RequestFocus(direction) || children.Exists(c => c.RequestFocus(direction));
            }
        }

        public override View FindViewWithTag(Java.Lang.Object tag)
        {
            var v = base.FindViewWithTag(tag);
            for (int i = 0; v == null && i < children.Count; i++) v = children[i].FindViewWithTag(tag);
            return v;
        }

        internal override View FindById(int id)
        {
            var v = base.FindById(id);
            for (int i = 0; v == null && i < children.Count; i++) v = children[i].FindById(id);
            return v;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }
}
