/*
 * Shows a trip read-only across four pages: general trip data, the contacts the driver made during
 * the trip, attachments and the activity log. The base activity gets its pages from
 * CreateDetailPages. Each page lays out its fragments in CreatePage and fills them in SetData from
 * the record key, passed as a string. General fills one reader per field from a single joined
 * query row, while Contacts gives its query to a list fragment that draws each row.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Optimum;
using Optimum.Bool;
using Optimum.Cnt.CarId;
using Optimum.Cnt.FlCnsTypeId;
using Optimum.Cnt.FlQuantity;
using Optimum.Cnt.FlTypeId;
using Optimum.CarRun;
using Optimum.DtTime;
using Optimum.Library;
using Optimum.SmlNotes;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Settings = Optimum.WinFrmsCS.Settings;

namespace Optimum.Cnt.Trips {
	[Activity(
		ScreenOrientation = ScreenOrientation.Portrait,
		ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation
	)]
	class Detail : DetailActivity {

		protected override List<DetailPage> CreateDetailPages() => new List<DetailPage>() {
			new General(),
			new Contacts(),
			new AttachmentsDetailPage(null ,null),
			new ActLogDetailPage(null),
		};

		protected class General : DetailPage {

			/// <summary>
			/// Each reader is laid out in CreatePage and filled in SetData; the trip run has no
			/// column of its own and comes from the query.
			/// </summary>
			Optimum.DtTime.Reader strDtTime = new Optimum.DtTime.Reader(R.start);
			Optimum.DtTime.Reader endDtTime = new Optimum.DtTime.Reader(R.end);
			Optimum.Bool.Reader done = new Optimum.Bool.Reader(R.done);
			Optimum.SmlNotes.Reader purpose = new Optimum.SmlNotes.Reader(R.purpose);
			Optimum.Cnt.CarId.Reader carId = new Optimum.Cnt.CarId.Reader(R.carId);
			Optimum.CarRun.Reader strRun = new Optimum.CarRun.Reader(R.strRun);
			Optimum.CarRun.Reader tripRun = new Optimum.CarRun.Reader(R.tripRun);
			Optimum.CarRun.Reader endRun = new Optimum.CarRun.Reader(R.endRun);
			Optimum.Cnt.FlCnsTypeId.Reader flCnsTypeId = new Optimum.Cnt.FlCnsTypeId.Reader(R.flCnsTypeId);
			Optimum.Cnt.FlTypeId.Reader flTypeId = new Optimum.Cnt.FlTypeId.Reader(R.flTypeId);
			Optimum.Cnt.FlTypeId.Reader rflFlTypeId = new Optimum.Cnt.FlTypeId.Reader(R. rflFlTypeId);
			Optimum.Cnt.FlQuantity.Reader rflQuantity = new Optimum.Cnt.FlQuantity.Reader(R.rflQuantityLong);

			public General()
			: base(Texts.general) { }

			protected override void CreatePage() {
				AddFragment(new Entry(strDtTime));
				AddFragment(new Entry(endDtTime));
				AddFragment(new Entry(done));
				AddFragment(new Entry(purpose));
				AddFragment(new GroupSeparator());
				AddFragment(new Entry(carId));
				AddFragment(new Entry(strRun));
				AddFragment(new Entry(tripRun));
				AddFragment(new Entry(endRun));
				AddFragment(new Entry(flCnsTypeId));
				AddFragment(new Entry(flTypeId));
				AddFragment(new GroupSeparator());
				AddFragment(new Entry(rflFlTypeId));
				AddFragment(new Entry(rflQuantity));
			}

			protected override void SetData(string sqlId) {
				// Lookup tables are left-joined, so a trip with no car or fuel types still returns
				// a row with null names, but Employees is an inner join, so a trip whose driver
				// has no employee row returns nothing and ends in RecordNotFoundException. Run is
				// EndRun minus StrRun, e.g. 45350 - 45200 = 150, and is null when either is null.
				// FlTypes is joined twice, for the fuel type and the refuel fuel type.
				string sqlComm = Tools.Arguments(@"
						select T1.StrDtTime, T1.EndDtTime, T1.Done, T1.Purpose, T1.CarId, T2.RegistrationNo CarRegistrationNo, T1.StrRun, T1.EndRun - T1.StrRun Run, T1.EndRun, T1.FlCnsTypeId,
							T3.Name FlCnsTpName, T1.FlTypeId, T4.Name FlTpName, T1.RflFlTypeId, T5.Name RflFlTpName, T1.RflQuantity, T1.DrvEmployeeId, T6.Code DrvEmpCode
						from Trips T1
							left join Cars T2 on T2.Id = T1.CarId
							left join FlCnsTypes T3 on T3.Id = T1.FlCnsTypeId
							left join FlTypes T4 on T4.Id = T1.FlTypeId
							left join FlTypes T5 on T5.Id = T1.RflFlTypeId
							join Employees T6 on T6.Id = T1.DrvEmployeeId
						where T1.Id = {0}
					", sqlId
				);
				DataRow row = Settings.Server.GetDataRow(sqlComm);
				if (row != null) {
					strDtTime.Value = Tools.ToDateTime(row["StrDtTime"]);
					endDtTime.Value = Tools.ToDateTime(row["EndDtTime"]);
					done.Value = Tools.ToBool(row["Done"]);
					purpose.Value = row["Purpose"].ToString();
					// Id fields receive both the id column and the joined name column, which is
					// why each lookup table is joined above.
					carId.Value = Tools.GetIdValue(row, "CarId", "CarRegistrationNo");
					strRun.Value = Tools.ToDecimal(row["StrRun"]);
					tripRun.Value = Tools.ToDecimal(row["Run"]);
					endRun.Value = Tools.ToDecimal(row["EndRun"]);
					flCnsTypeId.Value = Tools.GetIdValue(row, "FlCnsTypeId", "FlCnsTpName");
					flTypeId.Value = Tools.GetIdValue(row, "FlTypeId", "FlTpName");
					rflFlTypeId.Value = Tools.GetIdValue(row, "RflFlTypeId", "RflFlTpName");
					rflQuantity.Value = Tools.ToDecimal(row["RflQuantity"]);
				} else
					throw new RecordNotFoundException();
			}

		}

		protected class Contacts : DetailPage {
			MySqlListFragment list = new MySqlListFragment();

			public Contacts()
			: base(R._Detail_Contacts) { }

			private class MySqlListFragment : SqlListFragment {

				protected override View GetListItemView(int position, View view, ViewGroup parent) {
					// A recycled view is reused as given; a new one is inflated only when the list
					// supplies none.
					if (view == null)
						view = Activity.LayoutInflater.Inflate(Resource.Layout.trips_detail_contacts_item, null);

					var item = this[position];
					view.FindViewById<TextView>(Resource.Id.lblCompanyName).Text = Tools.ToStr(item["CmpName"]);
					// Date and time are formatted separately with the current UI culture's short
					// patterns and joined by a space.
					view.FindViewById<TextView>(Resource.Id.lblDateTime).Text = Tools.Arguments("{0} {1}",
						Tools.ToDateTime(item["CntDtTime"]).Value.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern),
						Tools.ToDateTime(item["CntDtTime"]).Value.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortTimePattern)
					);
					return view;
				}

			}

			protected override void CreatePage() {
				AddFragment(list);
			}

			protected override void SetData(string sqlId) {
				// Picks contacts whose responsible employee is the trip's driver and whose time
				// lies within the trip, both ends inclusive because of between, limited to contact
				// type 1; ordering by Id after time keeps contacts with equal times in a fixed
				// order.
				string sqlComm = Tools.Arguments(@"
							select T2.Id ContactId, T2.DtTime CntDtTime, T2.CompanyId, T3.Name CmpName
							from Trips T1
								join Contacts T2 on T2.RspEmployeeId = T1.DrvEmployeeId
								join Companies T3 on T3.Id = T2.CompanyId
							where T1.Id = {0}
								and T2.DtTime between T1.StrDtTime and T1.EndDtTime
								and T2.CntTypeId = 1
							order by T2.DtTime, T2.Id
						", sqlId
				);
				// Only the query text is handed over; loading and drawing the rows are left to the
				// list fragment.
				list.SetSql(sqlComm);
			}

		}

	}
}
