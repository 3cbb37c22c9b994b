/*
 * Shows active companies in a list, one row per company, with a colour strip, the name, a combined
 * address line and a call button. SqlSelect supplies the query, and GetListItemView reads its
 * columns by name, so the two must keep the same column names. Each call button stores its row
 * position in a tag. call_Click reads that tag back to find the row, may save the company to the
 * phone contacts, and then dials a number.
 */
using System;
using System.Drawing;
using AndroidX.Core.Content.Resources;
using Optimum.Library;
using Optimum.Mbl;
using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace Optimum.Trd.Companies
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
	internal class Browse : SqlBrowseActivity, IDetail
	{
		#region Events

		private void call_Click(object sender, EventArgs e)
		{
			try
			{
				// The position is read from the tag, not captured in a closure, because a recycled
				// view is rebound to new positions while its handler stays attached.
				int position = (sender as ImageButton).GetTag(Resource.Id.ListItem_CallImageButton).ToInt().Value;
				var r = this[position];

				if (Settings.SaveContacts)
				{
					PhoneService.SaveToPhoneContacts(r["Name"].ToStr(), null, null, r["Phone"].ToStr(), r["Mobile"].ToStr(), r["EMail"].ToStr(), "CompanyId={0}".Arguments(r["Id"].ToStr()));
				}

				// Mobile wins over Phone: with Mobile empty and Phone "123", "123" is dialled.
				PhoneService.Call(this, r["Mobile"].ToStr().HasValue() ? r["Mobile"].ToStr() : r["Phone"].ToStr());
			}
			catch (Exception ex)
			{
				ex.ShowError();
			}
		}
		#endregion

		protected override View GetListItemView(int position, View view, ViewGroup parent)
		{
			// Captured before inflating so the handler is added only once per view; re-adding it
			// on recycled views would make one tap place several calls.
			bool isNewView = view is null;

			// View
			if (view == null)
				view = LayoutInflater.Inflate(Resource.Layout.company_list_item, null);

			var item = this[position];

			// SelectIndicator
			var selectIndicator = view.FindViewById<LinearLayout>(Resource.Id.ListItem_SelectIndicator);
			// Rows whose Color is null keep a white strip.
			var c = Color.White;
			if (item["Color"].ToInt().HasValue)
				c = item["Color"].ToInt().ToColor().Value;
			var stateDrawable = new StateListDrawable();
			// The pressed state must be added before the empty state set, because the empty set
			// matches every state and the first matching entry is used.
			stateDrawable.AddState(new int[] { Android.Resource.Attribute.StatePressed }, ResourcesCompat.GetDrawable(Resources, Resource.Color.listItemSelected, null));
			stateDrawable.AddState(new int[] { }, new ColorDrawable(c.ToAndroid()));
			selectIndicator.Background = stateDrawable;

			// Name
			var name = view.FindViewById<TextView>(Resource.Id.CompanyListItem_Name);
			name.Text = item["Name"].ToStr();

			// FllAddress
			var fllAddress = view.FindViewById<TextView>(Resource.Id.CompanyListItem_FllAddress);
			fllAddress.Text = item["FllAddress"].ToStr();
			// A null or empty address hides the line.
			fllAddress.Visibility = item["FllAddress"].ToStr().HasValue() ? ViewStates.Visible : ViewStates.Gone;

			// Call
			var call = view.FindViewById<ImageButton>(Resource.Id.ListItem_CallImageButton);
			// The button is shown when either number is present.
			call.Visibility = item["Phone"].ToStr().HasValue() || item["Mobile"].ToStr().HasValue() ? ViewStates.Visible : ViewStates.Gone;
			call.SetTag(Resource.Id.ListItem_CallImageButton, position);
			if (isNewView)
				call.Click += call_Click;


			return view;
		}

		protected override string SqlSelect()
		{
			var where = "";

			// The optional filter is appended after Active = 1 with "and".
			if (SqlIdEditorWhere.HasValue())
				where += " and " + SqlIdEditorWhere;

			// FllAddress example: Address "Main St 5" and city "Rome" give "Main St 5, Rome". City
			// only gives "Rome". Neither gives null.
			return @"
					select Companies.Id, Companies.Code, Companies.Name, Companies.Color,
						case
							when Companies.Address is not null or Companies.CityId is not null then
								isnull(Companies.Address, '') + case when Companies.Address is not null and T2.Name is not null then ', ' else '' end + isnull(T2.Name, '')
							else null
						end FllAddress,
						Companies.Phone, Companies.Mobile, Companies.EMail
					from Companies
						left join Cities T2 on T2.Id = Companies.CityId
					where Companies.Active = 1
						{0}
					order by Companies.Name
				".Arguments(where);
		}
	}
}
