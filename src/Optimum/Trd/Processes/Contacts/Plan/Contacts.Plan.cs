/*
 * Planning step of the contacts process. Detail shows the company and contact person linked to the
 * process above the inherited task detail page. Execute puts the two fields on the execution page
 * as its task parameters say. It restricts the contact-person lookup to the chosen company
 * whenever the company field is present. It saves through spTrdContacts_Plan_Execute in one
 * transaction with the base save SQL.
 */
using Android.App;
using Android.Content.PM;
using System;
using System.Collections.Generic;

#pragma warning disable IDE0022

namespace Optimum.Trd.Processes.Contacts.Plan;

[Activity(ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
class Detail : Wrk.Tasks.Detail {

	/// <summary>
	/// Replaces the first inherited page with this file's General, keeping the rest in order.
	/// </summary>
	protected override List<Library.DetailPage> CreateDetailPages() {
		var pages = base.CreateDetailPages();
		pages.RemoveAt(0);
		pages.Insert(0, new General());
		return pages;
	}

	protected new class General : Wrk.Tasks.Detail.General {
		protected Trd.CompanyId.Reader companyId = new(R.companyId);

		protected CntPersonId.Reader cntPersonId = new(R.cntPersonId);

		/// <summary>
		/// Unlike the process detail, no separator is added before the inherited task fields.
		/// </summary>
		protected override void CreatePage() {
			AddFragment(new Library.GroupSeparator(R.contact));
			AddFragment(new Library.Entry(companyId));
			AddFragment(new Library.Entry(cntPersonId));
			base.CreatePage();
		}

		protected override void SetData(string sqlId) {
			// General
			base.SetData(sqlId);
			// Runs after base.SetData and is keyed by processId.Value.Id. Left joins keep the row
			// when the company or person is missing, with those fields null; only a missing
			// TrdContacts row throws.
			var dr = Library.Tools.GetDataRow(Library.Tools.Arguments(@"
						select T2.Id CompanyId, T2.Name CmpName, T2.Color CmpColor, T3.Id CntPersonId, T3.FllName CntPrsFllName, T3.Color CntPrsColor
						from TrdContacts T1
							left join Companies T2 on T2.Id = T1.CompanyId
							left join CntPersons T3 on T3.Id = T1.CntPersonId
						where T1.ProcessId = {0}
					", Library.Tools.ToSql(processId.Value.Id)),
				Settings.Server);
			if (dr != null) {
				companyId.Value = Library.Tools.GetIdValue(dr, "CompanyId", "CmpName", "CmpColor");
				cntPersonId.Value = Library.Tools.GetIdValue(dr, "CntPersonId", "CntPrsFllName", "CntPrsColor");
			} else
				throw new Library.RecordNotFoundException();
		}
	}
}

[Activity(ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
class Execute : Wrk.Tasks.Execute {
	protected Trd.CompanyId.Editor companyId = new(R.companyId);

	protected CntPersonId.Editor cntPersonId = new(R.cntPersonId);

	protected bool cntPersonIdLocked;

	/// <summary>
	/// With 3 the company field is enabled and not optional; with 2 the contact person is enabled
	/// and optional, by the codes in CreatePages.
	/// </summary>
	[Library.TaskParameter("3")]
	protected int CompanyPresence { get; set; }

	[Library.TaskParameter("2")]
	protected int ContactPersonPresence { get; set; }

	protected override List<Library.Page> CreatePages() {
		var pages = base.CreatePages();
		// The handler is attached before any value is loaded. The person field is inserted at
		// index 1, after the company at index 0.
		companyId.ValueChanged += companyId_ValueChanged;
		companyId.Optional = CompanyPresence == 2;
		companyId.Enabled = CompanyPresence != 1;
		if (CompanyPresence != 0)
			executionPage.InsertFragment(0, new Library.Entry(companyId));
		cntPersonId.Optional = ContactPersonPresence == 2;
		cntPersonId.Enabled = ContactPersonPresence != 1;
		if (ContactPersonPresence != 0)
			executionPage.InsertFragment(1, new Library.Entry(cntPersonId));
		return pages;
	}

	protected override void SetData() {

		// Base
		base.SetData();

		// Estabelecer bloqueios condicionais
		cntPersonIdLocked = CompanyPresence != 0;
	}

	/// <summary>
	/// Base statements, then the plan procedure, committed together; failures go to spErrHandler.
	/// </summary>
	protected override string SqlSave() => Library.Tools.Arguments(@"
begin try
	begin transaction

	{0}

	execute spTrdContacts_Plan_Execute {1}, {2}, {3}

	commit transaction
end try
begin catch
	execute spErrHandler
end catch
				", base.SqlSave(), id.SqlValue, companyId.SqlValue, cntPersonId.SqlValue);

	/// <summary>
	/// Limits contact-person choices to the selected company while locked. An empty company or an
	/// unlocked screen removes the filter. Errors are reported, not rethrown.
	/// </summary>
	private void companyId_ValueChanged(object sender, EventArgs e) {
		try {
			if (companyId.HasValue && cntPersonIdLocked)
				cntPersonId.SqlWhere = Library.Tools.Arguments("CntPersons.CompanyId = {0}", companyId.SqlValue);
			else
				cntPersonId.SqlWhere = null;
		} catch (Exception ex) {
			Library.Messaging.ShowError(ex);
		}
	}
}
