/*
 * Finds recent missed calls that the user has not since answered or returned, matches each number
 * to an employee, contact person or company, and lists them. RefreshMissedCalls reads the call log
 * for today and the six days before, and keeps a number only if its newest entry was missed. It
 * then rewrites the local SQLite table, stores the count in settings and posts a notification when
 * no list is in the foreground. The activity shows that table, opens the matching detail screen on
 * tap, calls from the row button and offers SMS or call-log deletion on long press.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Optimum.Mbl.MissedCalls
{
	[Android.App.Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation)]
	[Library.Permission("Mbl.MissedCalls")] internal class Browse : Library.SqliteBrowseActivity<Browse.Mbl_MissedCalls_Row>, Library.IDetail, Library.IItemLongClick
	{
		/// <summary>
		/// Non-null while a Browse activity is resumed, or after Refresh. RefreshMissedCalls uses
		/// it to skip the notification and to redraw the visible list.
		/// </summary>
		private static Browse Instance;

		/// <summary>
		/// The base receives the empty-result SqlSelect as its query source, and the UI language is
		/// set from settings before anything is shown.
		/// </summary>
		public Browse() : base(() => SqlSelect, true) { Library.Language.SetUiLanguage(Settings.Language); }

		protected override void OnResume()
		{
			try
			{
				base.OnResume();
				// Reloads the list, then dismisses the missed-calls notification, since the user
				// is now looking at the list.
				Refresh(false);
				((Android.App.NotificationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.NotificationService)).Cancel(Settings.Notification.MissedCallsNotificationId);
				// Once set, any refresh started elsewhere redraws this list instead of posting a
				// notification.
				Instance = this;
			}
			catch (Exception e)
			{
				Library.Messaging.ShowError(e);
			}
		}

		protected override void OnPause()
		{
			try
			{
				base.OnPause();
				// Cleared so that later background refreshes post a notification again.
				Instance = null;
			}
			catch (Exception e)
			{
				Library.Messaging.ShowError(e);
			}
		}

		protected override Android.Views.View GetListItemView(int position, Android.Views.View view, Android.Views.ViewGroup parent)
		{
			// Recycled views keep their old text, tag and handler. So every field below is reset
			// on each bind, and the click handler is attached only once, on a fresh view.
			bool newView = view == null;
			if (newView)
				view = LayoutInflater.Inflate(Resource.Layout.MblMissedCallsRow, null);

			var row = this[position];

			var fllNameL = view.FindViewById<Android.Widget.LinearLayout>(Resource.Id.FllNameL);
			var color = System.Drawing.Color.White;

			var fllNameT = view.FindViewById<Android.Widget.TextView>(Resource.Id.FllNameT);
			fllNameT.Text = row.FllName;

			var cmpNameT = view.FindViewById<Android.Widget.TextView>(Resource.Id.CmpNameT);
			cmpNameT.Text = null;

			var fncNameT = view.FindViewById<Android.Widget.TextView>(Resource.Id.FncNameT);
			fncNameT.Text = null;

			var timeT = view.FindViewById<Android.Widget.TextView>(Resource.Id.TimeT);
			timeT.Visibility = Android.Views.ViewStates.Visible;
			// Date holds milliseconds since 1970 as a string. ToLocalTime treats a DateTime of
			// unspecified kind as UTC, which gives the local call time; for example, "86400000" is
			// 2 January 1970 00:00 UTC.
			DateTime time = new DateTime(1970, 1, 1);
			time = time.AddMilliseconds(double.Parse(row.Date));
			DateTime time_local = time.ToLocalTime();
			// Calls from today show no weekday label, and older ones show their weekday name. The
			// names cannot repeat within the seven days the call-log query covers.
			if (time_local.Date == DateTime.Today)
				timeT.Visibility = Android.Views.ViewStates.Gone;
			else if (time_local.DayOfWeek == DayOfWeek.Monday)
				timeT.Text = R.Monday;
			else if (time_local.DayOfWeek == DayOfWeek.Tuesday)
				timeT.Text = R.Tuesday;
			else if (time_local.DayOfWeek == DayOfWeek.Wednesday)
				timeT.Text = R.Wednesday;
			else if (time_local.DayOfWeek == DayOfWeek.Thursday)
				timeT.Text = R.Thursday;
			else if (time_local.DayOfWeek == DayOfWeek.Friday)
				timeT.Text = R.Friday;
			else if (time_local.DayOfWeek == DayOfWeek.Saturday)
				timeT.Text = R.Saturday;
			else
				timeT.Text = R.Sunday;

			var dateT = view.FindViewById<Android.Widget.TextView>(Resource.Id.DateT);
			dateT.Text = Library.Tools.Format<Time.Editor>(time_local);

			// Row kind follows the same order as DoItemClick. Employee rows keep the white
			// background and show their function. Contact person rows use the person's colour,
			// else the company's, and show company and function. Company rows use the company
			// colour and show the address.
			if (row.EmployeeId > 0)
				cmpNameT.Text = row.FncName;
			else if (row.CntPersonId > 0)
			{
				if (row.GetCntPrsColor() != null)
					color = Library.Tools.ToColor(row.GetCntPrsColor()).Value;
				else if (row.GetCmpColor() != null)
					color = Library.Tools.ToColor(row.GetCmpColor()).Value;
				cmpNameT.Text = row.CmpName;
				fncNameT.Text = row.FncName;
			}
			else if (row.CompanyId > 0)
			{
				if (row.GetCmpColor() != null)
					color = Library.Tools.ToColor(row.GetCmpColor()).Value;
				cmpNameT.Text = row.FllAddress;
			}

			// The pressed state shows the divider colour; every other state shows the chosen row
			// colour.
			var drawable = new Android.Graphics.Drawables.StateListDrawable();
			drawable.AddState(new[] { Android.Resource.Attribute.StatePressed }, AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, Resource.Color.BpLine, null));
			drawable.AddState(new int[0], new Android.Graphics.Drawables.ColorDrawable(Library.Tools.ToAndroid(color)));
			fllNameL.Background = drawable;

			// Secondary lines collapse when empty, so an employee row shows only its name and
			// function.
			cmpNameT.Visibility = (Library.Tools.HasValue(cmpNameT.Text)) ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
			fncNameT.Visibility = (Library.Tools.HasValue(fncNameT.Text)) ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;

			var call = view.FindViewById<Android.Widget.ImageButton>(Resource.Id.Call);
			call.Visibility = (Library.Tools.HasValue(row.Phone)) ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
			// The row Id travels on the button, so the single handler attached at creation always
			// acts on the row currently bound.
			call.SetTag(Resource.Id.Call, row.Id);
			if (newView)
				call.Click += call_Click;

			return view;
		}

		public override void Refresh()
		{
			// Marking this as the instance before rebuilding makes RefreshMissedCalls redraw this
			// list instead of posting a notification.
			Instance = this;
			RefreshMissedCalls();
		}

		public override void DoItemClick(int position)
		{
			Type activityType = null;
			int id = 0;

			Mbl_MissedCalls_Row row = this[position];

			// Employee takes precedence over contact person, then company. A row matching none of
			// them is an unknown number and throws with that message.
			if (row.EmployeeId > 0)
			{
				activityType = typeof(Optimum.Org.Employees.Detail);
				id = row.EmployeeId;
			}
			else if (row.CntPersonId > 0)
			{
				activityType = typeof(Optimum.Trd.CntPersons.Detail);
				id = row.CntPersonId;
			}
			else if (row.CompanyId > 0)
			{
				activityType = typeof(Optimum.Trd.Companies.Detail);
				id = row.CompanyId;
			}
			else
				throw new Exception(R.xUnknownNumber);

			var intent = new Android.Content.Intent(this, activityType);
			intent.PutExtra("Id", id);
			this.StartActivity(intent);
		}

		/// <summary>
		/// One stored missed-call row: Id is the SQLite primary key, and each of the three id
		/// fields is 0 when that kind of match is absent.
		/// </summary>
		public class Mbl_MissedCalls_Row : Library.ISqliteRow
		{
			[SQLite.PrimaryKey] public int Id { get; set; }
			public string Name { get; set; }
			public string FllName { get; set; }
			public string Date { get; set; }
			public int CallType { get; set; }
			public int EmployeeId { get; set; }
			public int CntPersonId { get; set; }
			public int CompanyId { get; set; }
			public string CmpName { get; set; }
			public string FncName { get; set; }
			public string FllAddress { get; set; }
			public string CntPrsColor { get; set; }
			public string CmpColor { get; set; }
			public string Phone { get; set; }

			/// <summary>
			/// Case-insensitive substring match against Name, function name or company name; empty
			/// fields never match.
			/// </summary>
			public bool MatchFilter(string filterText) { return ((Library.Tools.HasValue(Name) && Name.ToLower().Contains(filterText.ToLower())) || (Library.Tools.HasValue(FncName) && FncName.ToLower().Contains(filterText.ToLower())) || (Library.Tools.HasValue(CmpName) && CmpName.ToLower().Contains(filterText.ToLower()))); }

			public int? GetCntPrsColor()
			{
				int color;

				// Colours are stored as text. Anything that does not parse as an int, including
				// null or empty, gives null, so the caller falls back to the next colour.
				if (int.TryParse(CntPrsColor, out color))
					return color;
				else
					return null;
			}

			public int? GetCmpColor()
			{
				int color;

				if (int.TryParse(CmpColor, out color))
					return color;
				else
					return null;
			}
		}

		void call_Click(object sender, EventArgs e)
		{
			try
			{
				// Looks the row up again in the table by the tag id. If the table was rebuilt and
				// that id is gone, First throws and the error is shown.
				int id = Library.Tools.ToInt(((Android.Widget.ImageButton)sender).GetTag(Resource.Id.Call)).Value;
				var row = Settings.Sqlite.Table<Mbl_MissedCalls_Row>().AsEnumerable().First(x => x.Id == id);
				PhoneService.Call(this, row.Phone);
			}
			catch (Exception ex)
			{
				Library.Messaging.ShowError(ex);
			}
		}

		public static void RefreshMissedCalls()
		{
			var records = new List<Calls_Row>();
			var missedCallsRecords = new List<Mbl_MissedCalls_Row>();
			// Counter for sequential row ids starting at 1; each row's Name is 1000000 plus its
			// id, for example "1000001" for the first row.
			int i = 0;

			// Selects incoming or outgoing calls (types 1 and 2) with a duration above 0, or
			// missed calls (type 3), newest first. Inside the parentheses AND binds tighter than
			// OR, and the outer test keeps only calls dated on or after six days before today.
			Android.Database.ICursor c = Android.App.Application.Context.ContentResolver.Query(Android.Provider.CallLog.Calls.ContentUri, null, Library.Tools.Arguments("(({0} = {1} or {0} = {2}) and {4} > 0 or {0} = {3}) and {5} >= {6}", Android.Provider.CallLog.Calls.Type, 1, 2, 3, Android.Provider.CallLog.Calls.Duration, Android.Provider.CallLog.Calls.Date, (long)(DateTime.Today.AddDays(-6) - new DateTime(1970, 1, 1)).TotalMilliseconds), null, Android.Provider.CallLog.Calls.Date + " DESC");

			// Each number passes through PhoneService.NormalizePhoneNo as it is read, so the
			// grouping below works on the normalized form.
			while (c.MoveToNext())
				records.Add(
					new Calls_Row()
					{ 
						Name = c.GetString(c.GetColumnIndex(Android.Provider.CallLog.Calls.CachedName)),
						Date = c.GetString(c.GetColumnIndex(Android.Provider.CallLog.Calls.Date)),
						CallType = c.GetInt(c.GetColumnIndex(Android.Provider.CallLog.Calls.Type)),
						Phone = PhoneService.NormalizePhoneNo(c.GetString(c.GetColumnIndex(Android.Provider.CallLog.Calls.Number)))
					}
				);
			// The cursor is closed once all rows are copied into records.
			c.Close();

			// For each number, keeps only the entry with the greatest Date, and drops the number
			// unless that entry is missed. For example, a number missed at 10:00 and reached by a
			// connected call at 11:00 has type 2 as its newest entry and is left out.
			foreach (var row in records.GroupBy(x => x.Phone, (key, g) => g.OrderByDescending(e => e.Date).First()).Where(y => y.CallType == 3))
			{
				// Lookup order is employee, then contact person, then company. A number none of
				// them match falls back to the cached call-log name or the formatted number.
				var employeeRow = PhoneService.FindEmployee(row.Phone);
				if (employeeRow != null)
					missedCallsRecords.Add(
						new Mbl_MissedCalls_Row()
						{
							Id = ++i,
							Name = (1000000 + i).ToString(),
							FllName = employeeRow.FllName,
							Date = row.Date,
							CallType = row.CallType,
							CompanyId = 0,
							CntPersonId = 0,
							EmployeeId = employeeRow.Id,
							CmpName = "",
							FncName = employeeRow.FncName,
							FllAddress = "",
							Phone = row.Phone
						}
					);
				else
				{
					var cntPersonRow = PhoneService.FindContactPerson(row.Phone);
					if (cntPersonRow != null)
						missedCallsRecords.Add(
							new Mbl_MissedCalls_Row()
							{
								Id = ++i,
								Name = (1000000 + i).ToString(),
								FllName = cntPersonRow.FllName,
								Date = row.Date,
								CallType = row.CallType,
								CompanyId = cntPersonRow.CompanyId,
								CntPersonId = cntPersonRow.Id,
								EmployeeId = 0,
								CmpName = cntPersonRow.CmpName,
								FncName = cntPersonRow.FncName,
								FllAddress = "",
								Phone = row.Phone,
								CntPrsColor = cntPersonRow.Color,
								CmpColor = cntPersonRow.CmpColor
							}
						);
					else
					{
						var companyRow = PhoneService.FindCompany(row.Phone);
						if (companyRow != null)
							missedCallsRecords.Add(
								new Mbl_MissedCalls_Row()
								{
									Id = ++i,
									Name = (1000000 + i).ToString(),
									FllName = companyRow.Name,
									Date = row.Date,
									CallType = row.CallType,
									CompanyId = companyRow.Id,
									CntPersonId = 0,
									EmployeeId = 0,
									CmpName = "",
									FncName = "",
									FllAddress = companyRow.FllAddress,
									Phone = row.Phone,
									CmpColor = companyRow.Color
								}
							);
						else
							missedCallsRecords.Add(
								new Mbl_MissedCalls_Row()
								{
									Id = ++i,
									Name = (1000000 + i).ToString(),
									FllName = (Library.Tools.HasValue(row.Name)) ? row.Name : PhoneWithFormat(row.Phone),
									Date = row.Date,
									CallType = row.CallType,
									CompanyId = 0,
									CntPersonId = 0,
									EmployeeId = 0,
									CmpName = "",
									FncName = "",
									FllAddress = "",
									Phone = row.Phone
								}
							);
					}
				}
			}

			// The table is dropped and recreated each time, so it holds only the latest result,
			// and ids restart at 1.
			Settings.Sqlite.DropTable<Mbl_MissedCalls_Row>();
			Settings.Sqlite.CreateTable<Mbl_MissedCalls_Row>();
			Settings.Sqlite.InsertAll(missedCallsRecords);

			// A notification is posted only when there are missed calls and no list is in the
			// foreground.
			if (missedCallsRecords.Any() && Instance == null)
			{
				var notification = new AndroidX.Core.App.NotificationCompat.Builder(Android.App.Application.Context, Settings.Notification.ChannelId)
					.SetSmallIcon(Resource.Drawable.icon)
					.SetTicker(Library.Tools.Arguments(R.mMissed_calls_0, missedCallsRecords.Count()))
					.SetContentTitle(Library.Tools.Arguments(R.mMissed_calls_0, missedCallsRecords.Count()))
					.SetContentText(R.mTap_to_browse)
					.SetAutoCancel(true)
					.SetNumber(missedCallsRecords.Count())
					.SetContentIntent(Android.App.PendingIntent.GetActivity(Android.App.Application.Context, 0, new Android.Content.Intent(Android.App.Application.Context, typeof(Browse)).SetFlags(Android.Content.ActivityFlags.ClearTask), Android.App.PendingIntentFlags.Immutable))
					.Build();
				notification.Defaults = Android.App.NotificationDefaults.All;
				Android.App.NotificationManager notificationManager = (Android.App.NotificationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.NotificationService);
				// From Oreo on, a notification needs a channel; it is created here with high
				// importance the first time.
				if (Settings.AndroidVersion >= Library.AndroidVersion.Oreo && notificationManager.GetNotificationChannel(Settings.Notification.ChannelId) == null)
				{
					var mChannel = new Android.App.NotificationChannel(Settings.Notification.ChannelId, Settings.Notification.ChannelName, Android.App.NotificationImportance.High);

					notificationManager.CreateNotificationChannel(mChannel);
				}
				// Cancelling first replaces any earlier notification posted under the same id.
				notificationManager.Cancel(Settings.Notification.MissedCallsNotificationId);
				notificationManager.Notify(Settings.Notification.MissedCallsNotificationId, notification);
			}

			// The count is stored as null, not "0", when there are no missed calls.
			Settings.MissedCallsCount = (missedCallsRecords.Any()) ? missedCallsRecords.Count().ToString() : null;

			// Runs after the table is rewritten, so the visible list reads the new rows.
			if (Instance != null)
				Instance.Refresh(false);
		}

		static string PhoneWithFormat(string phone)
		{
			// Falls back to the raw number if formatting throws.
			try { return Optimum.Org.Phone.Editor.Format(phone); }
			catch { return phone; }
		}

		public void DoItemLongClick(int position)
		{
			var row = this[position];

			var items = new List<Library.ChoiceDialog.IconItem>();
			items.Add(new Library.ChoiceDialog.IconItem(R.sendSms, Resource.Drawable.OptSms, () => PhoneService.SendSms(this, row.Phone)));
			// Delete removes every missed entry for this number from the system call log within
			// the same seven-day window, then rebuilds the list. Nothing is deleted when the row
			// has no phone.
			items.Add(new Library.ChoiceDialog.IconItem(R.delete, Resource.Drawable.OptClean, () => { if (row.Phone != null) Android.App.Application.Context.ContentResolver.Delete(Android.Provider.CallLog.Calls.ContentUri, Library.Tools.Arguments("{0} = ? and {1} = {2} and {3} >= {4}", Android.Provider.CallLog.Calls.Number, Android.Provider.CallLog.Calls.Type, 3, Android.Provider.CallLog.Calls.Date, (long)(DateTime.Today.AddDays(-6) - new DateTime(1970, 1, 1)).TotalMilliseconds), new[] { row.Phone }); Refresh(); }));

			Library.ChoiceDialog.Show(this, R.actions, null, items);
		}

		/// <summary>
		/// Holds the few call-log columns read from the cursor, before grouping.
		/// </summary>
		private class Calls_Row
		{
			public string Name { get; set; }
			public string Date { get; set; }
			public int CallType { get; set; }
			public string Phone { get; set; }
		}

		/// <summary>
		/// The condition 1 &gt; 2 is never true, so this query returns no rows and only supplies
		/// column names.
		/// </summary>
		private static string SqlSelect { get { return @"
				select 0 Id, null Name, null Date, 0 CompanyId, 0 CntPersonId, 0 EmployeeId, null CmpName, null FncName, null FllAddress, null Phone
				where 1 > 2
			"; } }
	}
}
