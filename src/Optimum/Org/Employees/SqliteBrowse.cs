/*
 * Lists active employees from a local SQLite table, filtered in memory by MatchFilter, and lets
 * each row start a phone call. The base class gets the server query through a lambda; its aliases
 * line up with Org_Employees_Row's property names. A call button stores the row id in its tag; the
 * click handler looks that row up again, optionally saves it to the phone's contacts, and dials.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using Optimum;
using Optimum.Library;
using Optimum.Mbl;

using SQLite;

namespace Optimum.Org.Employees
{
	[Activity(ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden, ScreenOrientation = ScreenOrientation.Portrait)]
	[Permission("Mbl.Employees")]
	class SqliteBrowse : SqliteBrowseActivity<SqliteBrowse.Org_Employees_Row>, IDetail
	{
		public SqliteBrowse()
			: base(() => SqlSelect, true)
		{
		}

		void call_Click(object sender, EventArgs e)
		{
			try
			{
				// The id comes from the button's tag, set in GetListItemView; First throws if the
				// row is gone, and the catch shows that as an error.
				int id = ((ImageButton)sender).GetTag(Resource.Id.call).ToInt().Value;
				var row = Settings.Sqlite.Table<Org_Employees_Row>().AsEnumerable().First(x => x.Id == id);
				// The last argument tags the saved contact with the employee id.
				if (Settings.SaveContacts) PhoneService.SaveToPhoneContacts(row.FllName, null, row.FncName, row.Phone, row.Mobile, row.EMail, Tools.Arguments("EmployeeId={0}", row.Id));
				// Mobile is preferred; the office phone is used only when mobile is empty.
				PhoneService.Call(this, row.Mobile.HasValue() ? row.Mobile : row.Phone);
			}
			catch (Exception ex) { Messaging.ShowError(ex); }
		}

		protected override View GetListItemView(int position, View view, ViewGroup parent)
		{
			bool newView = view == null;
			if (newView) view = LayoutInflater.Inflate(Resource.Layout.Org_Employees_SqliteBrowse_Item, null);
			var row = this[position];
			view.FindViewById<TextView>(Resource.Id.fllName).Text = row.FllName;
			view.FindViewById<TextView>(Resource.Id.fncName).Text = row.FncName;
			var call = view.FindViewById<ImageButton>(Resource.Id.call);
			// The button is hidden when neither number exists, so a click always has a number to
			// call.
			call.Visibility = row.Phone.HasValue() || row.Mobile.HasValue() ? ViewStates.Visible : ViewStates.Gone;
			// The tag is refreshed on every bind so a recycled button calls the row now shown.
			call.SetTag(Resource.Id.call, row.Id);
			// The handler is attached only to newly inflated views; attaching on every bind would
			// stack handlers and dial several times.
			if (newView) call.Click += call_Click;
			return view;
		}

#region Sqlite_DB
		public class Org_Employees_Row : ISqliteRow
		{
			[PrimaryKey]
			public int Id { get; set; }
			public string Code { get; set; }
			public string Name { get; set; }
			public string FllName { get; set; }
			public string FncName { get; set; }
			public string Phone { get; set; }
			public string Mobile { get; set; }
			public string EMail { get; set; }

			/// <summary>
			/// Case-insensitive substring test on code, full name or function name; empty fields
			/// are skipped. Example: "man" matches a function name "Manager".
			/// </summary>
			public bool MatchFilter(string filterText)
			{
				return Code.HasValue() && Code.ToLower().Contains(filterText.ToLower())
					|| FllName.HasValue() && FllName.ToLower().Contains(filterText.ToLower())
					|| FncName.HasValue() && FncName.ToLower().Contains(filterText.ToLower());
			}
		}
#endregion

		private static string SqlSelect =>
				@"
						select T1.Id, T1.Code, T1.FllName Name, T1.FllName, T2.Name FncName, T1.Phone, T1.Mobile, T1.EMail
						from Employees T1
							join Functions T2 on T2.Id = T1.FunctionId
						where T1.Active = 1
						order by T1.FllName
					";
	}
}
