// Stand-in for Mono.Android's Android.Views: members of views, windows and the inflater that the
// app calls beyond the core parts (padding, backgrounds, animations, measure specs, window type).
using System;
using Android.Views.Animations;

namespace Android.Views
{
    public partial class View
    {
        public Animation Animation { get; private set; }
        public void StartAnimation(Animation animation) => Animation = animation;
        public void ClearAnimation() => Animation = null;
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
