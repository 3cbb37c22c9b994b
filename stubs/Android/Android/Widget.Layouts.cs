// Stand-in for Mono.Android's Android.Widget layouts: view groups that hold their children and
// layout parameters (nothing is measured or drawn).
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        /// <summary>The orientation that the app's layouts set.</summary>
        static LinearLayout() => LayoutInflater.Inflated += (view, a) =>
        {
            if (view is LinearLayout l && a.TryGetValue("orientation", out var o)) l.Orientation = o == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
        };

        public Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; private set; }
        /// <summary>
        /// The flags are stored as given, unlike Android, which adds start when no horizontal
        /// gravity is set and top when no vertical gravity is set.
        /// </summary>
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            /// <summary>
            /// Ignores attrs and always gives wrap-content on both sides with no weight or margins,
            /// unlike Android, which reads these from the layout attributes.
            /// </summary>
            public LayoutParams(Context context, IAttributeSet attrs) : base(WrapContent, WrapContent) { }
            public float Weight { get; set; }
        }
    }

    public partial class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { Orientation = Orientation.Vertical; }

        public new partial class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(Context context, IAttributeSet attrs) : base(context, attrs) { }
        }
    }

    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public partial class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    /// <summary>Two text lines (the framework's two-line list rows).</summary>
    public partial class TwoLineListItem : RelativeLayout
    {
        public TwoLineListItem(Context context) : base(context) { }
    }

    public partial class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public bool FillViewport { get; set; }
    }

    public enum GridOrientation { Horizontal = 0, Vertical = 1 }

    public partial class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context) { }

        public GridOrientation Orientation { get; set; }
        public int ColumnCount { get; set; }
        public int RowCount { get; set; }

        public static Spec InvokeSpec(int start) => new Spec(start);

        public partial class Spec : Java.Lang.Object
        {
            internal Spec(int start) { Start = start; }
            public int Start { get; }
        }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(Spec rowSpec, Spec columnSpec) : base(WrapContent, WrapContent) { RowSpec = rowSpec; ColumnSpec = columnSpec; }
            public Spec RowSpec { get; }
            public Spec ColumnSpec { get; }
        }
    }
}
