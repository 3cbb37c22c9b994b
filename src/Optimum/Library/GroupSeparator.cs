/*
 * Draws a section header in a page as a fragment whose look depends on its style: a hidden bar,
 * centred text, a row of given column labels, or text with a radio button or check box that
 * toggles when the row is tapped. The checked state lives in _checked until the view exists and in
 * the button afterwards. Button changes copy back into _checked and raise CheckedChanged.
 * TopMargin and Checked can be set before or after the view is created.
 */
using System;

using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;

using AndroidX.Fragment.App;

namespace Optimum.Library {

	class GroupSeparator: Fragment {
		View view;
		LinearLayout labels;
		CompoundButton button;
		bool _checked;
		bool _topMargin;

		public event EventHandler CheckedChanged;

		public GroupSeparator(): this(GroupSeparatorStyle.NoText, null, null) {
		}

		public GroupSeparator(string text): this(GroupSeparatorStyle.TextOnly, text, null) {
		}

		public GroupSeparator(LinearLayout labels): this(GroupSeparatorStyle.ColumnLabels, null, labels) {
		}

		/// <summary>
		/// Every style except NoText and ColumnLabels needs text, and ColumnLabels needs a labels
		/// layout. NoText and TextOnly start checked; other styles start unchecked.
		/// </summary>
		public GroupSeparator(GroupSeparatorStyle style, string text, LinearLayout labels = null) {
			if(style != GroupSeparatorStyle.NoText && style != GroupSeparatorStyle.ColumnLabels && !text.HasValue())
				throw new ArgumentException("style != GroupSeparatorStyle.NoText && style != GroupSeparatorStyle.MultipleTextOnly && !text.HasValue()");
			if (style == GroupSeparatorStyle.ColumnLabels && labels == null)
				throw new ArgumentException("style == GroupSeparatorStyle.MultipleTextOnly && labels == null");
			Style = style;
			Text = text;
			this.labels = labels;
			if(style == GroupSeparatorStyle.NoText || style == GroupSeparatorStyle.TextOnly)
				_checked = true;
		}

		public GroupSeparatorStyle Style { get; private set; }
		public string Text { get; private set; }
		/// <summary>
		/// Before OnCreateView the value is only stored; afterwards it goes to the button, whose
		/// change handler stores it and raises CheckedChanged. For styles without a button it is
		/// always stored directly.
		/// </summary>
		public bool Checked { get { return _checked; } set { if(button != null) button.Checked = value; else _checked = value; } }
		/// <summary>
		/// Setting it also applies the margin to an existing view; before creation, OnCreateView
		/// applies it.
		/// </summary>
		public bool TopMargin { get { return _topMargin; } set { _topMargin = value; SetTopMargin(); } }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
			try {
				view = inflater.Inflate(Resource.Layout.GroupSeparator, null);
				LinearLayout layout = view.FindViewById<LinearLayout>(Resource.Id.layoutGroupSeparator);
				TextView textView = view.FindViewById<TextView>(Resource.Id.layoutGroupSeparatorText);
				if(Style == GroupSeparatorStyle.ColumnLabels) {
					textView.Visibility = ViewStates.Gone;
					layout.AddView(labels);
				}
				View lowLine = view.FindViewById<View>(Resource.Id.layoutGroupSeparatorLowLine);
				View highLine = view.FindViewById<View>(Resource.Id.layoutGroupSeparatorHighLine);
				// Separator colours, including each column label's text colour, are applied only
				// inside a non-compact PageActivity.
				if(Activity is PageActivity && !((PageActivity)Activity).Compact) {
					layout.SetBackgroundColor(Colors.GroupSeparatorBackground.ToAndroid());
					textView.SetTextColor(Colors.GroupSeparatorText.ToAndroid());
					if(Style == GroupSeparatorStyle.ColumnLabels) {
						for (int i = 0; i < labels.ChildCount; i++)
							((TextView)labels.GetChildAt(i)).SetTextColor(Colors.GroupSeparatorText.ToAndroid());
					}
					lowLine.SetBackgroundColor(Colors.GroupSeparatorBackground.ToAndroid());
					highLine.SetBackgroundColor(Colors.GroupSeparatorLine.ToAndroid());
				}

				// Only the styles with a button make the whole row clickable. The low line is
				// hidden for every style that shows text, and NoText hides the whole layout.
				if(Style != GroupSeparatorStyle.NoText) {
					textView.Text = Text;
					if(Style == GroupSeparatorStyle.TextOnly || Style == GroupSeparatorStyle.ColumnLabels) {
						textView.Gravity = GravityFlags.Center;
					}
					else {
						view.Clickable = true;
						view.Click += view_Click;
						if (Style == GroupSeparatorStyle.RadioButton)
							button = new RadioButton(Activity);
						else
							button = new CheckBox(Activity);
						button.Checked = _checked;
						// Negative 5 dp margins on all sides pull the button into its surrounding
						// space, and index 0 puts it before the text.
						int dp5 = Resources.Dp2Px(5);
						var parms = new RadioGroup.LayoutParams(Activity, null);
						parms.SetMargins(-dp5, -dp5, -dp5, -dp5);
						button.LayoutParameters = parms;
						button.CheckedChange += button_CheckedChange;
						layout.AddView(button, 0);
						textView.SetPadding(Resources.Dp2Px(8), 0, 0, 0);
					}
					lowLine.Visibility = ViewStates.Gone;
				}
				else
					layout.Visibility = ViewStates.Gone;
				SetTopMargin();
			}
			catch(Exception ex) {
				Messaging.ShowError(ex);
			}
			return view;
		}

		/// <summary>
		/// A radio row can only be checked by tapping, never unchecked, while a check box row
		/// flips. Either way the change flows through button_CheckedChange.
		/// </summary>
		void view_Click(object sender, EventArgs e) {
			try {
				if(button is RadioButton) {
					if(!button.Checked)
						button.Checked = true;
				}
				else
					button.Checked = !button.Checked;
			}
			catch(Exception ex) {
				Messaging.ShowError(ex);
			}
		}

		void button_CheckedChange(object sender, EventArgs e) {
			try {
				_checked = button.Checked;
				if(CheckedChanged != null)
					CheckedChanged(sender, e);
			}
			catch(Exception ex) {
				Messaging.ShowError(ex);
			}
		}

		/// <summary>
		/// Replaces the view's layout parameters with full width, wrapped height and an 8 dp top
		/// margin when TopMargin is set, 0 otherwise; does nothing before the view exists.
		/// </summary>
		void SetTopMargin() {
			if(view != null) {
				int topMargin;
				if(TopMargin)
					topMargin = Resources.Dp2Px(8);
				else
					topMargin = 0;
				view.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent) { TopMargin = topMargin };
			}
		}
	}
}
