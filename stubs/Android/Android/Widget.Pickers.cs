// Stand-in for Mono.Android's Android.Widget pickers and progress widgets: they keep the value the
// app or the host sets and describe it.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }
        public DatePicker(Context context, IAttributeSet attrs) : base(context) { }

        public bool SpinnersShown { get; set; } = true;
        public bool CalendarViewShown { get; set; } = true;
        public DateTime DateTime { get; set; } = DateTime.Today;
        public int Year => DateTime.Year;
        /// <summary>Zero-based, as Android's.</summary>
        public int Month => DateTime.Month - 1;
        public int DayOfMonth => DateTime.Day;
        public void UpdateDate(int year, int month, int dayOfMonth) => DateTime = new DateTime(year, month + 1, dayOfMonth);
        public override string DescribeState() => DateTime.ToString("yyyy-MM-dd");
    }

    public partial class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context) { }
        public TimePicker(Context context, IAttributeSet attrs) : base(context) { }

        public Java.Lang.Integer CurrentHour { get; set; } = Java.Lang.Integer.ValueOf(DateTime.Now.Hour);
        public Java.Lang.Integer CurrentMinute { get; set; } = Java.Lang.Integer.ValueOf(DateTime.Now.Minute);
        public int Hour { get => CurrentHour.IntValue(); set => CurrentHour = Java.Lang.Integer.ValueOf(value); }
        public int Minute { get => CurrentMinute.IntValue(); set => CurrentMinute = Java.Lang.Integer.ValueOf(value); }
        public bool Is24HourView { get; private set; }
        public void SetIs24HourView(Java.Lang.Boolean value) => Is24HourView = value.BooleanValue();
        public override string DescribeState() => $"{Hour:00}:{Minute:00}";
    }

    public partial class NumberPicker : LinearLayout
    {
        int value;
        public NumberPicker(Context context) : base(context) { }
        public NumberPicker(Context context, IAttributeSet attrs) : base(context) { }

        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int Value { get => value; set => this.value = Math.Clamp(value, MinValue, Math.Max(MinValue, MaxValue)); }
        public override string DescribeState() => value.ToString();
    }

    public partial class ProgressBar : View
    {
        int progress;
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context) { }

        public bool Indeterminate { get; set; }
        public int Max { get; set; } = 100;
        public virtual int Progress { get => progress; set => SetProgress(value, false); }
        internal virtual void SetProgress(int value, bool fromUser) => progress = Math.Clamp(value, 0, Math.Max(0, Max));
        public override string DescribeState() => Indeterminate ? null : $"{progress}/{Max}";
    }

    /// <summary>A slider: the host drags it with Seek, which reports to the listener as a user's touch does.</summary>
    public partial class SeekBar : ProgressBar
    {
        IOnSeekBarChangeListener listener;
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context) { }

        public void SetOnSeekBarChangeListener(IOnSeekBarChangeListener value) => listener = value;

        internal override void SetProgress(int value, bool fromUser)
        {
            int old = Progress;
            base.SetProgress(value, fromUser);
            if (Progress == old) return;
            listener?.OnProgressChanged(this, Progress, fromUser);
        }

        public void Seek(int progress)
        {
            listener?.OnStartTrackingTouch(this);
            SetProgress(progress, true);
            listener?.OnStopTrackingTouch(this);
        }

        public interface IOnSeekBarChangeListener
        {
            void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);
            void OnStartTrackingTouch(SeekBar seekBar);
            void OnStopTrackingTouch(SeekBar seekBar);
        }
    }

    public partial class Chronometer : TextView
    {
        public Chronometer(Context context) : base(context) { }
        public Chronometer(Context context, IAttributeSet attrs) : base(context) { }

        public long Base { get; set; }
        public bool IsRunning { get; private set; }
        public void Start() => IsRunning = true;
        public void Stop() => IsRunning = false;
    }
}
