/*
 * Shows a service process in detail, placing a service page in front of the pages the base process
 * detail provides. The page holds one reader per service field, adds an entry for each in
 * CreatePage, and fills them in SetData from a single query keyed by the process id. That query
 * also works out the time worked from the process's tasks whose task type name equals EndJob,
 * rounded up to quarter hours.
 */
using Android.App;
using Android.Content.PM;
using Optimum.Library;
using Optimum.Wrk.Processes;
using System.Collections.Generic;

namespace daltanix.Trd.Processes.Service
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    class Detail : Optimum.Wrk.Processes.Detail
    {
        protected override List<DetailPage> CreateDetailPages()
        {
            var pages = base.CreateDetailPages();

            // Index 0 puts the service page first, and the base pages keep their relative order
            // after it.
            pages.Insert(0, new Service());

            return pages;
        }

        /// <summary>
        /// Task type name matched against PrcTasks.Name in SetData; only tasks of this type count
        /// toward the time worked.
        /// </summary>
        const string EndJob = "Darbo pabaiga";

        /// <summary>
        /// Page built from per-field readers created along with the page, so CreatePage and SetData
        /// work on the same instances.
        /// </summary>
        class Service : DetailPage
        {
            public Service() : base("Servisas") { }

            Optimum.Trd.CompanyId.Reader cstCompanyId = new Optimum.Trd.CompanyId.Reader("Klientas");
            Optimum.FllName.Reader clnPrsFllName = new Optimum.FllName.Reader("Kviečiantysis asmuo");
            Optimum.Org.Phone.Reader clnPrsPhone = new Optimum.Org.Phone.Reader("Telefonas", true);
            Optimum.FllName.Reader rcvPrsFllName = new Optimum.FllName.Reader("Priimantis asmuo");
            Optimum.Org.Phone.Reader rcvPrsPhone = new Optimum.Org.Phone.Reader("Telefonas", true);
            Optimum.FllName.Reader rprCntPrsFllName = new Optimum.FllName.Reader("Ataskaitos gavėjas");
            Optimum.Org.EMails.Reader rprCntPrsEMails = new Optimum.Org.EMails.Reader("El. paštas");
            Optimum.FllName.Reader invCntPrsFllName = new Optimum.FllName.Reader("Sąskaitos-faktūros gavėjas");
            Optimum.Org.EMails.Reader invCntPrsEMails = new Optimum.Org.EMails.Reader("El. paštas");
            Optimum.Org.ProjectId.Reader projectId = new Optimum.Org.ProjectId.Reader("Projektas");
            Optimum.Notes.Reader prbDescription = new Optimum.Notes.Reader("Problemos aprašymas");
            Optimum.DtTime.Reader vstDtTime = new Optimum.DtTime.Reader("Vizito data ir laikas");
            daltanix.Wrk.JobTypeId.Reader jobTypeId = new daltanix.Wrk.JobTypeId.Reader("Darbų kategorija");
            Optimum.CarRun.Reader carRun = new Optimum.CarRun.Reader("Nuvažiuotas atstumas");
            Optimum.Hours.Reader wrkDuration = new Optimum.Hours.Reader("Dirbtas laikas");
            Optimum.Notes.Reader jobDescription = new Optimum.Notes.Reader("Darbo aprašymas");
            Optimum.Notes.Reader intNotes = new Optimum.Notes.Reader("Vidinės pastabos");

            protected override void CreatePage()
            {
                // One entry per reader, added in the same order as the fields are declared.
                AddFragment(new Entry(cstCompanyId));
                AddFragment(new Entry(clnPrsFllName));
                AddFragment(new Entry(clnPrsPhone));
                AddFragment(new Entry(rcvPrsFllName));
                AddFragment(new Entry(rcvPrsPhone));
                AddFragment(new Entry(rprCntPrsFllName));
                AddFragment(new Entry(rprCntPrsEMails));
                AddFragment(new Entry(invCntPrsFllName));
                AddFragment(new Entry(invCntPrsEMails));
                AddFragment(new Entry(projectId));
                AddFragment(new Entry(prbDescription));
                AddFragment(new Entry(vstDtTime));
                AddFragment(new Entry(jobTypeId));
                AddFragment(new Entry(carRun));
                AddFragment(new Entry(wrkDuration));
                AddFragment(new Entry(jobDescription));
                AddFragment(new Entry(intNotes));
            }

            protected override void SetData(string sqlId)
            {
                // The CTE sums the minutes between InsDtTime and ExcDtTime over the process's
                // EndJob tasks, divides by 15.0, rounds up and multiplies by 0.25, giving hours in
                // quarter steps. For example, 50 minutes gives 3.33, which rounds up to 4 and
                // becomes 1.00; 70 minutes gives 5, which becomes 1.25. An aggregate with no
                // grouping returns one row even when no task matches, with a null sum, so the
                // cross join never removes the service row. Companies, Processes and Projects are
                // inner joins, so a service that lacks any of them yields no row.
                var sqlText = Tools.Arguments(
					@"
						;with Q (WrkDuration) as
						(
							select ceiling(sum(datediff(mi, T1.InsDtTime, T1.ExcDtTime)) / 15.0) * 0.25
							from Tasks T1
								join PrcTasks T2 on T2.Id = T1.PrcTaskId
							where T1.ProcessId = {0}
								and T2.Name = {1}
						)
						select T1.CompanyId, T2.Name CmpName, T2.Color CmpColor, T1.ClnPrsFllName, T1.ClnPrsPhone, T1.RcvPrsFllName, T1.RcvPrsPhone, T1.RprCntPrsFllName, T1.RprCntPrsEMails,
							T1.InvCntPrsFllName, T1.InvCntPrsEMails, T3.ProjectId, T4.FllCode PrjFllCode, T1.PrbDescription, T1.VstDtTime, T5.Id JobTypeId, T5.Name JobTypeName, T1.CarRun,
							T8.WrkDuration, T1.JobDescription, T1.IntNotes, T6.No InvoiceNo
						from Services T1
							join Companies T2 on T2.Id = T1.CompanyId
							join Processes T3 on T3.Id = T1.ProcessId 
							join Projects T4 on T4.Id = T3.ProjectId
							left join JobTypes T5 on T5.Id = JobTypeId
							left join Invoices T6 on T6.Id = T1.InvoiceId
							cross join Q T8
						where ProcessId = {0}
                    ", 
                    sqlId,
                    Tools.ToSql(EndJob)
				);

                // Gives the single matching row, or null when the joins find nothing.
                var row = Optimum.Settings.Server.GetDataRow(sqlText);

                // With no row, the readers keep whatever values they already held; nothing is
                // thrown here.
                if (row != null)
                {
                    // Id, display name and colour are combined into one value for the company
                    // reader.
                    cstCompanyId.Value = Tools.GetIdValue(row, columnId: "CompanyId", columnName: "CmpName", columnColor: "CmpColor");
                    clnPrsFllName.Value = row["ClnPrsFllName"].ToString();
                    clnPrsPhone.Value = row["ClnPrsPhone"].ToString();
                    rcvPrsFllName.Value = row["RcvPrsFllName"].ToString();
                    rcvPrsPhone.Value = row["RcvPrsPhone"].ToString();
                    rprCntPrsFllName.Value = row["RprCntPrsFllName"].ToString();
                    rprCntPrsEMails.Value = row["RprCntPrsEMails"].ToString();
                    invCntPrsFllName.Value = row["InvCntPrsFllName"].ToString();
                    invCntPrsEMails.Value = row["InvCntPrsEMails"].ToString();
                    projectId.Value = Tools.GetIdValue(row, columnId: "ProjectId", columnName: "PrjFllCode");
                    prbDescription.Value = row["PrbDescription"].ToString();
                    vstDtTime.Value = Tools.ToDateTime(row["VstDtTime"]);
                    // JobTypeId and JobTypeName come from a left join, so both may be null.
                    jobTypeId.Value = Tools.GetIdValue(row, columnId: "JobTypeId", columnName: "JobTypeName");
                    carRun.Value = Tools.ToDecimal(row["CarRun"]);
                    // Quarter-hour total from the CTE; it is null when the process has no EndJob
                    // tasks.
                    wrkDuration.Value = Tools.ToDecimal(row["WrkDuration"]);
                    jobDescription.Value = row["JobDescription"].ToString();
                    intNotes.Value = row["IntNotes"].ToString();
                }
            }
        }
    }
}
