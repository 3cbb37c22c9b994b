/*
 * Offline list of active companies served from a local SQLite cache. SqlSelect builds the server
 * query, and RefreshCompanies copies its result into the cache through Settings.RefreshCache when
 * the user's Mbl.Companies entry has VwData set. The activity renders each cached
 * Trd_Companies_Row with a colour background, name, address and a call button. The static Instance
 * points at the resumed activity: OnResume sets it and OnPause clears it, so RefreshCompanies can
 * redraw a visible list.
 */
namespace Optimum.Trd.Companies {
	using Android.App;
	using Android.Content.PM;
	using Android.Graphics.Drawables;
	using Android.Views;
	using Android.Widget;
	using Library;
	using Mbl;
	using Optimum;
    using Optimum.Etc;
    using System;
	using System.Data;
	using System.Drawing;
	using System.Linq;

	[Activity(ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	[Permission("Mbl.Companies")]
	class SqliteBrowse : SqliteBrowseActivity<SqliteBrowse.Trd_Companies_Row>, IDetail {
		/// <summary>
		/// Non-null only between a successful OnResume and the next OnPause; RefreshCompanies uses
		/// it to redraw the list on screen.
		/// </summary>
		static SqliteBrowse Instance;

		public SqliteBrowse()
			: base(() => SqlSelect, true) {
		}
		protected override void OnResume() {
			try {
				base.OnResume();
				// Refresh runs before Instance is assigned. If Refresh throws, Instance stays
				// unset and the error is shown through Messaging.
				Refresh();
				Instance = this;
			} catch (Exception x) {
				Messaging.ShowError(x);
			}
		}
		protected override void OnPause() {
			try {
				base.OnPause();
				Instance = null;
			} catch (Exception x) {
				Messaging.ShowError(x);
			}
		}
		//
		protected override View GetListItemView(int position, View view, ViewGroup parent) {
			// Remembers whether the view was inflated here, so the click handler is attached once
			// per view and not again when a recycled view is rebound.
			bool isNewView = (view == null);
			if (isNewView) view = LayoutInflater.Inflate(Resource.Layout.CompanyCall, null);
			Trd_Companies_Row mRow = this[position];
			LinearLayout mPanel1 = view.FindViewById<LinearLayout>(Resource.Id.panel1);
			Color color = Color.White;
			// White is used unless the Color column parses as an integer; Tools.ToColor then
			// converts that number.
			if (mRow.GetColor() != null) color = Tools.ToColor(mRow.GetColor()).Value;
			StateListDrawable styleDrawable = new StateListDrawable();
			// The pressed state must be added before the empty state array, because
			// StateListDrawable uses the first matching entry and an empty array matches every
			// state.
			styleDrawable.AddState(new int[] { Android.Resource.Attribute.StatePressed }, AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, Resource.Drawable.Orange, null));
			styleDrawable.AddState(new int[] { }, new ColorDrawable(color.ToAndroid()));
			mPanel1.Background = styleDrawable;
           
			TextView
				mName = view.FindViewById<TextView>(Resource.Id.name);
			mName.Text = mRow.Name;
			TextView
				mFllAddress = view.FindViewById<TextView>(Resource.Id.fllAddress);
			mFllAddress.Text = mRow.FllAddress;
			// The address line collapses when FllAddress is null or empty.
			mFllAddress.Visibility = (Tools.HasValue(mRow.FllAddress) ? ViewStates.Visible : ViewStates.Gone);
			ImageButton mCall = view.FindViewById<ImageButton>(Resource.Id.call);
			// The call button shows when either Phone or Mobile has a value.
			mCall.Visibility = (Tools.HasValue(mRow.Phone) || Tools.HasValue(mRow.Mobile) ? ViewStates.Visible : ViewStates.Gone);
			// The company id is stored on the button's tag so the one shared handler can tell
			// which row a recycled button belongs to.
			mCall.SetTag(Resource.Id.call, mRow.Id);
			if (isNewView) mCall.Click += call_Click;
			return view;
		}
		//
		void call_Click(object sender, EventArgs e) {
			try {
				// Reads the id back from the tag. First throws if the cache no longer holds that
				// id, and the catch then reports it.
				int companyId = Tools.ToInt(((ImageButton)sender).GetTag(Resource.Id.call)).Value;
				var mRow = Settings.Sqlite
					.Table<Trd_Companies_Row>()
					.AsEnumerable()
					.First(x => x.Id == companyId);
				// When SaveContacts is on, the contact is written to the phone first, tagged with
				// "CompanyId=" plus the id.
				if (Settings.SaveContacts)
					PhoneService.SaveToPhoneContacts(mRow.Name, null, null, mRow.Phone, mRow.Mobile, mRow.EMail, Tools.Arguments("CompanyId={0}", mRow.Id));
				// Mobile is preferred, and Phone is dialled only when Mobile has no value.
				PhoneService.Call(this, Tools.HasValue(mRow.Mobile) ? mRow.Mobile : mRow.Phone);
			} catch (Exception x) {
				Messaging.ShowError(x);
			}
		}
		public static void RefreshCompanies() {
			// Nothing is fetched unless the user has an Mbl.Companies object with VwData set.
			UsrObject usrObject = Settings.UsrObjects.FirstOrDefault(x => x.ObjectId == "Mbl.Companies");
			if (usrObject != null && usrObject.VwData) {
				Settings.RefreshCache<Trd_Companies_Row>(SqlSelect);
				// Redraws only if a SqliteBrowse is currently resumed.
				if (Instance != null) Instance.Refresh();
			}
		}
        private static string SqlSelect {
			get {
				string repSearchCondition = "";
				// Once CompaniesSyncDateTime differs from MinDateTime, only companies with ActLog
				// entries for 'Companies' with Action 0 or 1 at or after that time are fetched;
				// before the first sync, all active companies are fetched.
				if (Settings.CompaniesSyncDateTime != Settings.MinDateTime)
					repSearchCondition += Tools.Arguments(" and T1.Id in (select RecordId from ActLog where DtTime >= {0} and ObjectId = 'Companies' and Action in (0, 1))", Tools.ToSql(Settings.CompaniesSyncDateTime));
				// FllAddress joins Address and the city name with ", " only when both exist.
				// Address 'X' with city 'Y' gives 'X, Y'; only 'X' gives 'X'; a CityId with no
				// matching city and no Address gives ''; neither Address nor CityId gives null.
				return Tools.Arguments(@"
						select T1.Id, T1.Code, T1.Name, T1.Color,
							case
								when T1.Address is not null or T1.CityId is not null then
									isnull(T1.Address, '') + case when T1.Address is not null and T2.Name is not null then ', ' else '' end + isnull(T2.Name, '')
								else null
							end FllAddress,
							T1.Phone, T1.Mobile, T1.EMail
						from Companies T1
							left join Cities T2 on T2.Id = T1.CityId
						where T1.Active = 1
							{0}
					",
					repSearchCondition
					);
			}
		}

		public class Trd_Companies_Row : ISqliteRow {
			/// <summary>
			/// Id is the SQLite primary key, so cached rows are keyed by company id.
			/// </summary>
			[SQLite.PrimaryKey]
			public int Id { get; set; }
			public string Code { get; set; }
			public string Name { get; set; }
			public string FllAddress { get; set; }
			public string Phone { get; set; }
			public string Mobile { get; set; }
			public string EMail { get; set; }
			public string Color { get; set; }

			/// <summary>
			/// Case-insensitive substring match over Code, Name and FllAddress, skipping empty
			/// fields. filterText must not be null, since ToLower is called on it.
			/// </summary>
			public bool MatchFilter(string filterText) {
				return
					(Tools.HasValue(Code) && Code.ToLower().Contains(filterText.ToLower())) ||
					(Tools.HasValue(Name) && Name.ToLower().Contains(filterText.ToLower())) ||
					(Tools.HasValue(FllAddress) && FllAddress.ToLower().Contains(filterText.ToLower()));
			}
			public int? GetColor() {
				// Returns Color as an int when it parses, or null otherwise, including when Color
				// is null or empty.
				if (int.TryParse(Color, out int r))
					return r;
				return null;
			}
		}
	}
}
