/*
 * Screen for the technician-assignment task of a service process. It puts a "Servisas" page in
 * front of the pages the base task screen provides. SetData loads the service's client, report
 * contact, project, address and notes from the server. On save, the base task's SQL and a stored
 * procedure call run in one server transaction. The readers only display loaded values; the editor
 * fields are what SqlSave sends back.
 */
using Android.App;
using Android.Content.PM;
using Android.Provider;
using System.Collections.Generic;
using System.Linq;
using static Optimum.Library.Tools;

namespace daltanix.Trd.Processes.Service.AssignTechnician
{
	using Optimum.Library;
	using Org;
	using Wrk;

	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	class Execute : Optimum.Wrk.Tasks.Execute
	{
		public Optimum.Trd.CompanyId.Reader companyId = new Optimum.Trd.CompanyId.Reader("Klientas");
		public Optimum.FllName.Editor rprCntPrsFllName = new Optimum.FllName.Editor("Ataskaitos gavėjas") { Optional = true };
		public Optimum.Org.EMails.Editor rprCntPrsEMails = new Optimum.Org.EMails.Editor("El. paštas", false) { Optional = true };
		public Optimum.Org.ProjectId.Reader projectId = new Optimum.Org.ProjectId.Reader("Projektas");
		/// <summary>
		/// A field initializer cannot reference the pstCode and cityId instance fields, so this
		/// reader is left null here and built in SetData.
		/// </summary>
		public daltanix.Org.Address.Reader address;
		public Optimum.Org.PstCode.Reader pstCode = new Optimum.Org.PstCode.Reader("Pašto indeksas");
		public Optimum.Org.CityId.Reader cityId = new Optimum.Org.CityId.Reader("Miestas");
		public Optimum.Notes.Reader prbDescription = new Optimum.Notes.Reader("Problemos aprašymas");
		public Optimum.Notes.Editor intNotes = new Optimum.Notes.Editor("Vidinės pastabos", false) { Optional = true };
		public Optimum.DtTime.Editor vstDtTime = new Optimum.DtTime.Editor("Vizito data ir laikas");
		public daltanix.Wrk.JobTypeId.Editor jobTypeId = new daltanix.Wrk.JobTypeId.Editor("Darbų kategorija");
		public Optimum.Wrk.Priority.Editor priority = new Optimum.Wrk.Priority.Editor("Prioritetas", false);

		protected override List<Page> CreatePages()
		{
			var result = base.CreatePages();
			// Index 0 puts the service page before every page the base class returns.
			result.Insert(0, new Service());
			return result;
		}

		protected class Service : Page
		{
			public Service() : base("Servisas") { }

			protected override void CreatePage()
			{
				// Each field is reached through the owning Execute activity, so the page shows the
				// same objects that SetData fills and SqlSave reads.
				AddFragment(new Entry(((Execute)Activity).companyId));
				AddFragment(new Entry(((Execute)Activity).rprCntPrsFllName));
				AddFragment(new Entry(((Execute)Activity).rprCntPrsEMails));
				AddFragment(new Entry(((Execute)Activity).projectId));
				AddFragment(new Entry(((Execute)Activity).address));
				AddFragment(new Entry(((Execute)Activity).prbDescription));
				AddFragment(new Entry(((Execute)Activity).intNotes));
				AddFragment(new Entry(((Execute)Activity).vstDtTime));
				// The separator is labelled with the current process task's name and sits between
				// the loaded service details and the job type and priority editors.
				AddFragment(new GroupSeparator(((Execute)Activity).prcTaskId.Value.Name));
				AddFragment(new Entry(((Execute)Activity).jobTypeId));
				AddFragment(new Entry(((Execute)Activity).priority));
			}
		}

		protected override void SetData()
		{
			base.SetData();
			// Reads one row for the current process. Cities is a left join, so a project without a
			// city still returns a row, with null CityId and CtName.
			var dr = Tools.GetDataRow(Tools.Arguments(@"
					declare @ProcessId dtProcessId

					select @ProcessId = {0}

					select T2.Id CompanyId, T2.Name CmpName, T2.Color CmpColor, T1.RprCntPrsFllName, T1.RprCntPrsEMails, T3.ProjectId, T1.PrbDescription, T4.Name PrjName, T4.Address, T4.PstCode,
						T4.CityId, T5.Name CtName, T1.IntNotes, T1.VstDtTime
					from Services T1
						join Companies T2 on T2.Id = T1.CompanyId
						join Processes T3 on T3.Id = T1.ProcessId 
						join Projects T4 on T4.Id = T3.ProjectId
						left join Cities T5 on T5.Id = T4.CityId
					where T1.ProcessId = @ProcessId
				", processId.Value.Id.ToSql()), Optimum.Settings.Server);
			// When no service row matches, every field keeps its initial value.
			if (dr != null)
			{
				companyId.Value = Tools.GetIdValue(dr, "CompanyId", "CmpName", "CmpColor");
				rprCntPrsFllName.Value = dr["RprCntPrsFllName"].ToString();
				rprCntPrsEMails.Value = dr["RprCntPrsEMails"].ToString();
				projectId.Value = Tools.GetIdValue(dr, "ProjectId", "PrjName");
				// The reader is created once; later SetData calls only refresh its value.
				if (address == null)
					address = new daltanix.Org.Address.Reader("Adresas", pstCode,cityId);
				address.Value = dr["Address"].ToString();
				pstCode.Value = dr["PstCode"].ToString();
				cityId.Value = Tools.GetIdValue(dr, "CityId", "CtName");
				prbDescription.Value = dr["PrbDescription"].ToString();
				intNotes.Value = dr["IntNotes"].ToString();
				vstDtTime.Value = Tools.ToDateTime(dr["VstDtTime"]);
			}
		}

		protected override string SqlSave()
		{
			// The base task's SQL ({0}) runs first, inside the same transaction as the procedure,
			// and any error in the try block goes to spErrHandler. The seven values after it are
			// passed by position, so their order must follow the procedure's parameter list.
			return Tools.Arguments(@"
					begin try
						begin transaction

						{0}

						execute spService_AssignTechnician_Execute {1}, {2}, {3}, {4}, {5}, {6}, {7}

						commit transaction
					end try
					begin catch
						execute spErrHandler
					end catch
				", base.SqlSave(), id.SqlValue, rprCntPrsFllName.SqlValue, rprCntPrsEMails.SqlValue, intNotes.SqlValue, jobTypeId.SqlValue, priority.SqlValue, vstDtTime.SqlValue);
		}
	}
}
