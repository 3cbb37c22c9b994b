// Stand-in for Mono.Android's Android.Views: members of views, windows and the inflater that the
// app calls beyond the core parts (padding, backgrounds, animations, measure specs, window type).
// Nothing is laid out or drawn here, so LayoutChange is never raised and nothing scrolls.
using System;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views.Animations;

namespace Android.Views
{
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = int.MinValue }

    public partial class View
    {
        public Drawable Background { get; set; }
        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetBackgroundResource(int resId) => Background = resId == 0 ? null : Resources.GetDrawable(resId);

        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }

        public bool HasFocus => SelfAndDescendants().Any(v => v.IsFocused);
        public virtual bool CanScrollVertically(int direction) => false;

        public Animation Animation { get; private set; }
        /// <summary>
        /// The animation is only stored and never run, so its listeners get no start or end calls,
        /// unlike Android.
        /// </summary>
        public void StartAnimation(Animation animation) => Animation = animation;

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public partial class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            { Left = left; Top = top; Right = right; Bottom = bottom; OldLeft = oldLeft; OldTop = oldTop; OldRight = oldRight; OldBottom = oldBottom; }
            public int Left { get; }
            public int Top { get; }
            public int Right { get; }
            public int Bottom { get; }
            public int OldLeft { get; }
            public int OldTop { get; }
            public int OldRight { get; }
            public int OldBottom { get; }
        }

        public static partial class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;
        }
    }

    public partial class Window
    {
        public void SetType(WindowManagerTypes type) => Attributes.Type = type;
    }

    public partial class LayoutInflater
    {
        /// <summary>The "layout_inflater" system service.</summary>
        internal LayoutInflater() : this(Android.App.Application.Context) { }
    }
}
