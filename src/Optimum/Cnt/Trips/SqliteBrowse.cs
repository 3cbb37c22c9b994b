/*
 * Shows the current login's open trips from a SQLite-backed list and lets the user add, edit or
 * delete them. SqlSelect builds a server query that colors, orders and numbers the trips. The base
 * class stores the rows as Cnt_Trips_Row, and GetListItemView draws each one. Edit is started for
 * inserts and updates. A result of Ok, or a finished delete, calls Refresh so the list reloads.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content.Resources;
using Optimum.Library;
using SQLite;
using R = Optimum.Cnt.Resources.Strings;

namespace Optimum.Cnt.Trips {

	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	[Permission("Mbl.Trips")]
	class SqliteBrowse : SqliteBrowseActivity<SqliteBrowse.Cnt_Trips_Row>, IDetail, IItemLongClick {
		/// <summary>
		/// This is the request code for every Edit launch. OnActivityResult ignores it and checks
		/// only the result.
		/// </summary>
		private const int ResultCode = 1;
		/// <summary>
		/// Only trips with Done = 0 whose driver's Employees.Code equals suser_sname() are listed.
		/// A start on today's date is yellow and an earlier start is red. Because Done is always 0
		/// here, every past trip is red and every future one is white. A start at exactly 00:00
		/// counts as untimed: StrStrict 0 and StrTime null. Rows sort by date, then timed before
		/// untimed, then time, then Id. Name is the row number plus 1000000, so the third row gets
		/// 1000003. Run is null when either run value is null, and the left join keeps trips
		/// without a car.
		/// </summary>
		static string SqlSelect {
			get => Tools.Arguments(@"
						; with Q (Id, Done, StrDtTime, EndDtTime, CarRegistrationNo, Run, RflQuantity, Purpose, Color, StrDate, StrStrict, StrTime) as
						(
							select Trips.Id, Trips.Done, Trips.StrDtTime StrDtTime, Trips.EndDtTime EndDtTime, Cars.RegistrationNo CarRegistrationNo, Trips.EndRun - Trips.StrRun Run, Trips.RflQuantity RflQuantity,
								Trips.Purpose Purpose,							
								case 
									when datediff(dy, getdate(), Trips.StrDtTime) = 0 then {0} 
									when datediff(dy, getdate(), Trips.StrDtTime) < 0 and Trips.Done = 0 then {1} 
									else {2} 
								end Color,
								dbo.DtTime2Date(Trips.StrDtTime) StrDate,
								case
									when datepart(hh, Trips.StrDtTime) = 0 and datepart(mi, Trips.StrDtTime) = 0 then 0
									else 1
								end StrStrict,
								case
									when datepart(hh, Trips.StrDtTime) = 0 and datepart(mi, Trips.StrDtTime) = 0 then null
									else Trips.StrDtTime
								end StrTime
							from Trips
								left join Cars on Cars.Id = Trips.CarId
								join Employees on Employees.Id = Trips.DrvEmployeeId
							where Trips.Done = 0
								and Employees.Code = suser_sname()
						)
						select Id, row_number() over (order by StrDate asc, StrStrict desc, StrTime asc, Id asc) + 1000000 Name, StrDtTime, EndDtTime, CarRegistrationNo, Run, RflQuantity, Purpose, Color
						from Q
						order by StrDate asc, StrStrict desc, StrTime asc, Id asc
					", Tools.ToSql(Colors.YellowBackground), Tools.ToSql(Colors.RedBackground), Tools.ToSql(Colors.White));
		}
		/// <summary>
		/// A lambda is passed instead of a string, so the query text is rebuilt each time it is
		/// read, including the color literals.
		/// </summary>
		public SqliteBrowse() : base(() => SqlSelect, true) {
		}
		/// <summary>
		/// Errors from the base handler or from Refresh are shown in a message and not rethrown.
		/// Cancelled edits leave the list unchanged.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) {
			try {
				base.OnActivityResult(requestCode, resultCode, data);
				if (resultCode == Result.Ok) Refresh();
			}
			catch (Exception e) {
				Messaging.ShowError(e);
			}
		}
		protected override View GetListItemView(int position, View view, ViewGroup parent) {
			if (view == null) view = LayoutInflater.Inflate(Resource.Layout.cnt_trips_sqlitebrowse_row, null);
			var row = this[position];
			var strDtTime = row.GetStrDtTime();
			var endDtTime = row.GetEndDtTime();
			//
			// Barva řádku
			//
			StateListDrawable drawable = new StateListDrawable();
			// The pressed state must be added before the empty state set, because the first
			// matching entry wins and an empty set matches every state.
			drawable.AddState(new int[] { Android.Resource.Attribute.StatePressed }, ResourcesCompat.GetDrawable(Resources, Resource.Drawable.highlightedbackgroundshape, null));
			// The Color value must convert to a color, because .Value is read without a check.
			drawable.AddState(new int[] { }, new ColorDrawable(Tools.ToColor(row.Color).Value.ToAndroid()));
			view.FindViewById<LinearLayout>(Resource.Id.background).Background = drawable;
			//
			// Text řádku
			//
			view.FindViewById<TextView>(Resource.Id.dtTimeBeg).Text = Tools.Arguments("{0} {1}", Tools.Format<Date.Editor>(strDtTime), Tools.Format<Time.Editor>(strDtTime));
			view.FindViewById<TextView>(Resource.Id.dtTimeEnd).Text = Tools.Arguments("{0} {1}", Tools.Format<Date.Editor>(endDtTime), Tools.Format<Time.Editor>(endDtTime));
			view.FindViewById<TextView>(Resource.Id.carRegistrationNo).Text = row.CarRegistrationNo;
			// Missing values set the text to null, so a recycled view does not keep the previous
			// row's run or quantity.
			view.FindViewById<TextView>(Resource.Id.run).Text = Tools.HasValue(row.Run) ? Tools.Arguments("{0} {1}", row.Run, R.run) : null;
			view.FindViewById<TextView>(Resource.Id.rflQuantity).Text = Tools.HasValue(row.RflQuantity) ? Tools.Arguments("{0} {1}", row.RflQuantity, R.rflQuantity) : null;
			view.FindViewById<TextView>(Resource.Id.purpose).Text = row.Purpose.ToString();
			return view;
		}
		protected override List<XAction> CreateActions() {
			var actions = base.CreateActions();
			// A new trip opens Edit in Insert mode with no Id, and an Ok result refreshes the
			// list.
			actions.Add(new XAction(Texts.insertNew, Resource.Mipmap.cnt_trips, () => StartActivityForResult(new Intent(this, typeof(Edit)).PutExtra("EditMode", (int)EditModes.Insert), ResultCode), false));
			return actions;
		}
		/// <summary>
		/// A long press offers edit and delete. Edit sends the row Id in Update mode. Delete asks
		/// for confirmation and then deletes the trip directly on the server.
		/// </summary>
		public void DoItemLongClick(int position) {
			var row = this[position];
			var items = new List<ChoiceDialog.IconItem>();
			items.Add(new ChoiceDialog.IconItem(Texts.edit, Resource.Mipmap.edit, () => StartActivityForResult(new Intent(this, typeof(Edit)).PutExtra("Id", row.Id).PutExtra("EditMode", (int)EditModes.Update), ResultCode)));
			items.Add(new ChoiceDialog.IconItem(Texts.delete, Resource.Mipmap.delete, () => Messaging.ShowWarningQuestion(Texts.xAreYouSureYouWantToDelete, this, () => {
				// The delete runs as a long action on Settings.Server, with Refresh passed to
				// RunLongAction. The row is captured when the menu opens, so the Id deleted is
				// that of the pressed row.
				Tools.RunLongAction(this, () => Tools.Execute(Tools.Arguments("delete Trips where Id = {0}", Tools.ToSql(row.Id)), Settings.Server), Refresh);
			})));
			ChoiceDialog.Show(this, R.actions, null, items);
		}
		/// <summary>
		/// Row stored in SQLite with Id as its primary key. Every other column is kept as text, so
		/// dates and numbers are parsed when needed.
		/// </summary>
		public class Cnt_Trips_Row : ISqliteRow {
			public Cnt_Trips_Row() { }
			[PrimaryKey]
			public int Id { get; set; } 
			public string Name { get; set; } 
			public string StrDtTime { get; set; } 
			public string EndDtTime { get; set; } 
			public string CarRegistrationNo { get; set; } 
			public string Run { get; set; } 
			public string RflQuantity { get; set; } 
			public string Purpose { get; set; } 
			public string Color { get; set; } 
			/// <summary>
			/// Matching is a case-insensitive substring test over seven text columns, excluding Id
			/// and Color, and empty fields are skipped. For example, filter "ab" matches
			/// CarRegistrationNo "1AB2345".
			/// </summary>
			public bool MatchFilter(string filterText) {
				return 
					Name.HasValue() && Name.ToLower().Contains(filterText.ToLower()) ||
					StrDtTime.HasValue() && StrDtTime.ToLower().Contains(filterText.ToLower()) ||
					EndDtTime.HasValue() && EndDtTime.ToLower().Contains(filterText.ToLower()) ||
					CarRegistrationNo.HasValue() && CarRegistrationNo.ToLower().Contains(filterText.ToLower()) ||
					Run.HasValue() && Run.ToLower().Contains(filterText.ToLower()) ||
					RflQuantity.HasValue() && RflQuantity.ToLower().Contains(filterText.ToLower()) ||
					Purpose.HasValue() && Purpose.ToLower().Contains(filterText.ToLower());
			}
			/// <summary>
			/// TryParse uses the current culture. Empty or unreadable text gives null instead of
			/// throwing.
			/// </summary>
			public DateTime? GetStrDtTime() {
				DateTime date;
				return DateTime.TryParse(StrDtTime, out date) ? date : (DateTime?)null;
			}
			/// <summary>
			/// This parses EndDtTime the same way and returns null on failure.
			/// </summary>
			public DateTime? GetEndDtTime() {
				DateTime date;
				return DateTime.TryParse(EndDtTime, out date) ? date : (DateTime?)null;
			}
		}
	}

}
