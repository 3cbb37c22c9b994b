/*
 * Base fragment for one page of a PageActivity. Subclasses fill AddedFragments in CreatePage.
 * OnCreateView then builds a scrolling vertical layout and commits each added fragment into it.
 * The layout's id is the page's 1-based position in the activity's Pages. Actions from
 * CreateActions become options-menu items with id 100 plus their list index, and
 * OnOptionsItemSelected matches on that id to run the action. A change to an action's icon or text
 * invalidates the menu so it is rebuilt.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content.Resources;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Optimum.Library {
	internal abstract class Page : Fragment {
		private List<XAction> actions;

		protected abstract void CreatePage();

		public Page(string title) {
			if (!title.HasValue())
				throw new ArgumentNullException("title");

			Title = title;

			AddedFragments = new List<Fragment>();
		}

		private void action_IconTextChanged(object sender, EventArgs e) {
			try {
				Activity.InvalidateOptionsMenu();
			} catch (Exception x) {
				Messaging.ShowError(x);
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
			ScrollView scrollView = null;
			try {
				// actions is first set here, and OnCreateOptionsMenu and OnOptionsItemSelected
				// read it afterwards.
				actions = CreateActions();

				foreach (var xa in actions) {
					xa.IconChanged += new EventHandler(action_IconTextChanged);
					xa.TextChanged += new EventHandler(action_IconTextChanged);
				}

				HasOptionsMenu = true;

				scrollView = new ScrollView(Activity);

				scrollView.FillViewport = true;
				// A host that is not a PageActivity throws. The error is shown and the empty
				// scroll view is still returned.
				if (Activity is PageActivity pa)
					if (pa.Compact)
						scrollView.SetBackgroundColor(Colors.PageBackgroundCompact.ToAndroid());
					else
						scrollView.SetBackgroundColor(Colors.PageBackgroundDefault.ToAndroid());
				else
					throw new Exception("!(Activity is PageActivity)");

				var ll = new LinearLayout(Activity);
				ll.Orientation = Orientation.Vertical;
				// Gives each page's container its own id for the transactions below to target;
				// with two pages the ids are 1 and 2.
				ll.Id = PageId;

				scrollView.AddView(ll);

				CreatePage();

				// Tracks the previous fragment of any type. When a GroupSeparator follows an
				// Entry, the entry's separator is hidden, and the group separator gets a top
				// margin unless the entry's editor is compact.
				Fragment lastEntry = null;
				foreach (Fragment f in AddedFragments) {
					if (f is GroupSeparator && lastEntry is Entry) {
						((Entry)lastEntry).SeparatorVisible = false;
						if (!((Entry)lastEntry).Editor.Compact)
							((GroupSeparator)f).TopMargin = true;
					}

					Activity.SupportFragmentManager.BeginTransaction().Add(PageId, f).Commit();
					lastEntry = f;
				}
			} catch (Exception x) {
				Messaging.ShowError(x);
			}

			return scrollView;
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) {
			try {
				List<XAction> actionbarActions = new List<XAction>();
				List<XAction> overflowActions = new List<XAction>();

				// If every action has ShowInActionBar, all of them go to the bar. Otherwise the
				// flagged ones go to the bar and the rest go to an overflow submenu.
				if (actions.Where(x => !x.ShowInActionBar).Count() > 0) {
					actionbarActions.AddRange(actions.Where(x => x.ShowInActionBar));
					overflowActions.AddRange(actions.Where(x => !x.ShowInActionBar));
				} else {
					actionbarActions.AddRange(actions);
				}

				foreach (var xa in actionbarActions) {
					xa.ItemId = 100 + actions.IndexOf(xa);
					var menuItem = menu.Add(0, xa.ItemId, actions.IndexOf(xa), xa.Text);
					menuItem.SetIcon(xa.IconId);
					menuItem.SetShowAsAction(ShowAsAction.Always | ShowAsAction.CollapseActionView);
				}

				if (overflowActions.Any()) {
					ISubMenu subMenu;

					// An overflow submenu already in the menu is reused rather than added again.
					var actionsItem = menu.FindItem(BaseActivity.OverflowItemId);
					if (actionsItem == null) {
						subMenu = menu.AddSubMenu(0, BaseActivity.OverflowItemId, BaseActivity.OverflowItemId, Resx.Optimum.Library.BaseActivity.actions);
						subMenu.SetIcon(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_action_overflow, null));
						subMenu.Item.SetShowAsAction(ShowAsAction.Always);
					} else
						subMenu = actionsItem.SubMenu;

					foreach (var xa in overflowActions) {
						xa.ItemId = 100 + actions.IndexOf(xa);
						var menuItem = subMenu.Add(0, xa.ItemId, actions.IndexOf(xa), xa.Text);
						menuItem.SetIcon(xa.IconId);
					}
				}
			} catch (Exception x) {
				Messaging.ShowError(x);
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item) {
			try {
				var xa = actions.FirstOrDefault(x => x.ItemId == item.ItemId);

				if (xa != null)
					xa.Action();

				// After running a matching action, the base result is still returned.
				return base.OnOptionsItemSelected(item);
			} catch (Exception x) {
				Messaging.ShowError(x);
				return base.OnOptionsItemSelected(item);
			}
		}

		public virtual void OnPageSelected() {
		}

		public virtual List<XAction> CreateActions() {
			return new List<XAction>();
		}

		public void AddFragment(Fragment fragment) {
			if (fragment == null)
				throw new ArgumentNullException("fragment");
			AddedFragments.Add(fragment);
		}

		public void InsertFragment(int index, Fragment fragment) {
			if (fragment == null)
				throw new ArgumentNullException("fragment");

			if (index < 0)
				throw new ArgumentNullException("index < 0");

			AddedFragments.Insert(index, fragment);
		}

		public List<Fragment> AddedFragments { get; }

		public string Title { get; private set; }

		/// <summary>
		/// Derived from the host's Pages list; a page missing from it gets 0.
		/// </summary>
		public int PageId { get { return ((PageActivity)Activity).Pages.IndexOf(this) + 1; } }
	}
}
