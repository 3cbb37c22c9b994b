/*
 * Edits a list of audio file paths as an Android fragment: a grid shows one play tile per path
 * and, unless read-only, two more tiles that record a new clip or pick existing audio files. Each
 * tile launches an activity through one of three result launchers registered in the constructor.
 * Their callbacks copy Value, add or remove a path, and assign it back; the setter trims to
 * maxLength, refreshes the grid and raises ValueChanged, and the callback then raises
 * ValueModified. The nested AddVoiceActivity records to a temporary file and returns its path,
 * while PlayVoiceActivity plays a path and can return it for removal.
 */
namespace Optimum.Library
{
    #region Usings

    using Android.App;
    using Android.Content;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Media;
    using Android.OS;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using Android.Webkit;
    using Android.Widget;
    using AndroidX.Activity.Result;
    using AndroidX.Activity.Result.Contract;
    using AndroidX.AppCompat.Content.Res;
    using AndroidX.Fragment.App;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    #endregion

    internal class VoiceRecorder : EditorFragment
    {
        /// <summary>
        /// Each new recording is named from the moment the record button is pressed while no path
        /// is set, and placed in the temporary folder.
        /// </summary>
        const string FileNameFormat = "{0:yyyyMMdd_HHmmss}.mp3";
        /// <summary>
        /// Drawable names for the two add tiles, looked up at runtime with GetIdentifier; GetItem
        /// also returns them for those positions.
        /// </summary>
        private const string AddVoiceThumbnail = "ic_action_mic_96dark";
        private const string AddAttachmentThumbnail = "ic_action_new_attachment_96dark";

        /// <summary>
        /// Separate launchers for recording, picking files, and playing with a delete option; each
        /// callback acts only on Result.Ok.
        /// </summary>
        private ActivityResultLauncher addVoiceResultLauncher;
        private ActivityResultLauncher addAttachmentResultLauncher;
        private ActivityResultLauncher discardVoiceResultLauncher;

        string _label;
        string extension;
        /// <summary>
        /// Upper bound on the number of paths. Null means unbounded, and the constructor rejects
        /// zero or negative values.
        /// </summary>
        int? maxLength;
        bool _readOnly;
        /// <summary>
        /// Taken from the hosting PageActivity in OnCreateView; it stays false under any other
        /// activity.
        /// </summary>
        bool _compact;
        bool _optional;
        bool _enabled;
        System.Drawing.Color? _backColor;
        /// <summary>
        /// Backing list. Value hands out copies, so callers edit a copy and assign it back, which
        /// triggers the trimming and the events.
        /// </summary>
        List<string> _value;
        /// <summary>
        /// Snapshot taken by StoreValue. It is null until then, and RestoreValue turns null into an
        /// empty list through the Value setter.
        /// </summary>
        List<string> storedValue;

        protected bool storedEnabled;

        public VoiceRecorder(string label, int? maxLength = null, bool readOnly = false)
            : this(label, null, maxLength, readOnly)
        {
        }

        public VoiceRecorder(string label, string extension, int? maxLength, bool readOnly)
        {
            if (!label.HasValue())
                throw new ArgumentNullException("label");
            // A maxLength of 0 would hide the add tiles from the start, because GetView hides them
            // once Value.Count reaches maxLength.
            if (maxLength.HasValue && maxLength <= 0)
                throw new ArgumentException("maxLength.HasValue && maxLength <= 0");

            addVoiceResultLauncher = RegisterForActivityResult( // must be called before the fragment is created.
                new ActivityResultContracts.StartActivityForResult(),
                new ActivityResultCallback((result) =>
                {
                    try
                    {
                        // Any result other than Ok, such as leaving the recorder without saving,
                        // leaves the list untouched.
                        if (result.ResultCode == Tools.ToInt(Result.Ok))
                        {
                            // Value returns a copy, so adding to it does not touch _value until it
                            // is assigned back.
                            var newValue = Value;
                            if (result.Data != null)
                                newValue.Add(result.Data.GetStringExtra(IntentExtras.Path));

                            // Assigning only on a real change keeps ValueModified from firing for
                            // a no-op; the setter raises ValueChanged itself.
                            if (!newValue.SequenceEqual(_value))
                            {
                                Value = newValue;
                                ValueModified?.Invoke(this, new EventArgs());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Messaging.ShowError(ex);
                    }
                })
            );

            addAttachmentResultLauncher = RegisterForActivityResult( // must be called before the fragment is created.
                new ActivityResultContracts.StartActivityForResult(),
                new ActivityResultCallback((result) =>
                {
                    try
                    {
                        if (result.ResultCode == Tools.ToInt(Result.Ok))
                        {
                            var newValue = Value;

                            // With multi-select the picker returns its items in ClipData, and a
                            // single pick comes back in Data. If AddThumbnail throws for any item,
                            // none of the picked files are kept, because newValue is never
                            // assigned.
                            if (result.Data != null)
                                if (result.Data.ClipData != null)
                                {
                                    for (int i = 0; i < result.Data.ClipData.ItemCount; i++)
                                        AddThumbnail(newValue, result.Data.ClipData.GetItemAt(i).Uri);
                                }
                                else
                                    AddThumbnail(newValue, result.Data.Data);

                            if (!newValue.SequenceEqual(_value))
                            {
                                Value = newValue;
                                ValueModified?.Invoke(this, new EventArgs());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Messaging.ShowError(ex);
                    }
                })
            );

            discardVoiceResultLauncher = RegisterForActivityResult( // must be called before the fragment is created.
                new ActivityResultContracts.StartActivityForResult(),
                new ActivityResultCallback((result) =>
                {
                    try
                    {
                        if (result.ResultCode == Tools.ToInt(Result.Ok))
                        {
                            var newValue = Value;
                            var data = result.Data;
                            // Single throws unless the returned path occurs exactly once in
                            // _value. The catch then shows the error and the list stays as it was.
                            newValue.Remove(_value.Single(x => x == data.GetStringExtra(IntentExtras.Result)));

                            if (!newValue.SequenceEqual(_value))
                            {
                                Value = newValue;
                                ValueModified?.Invoke(this, new EventArgs());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Messaging.ShowError(ex);
                    }
                })
            );

            _label = label;
            this.extension = extension;
            this.maxLength = maxLength;
            _readOnly = readOnly;
            _enabled = true;
            _value = new List<string>();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                // Box must exist before the three assignments below, because their setters style
                // and enable it only when it is not null.
                Box = new Thumbnails(this);

                // Compact can change only here, so the padding choice below is made once per view
                // creation.
                if (Activity is PageActivity)
                    _compact = ((PageActivity)Activity).Compact;

                if (Compact)
                    Box.SetPadding(0, 0, 0, 0);
                else
                {
                    // In the normal layout the grid gets a 4 dp inset on every side, converted to
                    // pixels for the screen density.
                    var unit = Tools.Dp2Px(Resources, 4);
                    Box.SetPadding(unit, unit, unit, unit);
                }
                Optional = Optional; // inicializacija
                Enabled = Enabled; // inicializacija
                BackColor = BackColor; // inicializacija
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }

            return Box;
        }

        /// <summary>
        /// Resolves a picked URI to a file path and appends it to v. It throws when the path is not
        /// an existing file or is already in v. For example, picking the same file twice in one
        /// multi-select adds it once and then throws on the second copy.
        /// </summary>
        void AddThumbnail(List<string> v, Android.Net.Uri uri)
        {
            string path = ImageEditor.GetPathFromUri(Activity, uri);

            if (!File.Exists(path))
                throw new Exception(Resx.Optimum.Library.VoiceRecorder.xFile_could_not_be_found);
            if (v.Exists(x => x == path))
                throw new Exception(Resx.Optimum.Library.VoiceRecorder.xFile_already_selected);
            v.Add(path);
        }

        public override void StoreValue()
        {
            // Value returns a copy, so later edits do not change this snapshot.
            storedValue = Value;
            storedEnabled = Enabled;
        }

        public override void RestoreValue()
        {
            // When StoreValue was never called, the null snapshot clears the list through the
            // setter's null handling.
            Value = storedValue;
            Enabled = storedEnabled;
        }

        public override void ClearValue()
        {
            // Goes through the setter, so the grid refresh and ValueChanged happen only if the
            // list was not already empty.
            Value = new List<string>();
        }

        /// <summary>
        /// Accepts any list, including an empty one.
        /// </summary>
        public override void ValidateValue()
        {
        }

        /// <summary>
        /// Rebuilds the rounded background from the current flags and HasValue. Every flag setter
        /// and each value change calls it, and it does nothing until OnCreateView has created Box.
        /// </summary>
        protected void SetBackColor()
        {
            if (Box != null)
            {
                GradientDrawable roundedCorner = new GradientDrawable();
                roundedCorner.SetCornerRadius(Tools.Dp2Px(Resources, Tools.CornerRadiusDP));
                roundedCorner.SetColor((int)GetDefaultBackColor(BackColor, Compact, Enabled, ReadOnly, Optional, HasValue).ToAndroid());
                Box.Background = roundedCorner;
            }
        }

        /// <summary>
        /// Created in OnCreateView; null before that.
        /// </summary>
        protected Thumbnails Box { get; private set; }

        public override string Label
        {
            get
            {
                return _label;
            }
        }

        public override bool ReadOnly
        {
            get
            {
                return _readOnly;
            }
        }

        public override bool Compact
        {
            get
            {
                return _compact;
            }
        }

        public override bool Optional
        {
            get
            {
                return _optional;
            }
            set
            {
                // Re-derives the background, which depends on Optional.
                _optional = value;
                SetBackColor();
            }
        }

        public override bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                // The grid accepts clicks only when the editor is both writable and enabled, so
                // ReadOnly overrides Enabled.
                _enabled = value;
                if (Box != null)
                    Box.Enabled = !ReadOnly && Enabled;

                SetBackColor();
                // Raised on every assignment, including the re-assignment in OnCreateView, even
                // when the value did not change.
                EnabledChanged?.Invoke(this, new EventArgs());
            }
        }

        public override System.Drawing.Color? BackColor
        {
            get
            {
                return _backColor;
            }
            set
            {
                _backColor = value;
                SetBackColor();
            }
        }

        public List<string> Value
        {
            get
            {
                // Returns a fresh copy on each call, so editing the result never changes the
                // editor.
                return new List<string>(_value);
            }
            set
            {
                // Assigning null clears the list.
                if (value == null)
                    value = new List<string>();

                // Shrinks the assigned list itself, not a copy, until it fits. For example, with
                // maxLength 2 and three paths, one removal leaves two.
                if (maxLength.HasValue)
                    while (value.Count > maxLength)
                        value.Remove(value.Last());

                // Equal contents in the same order are a no-op: there is no refresh and no
                // ValueChanged.
                if (!value.SequenceEqual(_value))
                {
                    // Keeps the caller's list as the backing store, while the getter still hands
                    // out copies.
                    _value = value;
                    SetBackColor();
                    // Box must exist here, so an assignment that changes the list needs
                    // OnCreateView to have run first.
                    Box.Refresh();
                    ValueChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public override bool HasValue
        {
            get
            {
                return _value.Any();
            }
        }

        public override string SqlValue
        {
            get
            {
                // The paths have no SQL form, so the literal null is emitted.
                return "null";
            }
        }

        public override string OptionalSqlValue
        {
            get
            {
                return Enabled ? SqlValue : "null";
            }
        }

        public override string ReportParameterValue
        {
            get
            {
                // Report parameters get an empty string whatever the list holds.
                return string.Empty;
            }
        }

        void AddVoice()
        {
            try
            {
                // The recorder activity returns its file path under IntentExtras.Path, and the
                // add-voice callback appends it.
                addVoiceResultLauncher.Launch(new Intent(Activity, typeof(AddVoiceActivity)));
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        void AddAttachment(string extension)
        {
            try
            {
                Intent intent = new Intent(Intent.ActionGetContent) { };
                var mimeType = Tools.HasValue(extension) ? MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension.Replace(".", "")) : null;
                intent.SetType(mimeType ?? "audio/*");
                // Multi-select is requested only from Jb2 on; without it the picker returns one
                // item in Data.
                if (Settings.AndroidVersion >= Sdk.Jb2)
                    intent.PutExtra(Intent.ExtraAllowMultiple, true);
                addAttachmentResultLauncher.Launch(intent);
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        void PlayVoice(string path, bool showDiscardButton)
        {
            try
            {
                // Checks the file first, so a missing path shows an error instead of opening the
                // player.
                var file = new Java.IO.File(path);

                if (file.Exists())
                {
                    var intent = new Intent(Activity, typeof(PlayVoiceActivity));
                    intent.PutExtra(IntentExtras.Title, Resx.Optimum.Library.VoiceRecorder.voice);
                    intent.PutExtra(IntentExtras.Path, path);
                    // Only editable grids pass true, which lets the player return the path for
                    // removal through the discard launcher.
                    intent.PutExtra(IntentExtras.ShowDeleteButton, showDiscardButton);
                    discardVoiceResultLauncher.Launch(intent);
                }
                else
                    throw new Exception(Resx.Optimum.Library.VoiceRecorder.xFile_could_not_be_opened);
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        /// <summary>
        /// A grid of fixed 60 dp tiles sized to its content; each change to the editor's list
        /// reaches it through Refresh.
        /// </summary>
        protected class Thumbnails : GridView
        {
            VoiceRecorder editor;
            ImageAdapter adapter;

            public Thumbnails(VoiceRecorder editor)
                : base(editor.Activity)
            {
                if (editor == null)
                    throw new ArgumentNullException("resultFragment");

                this.editor = editor;
                var spacing = Tools.Dp2Px(Resources, 8);
                // -1 is GridView's auto-fit setting: it fits as many 60 dp columns as the width
                // allows, and NoStretch keeps them at that width.
                NumColumns = -1;
                SetColumnWidth(Tools.Dp2Px(Resources, 60));
                SetHorizontalSpacing(spacing);
                SetVerticalSpacing(spacing);
                StretchMode = StretchMode.NoStretch;
                LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
                SetPadding(spacing, spacing, spacing, spacing);
                Refresh();
            }

            protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            {
                // Replaces the height spec with a large AtMost limit so the grid measures all its
                // rows, then pins that height in the layout params. The grid therefore grows with
                // its content instead of scrolling inside its parent.
                base.OnMeasure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(0xFFFFFF, MeasureSpecMode.AtMost));
                LayoutParameters.Height = MeasuredHeight;
            }

            public void Refresh()
            {
                // One adapter is kept and set again each time. Reassigning it makes the grid
                // rebuild its tiles from the current Count and GetView.
                if (adapter == null)
                    adapter = new ImageAdapter(editor);
                Adapter = adapter;
            }

            class ImageAdapter : BaseAdapter
            {
                VoiceRecorder editor;

                public ImageAdapter(VoiceRecorder editor)
                {
                    this.editor = editor;
                }

                /// <summary>
                /// Writable editors get two trailing tiles. For example, with paths [a, b] Count is
                /// 4: positions 0 and 1 play, 2 records and 3 picks files.
                /// </summary>
                public override int Count
                {
                    get
                    {
                        if (editor.ReadOnly)
                            return editor.Value.Count;
                        else
                            return editor.Value.Count + 2;
                    }
                }

                public override Java.Lang.Object GetItem(int position)
                {
                    // The position layout matches Count: paths first, then the record tile, then
                    // the attachment tile.
                    if (!editor.ReadOnly && position == editor.Value.Count)
                        return AddVoiceThumbnail;
                    else if (!editor.ReadOnly && position == editor.Value.Count + 1)
                        return AddAttachmentThumbnail;
                    else
                        return editor.Value[position];
                }

                public override long GetItemId(int position)
                {
                    // Tiles are told apart by position only; every tile reports id 0.
                    return 0;
                }

                public override View GetView(int position, View convertView, ViewGroup viewGroup)
                {
                    ImageView box;

                    // Click handlers and icons are set only when a new tile is created. A recycled
                    // convertView is returned as it is, keeping the position captured in its
                    // handlers.
                    if (convertView == null)
                    {
                        box = new ImageView(editor.Box.Context);
                        box.LayoutParameters = new AbsListView.LayoutParams(Tools.Dp2Px(editor.Box.Context.Resources, 60), Tools.Dp2Px(editor.Box.Context.Resources, 60));
                        box.SetScaleType(ImageView.ScaleType.CenterCrop);
                        TypedValue outValue = new TypedValue();
                        // Uses the theme's selectable background so tiles show touch feedback.
                        editor.Box.Context.Theme.ResolveAttribute(Android.Resource.Attribute.SelectableItemBackground, outValue, true);
                        box.SetBackgroundResource(outValue.ResourceId);

                        if (editor.ReadOnly)
                        {
                            box.Click += (a, c) => { editor.PlayVoice(editor.Value[position], false); };
                            box.SetImageResource(Resource.Drawable.ic_action_play_96);
                        }
                        else
                        {
                            // True for path tiles only. With no paths Count is 2, and both tiles
                            // are add tiles.
                            if (Count > 2 && position != Count - 1 && position != Count - 2)
                            {
                                box.Click += (a, c) => { editor.PlayVoice(editor.Value[position], true); };
                                box.SetImageResource(Resource.Drawable.ic_action_play_96);
                            }
                            else
                            {
                                // Count above maxLength + 1 means Value.Count has reached
                                // maxLength. For example, with maxLength 2 and two paths Count is
                                // 4, which is over 3, so both add tiles are hidden.
                                if (editor.maxLength.HasValue && Count > editor.maxLength + 1)
                                    box.Visibility = ViewStates.Gone;
                                else
                                {
                                    if (position == Count - 2)
                                    {
                                        box.Click += (a, c) => { editor.AddVoice(); };
                                        // Looks up the drawable by name in the app package; a name
                                        // that is not found yields id 0.
                                        var drawableId = editor.Box.Context.Resources.GetIdentifier(AddVoiceThumbnail, "drawable", editor.Box.Context.PackageName);
                                        box.SetImageResource(drawableId);
                                    }
                                    else if (position == Count - 1)
                                    {
                                        box.Click += (a, c) => { editor.AddAttachment(editor.extension); };
                                        var drawableId = editor.Box.Context.Resources.GetIdentifier(AddAttachmentThumbnail, "drawable", editor.Box.Context.PackageName);
                                        box.SetImageResource(drawableId);
                                    }
                                }
                            }
                        }
                    }
                    else
                        box = (ImageView)convertView;

                    return box;
                }
            }
        }

        /// <summary>
        /// An activity with a single record/stop button. The recording stays in a temporary file
        /// until Save hands its path back, or Delete or Back removes it.
        /// </summary>
        [Activity]
        class AddVoiceActivity : BaseActivity
        {
            /// <summary>
            /// Kept so that Save, Delete and back handling can reach the recorder state.
            /// </summary>
            MyContent content;

            protected override AndroidX.Fragment.App.Fragment CreateContent()
            {
                return content = new MyContent();
            }

            protected override List<XAction> CreateActions()
            {
                return new List<XAction> {
                    new XAction(Texts.delete, Resource.Drawable.ic_action_discard_96, Delete, true),
                    new XAction(Texts.save, Resource.Drawable.ic_action_save_96, Save, true)
                };
            }

            void Save()
            {
                // The path exists only after the first press of the record button, so saving
                // before that throws.
                if (content.absolutePath.HasValue())
                {
                    // Registers the file with the media scanner so other apps can see it.
                    MediaScannerConnection.ScanFile(Application.Context, new string[] { content.absolutePath }, new string[] { "audio/*" }, null);
                    var intent = new Intent();
                    intent.PutExtra(IntentExtras.Path, content.absolutePath);
                    // An Ok result with the path is what the add-voice callback in VoiceRecorder
                    // waits for.
                    SetResult(Result.Ok, intent);
                    Finish();
                }
                else
                    throw new Exception("Įrašas neegzistuoja.");
            }

            void Delete()
            {
                if (content.absolutePath.HasValue())
                {
                    // Clearing absolutePath makes the next record press choose a new file name.
                    // The button is reset to its record state, together with its Tag.
                    new Java.IO.File(content.absolutePath).Delete();
                    content.absolutePath = null;
                    content.chronometer.Base = SystemClock.ElapsedRealtime();
                    content.button.SetImageResource(Resource.Drawable.ic_action_mic_96);
                    content.button.Tag = Resource.Drawable.ic_action_mic_96;
                }
            }

            public override void OnBackPressed()
            {
                base.OnBackPressed();
                // Releases a recorder that may still be running and deletes an unsaved file, so
                // backing out discards the recording.
                if (content.recorder != null)
                {
                    content.recorder.Release();
                    content.recorder = null;
                }
                if (content.absolutePath.HasValue())
                {
                    var file = new Java.IO.File(content.absolutePath);
                    if (file.Exists())
                        file.Delete();
                }
            }

            /// <summary>
            /// Its state is public so the activity's Save, Delete and back handlers can reset it.
            /// </summary>
            class MyContent : AndroidX.Fragment.App.Fragment
            {
                public Chronometer chronometer;
                public MediaRecorder recorder;
                /// <summary>
                /// Set on the first record press and kept across later presses, so recording again
                /// overwrites the same file until Delete clears it.
                /// </summary>
                public string absolutePath;
                public ImageButton button;

                public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
                {
                    View box = inflater.Inflate(Resource.Layout.Record, null);

                    button = box.FindViewById<ImageButton>(Resource.Id.Start);
                    chronometer = box.FindViewById<Chronometer>(Resource.Id.Time);
                    chronometer.Base = SystemClock.ElapsedRealtime();
                    button.SetImageResource(Resource.Drawable.ic_action_mic_96);
                    // The Tag mirrors the icon and is the only record of whether a recording is in
                    // progress.
                    button.Tag = Resource.Drawable.ic_action_mic_96;
                    button.Click += button_Click;

                    return box;
                }

                public override void OnPause()
                {
                    base.OnPause();
                    try
                    {
                        // Leaving the screen drops the recorder and resets the button and the
                        // timer, while absolutePath is kept for Save or Back to handle.
                        if (recorder != null)
                        {
                            recorder.Release();
                            recorder = null;
                        }
                        chronometer.Stop();
                        chronometer.Base = SystemClock.ElapsedRealtime();
                        button.SetImageResource(Resource.Drawable.ic_action_mic_96);
                        button.Tag = Resource.Drawable.ic_action_mic_96;
                    }
                    catch (Exception ex)
                    {
                        Messaging.ShowError(ex);
                    }
                }

                void button_Click(object sender, EventArgs e)
                {
                    try
                    {
                        var button = sender as ImageButton;
                        if (!absolutePath.HasValue())
                            absolutePath = new Java.IO.File(Settings.TemporaryFolder, Tools.Arguments(FileNameFormat, DateTime.Now)).AbsolutePath;

                        // Any tag other than stop means idle, so a press starts a new recorder;
                        // otherwise the press stops it.
                        if ((int)button.Tag != Resource.Drawable.ic_action_stop_96)
                        {
                            button.SetImageResource(Resource.Drawable.ic_action_stop_96);
                            button.Tag = Resource.Drawable.ic_action_stop_96;
                            // A leftover recorder is released before a new one takes the
                            // microphone.
                            if (recorder != null)
                                recorder.Release();

                            recorder = new MediaRecorder();
                            // MediaRecorder needs this order: source, output format, encoder and
                            // its settings, output file, then Prepare and Start.
                            recorder.SetAudioSource(AudioSource.Mic);
                            recorder.SetOutputFormat(OutputFormat.AacAdts);
                            recorder.SetAudioEncoder(AudioEncoder.Aac);
                            recorder.SetAudioEncodingBitRate(384000);
                            recorder.SetAudioSamplingRate(48000);
                            recorder.SetOutputFile(absolutePath);
                            recorder.Prepare();
                            recorder.Start();
                            // The timer restarts from zero for each recording.
                            chronometer.Base = SystemClock.ElapsedRealtime();
                            chronometer.Start();
                        }
                        else
                        {
                            // Stop throws if the recorder captured no data. The catch reports
                            // the error, and the recorder and the button are reset either way.
                            try
                            {
                                recorder?.Stop();
                            }
                            finally
                            {
                                recorder?.Release();
                                recorder = null;
                                button.SetImageResource(Resource.Drawable.ic_action_mic_96);
                                button.Tag = Resource.Drawable.ic_action_mic_96;
                                chronometer.Stop();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Messaging.ShowError(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the file passed under IntentExtras.Path, with play/pause and seeking. Its title
        /// comes from IntentExtras.Title, and a delete action appears only when ShowDeleteButton is
        /// true.
        /// </summary>
        [Activity]
        class PlayVoiceActivity : BaseActivity
        {
            MyContent content;

            protected override void OnResume()
            {
                try
                {
                    base.OnResume();
                    var title = Intent.GetStringExtra(IntentExtras.Title);
                    if (title.HasValue())
                        CustomTitle(title);
                }
                catch (Exception ex)
                {
                    Messaging.ShowError(ex);
                }
            }

            protected override AndroidX.Fragment.App.Fragment CreateContent()
            {
                // The path is read from the launching intent when the content is created.
                return content = new MyContent(Intent.GetStringExtra(IntentExtras.Path));
            }

            protected override List<XAction> CreateActions()
            {
                // Without the extra, which defaults to false, no actions are shown.
                if (Intent.GetBooleanExtra(IntentExtras.ShowDeleteButton, false))
                    return new List<XAction> { new XAction(Texts.delete, Resource.Drawable.ic_action_discard_96, Delete, true) };
                else
                    return new List<XAction>();
            }

            void Delete()
            {
                try
                {
                    var intent = new Intent();
                    // Echoes the played path back under Result, and VoiceRecorder's discard
                    // callback removes that exact entry.
                    intent.PutExtra(IntentExtras.Result, Intent.GetStringExtra(IntentExtras.Path));
                    SetResult(Result.Ok, intent);
                    Finish();
                }
                catch (Exception ex)
                {
                    Messaging.ShowError(ex);
                }
            }

            /// <summary>
            /// Wraps one lazily created MediaPlayer; a Handler loop refreshes the seek bar and the
            /// time label while it plays.
            /// </summary>
            private class MyContent : AndroidX.Fragment.App.Fragment, SeekBar.IOnSeekBarChangeListener, MediaPlayer.IOnCompletionListener
            {
                string path;
                MediaPlayer player;
                SeekBar seekBar;
                TextView time;
                ImageButton button;
                Handler handler;

                public MyContent(string path)
                {
                    this.path = path;
                }

                public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
                {
                    View box = inflater.Inflate(Resource.Layout.Play, null);

                    seekBar = box.FindViewById<SeekBar>(Resource.Id.SeekBar);
                    seekBar.SetOnSeekBarChangeListener(this);
                    // Reading Player here creates and prepares it, so Duration is known before
                    // playback. The seek bar works in milliseconds.
                    seekBar.Progress = Player.CurrentPosition;
                    seekBar.Max = Player.Duration;
                    time = box.FindViewById<TextView>(Resource.Id.Time);
                    time.Text = Tools.Arguments("{0} / {1}", MilliSecondsToTimer(Player.CurrentPosition), MilliSecondsToTimer(Player.Duration));
                    button = box.FindViewById<ImageButton>(Resource.Id.Play);
                    button.SetImageResource(Resource.Drawable.ic_action_play_96);
                    button.Tag = Resource.Drawable.ic_action_play_96;
                    button.Click += button_Click;
                    handler = new Handler();

                    return box;
                }

                public override void OnStop()
                {
                    base.OnStop();
                    // Leaving the screen stops and releases playback.
                    StopPlayer();
                }

                public void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
                {
                }

                public void OnStartTrackingTouch(SeekBar seekBar)
                {
                }

                public void OnStopTrackingTouch(SeekBar seekBar)
                {
                    try
                    {
                        // Stops the update loop during the seek and restarts it afterwards, so the
                        // bar does not jump back to the old position.
                        handler.RemoveCallbacksAndMessages(null);
                        Player.SeekTo(seekBar.Progress);
                        handler.Post(UpdateTime);
                    }
                    catch (Exception ex)
                    {
                        Messaging.ShowError(ex);
                    }
                }

                public void OnCompletion(MediaPlayer mp)
                {
                    StopPlayer();
                }

                void button_Click(object sender, EventArgs e)
                {
                    try
                    {
                        var button = sender as ImageButton;

                        // The Tag tells playing from paused: the pause icon means playback is
                        // running.
                        if ((int)button.Tag != Resource.Drawable.ic_action_pause_96)
                        {
                            button.SetImageResource(Resource.Drawable.ic_action_pause_96);
                            button.Tag = Resource.Drawable.ic_action_pause_96;
                            Player.Start();
                            // Starts the UpdateTime loop, which reposts itself; pausing removes
                            // it.
                            handler.Post(UpdateTime);
                        }
                        else
                        {
                            Player.Pause();
                            handler.RemoveCallbacksAndMessages(null);
                            button.SetImageResource(Resource.Drawable.ic_action_play_96);
                            button.Tag = Resource.Drawable.ic_action_play_96;
                        }
                    }
                    catch (Exception ex)
                    {
                        Messaging.ShowError(ex);
                    }
                }

                string MilliSecondsToTimer(long milliseconds)
                {
                    try
                    {
                        // Splits milliseconds into hours, minutes and seconds. For example,
                        // 3723000 gives 1, 2 and 3 and prints 01:02:03, while 65000 prints 01:05
                        // because hours appear only when non-zero.
                        int hours = (int)(milliseconds / (1000 * 60 * 60));
                        int minutes = (int)(milliseconds % (1000 * 60 * 60)) / (1000 * 60);
                        int seconds = (int)(milliseconds % (1000 * 60 * 60) % (1000 * 60) / 1000);
                        return Tools.Arguments("{0}{1}:{2}", hours > 0 ? Tools.Arguments("{0}:", hours.ToString("D2")) : string.Empty, minutes.ToString("D2"), seconds.ToString("D2"));
                    }
                    catch (Exception ex)
                    {
                        Messaging.ShowError(ex);
                        return "00:00 / 00:00";
                    }
                }

                MediaPlayer Player
                {
                    get
                    {
                        // On first use the player is created, given this fragment as its
                        // completion listener, and prepared synchronously. StopPlayer clears it,
                        // so the next access starts fresh.
                        if (player == null)
                        {
                            player = new MediaPlayer();
                            player.SetOnCompletionListener(this);
                            player.SetDataSource(path);
                            player.Prepare();
                        }

                        return player;
                    }
                }

                void UpdateTime()
                {
                    try
                    {
                        time.Text = Tools.Arguments("{0} / {1}", MilliSecondsToTimer(Player.CurrentPosition), MilliSecondsToTimer(Player.Duration));
                        seekBar.Progress = Player.CurrentPosition;
                        // Reposts itself every 15 ms until RemoveCallbacksAndMessages cancels it.
                        handler.PostDelayed(UpdateTime, 15);
                    }
                    catch (Exception ex)
                    {
                        Messaging.ShowError(ex);
                    }
                }

                /// <summary>
                /// Called on completion and on stop. It releases the player, ends the update loop,
                /// and resets the bar, the label and the button to the start.
                /// </summary>
                void StopPlayer()
                {
                    try
                    {
                        Player.Stop();
                        Player.Release();
                        player = null;
                        handler.RemoveCallbacksAndMessages(null);
                        seekBar.Progress = 0;
                        time.Text = Tools.Arguments("{0} / {1}", MilliSecondsToTimer(0), MilliSecondsToTimer(Player.Duration));
                        button.SetImageResource(Resource.Drawable.ic_action_play_96);
                        button.Tag = Resource.Drawable.ic_action_play_96;
                    }
                    catch (Exception ex)
                    {
                        Messaging.ShowError(ex);
                    }
                }
            }

            /// <summary>
            /// A MediaController whose Hide does nothing, so it stays visible. Only the Back key
            /// hides it, through the base Hide, and that key press is consumed.
            /// </summary>
            public class MyMediaController : MediaController
            {
                public MyMediaController(Activity context)
                    : base(context)
                {
                }

                public override void Hide()
                {
                }

                public override bool DispatchKeyEvent(KeyEvent e)
                {
                    if (e.KeyCode == Keycode.Back)
                    {
                        base.Hide();
                        return true;
                    }
                    else
                        return base.DispatchKeyEvent(e);
                }
            }
        }

        /// <summary>
        /// Extra keys shared by VoiceRecorder and its two activities; the sender and the receiver
        /// must use the same constant.
        /// </summary>
        static class IntentExtras
        {
            public const string Title = "Title";
            public const string ShowDeleteButton = "ShowDeleteButton";
            public const string Path = "Path";
            public const string Result = "Result";
        }
    }
}
