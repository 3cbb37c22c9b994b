/*
 * Lets the user collect a list of local image file paths, either photos (camera shots or picked
 * files) or hand-drawn signatures, and shows them as a grid of thumbnails followed by add tiles.
 * The list lives in _value and is exposed through Value, whose getter hands out a copy; every
 * change goes through the setter, which trims to maxLength, refreshes the grid and background and
 * raises ValueChanged. Add tiles start the camera, a content picker or AddSignatureActivity
 * through addImageResultLauncher, and thumbnail taps open ShowImageActivity through
 * discardImageResultLauncher. Both callbacks edit a copy of Value, assign it back and raise
 * ValueModified when it differs. Picked content URIs are turned into file paths by GetPathFromUri,
 * and the activities exchange paths through the IntentExtras keys.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Java.Util;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.Fragment.App;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StringComparison = System.StringComparison;
using Uri = Android.Net.Uri;
using AndroidX.Core.Content;
using Android.Media;
using System.Drawing;

namespace Optimum.Library
{
    #pragma warning disable CS0612, CS0618, CA1422

    /// <summary>
    /// File system image editor.
    /// </summary>
    internal class ImageEditor : EditorFragment
    {
        #region Constants

        /// <summary>
        /// Names photo and signature files after the local time at creation, to the second, with a
        /// .jpg suffix, so two files made within the same second get the same name.
        /// </summary>
        private const string FileNameFormat = "{0:yyyyMMdd_HHmmss}.jpg";
        /// <summary>
        /// Drawable resource names, resolved at run time with GetIdentifier for the add tiles;
        /// GetItem also returns them as the item at those tile positions.
        /// </summary>
        private const string AddPhotoThumbnail = "ic_photo_camera_96dark";
        private const string AddAttachmentThumbnail = "ic_action_new_attachment_96dark";
        private const string AddSignatureThumbnail = "autograph_96dark";

        #endregion
        #region Fields
        
        /// <summary>
        /// Both launchers are created in the constructor because AndroidX requires result launchers
        /// to be registered before the fragment is created, so they cannot move to OnCreateView.
        /// </summary>
        private ActivityResultLauncher addImageResultLauncher = null!;
        private ActivityResultLauncher discardImageResultLauncher = null!;

        private readonly string _label;
        /// <summary>
        /// Optional file extension that AddAttachment turns into a MIME type filter for the picker.
        /// </summary>
        private readonly string? extension;
        /// <summary>
        /// Upper bound on the number of paths; the Value setter drops entries from the end beyond
        /// it, and the adapter hides the add tiles once it is reached.
        /// </summary>
        private readonly int? maxLength;
        private readonly bool _readOnly;
        /// <summary>
        /// Set only in OnCreateView from a hosting PageActivity; under any other activity it stays
        /// false.
        /// </summary>
        private bool _compact;
        private bool _optional;
        private bool _enabled;
        private System.Drawing.Color? _backColor;
        /// <summary>
        /// Backing list, replaced rather than edited in place by the Value setter, so callers only
        /// ever receive copies of it.
        /// </summary>
        private List<string> _value;
        /// <summary>
        /// Snapshot taken by StoreValue; null until StoreValue has run.
        /// </summary>
        private List<string>? storedValue;
        /// <summary>
        /// We have this to be able to restore back when returning from background notification popup.
        /// </summary>
        protected bool storedEnabled;

        #endregion
        #region Constructors

        /// <exception cref="ArgumentNullException"><paramref name="label"/> is null.</exception>
        /// <exception cref="ArgumentException">maxLength.HasValue &amp;&amp; maxLength &lt;= 0.</exception>
        public ImageEditor(string label, int? maxLength = null, bool readOnly = false, ImageEditorStyle style = ImageEditorStyle.Photo) : this(label, null, maxLength, readOnly, style) { }

        /// <exception cref="ArgumentNullException"><paramref name="label"/> is null.</exception>
        /// <exception cref="ArgumentException">maxLength.HasValue &amp;&amp; maxLength &lt;= 0.</exception>
        public ImageEditor(string label, string? extension, int? maxLength, bool readOnly, ImageEditorStyle style)
        {
            if (!Tools.HasValue(label))
                throw new ArgumentNullException(nameof(label));
            // A maxLength of zero or below is rejected; null means no limit.
            if (maxLength.HasValue && maxLength <= 0)
                throw new ArgumentException("maxLength.HasValue && maxLength <= 0");

            // Handles results from the camera, the content picker and AddSignatureActivity, which
            // all share this launcher; the branch is chosen from Style and from whether a camera
            // file is pending.
            addImageResultLauncher = RegisterForActivityResult(new ActivityResultContracts.StartActivityForResult(), new ActivityResultCallback(result =>
            {
                try
                {
                    // Any other result code is treated as cancelled.
                    if (result.ResultCode == Tools.ToInt(Result.Ok))
                    {
                        // Value returns a copy, so additions here leave _value untouched until the
                        // copy is assigned back.
                        List<string> v = Value;
                        Intent data = result.Data;

                        // AddPhoto sets ResultPhotoFile before starting the camera, so a non-null
                        // file means this result came from the camera, which wrote to that file;
                        // its path is added without an existence check and the pending file is
                        // cleared.
                        if (Style == ImageEditorStyle.Photo && ResultPhotoFile is not null)
                        {
                            v.Add(ResultPhotoFile.AbsolutePath);
                            ResultPhotoFile = null;
                        }
                        else
                            if (Style == ImageEditorStyle.Photo && data is not null)
                            {
                                // A picker that allows multiple selection returns ClipData when
                                // several items are chosen, and a single choice comes back in
                                // Data. Each item goes through AddImage, so one missing or
                                // duplicate file throws and abandons the whole batch before Value
                                // is assigned.
                                if (data.ClipData is not null)
                                {
                                    for (int i = 0; i < data.ClipData.ItemCount; i++)
                                        AddImage(v, data.ClipData.GetItemAt(i).Uri);
                                }
                                else
                                    AddImage(v, data.Data);
                            }
                            else
                                if (Style == ImageEditorStyle.Signature)
                                    v.Add(data.GetStringExtra(IntentExtras.Path));

                        // Value is reassigned, and ValueModified raised, only when the list
                        // actually changed; since the setter raises ValueChanged too, a user
                        // change fires both events.
                        if (!v.SequenceEqual(_value))
                        {
                            Value = v;
                            ValueModified?.Invoke(this, new EventArgs());
                        }
                    }
                    // A cancelled camera leaves no pending photo either.
                    else
                        ResultPhotoFile = null;
                }
                catch (Exception ex)
                {
                    // Errors, including the missing-file and duplicate exceptions from AddImage,
                    // are shown to the user instead of leaving the callback.
                    Messaging.ShowError(ex);
                }
            }));
            
            // Handles ShowImageActivity results: an Ok result carries, in the Result extra, the
            // path the user chose to delete.
            discardImageResultLauncher = RegisterForActivityResult(new ActivityResultContracts.StartActivityForResult(), new ActivityResultCallback(result =>
            {
                try
                {
                    if (result.ResultCode == Tools.ToInt(Result.Ok))
                    {
                        List<string> v = Value;
                        Intent data = result.Data!;

                        // Single finds the matching entry in _value and throws when the path is
                        // absent or listed more than once; that exception lands in the catch below
                        // and Value stays unchanged. Remove then deletes the entry from the copy.
                        v.Remove(this._value.Single(x => x == data.GetStringExtra(IntentExtras.Result)));

                        if (!v.SequenceEqual(_value))
                        {
                            Value = v;
                            ValueModified?.Invoke(this, new EventArgs());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Messaging.ShowError(ex);
                }
            }));

            _label = label;
            this.extension = extension;
            this.maxLength = maxLength;
            _readOnly = readOnly;
            // Editors start enabled, while Optional and BackColor start as false and null.
            _enabled = true;
            _value = new List<string>();

            Style = style;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Builds the thumbnail grid and applies state that was set before the view existed.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            try
            {
                // Thumbnails is created here rather than in the constructor because it needs the
                // fragment's Activity as its context; until then Box is null and the setters skip
                // their view updates.
                Box = new Thumbnails(this);

                if (Activity is PageActivity pageActivity)
                    _compact = pageActivity.Compact;

                // Compact hosts get no padding; otherwise 4 dp on every side replaces the 8 dp
                // padding set by the Thumbnails constructor.
                if (Compact)
                    Box.SetPadding(0, 0, 0, 0);
                else
                {
                    int padding = Tools.Dp2Px(Resources, 4);
                    Box.SetPadding(padding, padding, padding, padding);
                }

                // Each property is assigned to itself so that its setter runs now that Box exists:
                // Box.Enabled and the background are applied, and EnabledChanged fires once more.
                Optional = Optional;
                Enabled = Enabled;
                BackColor = BackColor;
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }

            return Box;
        }

        /// <exception cref="Exception">File could not be found.</exception>
        /// <exception cref="Exception">File already selected.</exception>
        private void AddImage(List<string> v, Uri uri)
        {
            // A URI that cannot be resolved gives a null path; File.Exists returns false for null,
            // so it is reported as a missing file.
            string? path = GetPathFromUri(Activity!, uri);

            if (!System.IO.File.Exists(path))
                throw new Exception(Resx.Optimum.Library.ImageEditor.xFile_could_not_be_found);

            // Compares exact path strings against both the existing list and items added earlier
            // in the same batch, since v holds both.
            if (v.Exists(x => x == path))
                throw new Exception(Resx.Optimum.Library.ImageEditor.xFile_already_selected);

            v.Add(path!);
        }

        /// <summary>
        /// Value hands back a copy, so the snapshot is unaffected by later edits.
        /// </summary>
        public override void StoreValue()
        {
            storedValue = Value;
            storedEnabled = Enabled;
        }

        /// <summary>
        /// Without a prior StoreValue, storedValue is null and the setter turns it into an empty
        /// list.
        /// </summary>
        public override void RestoreValue()
        {
            Value = storedValue!;
            Enabled = storedEnabled;
        }

        public override void ClearValue()
        {
            Value = new List<string>();
        }

        /// <summary>
        /// Images impose no validation rule, so this does nothing.
        /// </summary>
        public override void ValidateValue()
        {
            
        }

        /// <summary>
        /// Rebuilds the rounded background from GetDefaultBackColor's inputs; the Value, Optional,
        /// Enabled and BackColor setters call it on each change, and it does nothing before
        /// OnCreateView creates Box.
        /// </summary>
        protected void SetBackColor()
        {
            if (Box is not null)
            {
                GradientDrawable shape = new GradientDrawable();
                shape.SetCornerRadius(Tools.Dp2Px(Resources, Tools.CornerRadiusDP));
                shape.SetColor(GetDefaultBackColor(BackColor, Compact, Enabled, ReadOnly, Optional, HasValue).ToAndroid());
                Box.Background = shape;
            }
        }

        #endregion
        #region Properties

        protected Thumbnails? Box
        {
            get;
            private set;
        }

        public override string Label
        {
            get { return _label; }
        }

        public override bool ReadOnly
        {
            get { return _readOnly; }
        }

        public override bool Compact
        {
            get { return _compact; }
        }

        public override bool Optional
        {
            get { return _optional; }
            set
            {
                _optional = value;
                SetBackColor();
            }
        }

        public override bool Enabled
        {
            get { return _enabled; }
            set
            {
                // Box.Enabled is true only for an editable, enabled editor, so a ReadOnly editor
                // keeps its grid disabled whatever Enabled says.
                _enabled = value;

                if (Box is not null)
                    Box.Enabled = !ReadOnly && Enabled;

                SetBackColor();
                EnabledChanged?.Invoke(this, new EventArgs());
            }
        }

        public override System.Drawing.Color? BackColor
        {
            get { return _backColor; }
            set
            {
                _backColor = value;
                SetBackColor();
            }
        }

        /// <summary>
        /// Fixed at construction; it selects photo or signature behaviour in the result callback,
        /// the adapter and the viewer title.
        /// </summary>
        public ImageEditorStyle Style
        {
            get;
            private set;
        }

        public List<string> Value
        {
            // Returns a copy so callers can edit it and assign it back; edits to the returned list
            // alone change nothing.
            get { return new List<string>(_value); }
            set
            {
                // Null is treated as an empty list.
                if (value is null)
                    value = new List<string>();

                // Trims from the end and alters the list passed in: with maxLength 2, a list [a,
                // b, c, d] loses d, then c, and becomes [a, b].
                if (maxLength.HasValue)
                    while (value.Count > maxLength)
                        value.Remove(value.Last());

                // An equal sequence is ignored entirely, with no refresh and no ValueChanged; a
                // changed list is stored as given, not copied.
                if (!value.SequenceEqual(_value))
                {
                    _value = value;
                    SetBackColor();
                    // Refresh reassigns the adapter so the grid rebuilds its tiles from the new
                    // list.
                    Box?.Refresh();
                    ValueChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public override bool HasValue
        {
            get { return _value.Any(); }
        }

        public override string SqlValue
        {
            // The editor contributes no SQL value: the literal text null is returned whatever the
            // list holds.
            get { return "null"; }
        }

        public override string OptionalSqlValue
        {
            // Both branches yield the literal null.
            get { return Enabled ? SqlValue : "null"; }
        }

        public override string ReportParameterValue
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Target file of a pending camera capture; AddPhoto sets it, and the result callback
        /// clears it on success or cancel.
        /// </summary>
        private Java.IO.File? ResultPhotoFile
        {
            get;
            set;
        }

        #endregion
        #region Add and Show Image

        /// <summary>
        /// Opens the drawing activity; its Ok result carries the saved file path in the Path extra.
        /// </summary>
        private void AddSignature()
        {
            try
            {
                Intent intent = new Intent(Activity, typeof(AddSignatureActivity));
                addImageResultLauncher.Launch(intent);
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        private void AddPhoto()
        {
            try
            {
                // Builds the file name from the current time with FileNameFormat, inside the
                // temporary folder.
                string fileName = Tools.Arguments(FileNameFormat, new object[] { DateTime.Now });
                ResultPhotoFile = new Java.IO.File(Settings.TemporaryFolder, fileName);
                Intent intent = new Intent(MediaStore.ActionImageCapture);

                // From Android N on, file URIs may not be handed to other apps, so the camera gets
                // a FileProvider content URI for the same file; older versions get a plain file
                // URI.
                if (Settings.AndroidVersion >= Sdk.N)
                    intent.PutExtra(MediaStore.ExtraOutput, FileProvider.GetUriForFile(Application.Context, Settings.FileProviderAuthority, ResultPhotoFile));
                else
                    intent.PutExtra(MediaStore.ExtraOutput, Uri.FromFile(ResultPhotoFile));

                addImageResultLauncher.Launch(intent);
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        private void AddAttachment(string? extension)
        {
            try
            {
                Intent intent = new Intent(Intent.ActionGetContent);
                string? mimeType = Tools.HasValue(extension) ? MimeTypeMap.Singleton!.GetMimeTypeFromExtension(extension!.Replace(".", "")) : null;
                intent.SetType(mimeType ?? "image/*");

                // Multiple selection is requested only from Sdk.Jb2 on, which is what makes the
                // ClipData branch of the result callback reachable.
                if (Settings.AndroidVersion >= Sdk.Jb2)
                    intent.PutExtra(Intent.ExtraAllowMultiple, true);

                addImageResultLauncher.Launch(intent);
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        /// <summary>
        /// For API 19 and on.
        /// </summary>
        public static string? GetPathFromUri(Context context, Uri? uri)
        {
            // Document URIs on Sdk.Kitkat and later are mapped by their authority; anything else
            // goes to the content or file branch below, and unmatched cases fall through to the
            // final null.
            if (Settings.AndroidVersion >= Sdk.Kitkat && DocumentsContract.IsDocumentUri(context, uri))
            {
                if (uri!.Authority!.Equals("com.android.externalstorage.documents"))
                {
                    // External storage ids look like "primary:DCIM/a.jpg" and become the external
                    // storage directory plus "/DCIM/a.jpg"; ids for other volumes return null.
                    string[] split = DocumentsContract.GetDocumentId(uri).Split(':');

                    if (split[0].Equals("primary", StringComparison.InvariantCultureIgnoreCase))
                        return Android.OS.Environment.ExternalStorageDirectory + "/" + split[1];
                }
                else
                    if (uri!.Authority!.Equals("com.android.providers.downloads.documents"))
                    {
                        // Download document ids are either "raw:" paths, plain numbers looked up in
                        // public downloads, or other ids resolved through the document URI itself.
                        string id = DocumentsContract.GetDocumentId(uri)!;

                        // After the "raw:" prefix comes the file path itself, so only those four
                        // characters are cut.
                        if (id.StartsWith("raw:", StringComparison.Ordinal))
                            return id.Substring(4);

                        if (long.TryParse(id, out long downloadId))
                            return GetDataColumn(context, ContentUris.WithAppendedId(Uri.Parse("content://downloads/public_downloads"), downloadId), null, null);

                        return GetDataColumn(context, uri, null, null);
                    }
                    else
                        if (uri!.Authority!.Equals("com.android.providers.media.documents"))
                        {
                            // Media ids look like "image:42": the type picks the MediaStore table
                            // and the number becomes the _id argument. Types other than image and
                            // audio yield null.
                            string[] split = DocumentsContract.GetDocumentId(uri).Split(':');

                            if (split[0].Equals("image"))
                                return GetDataColumn(context, MediaStore.Images.Media.ExternalContentUri, "_id=?", new string[] { split[1] });
                            else
                                if (split[0].Equals("audio"))
                                    return GetDataColumn(context, MediaStore.Audio.Media.ExternalContentUri, "_id=?", new string[] { split[1] });
                        }
            }
            else
            {
                if (uri!.Scheme!.Equals("content", StringComparison.InvariantCultureIgnoreCase))
                {
                    // For that authority the last path segment is returned as the path; other
                    // content URIs are resolved through their _data column.
                    if (uri.Authority!.Equals("com.google.android.apps.photos.content"))
                        return uri.LastPathSegment;
                    else
                        return GetDataColumn(context, uri, null, null);
                }
                else
                    if (uri.Scheme!.Equals("file", StringComparison.InvariantCultureIgnoreCase))
                        return uri.Path;
            }

            // Other schemes and unmatched document URIs end here.
            return null;
        }

        /// <summary>
        /// Reads the _data column of the first row the query matches; returns null when the cursor
        /// is null or empty.
        /// </summary>
        private static string? GetDataColumn(Context context, Uri? uri, string? selection, string[]? selectionArgs)
        {
            const string Column = "_data";
            string[] projection = { Column };
            ICursor? cursor = null;

            try
            {
                cursor = context.ContentResolver!.Query(uri, projection, selection, selectionArgs, null);

                if (cursor is not null && cursor.MoveToFirst())
                {
                    int index = cursor.GetColumnIndexOrThrow(Column);
                    return cursor.GetString(index);
                }
            }
            finally
            {
                // The cursor is closed on every exit, including the early return and an exception
                // from the query.
                if (cursor is not null)
                    cursor.Close();
            }

            return null;
        }

        /// <summary>
        /// Opens the viewer for one stored path; showDiscardButton decides whether the viewer
        /// offers delete, whose result reaches discardImageResultLauncher.
        /// </summary>
        private void ShowImage(string path, bool showDiscardButton)
        {
            try
            {
                Java.IO.File file = new Java.IO.File(path);

                // A path whose file has since disappeared is reported as an error instead of
                // opening the viewer.
                if (file.Exists())
                {
                    Intent intent = new Intent(Activity, typeof(ShowImageActivity));

                    if (Style == ImageEditorStyle.Photo)
                        intent.PutExtra(IntentExtras.Title, Resx.Optimum.Library.ImageEditor.photo);
                    else
                        intent.PutExtra(IntentExtras.Title, Resx.Optimum.Library.ImageEditor.signature);

                    intent.PutExtra(IntentExtras.Path, path);
                    intent.PutExtra(IntentExtras.ShowDeleteButton, showDiscardButton);
                    discardImageResultLauncher.Launch(intent);
                }
                else
                    throw new Exception(Resx.Optimum.Library.ImageEditor.xFile_could_not_be_opened);
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }
        #endregion
        #region Nested Classes

        /// <summary>
        /// Image adapter.
        /// </summary>
        protected class Thumbnails : GridView
        {
            #region Fields

            ImageEditor editor;
            ImageAdapter? adapter;

            #endregion
            #region Constructors

            /// <exception cref="ArgumentNullException"><paramref name="editor"/> is null.</exception>
            public Thumbnails(ImageEditor editor) : base(editor.Activity)
            {
                if (editor is null)
                    throw new ArgumentNullException(nameof(editor));

                this.editor = editor;
                int padding = Tools.Dp2Px(Resources, 8);

                // A column count of -1 is GridView's auto-fit, so as many 60 dp columns as fit are
                // laid out with 8 dp spacing and no stretching.
                NumColumns = -1;
                SetColumnWidth(Tools.Dp2Px(Resources, 60));
                SetHorizontalSpacing(padding);
                SetVerticalSpacing(padding);
                StretchMode = StretchMode.NoStretch;
                // Both dimensions start as match-parent; OnMeasure then overwrites Height.
                LayoutParameters = new LinearLayout.LayoutParams(-1, -1);
                SetPadding(padding, padding, padding, padding);
                Refresh();
            }

            #endregion
            #region Methods

            protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            {
                // Measures the height with a large AtMost spec so that every row is measured, then
                // stores the result as a fixed layout height, so the grid takes the height of all
                // its rows instead of scrolling internally.
                base.OnMeasure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(16777215, MeasureSpecMode.AtMost));
                LayoutParameters!.Height = MeasuredHeight;
            }

            /// <summary>
            /// The adapter is made once and reused; reassigning it makes the grid drop its views
            /// and ask Count and GetView again.
            /// </summary>
            public void Refresh()
            {
                if (adapter is null)
                    adapter = new ImageAdapter(editor);

                Adapter = adapter;
            }

            #endregion
            #region Nested Classes

            /// <summary>
            /// The image adapter. Note that position is zero based.
            /// </summary>
            private class ImageAdapter : BaseAdapter
            {
                #region Fields

                private ImageEditor editor;

                #endregion
                #region Constructors

                public ImageAdapter(ImageEditor editor)
                {
                    this.editor = editor;
                }

                #endregion
                #region Methods

                /// <summary>
                /// Items are the stored paths followed by the add tiles: for a Photo editor holding
                /// 3 paths, positions 0 to 2 are paths, 3 is the add photo tile and 4 the add
                /// attachment tile. ReadOnly editors have no tiles.
                /// </summary>
                public override Java.Lang.Object? GetItem(int position)
                {
                    if (editor.Style == ImageEditorStyle.Photo)
                        if (!editor.ReadOnly && position == editor.Value.Count)
                            return AddPhotoThumbnail;
                        else
                            if (!editor.ReadOnly && position == editor.Value.Count + 1)
                                return AddAttachmentThumbnail;
                            else
                                return editor.Value[position];
                    else
                        return !editor.ReadOnly && position == editor.Value.Count ? AddSignatureThumbnail : editor.Value[position];
                }

                /// <summary>
                /// Every item shares the id 0.
                /// </summary>
                public override long GetItemId(int position)
                {
                    return 0;
                }

                /// <summary>
                /// Builds a 60 dp square tile: a thumbnail that opens the viewer, an add tile, or a
                /// hidden view once maxLength is reached.
                /// </summary>
                public override View GetView(int position, View? convertView, ViewGroup? viewGroup)
                {
                    ImageView target;

                    // A supplied convertView is returned as it is; its image and click handler
                    // were bound when it was first built.
                    if (convertView is null)
                    {
                        target = new ImageView(editor.Box!.Context);
                        target.LayoutParameters = new AbsListView.LayoutParams(Tools.Dp2Px(editor.Box.Context.Resources, 60), Tools.Dp2Px(editor.Box.Context.Resources, 60));
                        target.SetScaleType(ImageView.ScaleType.CenterCrop);
                        TypedValue tv = new TypedValue();
                        editor.Box.Context.Theme.ResolveAttribute(Android.Resource.Attribute.SelectableItemBackground, tv, true);
                        target.SetBackgroundResource(tv.ResourceId);

                        if (editor.ReadOnly)
                        {
                            // The click handler captures position and reads Value at click time.
                            target.Click += delegate { editor.ShowImage(editor.Value[position], false); };
                            target.SetImageBitmap(Tools.Resize2Bitmap(editor.Value[position], Tools.Dp2Px(editor.Box.Context.Resources, 60)));
                        }
                        else
                        {
                            // The Photo count is paths plus two, so the tiles are hidden once the
                            // paths reach maxLength: with maxLength 3 and 3 paths, Count 5 exceeds
                            // 4 and both tiles are gone; with 2 paths, Count 4 does not.
                            if (editor.Style == ImageEditorStyle.Photo)
                            {
                                // Only positions before the last two are images, and only when
                                // there is at least one path; with Count 2, the empty case,
                                // positions 0 and 1 are the add photo and add attachment tiles.
                                if (Count > 2 && position != Count - 1 && position != Count - 2)
                                {
                                    target.Click += delegate { editor.ShowImage(editor.Value[position], true); };
                                    target.SetImageBitmap(Tools.Resize2Bitmap(editor.Value[position], Tools.Dp2Px(editor.Box.Context.Resources, 60)));
                                }
                                else
                                    if (editor.maxLength.HasValue && Count > editor.maxLength + 1)
                                        target.Visibility = ViewStates.Gone;
                                    else
                                        if (position == Count - 2)
                                        {
                                            target.Click += delegate { editor.AddPhoto(); };
                                            target.SetImageResource(editor.Box.Context.Resources!.GetIdentifier(AddPhotoThumbnail, "drawable", editor.Box.Context.PackageName));
                                        }
                                        else
                                            if (position == Count - 1)
                                            {
                                                target.Click += delegate { editor.AddAttachment(editor.extension); };
                                                target.SetImageResource(editor.Box.Context.Resources!.GetIdentifier(AddAttachmentThumbnail, "drawable", editor.Box.Context.PackageName));
                                            }
                            }
                            else
                            {
                                // The Signature count is paths plus one, and the last position is
                                // the add tile, hidden once Count exceeds maxLength; for example
                                // maxLength 1 with one signature gives Count 2 and no tile.
                                if (Count > 1 && position != Count - 1)
                                {
                                    target.Click += delegate { editor.ShowImage(editor.Value[position], true); };
                                    target.SetImageBitmap(Tools.Resize2Bitmap(editor.Value[position], Tools.Dp2Px(editor.Box.Context.Resources, 60)));
                                }
                                else
                                    if (editor.maxLength.HasValue && Count > editor.maxLength)
                                        target.Visibility = ViewStates.Gone;
                                    else
                                    {
                                        target.Click += delegate { editor.AddSignature(); };
                                        target.SetImageResource(editor.Box.Context.Resources!.GetIdentifier(AddSignatureThumbnail, "drawable", editor.Box.Context.PackageName));
                                    }
                            }
                        }
                    }
                    else
                        target = (ImageView)convertView;

                    return target;
                }

                public override int Count
                {
                    get
                    {
                        // ReadOnly editors show only the paths; editable ones add two tiles for
                        // photos and one for signatures, matching the positions GetItem and
                        // GetView expect.
                        if (editor.ReadOnly)
                            return editor.Value.Count;
                        else
                            if (editor.Style == ImageEditorStyle.Photo)
                                return editor.Value.Count + 2;
                            else
                                return editor.Value.Count + 1;
                    }
                }

                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Lets the user draw a signature and returns it as a JPEG file path in the Path extra,
        /// which the signature branch of the add-image callback reads.
        /// </summary>
        [Activity]
        private class AddSignatureActivity : BaseActivity
        {
            #region Fields

            private MyContent content = null!;

            #endregion
            #region Methods

            /// <summary>
            /// Keeps the fragment so the actions can reach its SignatureView.
            /// </summary>
            protected override AndroidX.Fragment.App.Fragment CreateContent()
            {
                return content = new MyContent();
            }

            protected override List<XAction> CreateActions()
            {
                const bool DismissOnAction = true;

                return new List<XAction>
                {
                    new XAction(Texts.delete, Resource.Drawable.discard_96dark, delegate { content.signatureView.Clear(); }, DismissOnAction),
                    new XAction(Texts.save, Resource.Drawable.action_save_96dark, Save, DismissOnAction)
                };
            }

            /// <summary>
            /// Does nothing, and leaves the activity open, until the view has been sized and its
            /// bitmap exists.
            /// </summary>
            private void Save()
            {
                if (content.signatureView.CanvasBitmap is not null)
                {
                    Java.IO.File file = new Java.IO.File(Settings.TemporaryFolder, Tools.Arguments(FileNameFormat, new object[] { DateTime.Now }));

                    // FileMode.CreateNew throws if a file of that name already exists, which is
                    // the case for two saves within the same second.
                    using (FileStream stream = new FileStream(file.AbsolutePath, FileMode.CreateNew))
                    {
                        // Compress doesn't currently support size, only quality.
                        content.signatureView.CanvasBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                    }

                    // Registers the new JPEG with the media scanner without waiting for a
                    // callback.
                    MediaScannerConnection.ScanFile(Android.App.Application.Context, new string[] { file.AbsolutePath }, new string[] { "image/jpeg" }, null);
                    Intent intent = new Intent();
                    intent.PutExtra(IntentExtras.Path, file.AbsolutePath);
                    // The Ok result with the Path extra is what the add-image callback turns into
                    // a new entry.
                    SetResult(Result.Ok, intent);
                    Finish();
                }
            }

            #endregion
            #region Nested Types

            private class MyContent : AndroidX.Fragment.App.Fragment
            {
                public SignatureView signatureView = null!;

                public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
                {
                    signatureView = new SignatureView(Activity!);
                    return signatureView;
                }

                public class SignatureView : View
                {
                    #region Fields

                    private global::Android.Graphics.Canvas signatureCanvas = null!;
                    /// <summary>
                    /// Stroke in progress between touch down and up; finished strokes live only in
                    /// CanvasBitmap.
                    /// </summary>
                    private global::Android.Graphics.Path path;
                    /// <summary>
                    /// Draws the offscreen bitmap and also holds the background colour, through
                    /// BackgroundColor.
                    /// </summary>
                    private Paint bitmapPaint;
                    private Paint paint;
                    /// <summary>
                    /// Last touch point, used as the control point by TouchMove and as the end
                    /// point by TouchUp.
                    /// </summary>
                    private float lastX;
                    private float lastY;

                    #endregion
                    #region Constructors

                    public SignatureView(Context c) : base(c)
                    {
                        path = new global::Android.Graphics.Path();
                        bitmapPaint = new Paint(global::Android.Graphics.PaintFlags.Dither);
                        // A 12 px black antialiased stroke with round joins and caps.
                        paint = new Paint { AntiAlias = true, Dither = true, Color = Tools.ToAndroid(Colors.Black), StrokeJoin = Paint.Join.Round, StrokeCap = Paint.Cap.Round, StrokeWidth = 12 };
                        // Stores white in bitmapPaint.Color through the BackgroundColor property.
                        BackgroundColor = Tools.ToAndroid(Colors.White);
                        paint.SetStyle(Paint.Style.Stroke);
                    }

                    #endregion
                    #region Methods

                    /// <summary>
                    /// A new bitmap filled with the background is made on every size change, so
                    /// strokes drawn before a resize are discarded.
                    /// </summary>
                    protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
                    {
                        base.OnSizeChanged(w, h, oldw, oldh);
                        CanvasBitmap = Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888)!;
                        signatureCanvas = new global::Android.Graphics.Canvas(CanvasBitmap);
                        signatureCanvas.DrawColor(BackgroundColor);
                    }

                    /// <summary>
                    /// Paints the background, then the finished strokes, then the stroke in
                    /// progress on top.
                    /// </summary>
                    protected override void OnDraw(global::Android.Graphics.Canvas canvas)
                    {
                        canvas.DrawColor(BackgroundColor);
                        canvas.DrawBitmap(CanvasBitmap!, 0, 0, bitmapPaint);
                        canvas.DrawPath(path, paint);
                    }

                    /// <summary>
                    /// Returning true for every event keeps Move and Up events arriving after Down;
                    /// other actions are ignored but still consumed.
                    /// </summary>
                    public override bool OnTouchEvent(MotionEvent? e)
                    {
                        float x = e!.GetX();
                        float y = e.GetY();

                        switch (e.Action)
                        {
                            case global::Android.Views.MotionEventActions.Down:
                                TouchStart(x, y);
                                Invalidate();
                                break;
                            case global::Android.Views.MotionEventActions.Move:
                                TouchMove(x, y);
                                Invalidate();
                                break;
                            case global::Android.Views.MotionEventActions.Up:
                                TouchUp();
                                Invalidate();
                                break;
                        }

                        return true;
                    }

                    private void TouchStart(float x, float y)
                    {
                        path.Reset();
                        path.MoveTo(x, y);
                        lastX = x;
                        lastY = y;
                    }

                    /// <summary>
                    /// Smooths the line by curving toward the midpoint of the last and new points,
                    /// with the last point as control: from (10, 10), a touch at (20, 30) ends the
                    /// curve at (15, 20).
                    /// </summary>
                    private void TouchMove(float x, float y)
                    {
                        path.QuadTo(lastX, lastY, (x + lastX) / 2, (y + lastY) / 2);
                        lastX = x;
                        lastY = y;
                    }

                    /// <summary>
                    /// Closes the stroke at the last touch point before it is drawn onto the
                    /// bitmap.
                    /// </summary>
                    private void TouchUp()
                    {
                        path.LineTo(lastX, lastY);
                        // Commit the path to our offscreen.
                        signatureCanvas.DrawPath(path, paint);
                        // Wipe the path.
                        path.Reset();
                    }

                    /// <summary>
                    /// Only the offscreen bitmap is wiped; an unfinished path is kept.
                    /// </summary>
                    public void Clear()
                    {
                        signatureCanvas.DrawColor(BackgroundColor);
                        Invalidate();
                    }
                    #endregion
                    #region Properties

                    /// <summary>
                    /// Null until the first OnSizeChanged.
                    /// </summary>
                    public global::Android.Graphics.Bitmap? CanvasBitmap
                    {
                        get;
                        private set;
                    }

                    public global::Android.Graphics.Color BackgroundColor
                    {
                        get { return bitmapPaint.Color; }
                        set { bitmapPaint.Color = value; }
                    }
                    #endregion
                }
            }
            #endregion   
        }

        /// <summary>
        /// Shows one image by path, with an optional delete action that hands that path back.
        /// </summary>
        [Activity]
        private class ShowImageActivity : BaseActivity
        {
            #region Methods

            /// <summary>
            /// The title is reapplied on every resume, and only when the Title extra is non-empty.
            /// </summary>
            protected override void OnResume()
            {
                try
                {
                    base.OnResume();
                    string? title = Intent!.GetStringExtra(IntentExtras.Title);

                    if (Tools.HasValue(title))
                        CustomTitle(title);
                }
                catch (Exception ex)
                {
                    Messaging.ShowError(ex);
                }
            }

            protected override AndroidX.Fragment.App.Fragment CreateContent()
            {
                return new MyContent(Intent!.GetStringExtra(IntentExtras.Path)!);
            }

            protected override List<XAction> CreateActions()
            {
                // The delete action is offered only when ShowDeleteButton is true; a missing extra
                // counts as false.
                return Intent!.GetBooleanExtra(IntentExtras.ShowDeleteButton, false) ? new List<XAction>
                {
                    new XAction(Texts.delete, Resource.Drawable.discard_96dark, this.Delete, true)
                } : new List<XAction>();
            }

            /// <summary>
            /// Deletes photo.
            /// </summary>
            private void Delete()
            {
                // Sends back the path it was given, under the Result key, for the editor to
                // remove.
                Intent intent = new Intent();
                intent.PutExtra(IntentExtras.Result, Intent!.GetStringExtra(IntentExtras.Path));
                SetResult(Result.Ok, intent);
                Finish();
            }

            #endregion
            #region Nested Types

            private class MyContent : AndroidX.Fragment.App.Fragment
            {
                private string path;

                public MyContent(string path)
                {
                    this.path = path;
                }

                public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
                {
                    ImageView view = new ImageView(Activity!);
                    view.LayoutParameters = new LinearLayout.LayoutParams(-1, -1);
                    view.SetScaleType(ImageView.ScaleType.FitCenter);
                    // The image is decoded at the display width in pixels and shown fitted and
                    // centred in a full-size view.
                    view.SetImageBitmap(Tools.Resize2Bitmap(path, Resources.DisplayMetrics!.WidthPixels));
                    return view;
                }

            }
            #endregion
        }
        
        /// <summary>
        /// Extra keys shared by the editor and its two activities; each key is written on one side
        /// and read on the other.
        /// </summary>
        private static class IntentExtras
        {
            #region Fields

            public const string Title = "Title";
            public const string ShowDeleteButton = "ShowDeleteButton";
            /// <summary>
            /// For AddImage to: string path for ShowImage.
            /// </summary>
            public const string Path = "Path";
            /// <summary>
            /// For ShowImage to AddImage: string path of discarded image.
            /// </summary>
            public const string Result = "Result";

            #endregion
        }

        #endregion
    }
}
