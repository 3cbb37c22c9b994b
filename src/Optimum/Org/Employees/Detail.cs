/*
 * Shows one employee across four pages: general data, communication data, attachments and an
 * activity log. General and Communication each declare read-only fields, lay them out in
 * CreatePage and fill them in SetData from a single server row selected by the given id. A missing
 * row raises RecordNotFoundException in either page.
 */
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content.PM;
using Android.OS;

using Optimum;
using Optimum.Library;

namespace Optimum.Org.Employees
{
	[Activity(ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden, ScreenOrientation = ScreenOrientation.Portrait)]
	class Detail : DetailActivity
	{
		protected override List<DetailPage> CreateDetailPages()
		{
			// The list order is the page order.
			return new List<DetailPage>() { new General(), new Communication(), new AttachmentsDetailPage(null, null), new ActLogDetailPage(null) };
		}

		protected class General : DetailPage
		{
			Org.EmpCode.Reader code = new Org.EmpCode.Reader(Library.Texts.code);
			FllName.Reader fllName = new FllName.Reader(R.fllName);
			Org.FunctionId.Reader functionId = new Org.FunctionId.Reader(R.functionId);
			Org.DepartmentId.Reader departmentId = new Org.DepartmentId.Reader(R.departmentId);
			Org.ProjectId.Reader projectId = new Org.ProjectId.Reader(R.projectId);
			Bool.Reader active = new Bool.Reader(Library.Texts.active);

			public General()
				: base(Library.Texts.general)
			{
			}

			protected override void CreatePage()
			{
				// Entries appear in the order added; the separator sets the active flag apart from
				// the identifying fields.
				AddFragment(new Entry(code));
				AddFragment(new Entry(fllName));
				AddFragment(new Entry(functionId));
				AddFragment(new Entry(departmentId));
				AddFragment(new Entry(projectId));

				AddFragment(new GroupSeparator());

				AddFragment(new Entry(active));
			}

			protected override void SetData(string sqlId)
			{
				// The inner join to Functions means an employee without a matching function
				// returns no row and so reaches RecordNotFoundException; department and project
				// are left joins and may come back empty.
				string sqlSelect = Library.Tools.Arguments(
					@"
						select T1.Code, T1.FllName, T1.FunctionId, T2.Name FncName, T1.DepartmentId, T3.Name DprName, T1.ProjectId, T4.Name PrjName, T1.Active
						from Employees T1
							join Functions T2 on T2.Id = T1.FunctionId
							left join Departments T3 on T3.Id = T1.DepartmentId
							left join Projects T4 on T4.Id = T1.ProjectId
						where T1.Id = {0}
					", sqlId);
				var row = Settings.Server.GetDataRow(sqlSelect);
				if (row != null)
				{
					code.Value = row["Code"].ToStr();
					fllName.Value = row["FllName"].ToStr();
					// Each id reader is given the id column together with the name column from its
					// join.
					functionId.Value = Tools.GetIdValue(row, "FunctionId", "FncName");
					departmentId.Value = Tools.GetIdValue(row, "DepartmentId", "DprName");
					projectId.Value = Tools.GetIdValue(row, "ProjectId", "PrjName");
					active.Value = row["Active"].ToBool();
				}
				else throw new RecordNotFoundException();
			}
		}

		protected class Communication : DetailPage
		{
			Org.Phone.NoActionReader intPhone = new Org.Phone.NoActionReader(R.intPhone);
			/// <summary>
			/// Phone.Reader's second and third arguments enable call and SMS, so the office phone
			/// offers only a call while mobile offers both; internal phone and fax use
			/// NoActionReader and have no actions.
			/// </summary>
			Org.Phone.Reader phone = new Org.Phone.Reader(R.phone, true, false);
			Org.Phone.NoActionReader fax = new Org.Phone.NoActionReader(R.fax);
			Org.Phone.Reader mobile = new Org.Phone.Reader(R.mobile, true, true);
			/// <summary>
			/// The e-mail reader supplies a send action through Editor.GetActions.
			/// </summary>
			Org.EMail.Reader eMail = new Org.EMail.Reader(R.eMail);

			public Communication()
				: base(R._Communication)
			{
			}

			protected override void CreatePage()
			{
				AddFragment(new Entry(intPhone));
				AddFragment(new Entry(phone));
				AddFragment(new Entry(fax));
				AddFragment(new Entry(mobile));
				AddFragment(new Entry(eMail));
			}

			protected override void SetData(string sqlId)
			{
				string sqlSelect = Library.Tools.Arguments(
					@"
						select IntPhone, Phone, Fax, Mobile, EMail
						from Employees
						where Id = {0}
					", sqlId);
				var row = Settings.Server.GetDataRow(sqlSelect);
				if (row != null)
				{
					intPhone.Value = row["IntPhone"].ToStr();
					phone.Value = row["Phone"].ToStr();
					fax.Value = row["Fax"].ToStr();
					mobile.Value = row["Mobile"].ToStr();
					eMail.Value = row["EMail"].ToStr();
				}
				else throw new RecordNotFoundException();
			}
		}
	}
}
