// Stand-in for Mono.Android's Android.Widget pickers and progress widgets: they keep the value the
// app or the host sets and describe it.
using System;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public partial class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }
        public bool SpinnersShown { get; set; } = true;
        public DateTime DateTime { get; set; } = DateTime.Today;
        public override string DescribeState() => DateTime.ToString("yyyy-MM-dd");
    }

    public partial class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context) { }
        public Java.Lang.Integer CurrentHour { get; set; } = Java.Lang.Integer.ValueOf(DateTime.Now.Hour);
        public Java.Lang.Integer CurrentMinute { get; set; } = Java.Lang.Integer.ValueOf(DateTime.Now.Minute);
        public bool Is24HourView { get; private set; }
        public void SetIs24HourView(Java.Lang.Boolean value) => Is24HourView = value.BooleanValue();
        public override string DescribeState() => $"{CurrentHour.IntValue():00}:{CurrentMinute.IntValue():00}";
    }

    public partial class NumberPicker : LinearLayout
    {
        int value;
        public NumberPicker(Context context) : base(context) { }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int Value { get => value; set => this.value = Math.Clamp(value, MinValue, Math.Max(MinValue, MaxValue)); }
        public override string DescribeState() => value.ToString();
    }

    /// <summary>A plain progress bar is an indeterminate spinner, as on Android.</summary>
    public partial class ProgressBar : View
    {
        int progress;
        public ProgressBar(Context context) : base(context) { }
        public bool Indeterminate { get; set; } = true;
        /// <summary>
        /// Lowering Max here leaves a larger progress as it is, while Android's setMax cuts the
        /// progress down to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;
        public int Progress { get => progress; set => SetProgress(value, false); }
        /// <summary>
        /// A progress set while the bar is indeterminate is stored here, while Android ignores
        /// progress changes on an indeterminate bar.
        /// </summary>
        internal virtual void SetProgress(int value, bool fromUser) => progress = Math.Clamp(value, 0, Math.Max(0, Max));
        public override string DescribeState() => Indeterminate ? null : $"{progress}/{Max}";
    }

    /// <summary>A slider: the host drags it with Seek, which reports to the listener as a user's touch does.</summary>
    public partial class SeekBar : ProgressBar
    {
        IOnSeekBarChangeListener listener;
        public SeekBar(Context context) : base(context) { Indeterminate = false; }
        public void SetOnSeekBarChangeListener(IOnSeekBarChangeListener value) => listener = value;

        internal override void SetProgress(int value, bool fromUser)
        {
            int old = Progress;
            base.SetProgress(value, fromUser);
            if (Progress != old) listener?.OnProgressChanged(this, Progress, fromUser);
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
        public long Base { get; set; }
        public bool IsRunning { get; private set; }
        /// <summary>
        /// Start and Stop only flip IsRunning here and the text never changes, unlike Android's
        /// Chronometer, which shows the elapsed time and updates it every second while running.
        /// </summary>
        public void Start() => IsRunning = true;
        public void Stop() => IsRunning = false;
    }
}

namespace Android.Widget
{
    /// <summary>Stand-in for Android.Widget.MediaController: a play-control bar that is shown or hidden.</summary>
    public partial class MediaController : FrameLayout
    {
        public MediaController(Content.Context context) : base(context) { }
        public bool IsShowing { get; private set; }
        public virtual void Show() => IsShowing = true;
        public virtual void Hide() => IsShowing = false;
    }
}
