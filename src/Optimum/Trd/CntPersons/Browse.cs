/*
 * Lists active contact persons, ordered by full name, and draws each row tinted by the person's
 * own color or, failing that, the company's color. Rows that have a phone or mobile number show a
 * call button whose tag holds the row position. A click reads that row again, saves the person to
 * the phone's contacts when Settings.SaveContacts is on, and dials the mobile number, or the phone
 * number when there is no mobile. SqlSelect supplies the columns that both the list and the click
 * handler read by name.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using Optimum.Library;
using Optimum.Mbl;
using System;
using System.Data;
using System.Drawing;


namespace Optimum.Trd.CntPersons
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	class Browse : SqlBrowseActivity, IDetail
	{
		void call_Click(object sender, EventArgs e)
		{
			try
			{
				// The position is read from the button tag, not captured, because GetListItemView
				// rewrites the tag on every bind while a recycled view keeps the handler it was
				// given when first inflated.
				int position = Tools.ToInt(((ImageButton)sender).GetTag(Resource.Id.btnCall)).Value;
				DataRowView row = this[position];

				// Add to phone contacts

				if (Settings.SaveContacts)
					PhoneService.SaveToPhoneContacts(Tools.ToStr(row["Name"]),
													 null, null,
													 Tools.ToStr(row["Phone"]), Tools.ToStr(row["Mobile"]), Tools.ToStr(row["EMail"]),
													 Tools.Arguments("CntPersonId={0}", Tools.ToStr(row["Id"])));

				// Perform call.

				PhoneService.Call(this, Tools.HasValue(Tools.ToStr(row["Mobile"])) ? Tools.ToStr(row["Mobile"]) : Tools.ToStr(row["Phone"]));
			}
			catch (Exception ex)
			{
				// Errors from the row lookup, the contact save or the dial are shown to the user
				// instead of escaping the click handler.
				Messaging.ShowError(ex);
			}
		}

		protected override View GetListItemView(int position, View view, ViewGroup parent)
		{
			var isNewView = view == null;
			// A recycled view is reused as is; only a null view is inflated.
			if (isNewView) view = LayoutInflater.Inflate(Resource.Layout.CntPersonListItem, null);

			DataRowView row = this[position];
			LinearLayout ll = view.FindViewById<LinearLayout>(Resource.Id.line);
			// White is the fallback when neither color is set. The person's Color wins over
			// CmpColor: if Color is null and CmpColor holds a value, the company color is used.
			Color color = System.Drawing.Color.White;
			if (Tools.ToInt(row["Color"]).HasValue)
				color = Tools.ToColor(Tools.ToInt(row["Color"])).Value;
			else if (Tools.ToInt(row["CmpColor"]).HasValue)
				color = Tools.ToColor(Tools.ToInt(row["CmpColor"])).Value;

			// Android's StateListDrawable picks the first state set that matches. The empty set
			// matches every state, so it must be added after the pressed state, or the pressed
			// highlight would never show.
			StateListDrawable drawable = new StateListDrawable();
			drawable.AddState(new int[] { global::Android.Resource.Attribute.StatePressed },
								 ResourcesCompat.GetDrawable(Resources, Resource.Color.BlueLighted, null));
			drawable.AddState(new int[] { },
								 new ColorDrawable(Tools.ToAndroid(color)));
			ll.Background = drawable;

			TextView tv = view.FindViewById<TextView>(Resource.Id.fllName);
			tv.Text = Tools.ToStr(row["FllName"]);

			tv = view.FindViewById<TextView>(Resource.Id.cmpName);
			tv.Text = Tools.ToStr(row["CmpName"]);
			// Empty company and function lines are set to Gone so they take no space in the item.
			tv.Visibility = Tools.HasValue(Tools.ToStr(row["CmpName"])) ? ViewStates.Visible : ViewStates.Gone;

			tv = view.FindViewById<TextView>(Resource.Id.roleName);
			tv.Text = Tools.ToStr(row["FncName"]);
			tv.Visibility = Tools.HasValue(Tools.ToStr(row["FncName"])) ? ViewStates.Visible : ViewStates.Gone;

			ImageButton ibCall = view.FindViewById<ImageButton>(Resource.Id.btnCall);
			// The button is hidden when both numbers are empty, so call_Click is reached only from
			// rows that have at least one number.
			ibCall.Visibility = Tools.HasValue(Tools.ToStr(row["Phone"])) || Tools.HasValue(Tools.ToStr(row["Mobile"])) ? ViewStates.Visible : ViewStates.Gone;
			ibCall.SetTag(Resource.Id.btnCall, position);
			// The handler is attached only when the view is first inflated; attaching it again on
			// reuse would run several calls per click.
			if (isNewView) ibCall.Click += new EventHandler(call_Click);

			return view;
		}

		protected override string SqlSelect()
		{
			string phoneWhere = "";
			// When SqlIdEditorWhere is set, it is appended as an extra "and" condition after
			// Active = 1; otherwise {0} stays empty.
			if (Tools.HasValue(SqlIdEditorWhere)) phoneWhere += " and " + SqlIdEditorWhere;

			// FllName is selected twice: as Name for the contact save and as FllName for the list
			// text. The left joins keep people who have no company or function.
			return Tools.Arguments(@"
					select CntPersons.Id, CntPersons.FllName Name, CntPersons.Color, CntPersons.FllName, isnull(CntPersons.CompanyId, 0) CompanyId, Companies.Name CmpName, Companies.Color CmpColor,
						CntPrsFunctions.Name FncName, CntPersons.Phone, CntPersons.Mobile, CntPersons.EMail
					from CntPersons
						left join Companies on Companies.Id = CntPersons.CompanyId
						left join CntPrsFunctions on CntPrsFunctions.Id = CntPersons.CntPrsFunctionId
					where CntPersons.Active = 1
						{0}
					order by CntPersons.FllName
				", phoneWhere);
		}
	}
}
