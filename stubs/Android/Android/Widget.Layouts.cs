// Stand-in for Mono.Android's Android.Widget layouts: view groups that hold their children and
// layout parameters (nothing is measured or drawn).
using System;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context) { }

        public Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; set; }
        public float WeightSum { get; set; }
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(Context context, IAttributeSet attrs) : base(WrapContent, WrapContent) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    /// <summary>A group of radio buttons of which one at most is checked.</summary>
    public partial class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public RadioGroup(Context context, IAttributeSet attrs) : this(context) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public int CheckedRadioButtonId { get; private set; } = NoId;

        public override void AddView(View child, int index)
        {
            base.AddView(child, index);
            if (child is RadioButton b)
            {
                if (b.Id == NoId) b.Id = GenerateViewId();
                b.CheckedChanged += ChildChecked;
                if (b.Checked) ChildChecked(b, true);
            }
        }
        public override void RemoveView(View child)
        {
            base.RemoveView(child);
            if (child is RadioButton b) b.CheckedChanged -= ChildChecked;
        }

        void ChildChecked(CompoundButton button, bool isChecked)
        {
            if (!isChecked) { if (CheckedRadioButtonId == button.Id) CheckedRadioButtonId = NoId; return; }
            foreach (var other in Children.OfType<RadioButton>().Where(x => x != button)) other.Checked = false;
            CheckedRadioButtonId = button.Id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(button.Id));
        }

        public void Check(int id) { if (FindViewById(id) is RadioButton b) b.Checked = true; }
        public void ClearCheck() { foreach (var b in Children.OfType<RadioButton>()) b.Checked = false; }

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }

        public new partial class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(Context context, IAttributeSet attrs) : base(context, attrs) { }
        }
    }

    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context) { }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public partial class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context) { }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public void AddRule(LayoutRules verb) { }
            public void AddRule(LayoutRules verb, int subject) { }
        }
    }

    public enum LayoutRules { LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15 }

    public partial class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context) { }
        public bool FillViewport { get; set; }
        public int ScrollY { get; private set; }
        public void ScrollTo(int x, int y) => ScrollY = y;
        public void SmoothScrollTo(int x, int y) => ScrollY = y;
    }

    public partial class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context) { }
    }

    public enum GridOrientation { Horizontal = 0, Vertical = 1 }

    public partial class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context) { }
        public GridLayout(Context context, IAttributeSet attrs) : base(context) { }

        public GridOrientation Orientation { get; set; }
        public int ColumnCount { get; set; }
        public int RowCount { get; set; }

        public static Spec InvokeSpec(int start) => new Spec(start, 1);
        public static Spec InvokeSpec(int start, int size) => new Spec(start, size);

        public partial class Spec : Java.Lang.Object
        {
            internal Spec(int start, int size) { Start = start; Size = size; }
            public int Start { get; }
            public int Size { get; }
        }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams() : base(WrapContent, WrapContent) { }
            public LayoutParams(Spec rowSpec, Spec columnSpec) : base(WrapContent, WrapContent) { RowSpec = rowSpec; ColumnSpec = columnSpec; }
            public Spec RowSpec { get; set; }
            public Spec ColumnSpec { get; set; }
        }
    }
}
