/*
 * Shows a sale process with a customer section ahead of the shared general data. The first detail
 * page of the base process view is swapped for General, which adds the customer company and
 * contact person under their own heading and loads them from the Sales row of the process before
 * the base data.
 */
using Android.App;
using Android.Content.PM;
using System.Collections.Generic;
using System.Data;

namespace weltazo.Trd.Processes.Sale
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Optimum.Library.Managements.LocalizationManager.LOCALIZATION_ACTIVITY_CYCLE)]
	internal class Detail : Optimum.Wrk.Processes.Detail
	{
		protected override List<Optimum.Library.DetailPage> CreateDetailPages()
		{
			List<Optimum.Library.DetailPage> pages = base.CreateDetailPages();
			// Removes the base general page so the subclass below takes its slot at index 0.
			pages.RemoveAt(0);
			pages.Insert(0, new General());
			return pages;
		}

		private class General : Optimum.Wrk.Processes.Detail.General
		{
			protected override void CreatePage()
			{
				AddFragment(new Optimum.Library.GroupSeparator("Užsakymo valdymas"));
				AddFragment(new Optimum.Library.Entry(cstCompanyId));
				AddFragment(new Optimum.Library.Entry(cstCntPersonsId));
				AddFragment(new Optimum.Library.GroupSeparator("Bendri duomenys"));
				base.CreatePage();
			}

			protected override void SetData(string sqlId)
			{
				// Both joins are inner, so a sale without a matching company or contact person
				// yields no row and the page throws RecordNotFoundException before the base data
				// loads.
				string sql = Optimum.Library.Tools.Arguments(@"
						select T2.Id CstCompanyId, T2.Name CstCmpName, T2.Color CstCmpColor, T3.Id CstCntPersonId, T3.FllName CstCntPrsFllName, T3.Color CstCntPrsColor
						from Sales T1
							join Companies T2 on T2.Id = T1.CstCompanyId
							join CntPersons T3 on T3.Id = T1.CstCntPersonId
						where T1.ProcessId = {0}
					", sqlId);
				DataRow dr = Optimum.Settings.Server.GetDataRow(sql);
				if (dr != null)
				{
					cstCompanyId.Value = Optimum.Library.Tools.GetIdValue(dr, "CstCompanyId", "CstCmpName", "CstCmpColor");
					cstCntPersonsId.Value = Optimum.Library.Tools.GetIdValue(dr, "CstCntPersonId", "CstCntPrsFllName", "CstCntPrsColor");
				}
				else
					throw new Optimum.Library.RecordNotFoundException();
				base.SetData(sqlId);
			}

			protected Optimum.Trd.CompanyId.Reader cstCompanyId = new Optimum.Trd.CompanyId.Reader("Klientas");
			protected Optimum.Trd.CntPersonId.Reader cstCntPersonsId = new Optimum.Trd.CntPersonId.Reader("Kontaktinis asmuo");
		}
	}
}
