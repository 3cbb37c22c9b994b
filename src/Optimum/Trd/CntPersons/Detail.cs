/*
 * Shows one contact person read-only on four pages: general data, communication, attachments and
 * activity log. General and Communication each build their reader fields in CreatePage and fill
 * them in SetData. Each runs its own single-row query keyed by the id string it is given. When no
 * row comes back, SetData throws RecordNotFoundException instead of showing empty fields.
 */
using Android.App;
using Android.Content.PM;

using System.Collections.Generic;
using System.Data;
using System.Drawing;

using Optimum.Library;

namespace Optimum.Trd.CntPersons
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	class Detail : DetailActivity
	{
		protected override List<DetailPage> CreateDetailPages()
		{
			// The attachments and log pages are built with null arguments; only General and
			// Communication load contact-person data here.
			return new List<DetailPage>() { new General(), new Communication(), new AttachmentsDetailPage(null, null), new ActLogDetailPage(null) };
		}

		protected class General : DetailPage
		{
			#region Parameters

			/// <summary>
			/// Readers are created with the page and stay empty until SetData assigns their values;
			/// each is labelled from a resource string.
			/// </summary>
			Optimum.FllName.Reader fllName = new Optimum.FllName.Reader(R.fllName);
			Optimum.Trd.CompanyId.Reader companyId = new Optimum.Trd.CompanyId.Reader(R.companyId);
			Optimum.Trd.CntPrsFunctionId.Reader cntPrsFunctionId = new Optimum.Trd.CntPrsFunctionId.Reader(R.cntPrsFunctionId);
			Optimum.Trd.CntPrsGroupId.Reader cntPrsGroupId = new Optimum.Trd.CntPrsGroupId.Reader(R.cntPrsGroupId);
			Optimum.Notes.Reader notes = new Optimum.Notes.Reader(Texts.notes);
			Optimum.Active.Reader active = new Optimum.Active.Reader(Texts.active);

			#endregion

			public General() : base(Texts.general) { }

			protected override void CreatePage()
			{
				AddFragment(new Entry(fllName));
				AddFragment(new Entry(companyId));
				AddFragment(new Entry(cntPrsFunctionId));
				AddFragment(new Entry(cntPrsGroupId));
				AddFragment(new Entry(notes));
				AddFragment(new GroupSeparator());
				AddFragment(new Entry(active));
			}

			protected override void SetData(string sqlId)
			{
				// sqlId is put into the where clause with no conversion here, so it must already
				// be in SQL form, unlike Edit.SetData, which calls Tools.ToSql. Because the joins
				// are left joins, the person's row still comes back when company, function or
				// group are missing, with null names and colors.
				string sql = Tools.Arguments(@"
						select T1.FllName, T1.Color CntPrsColor, T1.CompanyId, T2.Name CmpName, T2.Color CmpColor, T1.CntPrsFunctionId, T3.Name CntPrsFncName, T1.CntPrsGroupId, T4.Name CntPrsGrpName,
							T1.Notes, T1.Active
						from CntPersons T1
							left join Companies T2 on T2.Id = T1.CompanyId
							left join CntPrsFunctions T3 on T3.Id = T1.CntPrsFunctionId
							left join CntPrsGroups T4 on T4.Id = T1.CntPrsGroupId
						where T1.Id = {0}
					", sqlId);

				DataRow dataRow = Settings.Server.GetDataRow(sql);

				if (dataRow != null)
				{
					fllName.Value = Tools.ToStr(dataRow["FllName"]);
					// The person's own color goes on the name field; the company color travels
					// with the company value through GetIdValue.
					fllName.BackColor = Tools.ToColor(dataRow["CntPrsColor"]);
					// GetIdValue combines the id column with its name column and, for the company
					// only, the color column.
					companyId.Value = Tools.GetIdValue(dataRow, "CompanyId", "CmpName", "CmpColor");
					cntPrsFunctionId.Value = Tools.GetIdValue(dataRow, "CntPrsFunctionId", "CntPrsFncName");
					cntPrsGroupId.Value = Tools.GetIdValue(dataRow, "CntPrsGroupId", "CntPrsGrpName");
					notes.Value = Tools.ToStr(dataRow["Notes"]);
					active.Value = Tools.ToBool(dataRow["Active"]);
				}
				else
					throw new RecordNotFoundException();
			}
		}

		protected class Communication : DetailPage
		{
			#region Parameters

			/// <summary>
			/// Phone and mobile are Readers with different flags, while fax is a NoActionReader.
			/// </summary>
			Optimum.Org.Phone.Reader phone = new Optimum.Org.Phone.Reader(R.phone, true, false);
			Optimum.Org.Phone.NoActionReader fax = new Optimum.Org.Phone.NoActionReader(R.fax);
			Optimum.Org.Phone.Reader mobile = new Optimum.Org.Phone.Reader(R.mobile, true, true);
			Optimum.Org.EMail.Reader eMail = new Optimum.Org.EMail.Reader(R.eMail);

			#endregion

			public Communication() : base(R._Communication) { }

			protected override void CreatePage()
			{
				AddFragment(new Entry(phone));
				AddFragment(new Entry(fax));
				AddFragment(new Entry(mobile));
				AddFragment(new Entry(eMail));
			}

			protected override void SetData(string sqlId)
			{
				// This page runs its own query, so it reads only the four communication columns.
				string sql = Tools.Arguments(@"
						select Phone, Fax, Mobile, EMail
						from CntPersons
						where Id = {0}
					", sqlId);

				DataRow dataRow = Settings.Server.GetDataRow(sql);

				if (dataRow != null)
				{
					phone.Value = Tools.ToStr(dataRow["Phone"]);
					fax.Value = Tools.ToStr(dataRow["Fax"]);
					mobile.Value = Tools.ToStr(dataRow["Mobile"]);
					eMail.Value = Tools.ToStr(dataRow["EMail"]);
				}
				else
					throw new RecordNotFoundException();
			}
		}
	}
}
