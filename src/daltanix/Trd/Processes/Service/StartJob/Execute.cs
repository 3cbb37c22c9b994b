/*
 * Drives the start-job task screen of a service process, adding a service summary page before the
 * base task pages. SetData runs the base load first, then reads the service, its company, project,
 * job type and city for the current process into public fields on the activity. The nested page
 * reaches those fields by casting its activity to Execute. The address reader is only created in
 * SetData, so SetData must run before the page's CreatePage. Saving runs the base save SQL and a
 * stored procedure call, given the task id and the car run, in one transaction.
 */
using Android.App;
using Android.Content.PM;
using Optimum.Library;
using Optimum.Wrk.Tasks;
using System.Collections.Generic;

namespace daltanix.Trd.Processes.Service.StartJob
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    class Execute : Optimum.Wrk.Tasks.Execute
    {
        protected override List<Page> CreatePages()
        {
            var pages = base.CreatePages();

            pages.Insert(0, new Service());

            return pages;
        }

        protected override void SetData()
        {
            // Called first because the query below reads processId.Value.Id.
            base.SetData();

            // The inner joins to Companies, Processes and Projects mean that a service lacking any
            // of them returns no row; job type and city are left joins.
            var row = Tools.GetDataRow(Tools.Arguments(
				@"
					select T2.Id CompanyId, T2.Name CmpName, T2.Color CmpColor, T1.RcvPrsFllName, T1.RcvPrsPhone, T4.Id ProjectId, T4.Name PrjName, T5.Name JobTpName, T1.PrbDescription, T1.IntNotes,
						T4.Address, T4.PstCode, T4.CityId, T6.Name CtName, T1.CarRun
					from Services T1
						join Companies T2 on T2.Id = T1.CompanyId
						join Processes T3 on T3.Id = T1.ProcessId 
						join Projects T4 on T4.Id = T3.ProjectId
						left join JobTypes T5 on T5.Id = T1.JobTypeId
						left join Cities T6 on T6.Id = T4.CityId
					where T1.ProcessId = {0}
				",
				Tools.ToSql(processId.Value.Id)
			), Optimum.Settings.Server);

            // With no row, the fields keep their earlier values.
            if (row != null)
            {
                companyId.Value = Tools.GetIdValue(row, columnId: "CompanyId", columnName: "CmpName", columnColor: "CmpColor");
                rcvPrsFllName.Value = row["RcvPrsFllName"].ToString();
                rcvPrsPhone.Value = row["RcvPrsPhone"].ToString();
                projectId.Value = Tools.GetIdValue(row, columnId: "ProjectId", columnName: "PrjName");
                // Created once and reused on later loads; it takes the pstCode and cityId readers,
                // which the field initialisers have already built.
                address ??= new daltanix.Org.Address.Reader("Adresas", pstCode, cityId);
                address.Value = row["Address"].ToString();
                pstCode.Value = row["PstCode"].ToString();
                cityId.Value = Tools.GetIdValue(row, columnId: "CityId", columnName: "CtName");
                prbDescription.Value = row["PrbDescription"].ToString();
                intNotes.Value = row["IntNotes"].ToString();
                jobTpName.Value = row["JobTpName"].ToString();
                carRun.Value = Tools.ToDecimal(row["CarRun"]);
            }
        }

        /// <summary>
        /// Works only inside an Execute activity, since every value it shows is read from that
        /// activity's fields.
        /// </summary>
        protected class Service : Page
        {
            public Service() : base("Servisas") { }

            protected override void CreatePage()
            {
                AddFragment(new Entry((this.Activity as Execute).companyId));
                AddFragment(new Entry((this.Activity as Execute).rcvPrsFllName));
                AddFragment(new Entry((this.Activity as Execute).rcvPrsPhone));
                AddFragment(new Entry((this.Activity as Execute).projectId));
                AddFragment(new Entry((this.Activity as Execute).address));
                AddFragment(new Entry((this.Activity as Execute).prbDescription));
                AddFragment(new Entry((this.Activity as Execute).intNotes));
                AddFragment(new Entry((this.Activity as Execute).jobTpName));
                // Separator labelled with the current task's name, splitting the service details
                // from the car run editor below.
                AddFragment(new GroupSeparator((this.Activity as Execute).prcTaskId.Value.Name));
                AddFragment(new Entry((this.Activity as Execute).carRun));
            }
        }

        public Optimum.Trd.CompanyId.Reader companyId = new Optimum.Trd.CompanyId.Reader("Klientas");
        public Optimum.FllName.Reader rcvPrsFllName = new Optimum.FllName.Reader("Priimantis asmuo");
        public Optimum.Org.Phone.Reader rcvPrsPhone = new Optimum.Org.Phone.Reader("Priimančiojo telefonas", true);
        public Optimum.Org.ProjectId.Reader projectId = new Optimum.Org.ProjectId.Reader("Projektas");
        public Optimum.Notes.Reader prbDescription = new Optimum.Notes.Reader("Problemos aprašymas");
        public Optimum.Notes.Reader intNotes = new Optimum.Notes.Reader("Vidinės pastabos");
        public daltanix.Wrk.JobTpName.Reader jobTpName = new daltanix.Wrk.JobTpName.Reader("Darbų kategorija");
        public Optimum.Org.PstCode.Reader pstCode = new Optimum.Org.PstCode.Reader("Pašto indeksas");
        public Optimum.Org.CityId.Reader cityId = new Optimum.Org.CityId.Reader("Miestas");
        /// <summary>
        /// The only editor here; its value goes to the stored procedure on save.
        /// </summary>
        public Optimum.CarRun.Editor carRun = new Optimum.CarRun.Editor("Nuvažiuotas atstumas");
        public daltanix.Org.Address.Reader address;

        protected override string SqlSave()
        {
            // The base save statements run in the same try block and transaction as the procedure
            // call, so commit is reached only if both succeed; any error jumps to spErrHandler.
            return Tools.Arguments(@"
					begin try
						begin transaction

						{0}

						execute spService_StartJob_Execute {1}, {2}

						commit transaction
					end try
					begin catch
						execute spErrHandler
					end catch
				",
			    base.SqlSave(),
                id.SqlValue,
                carRun.SqlValue
			);
        }
    }
}
