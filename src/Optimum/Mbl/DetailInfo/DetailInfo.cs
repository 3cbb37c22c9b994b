/*
 * Shows a details screen for one record fetched from the server, with toolbar actions that open a
 * related detail screen or start a phone call. Info.Get runs a single stored-procedure query and
 * returns null when the row has no Text1; the fragment then shows a "no details" message, and the
 * action list adds nothing. The static info field links content creation, the fragment, the action
 * list and the handlers, so it must be loaded before any of them reads it.
 */
using System;
using System.Collections.Generic;

namespace Optimum.Mbl.DetailInfo
{
	[Android.App.Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation)]
	[Library.Permission("Mbl.DetailInfo")]
	internal class DetailInfo : Library.BaseActivity
	{
		/// <summary>
		/// Shared by the activity, its nested fragment and the action handlers. Null means no
		/// details were found or the load failed.
		/// </summary>
		private static Info info;

		protected override AndroidX.Fragment.App.Fragment CreateContent()
		{
			// Loaded here, before the fragment is built, because the fragment's OnCreateView and
			// the action handlers read this static field instead of getting a value passed in.
			info = Info.Get();
			return new DetailInfoFragment();
		}

		protected override List<Library.XAction> CreateActions()
		{
			var actions = new List<Library.XAction>();

			if (info != null)
			{
				// The detail action is offered when at least one of the three ids is set, which
				// also means Detail always finds an activity type to start.
				if (info.CompanyId != null || info.CntPersonId != null || info.EmployeeId != null)
					actions.Add(new Library.XAction(R.detail, Resource.Drawable.OptFind, () => Detail(), true));

				// Calling is offered only when a non-empty phone number came back.
				if (Library.Tools.HasValue(info.Phone))
					actions.Add(new Library.XAction(R.calling, Resource.Drawable.OptCalling, () => FastCalling(), true));
			}

			return actions;
		}

		private class DetailInfoFragment : AndroidX.Fragment.App.Fragment
		{
			public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
			{
				Android.Widget.LinearLayout layout = null;

				try
				{
					// The outer vertical layout stacks a weighted centre block for the texts, then
					// a 1-pixel divider, then a note bar at the bottom.
					layout = new Android.Widget.LinearLayout(Activity);
					layout.LayoutParameters = new Android.Widget.LinearLayout.LayoutParams(Android.Widget.LinearLayout.LayoutParams.MatchParent, Android.Widget.LinearLayout.LayoutParams.MatchParent);
					layout.Orientation = Android.Widget.Orientation.Vertical;
					var baseL = new Android.Widget.LinearLayout(Activity);
					// A height of 0 with weight 1 lets this block take all the height left after
					// the divider and the note.
					baseL.LayoutParameters = new Android.Widget.LinearLayout.LayoutParams(Android.Widget.LinearLayout.LayoutParams.MatchParent, 0) { Weight = 1 };
					baseL.SetGravity(Android.Views.GravityFlags.Center);
					baseL.SetPadding(Library.Tools.Dp2Px(Resources, 16), 0, Library.Tools.Dp2Px(Resources, 16), 0);
					baseL.Orientation = Android.Widget.Orientation.Vertical;
					baseL.SetBackgroundColor(Library.Tools.ToAndroid(Library.Colors.PageBackgroundCompact));
					layout.AddView(baseL);

					var textView1 = new Android.Widget.TextView(Activity);
					textView1.Gravity = Android.Views.GravityFlags.Center;
					textView1.TextSize = 26;
					textView1.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
					baseL.AddView(textView1);

					var textView2 = new Android.Widget.TextView(Activity);
					textView2.Gravity = Android.Views.GravityFlags.Center;
					AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(textView2, Android.Resource.Style.TextAppearanceLarge);
					baseL.AddView(textView2);

					var textView3 = new Android.Widget.TextView(Activity);
					textView3.Gravity = Android.Views.GravityFlags.Center;
					AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(textView3, Android.Resource.Style.TextAppearanceLarge);
					baseL.AddView(textView3);

					var textView4 = new Android.Widget.TextView(Activity);
					textView4.LayoutParameters = new Android.Widget.LinearLayout.LayoutParams(Android.Widget.LinearLayout.LayoutParams.MatchParent, Android.Widget.LinearLayout.LayoutParams.WrapContent) { TopMargin = Library.Tools.Dp2Px(Resources, 16) };
					textView4.Gravity = Android.Views.GravityFlags.Center;
					AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(textView4, Android.Resource.Style.TextAppearanceLarge);
					baseL.AddView(textView4);

					var line = new Android.Views.View(Activity);
					line.LayoutParameters = new Android.Widget.LinearLayout.LayoutParams(Android.Widget.LinearLayout.LayoutParams.MatchParent, 1);
					line.SetBackgroundResource(Resource.Color.BpLine);
					layout.AddView(line);

					var noteT = new Android.Widget.TextView(Activity);
					noteT.SetPadding(Library.Tools.Dp2Px(Resources, 16), Library.Tools.Dp2Px(Resources, 16), Library.Tools.Dp2Px(Resources, 16), Library.Tools.Dp2Px(Resources, 16));
					noteT.Gravity = Android.Views.GravityFlags.Center;
					noteT.SetBackgroundResource(Resource.Color.InputBackgroundCompact);
					AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(noteT, Resource.Style.LockerLabel);
					noteT.Text = R.mDetails_are_from_Optimum_Windows;
					layout.AddView(noteT);

					// With no info, only textView2 stays visible, restyled as a plain "no details"
					// label, and the divider and note are hidden too.
					if (info == null)
					{
						textView1.Visibility = Android.Views.ViewStates.Gone;
						textView2.Text = R.mNo_details;
						textView2.SetTextColor(AndroidX.Core.Content.Resources.ResourcesCompat.GetColorStateList(Resources, Resource.Color.LabelColor, null));
						textView2.SetTypeface(null, Android.Graphics.TypefaceStyle.Normal);
						textView3.Visibility = Android.Views.ViewStates.Gone;
						textView4.Visibility = Android.Views.ViewStates.Gone;
						line.Visibility = Android.Views.ViewStates.Gone;
						noteT.Visibility = Android.Views.ViewStates.Gone;
					}
					else
					{ 
						if (Library.Tools.HasValue(info.Text1))
							textView1.Text = info.Text1;
						else
							textView1.Visibility = Android.Views.ViewStates.Gone;

						if (Library.Tools.HasValue(info.Text2))
							textView2.Text = info.Text2;
						else
							textView2.Visibility = Android.Views.ViewStates.Gone;

						if (Library.Tools.HasValue(info.Text3))
							textView3.Text = info.Text3;
						else
							textView3.Visibility = Android.Views.ViewStates.Gone;

						// Without a phone, the number line is hidden and the note switches to a
						// red background and its variant message. This matches the calling action
						// not being offered.
						if (Library.Tools.HasValue(info.Phone))
							textView4.Text = info.Phone;
						else
						{
							textView4.Visibility = Android.Views.ViewStates.Gone;
							noteT.SetBackgroundColor(Library.Tools.ToAndroid(Library.Colors.RedBackground));
							noteT.Text = R.mDetails_are_from_Optimum_Windows_without_phone;
						}
					}
				}
				catch (Exception e)
				{
					// Errors are shown, and whatever layout was built so far is still returned; it
					// is null if the first constructor failed.
					Library.Messaging.ShowError(e);
				}

				return layout;
			}
		}

		private void Detail()
		{
			try
			{
				Type activityType = null;
				int id = 0;

				// Precedence is contact person, then company, then employee. For example, with
				// CompanyId 5 and CntPersonId 12 both set, the contact person screen opens with Id
				// 12.
				if (info.CntPersonId != null)
				{
					activityType = typeof(Optimum.Trd.CntPersons.Detail);
					id = info.CntPersonId.Value;
				}
				else if (info.CompanyId != null)
				{
					activityType = typeof(Optimum.Trd.Companies.Detail);
					id = info.CompanyId.Value;
				}
				else if (info.EmployeeId != null)
				{
					activityType = typeof(Optimum.Org.Employees.Detail);
					id = info.EmployeeId.Value;
				}

				var intent = new Android.Content.Intent(this, activityType);
				// The target detail activity receives the record id under the extra key "Id".
				intent.PutExtra("Id", id);
				this.StartActivity(intent);
			}
			catch (Exception e)
			{
				Library.Messaging.ShowError(e);
			}
		}

		private void FastCalling()
		{
			try 
			{
				// info is set here, because this action is only added when info.Phone has a value.
				PhoneService.Call(this, info.Phone);
			}
			catch (Exception e)
			{
				Library.Messaging.ShowError(e);
			}
		}

		/// <summary>
		/// A read-only snapshot of one server row; the setters are private, so only Get fills it.
		/// </summary>
		private class Info
		{
			public string Phone { get; private set; }
			public string Text1 { get; private set; }
			public string Text2 { get; private set; }
			public string Text3 { get; private set; }
			public int? CompanyId { get; private set; }
			public int? CntPersonId { get; private set; }
			public int? EmployeeId { get; private set; }

			public static Info Get()
			{
				try
				{
					// Reads a single row for the given stored-procedure text from the server named
					// in settings.
					var row = Library.Tools.GetDataRow("spGetDetailCallInfo 1, null, null, null, null, null, null, null", Settings.Server);
					// A row with an empty Text1 counts as no details and yields null, the same
					// result as a failure.
					if (Library.Tools.HasValue(Library.Tools.ToStr(row["Text1"])))
						return new Info { Phone = Library.Tools.ToStr(row["Phone"]), Text1 = Library.Tools.ToStr(row["Text1"]), Text2 = Library.Tools.ToStr(row["Text2"]), Text3 = Library.Tools.ToStr(row["Text3"]), CompanyId = Library.Tools.ToInt(row["CompanyId"]), CntPersonId = Library.Tools.ToInt(row["CntPersonId"]), EmployeeId = Library.Tools.ToInt(row["EmployeeId"]) };
					else
						return null;
				}
				catch (Exception e)
				{
					Library.Messaging.ShowError(e);
					return null;
				}
			}
		}
	}
}
