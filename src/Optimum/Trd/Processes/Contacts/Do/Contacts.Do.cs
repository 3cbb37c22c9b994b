/*
 * Execution step of the contacts process that records a company and contact person. Detail reuses
 * the plan detail as is. Execute places the two fields on the inherited execution page as its task
 * parameters say, and loads their values and a lock flag from TrdContacts. While the lock is on,
 * it narrows the contact-person lookup to the chosen company. It saves through
 * spTrdContacts_Do_Execute in one transaction with the base save SQL.
 */
using Android.App;
using Android.Content.PM;
using System;
using System.Collections.Generic;

#pragma warning disable IDE0022

namespace Optimum.Trd.Processes.Contacts.Do;

[Activity(ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
class Detail : Plan.Detail {
}

[Activity(ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
class Execute : Wrk.Tasks.Execute {
	protected Trd.CompanyId.Editor companyId = new(R.companyId);

	protected CntPersonId.Editor cntPersonId = new(R.cntPersonId);

	protected bool cntPersonIdLocked;

	/// <summary>
	/// Presence codes as read in CreatePages: 0 hides the field, 1 shows it disabled, 2 shows it
	/// enabled and optional, and any other value shows it enabled and not optional.
	/// </summary>
	[Library.TaskParameter("1")]
	protected int CompanyPresence { get; set; }

	[Library.TaskParameter("1")]
	protected int ContactPersonPresence { get; set; }

	protected override List<Library.Page> CreatePages() {
		var pages = base.CreatePages();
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
		var dr = Library.Tools.GetDataRow(Library.Tools.Arguments(@"
					select T1.CompanyId CompanyId, T1.CntPersonId CntPersonId,
						case
							when T1.CompanyId is not null and T1.CntPersonId is not null and T1.CompanyId <> isnull(T2.CompanyId, 0) then 0
							else 1
						end CntPrsLocked
					from TrdContacts T1
						left join CntPersons T2 on T2.Id = T1.CntPersonId
					where T1.ProcessId = {0}
				", Library.Tools.ToSql(processId.Value.Id)),
			Settings.Server);
		if (dr != null) {
			// The flag is assigned before companyId, so it is already current if that assignment
			// raises ValueChanged.
			cntPersonIdLocked = Library.Tools.ToBool(dr["CntPrsLocked"]).Value;
			companyId.Value = Library.Tools.ToInt(dr["CompanyId"]);
			cntPersonId.Value = Library.Tools.ToInt(dr["CntPersonId"]);
		} else
			throw new Library.RecordNotFoundException();
	}

	/// <summary>
	/// Base statements run first and the stored procedure after them, committed together; any error
	/// goes to spErrHandler instead.
	/// </summary>
	protected override string SqlSave() => Library.Tools.Arguments(@"
begin try
	begin transaction

	{0}

	execute spTrdContacts_Do_Execute {1}, {2}, {3}

	commit transaction
end try
begin catch
	execute spErrHandler
end catch
				", base.SqlSave(), id.SqlValue, companyId.SqlValue, cntPersonId.SqlValue);

	/// <summary>
	/// With a company chosen and the lock on, only persons of that company are offered; otherwise
	/// the filter is cleared. Errors are shown, not rethrown from the event.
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
