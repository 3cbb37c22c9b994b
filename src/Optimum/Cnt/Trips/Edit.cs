/*
 * Creates or edits a trip on one page of editors, keeping the car fields and the three mileage
 * values consistent as the user types. SetData loads an existing trip into the editors, and
 * SqlInsert or SqlUpdate build a statement from the editors' SQL values, so the editors are state
 * shared by loading, editing and saving. Handlers wired in the General constructor enable or clear
 * car fields by the done flag, fill defaults when a car is picked, and derive one of start, trip
 * and end run from the other two.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Optimum;
using Optimum.Bool;
using Optimum.Cnt.CarId;
using Optimum.CarRun;
using Optimum.DtTime;
using Optimum.Library;
using Optimum.SmlNotes;
using Optimum.Cnt.FlCnsTypeId;
using Optimum.Cnt.FlQuantity;
using Optimum.Cnt.FlTypeId;
using System.Data;
using Settings = Optimum.WinFrmsCS.Settings;

namespace Optimum.Cnt.Trips {
	[Activity(
		ScreenOrientation = ScreenOrientation.Portrait,
		ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation
	)]
	class Edit : EditActivity, ISave {
		/// <summary>
		/// Created in CreatePages and read by SetData, SqlInsert and SqlUpdate, so those rely on
		/// CreatePages having run.
		/// </summary>
		General general;

		protected override void OnResume() {
			try {
				base.OnResume();

				// Insert-new mode gets the insert title and every other mode the edit title; any
				// failure is shown rather than thrown.
				if (this.Mode == EditFormMode.InsertNew)
					CustomTitle(R._InsertNew);
				else
					CustomTitle(R._Edit);
			} catch(Exception error) {
				Messaging.ShowError(error);
			}
		}

		protected override List<Page> CreatePages() {
			general = new General();

			return new List<Page>() {
				general,
			};
		}

		protected override void SetData(int id) {
			string sqlComm = Tools.Arguments(@"
					select StrDtTime, EndDtTime, Done, Purpose, CarId, StrRun, EndRun, FlCnsTypeId, FlTypeId, RflFlTypeId, RflQuantity, DrvEmployeeId, XFields
					from Trips
					where Id = {0}
				", Tools.ToSql(id)
			);
			DataRow row = Tools.GetDataRow(sqlComm, Settings.Server);
			if (row != null) {
				general.strDtTime.Value = Tools.ToDateTime(row["StrDtTime"]);
				general.endDtTime.Value = Tools.ToDateTime(row["EndDtTime"]);
				general.done.Value = Tools.ToBool(row["Done"]);
				// Called directly once done is set and before the car fields are loaded, so the
				// enabled state matches the stored flag and, for a trip not done, its clearing
				// runs before the stored values are assigned rather than wiping them.
				general.done_ValueModified(general.done, new EventArgs());
				general.purpose.Value = row["Purpose"].ToString();
				general.carId.Value = Tools.ToInt(row["CarId"]);
				general.strRun.Value = Tools.ToDecimal(row["StrRun"]);
				general.endRun.Value = Tools.ToDecimal(row["EndRun"]);
				// Called after start and end are both loaded, so with a start present the unstored
				// trip run becomes endRun minus strRun, e.g. 45350 - 45200 = 150.
				general.endRun_ValueModified(general.endRun, new EventArgs());
				general.flCnsTypeId.Value = Tools.ToInt(row["FlCnsTypeId"]);
				general.flTypeId.Value = Tools.ToInt(row["FlTypeId"]);
				general.rflFlTypeId.Value = Tools.ToInt(row["RflFlTypeId"]);
				general.rflQuantity.Value = Tools.ToDecimal(row["RflQuantity"]);
			} else
				throw new RecordNotFoundException();
		}

		protected override string SqlInsert() {
			// The driver comes from spGetDflEmployee through @RspEmployeeId, not from the page,
			// and any error in the try block goes to spErrHandler. Placeholders 0 to 10 follow the
			// order of the eleven SqlValue arguments.
			return Tools.Arguments(@"
					begin try
						declare @RspEmployeeId dtEmployeeId

						execute spGetDflEmployee @RspEmployeeId output

						insert into Trips 
						(
							StrDtTime, EndDtTime, Done, Purpose, CarId, StrRun, EndRun, FlCnsTypeId, FlTypeId, RflFlTypeId, RflQuantity, DrvEmployeeId
						)
						values ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, @RspEmployeeId)
					end try
					begin catch
						execute spErrHandler
					end catch
				",
				general.strDtTime.SqlValue, general.endDtTime.SqlValue, general.done.SqlValue, general.purpose.SqlValue, general.carId.SqlValue, general.strRun.SqlValue, general.endRun.SqlValue, 
				general.flCnsTypeId.SqlValue, general.flTypeId.SqlValue, general.rflFlTypeId.SqlValue, general.rflQuantity.SqlValue
			);
		}

		protected override string SqlUpdate() {
			// Placeholder 0 is the record Id and 1 to 11 the editor values; DrvEmployeeId is not
			// set, so an update keeps the driver stored at insert.
			return Tools.Arguments(@"
					update Trips 
					set StrDtTime = {1}, EndDtTime = {2}, Done = {3}, Purpose = {4}, CarId = {5}, StrRun = {6}, EndRun = {7}, FlCnsTypeId = {8}, 
						FlTypeId = {9}, RflFlTypeId = {10}, RflQuantity = {11}
					where Id = {0}
				", Tools.ToSql(Id), 
				general.strDtTime.SqlValue, general.endDtTime.SqlValue, general.done.SqlValue, general.purpose.SqlValue, general.carId.SqlValue, general.strRun.SqlValue, general.endRun.SqlValue, 
				general.flCnsTypeId.SqlValue, general.flTypeId.SqlValue, general.rflFlTypeId.SqlValue, general.rflQuantity.SqlValue
			);
		}

		protected class General : Page {
			public Optimum.DtTime.Editor strDtTime = new Optimum.DtTime.Editor(R.start) {
				Value = DateTime.Now,
			};
			public Optimum.DtTime.Editor endDtTime = new Optimum.DtTime.Editor(R.end);
			public Optimum.Bool.Editor done = new Optimum.Bool.Editor(R.done, false);
			public Optimum.SmlNotes.Editor purpose = new Optimum.SmlNotes.Editor(R.purpose);
			public Optimum.Cnt.CarId.Editor carId = new Optimum.Cnt.CarId.Editor(R.carId) {
				Optional = true,
			};
			public Optimum.CarRun.Editor strRun = new Optimum.CarRun.Editor(R.strRun) {
				Optional = true,
			};
			public Optimum.CarRun.Editor tripRun = new Optimum.CarRun.Editor(R.tripRun) {
				Optional = true,
			};
			public Optimum.CarRun.Editor endRun = new Optimum.CarRun.Editor(R.endRun) {
				Optional = true,
			};
			public Optimum.Cnt.FlCnsTypeId.Editor flCnsTypeId = new Optimum.Cnt.FlCnsTypeId.Editor(R.flCnsTypeId) {
				Optional = true,
			};
			public Optimum.Cnt.FlTypeId.Editor flTypeId = new Optimum.Cnt.FlTypeId.Editor(R.flTypeId) {
				Optional = true,
			};
			public Optimum.Cnt.FlTypeId.Editor rflFlTypeId = new Optimum.Cnt.FlTypeId.Editor(R. rflFlTypeId) {
				Optional = true,
			};
			public Optimum.Cnt.FlQuantity.Editor rflQuantity = new Optimum.Cnt.FlQuantity.Editor(R.rflQuantityLong) {
				Optional = true,
			};

			public General()
			: base(Texts.general) {
				// Only these five editors have change handlers here; the rest are only read when
				// saving.
				done.ValueModified += done_ValueModified;
				carId.ValueModified += carId_ValueModified;
				strRun.ValueModified += strRun_ValueModified;
				tripRun.ValueModified += tripRun_ValueModified;
				endRun.ValueModified += endRun_ValueModified;
			}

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

			/// <summary>
			/// Does nothing while done has no value; otherwise the car, run and fuel editors are
			/// enabled only when done is true, and false also clears them. The refuel fields are
			/// never touched. Public so SetData can call it.
			/// </summary>
			public void done_ValueModified(object sender, EventArgs e) {
				try {
					if (done.HasValue) {
						carId.Enabled = strRun.Enabled = tripRun.Enabled = endRun.Enabled = flCnsTypeId.Enabled = flTypeId.Enabled = done.Value.Value;
						if (!done.Value.Value) {
							carId.ClearValue();
							strRun.ClearValue();
							tripRun.ClearValue();
							endRun.ClearValue();
							flCnsTypeId.ClearValue();
							flTypeId.ClearValue();
						}
					}
				} catch (Exception error) {
					Messaging.ShowError(error);
				}
			}

			void carId_ValueModified(object sender, EventArgs e) {
				try {
					if (carId.HasValue) {
						// With a car picked, its default fuel types are filled in and the start
						// run becomes the largest end run among that car's trips; if no car row
						// comes back nothing changes. Clearing the car clears these three fields.
						string sqlComm = Tools.Arguments(@"
								select DflFlCnsTypeId, DflFlTypeId, (select max(EndRun) from Trips where CarId = T.Id) Run
								from Cars T
								where Id = {0}
							", carId.SqlValue
						);
						DataRow row = Settings.Server.GetDataRow(sqlComm);
						if (row != null) {
							strRun.Value = Tools.ToDecimal(row["Run"]);
							flCnsTypeId.Value = Tools.ToInt(row["DflFlCnsTypeId"]);
							flTypeId.Value = Tools.ToInt(row["DflFlTypeId"]);
						}
					} else {
						strRun.Value = null;
						flCnsTypeId.Value = null;
						flTypeId.Value = null;
					}
				} catch (Exception error) {
					Messaging.ShowError(error);
				}
			}

			void strRun_ValueModified(object sender, EventArgs e) {
				try {
					// With an end known, the trip run is derived; otherwise end = start + trip,
					// e.g. 45200 + 150 = 45350. Nullable arithmetic yields null if an operand is
					// null.
					if (endRun.HasValue)
						tripRun.Value = endRun.Value - strRun.Value;
					else
						endRun.Value = strRun.Value + tripRun.Value;
				} catch (Exception error) {
					Messaging.ShowError(error);
				}
			}

			void tripRun_ValueModified(object sender, EventArgs e) {
				try {
					// A known start is kept and the end moved; only without a start is the start
					// back-computed as end minus trip.
					if (strRun.HasValue)
						endRun.Value = strRun.Value + tripRun.Value;
					else
						strRun.Value = endRun.Value - tripRun.Value;
				} catch (Exception error) {
					Messaging.ShowError(error);
				}
			}

			public void endRun_ValueModified(object sender, EventArgs e) {
				try {
					// A known start anchors the calculation, so changing the end changes the trip
					// run; without one the start is derived, e.g. 45350 - 150 = 45200. Public so
					// SetData can call it.
					if (strRun.HasValue)
						tripRun.Value = endRun.Value - strRun.Value;
					else
						strRun.Value = endRun.Value - tripRun.Value;
				} catch (Exception error) {
					Messaging.ShowError(error);
				}
			}

		}

	}
}
