/*
 * Shows a modal entry form as its own activity. A static Show call checks its arguments, parks
 * them in static fields and starts the activity. OnCreate then copies them into instance fields,
 * adds each entry as a fragment and wires the OK button and the optional Cancel button. Editors
 * added through AddEditor are collected in a list that OK validates before it runs the commit
 * handler and finishes. Cancel and Back run the cancel handler, and OnDestroy clears the statics
 * once the dialog is finishing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.OS;
using Android.Content.PM;
using Android.App;
using Android.Views;
using Android.Widget;

using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.Fragment.App;

namespace Optimum.Library {
	[Activity(Theme = @"@style/DialogTheme", WindowSoftInputMode = SoftInput.AdjustResize)]
	class EntryDialog: FragmentActivity, IEditorActivity {
		/// <summary>
		/// Values handed from Show to the next OnCreate, since the entry fragments and delegates
		/// are not put into the Intent.
		/// </summary>
		static string _title;
		static int? _iconId;
		static List<Entry> _entries;
		static string _okTitle;
		static Action _okHandler;
		static Action _cancelHandler;

		/// <summary>
		/// Per-instance copies taken in OnCreate; OnDestroy compares okHandler with _okHandler to
		/// tell whether the statics still belong to this dialog.
		/// </summary>
		String title;
		int? iconId;
		List<Entry> entries;
		string okTitle;
		Action okHandler;
		Action cancelHandler;
		List<EditorFragment> editors;

		/// <summary>
		/// Title, a non-empty entry list, OK label and OK handler are required; icon and cancel
		/// handler may be null, and a null cancel handler hides the Cancel button. Each call
		/// overwrites the statics, so a second Show before the first dialog's OnCreate replaces the
		/// first call's values.
		/// </summary>
		public static void Show(Android.Content.Context context, string title, int? iconId = null, List<Entry> entries = null, string okText = null, Action onOk = null, Action onCancel = null) {
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (!title.HasValue())
				throw new ArgumentNullException(nameof(title));
			if (entries == null || !entries.Any())
				throw new ArgumentNullException(nameof(entries));
			if (!okText.HasValue())
				throw new ArgumentNullException(nameof(okText));
			if (onOk == null)
				throw new ArgumentNullException(nameof(onOk));
			_title = title;
			_iconId = iconId;
			_entries = entries;
			_okTitle = okText;
			_okHandler = onOk;
			_cancelHandler = onCancel;
			context.StartActivity(new Android.Content.Intent(context, typeof(EntryDialog)));
		}

		/// <summary>
		/// Uses the shared save text as the OK label and no icon.
		/// </summary>
		public static void Show(Android.Content.Context context, string title, List<Entry> itemsEx, Action save, Action cancel = null) =>
			Show(context, title, null, itemsEx, Texts.save, save, cancel);

		/// <summary>
		/// Same as the full overload without an icon, with a caller-chosen commit label.
		/// </summary>
		public static void Show(Android.Content.Context context, string title, List<Entry> entries, string commitLabel, Action commit, Action cancel = null) =>
			Show(context, title, null, entries, commitLabel, commit, cancel);

		/// <summary>
		/// Clearing focus first lets the focused editor react to losing focus, such as IdEditor
		/// turning typed text into a value, before validation reads it. If validation or the
		/// handler throws, the error is shown and Finish is skipped, so the dialog stays open with
		/// its input.
		/// </summary>
		void okButton_Click(object sender, EventArgs e) {
			try {
				if(CurrentFocus != null)
					CurrentFocus.ClearFocus();
				ValidateEditors();
				okHandler();
				Finish();
			}
			catch(Exception ex) {
				Messaging.ShowError(ex);
			}
		}

		/// <summary>
		/// Only wired when a cancel handler exists, so cancelHandler is not null here.
		/// </summary>
		void cancelButton_Click(object sender, EventArgs e) {
			try {
				cancelHandler();
				Finish();
			}
			catch(Exception ex) {
				Messaging.ShowError(ex);
			}
		}

		protected override void OnCreate(Bundle bundle) {
			try {
				// Below Oreo the dialog is locked to portrait; from Oreo on, the orientation
				// follows the device.
				if(Settings.AndroidVersion < AndroidVersion.Oreo)
					RequestedOrientation = ScreenOrientation.Portrait;
				else
					RequestedOrientation = ScreenOrientation.Unspecified;
				// Passing null means no saved fragment state is restored; the entries are added
				// again below from the statics.
				base.OnCreate(null);
				title = _title;
				iconId = _iconId;
				entries = _entries;
				okTitle = _okTitle;
				okHandler = _okHandler;
				cancelHandler = _cancelHandler;
				// The statics are kept until the dialog finishes, so a recreation of this activity
				// reads the same values again.
				editors = new List<EditorFragment>();
				// Touches outside the window do not close the dialog, so it ends only through OK,
				// Cancel or Back.
				SetFinishOnTouchOutside(false);
				SetContentView(Resource.Layout.EntryDialog);
				FindViewById<TextView>(Resource.Id.layoutEntryDialogTitle).Text = title;
				if(iconId != null) {
					ImageView imageIcon = FindViewById<ImageView>(Resource.Id.layoutEntryDialogIcon);
					imageIcon.SetImageResource(iconId.Value);
					imageIcon.Visibility = ViewStates.Visible;
				}
				FindViewById<LinearLayout>(Resource.Id.layoutEntryDialogEntries).SetBackgroundColor(Colors.PageBackgroundDefault.ToAndroid());
				// Each entry fragment is added in list order to the entries container, in its own
				// transaction.
				foreach(Entry entry in entries)
					SupportFragmentManager.BeginTransaction().Add(Resource.Id.layoutEntryDialogEntries, entry).Commit();

				Android.Widget.Button okButton = FindViewById<Android.Widget.Button>(Resource.Id.layoutEntryDialogOkButton);
				okButton.Visibility = ViewStates.Visible;
				okButton.Text = okTitle;
				okButton.Click += okButton_Click;
				if(cancelHandler != null) {
					Android.Widget.Button cancelButton = FindViewById<Android.Widget.Button>(Resource.Id.layoutEntryDialogCancelButton);
					cancelButton.Visibility = ViewStates.Visible;
					cancelButton.Text = Texts.cancel;
					cancelButton.Click += cancelButton_Click;
				}
			}
			catch(Exception ex) {
				Messaging.ShowError(ex);
			}
		}

		protected override void OnResume() {
			try {
				base.OnResume();
				// Focuses the first entry whose editor is a writable TextBox; with none, focus
				// stays where the layout puts it.
				Entry entry = entries.Where(x => !x.Editor.ReadOnly && x.Editor is TextBox).FirstOrDefault();
				if(entry != null)
					entry.Editor.View.RequestFocus();
			}
			catch(Exception ex) {
				Messaging.ShowError(ex);
			}
		}

		protected override void OnDestroy() {
			try {
				// The statics are cleared once the dialog finishes, unless a later Show replaced them.
				if(IsFinishing && ReferenceEquals(_okHandler, okHandler)) {
					_title = null;
					_iconId = null;
					_entries = null;
					_okTitle = null;
					_okHandler = null;
					_cancelHandler = null;
				}
				base.OnDestroy();
			}
			catch(Exception ex) {
				Messaging.ShowError(ex);
			}
		}

		/// <summary>
		/// Back runs the cancel handler when one exists, then lets the base class finish the
		/// activity; if the handler throws, the base call is skipped and the dialog stays.
		/// </summary>
		public override void OnBackPressed() {
			try {
				if(cancelHandler != null)
					cancelHandler();
				base.OnBackPressed();
			}
			catch(Exception ex) {
				Messaging.ShowError(ex);
			}
		}

		/// <summary>
		/// A required editor without a value fails with a message naming its label, and the throw
		/// stops the loop at the first failure. Each editor that passes that check also runs its
		/// own ValidateValue, which may throw too.
		/// </summary>
		void ValidateEditors() {
			foreach(EditorFragment editor in Editors) {
				if(!editor.Optional && !editor.HasValue)
					throw new Exception(Resx.Optimum.Library.EntryDialog.xField_0_has_no_value.Arguments(editor.Label));
				editor.ValidateValue();
			}
		}

		/// <summary>
		/// Null editors are rejected; duplicates are not checked and would be validated twice.
		/// </summary>
		public virtual void AddEditor(EditorFragment editor) {
			if (editor == null)
				throw new ArgumentNullException(nameof(editor));
			editors.Add(editor);
		}

		/// <summary>
		/// Read-only view of the live list, so callers can't change what gets validated.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<EditorFragment> Editors { get { return editors.AsReadOnly(); } }
	}
}
