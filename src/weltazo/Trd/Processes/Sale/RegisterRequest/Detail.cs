/*
 * Shows a sale task with the customer company and contact person added above the shared task data.
 * The base task view's first page is replaced by General, which lists those two readers first and,
 * after the base data is loaded, finds them through the task's process in the Sales table.
 */
using Android.App;
using Android.Content.PM;
using Optimum.Library;
using Optimum.Wrk.Tasks;
using System.Collections.Generic;

namespace weltazo.Trd.Processes.Sale.RegisterRequest
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Optimum.Library.Managements.LocalizationManager.LOCALIZATION_ACTIVITY_CYCLE)]
	internal class Detail : Optimum.Wrk.Tasks.Detail
	{
		protected override List<DetailPage> CreateDetailPages()
		{
			List<DetailPage> pages = base.CreateDetailPages();
			pages.RemoveAt(0);
			pages.Insert(0, new General());
			return pages;
		}

		protected class General : Optimum.Wrk.Tasks.Detail.General
		{
			protected override void CreatePage()
			{
				AddFragment(new Optimum.Library.GroupSeparator("Užsakymo valdymas"));
				AddFragment(new Optimum.Library.Entry(cstCompanyId));
				AddFragment(new Optimum.Library.Entry(cstCntPersonsId));
				base.CreatePage();
			}

			protected override void SetData(string sqlId)
			{
				base.SetData(sqlId);
				// Here sqlId is a task id: the task leads to its process, and the process to its
				// sale; inner joins mean a missing company or contact person gives no row.
				System.Data.DataRow dr = Optimum.Library.Tools.GetDataRow(Optimum.Library.Tools.Arguments(@"
						select T3.Id CstCompanyId, T3.Name CstCmpName, T3.Color CstCmpColor, T4.Id CstCntPersonId, T4.FllName CstCntPrsFllName, T4.Color CstCntPrsColor
						from Tasks T1
							join Sales T2 on T2.ProcessId = T1.ProcessId
							join Companies T3 on T3.Id = T2.CstCompanyId
							join CntPersons T4 on T4.Id = T2.CstCntPersonId
						where T1.Id = {0}
					", sqlId), Optimum.Settings.Server);
				// With no row the page throws RecordNotFoundException after the base data has
				// already been set.
				if (dr != null)
				{
					cstCompanyId.Value = Optimum.Library.Tools.GetIdValue(dr, "CstCompanyId", "CstCmpName", "CstCmpColor");
					cstCntPersonsId.Value = Optimum.Library.Tools.GetIdValue(dr, "CstCntPersonId", "CstCntPrsFllName", "CstCntPrsColor");
				}
				else
					throw new Optimum.Library.RecordNotFoundException();
			}

			protected Optimum.Trd.CompanyId.Reader cstCompanyId = new Optimum.Trd.CompanyId.Reader("Klientas");
			protected Optimum.Trd.CntPersonId.Reader cstCntPersonsId = new Optimum.Trd.CntPersonId.Reader("Kontaktinis asmuo");
		}
	}
}
