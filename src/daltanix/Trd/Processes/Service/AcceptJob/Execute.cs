/*
 * Drives the accept-or-refuse step of a service job task. SetData loads the service's customer,
 * contact, project, address and visit details by process id into the public readers, and the
 * Service page, placed first, shows them as entries. A known visit time becomes the required
 * deadline of the accept route, and the refuse route is assigned to the employee of the task this
 * one came from.
 */
using Android.App;
using Android.Content.PM;
using Optimum;
using Optimum.Library;
using System.Collections.Generic;

namespace daltanix.Trd.Processes.Service.AcceptJob
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Optimum.Library.Managements.LocalizationManager.LOCALIZATION_ACTIVITY_CYCLE)]
	internal class Execute : Optimum.Wrk.Tasks.Execute
	{
		protected override List<Optimum.Library.Page> CreatePages()
		{
			List<Optimum.Library.Page> pages = base.CreatePages();
			// Index 0 puts the service summary ahead of the pages the base task activity supplies.
			pages.Insert(0, new Service());
			return pages;
		}

		protected override void SetData()
		{
			base.SetData();
			// Inner joins require company, process and project rows, so otherwise no row comes
			// back and the readers keep their prior values; job type and city are left joins and
			// may be null.
			System.Data.DataRow dr = Tools.GetDataRow(Tools.Arguments(@"
					select T2.Id CompanyId, T2.Name CmpName, T2.Color CmpColor, T1.RcvPrsFllName, T1.RcvPrsPhone, T4.Id ProjectId, T4.Name PrjName, T5.Name JobTpName, T1.PrbDescription, T1.IntNotes,
						T1.VstDtTime, T4.Address, T4.PstCode, T4.CityId, T6.Name CtName
					from Services T1
						join Companies T2 on T2.Id = T1.CompanyId
						join Processes T3 on T3.Id = T1.ProcessId 
						join Projects T4 on T4.Id = T3.ProjectId
						left join JobTypes T5 on T5.Id = T1.JobTypeId
						left join Cities T6 on T6.Id = T4.CityId
					where T1.ProcessId = {0}
				", Tools.ToSql(processId.Value.Id)), Settings.Server);
			if (dr != null)
			{
				companyId.Value = Tools.GetIdValue(dr, "CompanyId", "CmpName", "CmpColor");
				rcvPrsFllName.Value = dr["RcvPrsFllName"].ToString();
				rcvPrsPhone.Value = dr["RcvPrsPhone"].ToString();
				projectId.Value = Tools.GetIdValue(dr, "ProjectId", "PrjName");
				// The address reader is created here on first load, wired to the pstCode and
				// cityId fields, so it stays null until SetData has run.
				if (address == null)
					address = new Org.Address.Reader("Adresas", pstCode, cityId);
				address.Value = dr["Address"].ToString();
				pstCode.Value = dr["PstCode"].ToString();
				cityId.Value = Tools.GetIdValue(dr, "CityId", "CtName");
				// A missing job type comes back as DBNull, whose ToString() is an empty string.
				jobTpName.Value = dr["JobTpName"].ToString();
				prbDescription.Value = dr["PrbDescription"].ToString();
				intNotes.Value = dr["IntNotes"].ToString();
				vstDtTime.Value = Tools.ToDateTime(dr["VstDtTime"]);
			}
			// Checked outside the row test, so a value left from before still applies when no row
			// is found.
			if (vstDtTime.HasValue)
			{
				Route route = GetRoute(AcceptJob, SearchBy.RouteName);
				route.DlnDtTime.Optional = false;
				route.DlnDtTime.Value = vstDtTime.Value;
			}
			// T2 is this task and T1 the task it was created from; that task's employee becomes
			// the refuse route's employee.
			GetRoute(RefuseJob, SearchBy.RouteName).EmployeeId.Value = Tools.ToInt(Tools.GetDataCell(Tools.Arguments(@"
					select T1.EmployeeId
					from Tasks T1
						join Tasks T2 on T2.SourceId = T1.Id
					where T2.Id = {0}
				", id.SqlValue), Settings.Server));
		}

		protected class Service : Optimum.Library.Page
		{
			public Service()
				: base("Servisas")
			{
			}

			/// <summary>
			/// Casts Activity to Execute, so the page only works when hosted by this activity;
			/// postal code and city get no entries of their own because the address text carries
			/// them.
			/// </summary>
			protected override void CreatePage()
			{
				AddFragment(new Optimum.Library.Entry(((Execute)Activity).companyId));
				AddFragment(new Optimum.Library.Entry(((Execute)Activity).rcvPrsFllName));
				AddFragment(new Optimum.Library.Entry(((Execute)Activity).rcvPrsPhone));
				AddFragment(new Optimum.Library.Entry(((Execute)Activity).projectId));
				AddFragment(new Optimum.Library.Entry(((Execute)Activity).address));
				AddFragment(new Optimum.Library.Entry(((Execute)Activity).prbDescription));
				AddFragment(new Optimum.Library.Entry(((Execute)Activity).intNotes));
				AddFragment(new Optimum.Library.Entry(((Execute)Activity).vstDtTime));
				AddFragment(new Optimum.Library.Entry(((Execute)Activity).jobTpName));
			}
		}

		/// <summary>
		/// These are looked up as route names, so they have to match the names the routes carry.
		/// </summary>
		private const string AcceptJob = "Darbo imuosi";
		private const string RefuseJob = "Darbo nesiimu";
		public Optimum.Trd.CompanyId.Reader companyId = new Optimum.Trd.CompanyId.Reader("Klientas");
		public Optimum.FllName.Reader rcvPrsFllName = new Optimum.FllName.Reader("Priimantis asmuo");
		public Optimum.Org.Phone.Reader rcvPrsPhone = new Optimum.Org.Phone.Reader("Priimančiojo telefonas", true, false);
		public Optimum.Org.ProjectId.Reader projectId = new Optimum.Org.ProjectId.Reader("Projektas");
		public Org.Address.Reader address;
		public Optimum.Org.PstCode.Reader pstCode = new Optimum.Org.PstCode.Reader("Pašto indeksas");
		public Optimum.Org.CityId.Reader cityId = new Optimum.Org.CityId.Reader("Miestas");
		public Optimum.Notes.Reader prbDescription = new Optimum.Notes.Reader("Problemos aprašymas");
		public Optimum.Notes.Reader intNotes = new Optimum.Notes.Reader("Vidinės pastabos");
		public Optimum.DtTime.Reader vstDtTime = new Optimum.DtTime.Reader("Vizito data ir laikas");
		public daltanix.Wrk.JobTpName.Reader jobTpName = new Wrk.JobTpName.Reader("Darbų kategorija");
	}
}
