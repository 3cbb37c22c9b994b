/*
 * Detail activity for a contacts process. It keeps the inherited process pages but swaps the first
 * for one that also shows the linked company and contact person. That page loads the inherited
 * data first, then reads the TrdContacts row for the process.
 */
using Android.App;
using Android.Content.PM;
using System.Collections.Generic;

#pragma warning disable IDE0022

namespace Optimum.Trd.Processes.Contacts;

[Activity(ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
class Detail : Wrk.Processes.Detail {

	/// <summary>
	/// Replaces the page at index 0 with this file's General, keeping the other pages in order.
	/// </summary>
	protected override List<Library.DetailPage> CreateDetailPages() {
		var pages = base.CreateDetailPages();
		pages.RemoveAt(0);
		pages.Insert(0, new General());
		return pages;
	}

	protected new class General : Wrk.Processes.Detail.General {
		protected Trd.CompanyId.Reader companyId = new(R.companyId);

		protected CntPersonId.Reader cntPersonId = new(R.cntPersonId);

		/// <summary>
		/// The contact group and a general separator come first, then the base page adds its fields
		/// beneath them.
		/// </summary>
		protected override void CreatePage() {
			AddFragment(new Library.GroupSeparator(R.contact));
			AddFragment(new Library.Entry(companyId));
			AddFragment(new Library.Entry(cntPersonId));
			AddFragment(new Library.GroupSeparator(Library.Texts.general));
			// General
			base.CreatePage();
		}

		protected override void SetData(string sqlId) {
			// General
			base.SetData(sqlId);
			// The contact row is read only when id parses as an integer and has a value; otherwise
			// both contact fields are left untouched.
			if (int.TryParse(id.Value.ToString(), out int processId)) {
				if (id.HasValue) {
					// Left joins keep the row when the company or person is missing, with nulls in
					// those columns.
					var dr = Library.Tools.GetDataRow(Library.Tools.Arguments(@"
								select T2.Id CompanyId, T2.Name CmpName, T2.Color CmpColor, T3.Id CntPersonId, T3.FllName CntPrsFllName, T3.Color CntPrsColor
								from TrdContacts T1
									left join Companies T2 on T2.Id = T1.CompanyId
									left join CntPersons T3 on T3.Id = T1.CntPersonId
								where T1.ProcessId = {0}
							", Library.Tools.ToSql(processId)),
						Settings.Server);
					// Only a missing TrdContacts row for the process throws.
					if (dr != null) {
						companyId.Value = Library.Tools.GetIdValue(dr, "CompanyId", "CmpName", "CmpColor");
						cntPersonId.Value = Library.Tools.GetIdValue(dr, "CntPersonId", "CntPrsFllName", "CntPrsColor");
					} else
						throw new Library.RecordNotFoundException();
				}
			}
		}
	}
}
