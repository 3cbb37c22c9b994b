/*
 * Read-only department card made of four pages: general data, address, attachments and activity
 * log. Each custom page builds its reader controls in CreatePage, then fills them in SetData from
 * one row fetched by the department Id. A missing row raises RecordNotFoundException.
 */
using System.Collections.Generic;
using System.Data;
using Android.App;
using Android.Content.PM;
using Optimum.Library;

namespace Optimum.Org.Departments
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	internal class Detail : DetailActivity
	{
		protected class General : DetailPage
		{
			/// <summary>
			/// The readers are created with the page, so they already exist when CreatePage adds
			/// them and when SetData assigns values.
			/// </summary>
			private DprFllCode.Reader fllCode = new DprFllCode.Reader(Library.Texts.fllCode);
			private DprName.Reader name = new DprName.Reader(Library.Texts.name);
			private Bool.Reader active = new Bool.Reader(Library.Texts.active);

			public General() : base(Library.Texts.general) { }

			protected override void CreatePage()
			{
				AddFragment(new Entry(fllCode));
				AddFragment(new Entry(name));

				AddFragment(new GroupSeparator());

				AddFragment(new Entry(active));
			}

			protected override void SetData(string sqlId)
			{
				string sql = Tools.Arguments(@"
						select Id, FllCode, Name, Active
						from Departments
						where Id = {0}
					",
					sqlId
				);

				DataRow row = Settings.Server.GetDataRow(sql);

				// No row means the Id matches no department, and that is reported as an exception
				// rather than left as empty fields.
				if (row != null)
				{
					fllCode.Value = row["FllCode"].ToStr();
					name.Value = row["Name"].ToStr();
					active.Value = row["Active"].ToBool();
				}
				else
					throw new RecordNotFoundException();
			}
		}

		protected class Address : DetailPage
		{
			private Org.Address.Reader address;
			private PstCode.Reader pstCode = new PstCode.Reader(R.pstCode);
			private CityId.Reader cityId = new CityId.Reader(R.cityId);

			public Address() : base(R._Address) { }

			protected override void CreatePage()
			{
				// The address reader is created only in CreatePage, so SetData must run after
				// CreatePage or the address field is still null.
				address = new Org.Address.Reader(R.address, pstCode, cityId);
				AddFragment(new Entry(address));
				AddFragment(new Entry(pstCode));
				AddFragment(new Entry(cityId));
			}

			protected override void SetData(string sqlId)
			{
				// The left join keeps departments without a city; their CityId and CtName come
				// back as database nulls.
				string sql = Tools.Arguments(@"
						select T1.Address, T1.PstCode, T1.CityId, T2.Name CtName
						from Departments T1
							left join Cities T2 on T2.Id = T1.CityId
						where T1.Id = {0}
					",
					sqlId
				);

				DataRow row = Settings.Server.GetDataRow(sql);

				if (row != null)
				{
					address.Value = row["Address"].ToStr();
					pstCode.Value = row["PstCode"].ToStr();
					cityId.Value = Tools.GetIdValue(row, "CityId", "CtName");
				}
				else
					throw new RecordNotFoundException();
			}
		}

		/// <summary>
		/// The list order sets the order in which the pages appear.
		/// </summary>
		protected override List<DetailPage> CreateDetailPages()
		{
			return new List<DetailPage> 
			{ 
				new General(), 
				new Address(), 
				new AttachmentsDetailPage(null, null),
				new ActLogDetailPage(null)
			};
		}
	}
}
