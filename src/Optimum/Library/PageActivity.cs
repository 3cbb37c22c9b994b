/*
 * Base activity that hosts one or more Page fragments and the editors registered for them.
 * CreateContent gets the pages from the subclass. It returns the only page directly, or for
 * several pages a fragment holding a ViewPager with a tab strip. SetData runs once, on the first
 * successful OnResume. Save validates the registered editors, then runs ProcessSave through
 * Tools.RunLongAction. Success and failure go to overridable hooks, and any exception those hooks
 * throw is shown as an error.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Optimum.Library {
	internal abstract class PageActivity : BaseActivity, IEditorActivity {
		private bool dataIsSet;
		private List<EditorFragment> editors;

		protected abstract List<Page> CreatePages();

		protected abstract void SetData();

		public PageActivity(bool compact) {
			Compact = compact;
			editors = new List<EditorFragment>();
		}

		private void pager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e) {
			try {
				Pages[e.Position].OnPageSelected();
			} catch (Exception x) {
				Messaging.ShowError(x);
			}
		}

		protected override void OnResume() {
			try {
				base.OnResume();
				// If SetData throws, the flag stays false and the call is retried on the next
				// resume.
				if (!dataIsSet) {
					SetData();
					dataIsSet = true;
				}
			} catch (Exception x) {
				Messaging.ShowError(x);
			}
		}

		protected sealed override Fragment CreateContent() {
			Pages = CreatePages();

			// Runs before the page count is checked, so removing pages here can decide between a
			// single page and the pager.
			CleanPages();

			// Pages must hold at least one page; with none, Pages[0] throws.
			if (Pages.Count > 1)
				return new MyContent();
			else
				return Pages[0];
		}

		protected virtual void CleanPages() {
		}

		protected virtual void SetDefaults() {
			foreach (EditorFragment editor in Editors) {
				IDefault iDef = editor as IDefault;
				if (iDef != null)
					iDef.SetDefault();
			}
		}

		public virtual void AddEditor(EditorFragment editor) {
			if (editor == null)
				throw new ArgumentNullException("editor");
			editors.Add(editor);
		}

		public virtual void Save() {
			ValidateSave();
			ProcessLongSave();
		}

		/// <summary>
		/// Clearing focus first lets editors commit text in their focus-loss handlers (OptionEditor
		/// parses there) before the checks. The first enabled, required, writable editor with no
		/// value throws an error that names its label.
		/// </summary>
		protected virtual void ValidateSave() {
			if (CurrentFocus != null)
				CurrentFocus.ClearFocus();

			foreach (EditorFragment editor in Editors) {
				if (!editor.ReadOnly && !editor.Optional && editor.Enabled && !editor.HasValue)
					throw new System.Exception(Resx.Optimum.Library.PageActivity.xField_0_has_no_value.Arguments(editor.Label));

				editor.ValidateValue();
			}
		}

		protected virtual void ProcessSave() {
		}

		protected void ProcessLongSave() {
			Tools.RunLongAction(this, ProcessSave, SaveSuccessCallBack, SaveExceptionCallBack);
		}

		protected virtual void ProcessLongSaveSuccess() {
		}

		/// <summary>
		/// The default rethrows; SaveExceptionCallBack catches it and shows it.
		/// </summary>
		protected virtual void ProcessLongSaveException(System.Exception x) {
			throw x;
		}

		private void SaveSuccessCallBack() {
			try {
				ProcessLongSaveSuccess();
			} catch (Exception x) {
				Messaging.ShowError(x);
			}
		}

		private void SaveExceptionCallBack(System.Exception x) {
			try {
				ProcessLongSaveException(x);
			} catch (Exception x2) {
				Messaging.ShowError(x2);
			}
		}

		public List<Page> Pages { get; private set; }

		public ReadOnlyCollection<EditorFragment> Editors {
			get { return editors.AsReadOnly(); }
		}

		public bool Compact { get; }

		private class MyContent : Fragment {
			public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
				View rootView = null;
				try {
					rootView = inflater.Inflate(Resource.Layout.PageActivityView, null);

					var pa = (PageActivity)Activity;

					var pager = rootView.FindViewById<ViewPager>(Resource.Id.pager);
					pager.Adapter = new PagerAdapter(pa.SupportFragmentManager, pa);
					pager.PageSelected += pa.pager_PageSelected;
					// Keeps every other page alive beside the current one; three pages give a
					// limit of 2.
					pager.OffscreenPageLimit = pa.Pages.Count - 1;
					var tabs = rootView.FindViewById<PagerTabStrip>(Resource.Id.tabIndicator);
					tabs.SetTabIndicatorColorResource(Resource.Color.colorAccent);
				} catch (Exception x) {
					Messaging.ShowError(x);
				}

				return rootView;
			}
		}

		private class PagerAdapter : FragmentPagerAdapter {
			private PageActivity activity;

			public PagerAdapter(FragmentManager fm, PageActivity activity)
				: base(fm) {
				this.activity = activity;
			}

			public override Fragment GetItem(int position) {
				return activity.Pages[position];
			}

			public override Java.Lang.ICharSequence GetPageTitleFormatted(int position) {
				base.GetPageTitleFormatted(position);
				// Tab titles are shown in upper case.
				return new Java.Lang.String(activity.Pages[position].Title.ToUpper());
			}

			public override int Count {
				get {
					return activity.Pages.Count;
				}
			}
		}

		/// <summary>
		/// The pager never consumes key events itself. The Register attribute gives it the Java
		/// name used when it is inflated.
		/// </summary>
		[Register("Optimum.Library.PageActivity.ViewPager")]
		private class ViewPager : AndroidX.ViewPager.Widget.ViewPager {
			public ViewPager(Context c, IAttributeSet a) : base(c, a) {
			}

			public override bool ExecuteKeyEvent(KeyEvent e) {
				return false;
			}
		}
	}
}
