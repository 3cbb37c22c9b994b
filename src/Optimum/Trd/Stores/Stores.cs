/*
 * Lists active stores and shows one store across General, Address and Interest pages, plus
 * attachment and activity-log pages. Browse fills a two-line list item with FllCode and Name and
 * accepts an extra filter from SqlIdEditorWhere. Each data page runs its own query by Id and
 * throws RecordNotFoundException when the store is gone. Linked records come back through left
 * joins, and Tools.GetIdValue is given each foreign Id together with its display column.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Optimum.Library;

namespace Optimum.Trd.Stores
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	class Browse : SqlBrowseActivity, IDetail
	{
		protected override global::Android.Views.View GetListItemView(int position, global::Android.Views.View view, global::Android.Views.ViewGroup parent)
		{
			// Uses the platform's SimpleListItem2 layout, whose Text1 and Text2 ids are filled
			// below; a recycled view is reused as it is.
			if (view == null)
				view = LayoutInflater.Inflate(global::Android.Resource.Layout.SimpleListItem2, null);

			System.Data.DataRowView dataRow = this[position];

			view.FindViewById<global::Android.Widget.TextView>(global::Android.Resource.Id.Text1).Text = dataRow["FllCode"].ToString();
			view.FindViewById<global::Android.Widget.TextView>(global::Android.Resource.Id.Text2).Text = dataRow["Name"].ToString();

			return view;
		}

		protected override string SqlSelect()
		{
			string sqlWhere = "";
			// The extra filter is appended after Active = 1 with a leading and, so an empty one
			// lists every active store.
			if (Tools.HasValue(SqlIdEditorWhere))
				sqlWhere += " and " + SqlIdEditorWhere;

			return Tools.Arguments(@"
					select Id, FllCode, Name
					from Stores
					where Active = 1
						{0}
					order by FllCode
				", sqlWhere);
		}
	}

	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	class Detail : DetailActivity
	{
		protected override List<DetailPage> CreateDetailPages()
		{
			return new List<DetailPage>()
			{
				new General(),
				new Address(),
				new Interest(),
				new AttachmentsDetailPage(),
				new ActLogDetailPage()
			};
		}

		protected class General : DetailPage
		{
			public General()
				: base(Texts.general)
			{
			}

			Trd.StrFllCode.Reader fllCode = new Trd.StrFllCode.Reader(Texts.fllCode);
			Trd.StrName.Reader name = new Trd.StrName.Reader(Texts.name);
			/// <summary>
			/// The consignment label comes from this folder's R resources, while the other labels
			/// come from the shared Texts.
			/// </summary>
			Bool.Reader consignment = new Bool.Reader(R.consignment);
			Bool.Reader active = new Bool.Reader(Texts.active);

			protected override void CreatePage()
			{
				AddFragment(new Entry(fllCode));
				AddFragment(new Entry(name));
				AddFragment(new Entry(consignment));
				AddFragment(new GroupSeparator());
				AddFragment(new Entry(active));
			}

			protected override void SetData(string sqlId)
			{
				// Reads only the columns this page shows; Id is the key and needs no reader.
				string sqlCommand = Tools.Arguments(@"
						select FllCode, Name, Consignment, Active
						from Stores
						where Id = {0}
					", sqlId);
				global::System.Data.DataRow dataRow = Settings.Server.GetDataRow(sqlCommand);
				if (dataRow != null)
				{
					// Γενικά
					fllCode.Value = Tools.ToStr(dataRow["FllCode"]);
					name.Value = Tools.ToStr(dataRow["Name"]);
					consignment.Value = Tools.ToBool(dataRow["Consignment"]);
					active.Value = Tools.ToBool(dataRow["Active"]);
				}
				else
					throw new RecordNotFoundException();
			}
		}

		protected class Address : DetailPage
		{
			public Address()
				: base(R._Address)
			{
			}

			/// <summary>
			/// Left unassigned because a field initializer cannot refer to pstCode and cityId;
			/// CreatePage builds it, so SetData needs CreatePage to have run first or address is
			/// still null.
			/// </summary>
			Org.Address.Reader address;
			Org.PstCode.Reader pstCode = new Org.PstCode.Reader(R.pstCode);
			Org.CityId.Reader cityId = new Org.CityId.Reader(R.cityId);

			protected override void CreatePage()
			{
				// The address reader receives the pstCode and cityId reader objects themselves,
				// not their values.
				address = new Org.Address.Reader(R.address, pstCode, cityId);

				AddFragment(new Entry(address));
				AddFragment(new Entry(pstCode));
				AddFragment(new Entry(cityId));
			}

			protected override void SetData(string sqlId)
			{
				// Διεύθυνση
				string sqlCommand = Tools.Arguments(@"
						select T1.Address, T1.PstCode, T1.CityId, T2.Name CtName
						from Stores T1
							left join Cities T2 on T2.Id = T1.CityId
						where T1.Id = {0}
					", sqlId);
				// The left join to Cities keeps a store without a city in the result with CtName
				// null, so only a missing store triggers the exception.
				global::System.Data.DataRow dataRow = Settings.Server.GetDataRow(sqlCommand);
				if (dataRow != null)
				{
					address.Value = Tools.ToStr(dataRow["Address"]);
					pstCode.Value = Tools.ToStr(dataRow["PstCode"]);
					// Passes CityId together with the joined CtName column, so the reader gets the
					// city name along with the Id.
					cityId.Value = Tools.GetIdValue(dataRow, "CityId", "CtName");
				}
				else
					throw new RecordNotFoundException();
			}
		}

		/// <summary>
		/// Read-only links from the store to an employee, a department and a project.
		/// </summary>
		protected class Interest : DetailPage
		{
			public Interest()
				: base(R._Interest)
			{
			}

			Org.EmployeeId.Reader employeeId = new Org.EmployeeId.Reader(R.employeeId);
			Org.DepartmentId.Reader departmentId = new Org.DepartmentId.Reader(R.departmentId);
			Org.ProjectId.Reader projectId = new Org.ProjectId.Reader(R.projectId);

			protected override void CreatePage()
			{
				AddFragment(new Entry(employeeId));
				AddFragment(new Entry(departmentId));
				AddFragment(new Entry(projectId));
			}

			protected override void SetData(string sqlId)
			{
				// Ενδιαφέροντα
				string sqlCommand = Tools.Arguments(@"
						select T1.EmployeeId, T2.Code EmpCode, T1.DepartmentId, T3.FllCode DprFllCode, T1.ProjectId, T4.FllCode PrjFllCode
						from Stores T1
							left join Employees T2 on T2.Id = T1.EmployeeId
							left join Departments T3 on T3.Id = T1.DepartmentId
							left join Projects T4 on T4.Id = T1.ProjectId
						where T1.Id = {0}
					", sqlId);
				// Each left join supplies an aliased display column (EmpCode, DprFllCode,
				// PrjFllCode); an unset link gives nulls rather than dropping the store row.
				global::System.Data.DataRow dataRow = Settings.Server.GetDataRow(sqlCommand);
				if (dataRow != null)
				{
					employeeId.Value = Tools.GetIdValue(dataRow, "EmployeeId", "EmpCode");
					departmentId.Value = Tools.GetIdValue(dataRow, "DepartmentId", "DprFllCode");
					projectId.Value = Tools.GetIdValue(dataRow, "ProjectId", "PrjFllCode");
				}
				else
					throw new RecordNotFoundException();
			}
		}
	}
}
