/*
 * Shows one project as a paged detail screen with four pages: general fields, address, attachments
 * and an activity log. Each custom page builds its entry fragments from reader fields in
 * CreatePage. SetData then loads one Projects row by id into those same readers. It throws
 * RecordNotFoundException when no row comes back.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Optimum.Library;

namespace Optimum.Org.Projects
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.ScreenSize)]
    class Detail: DetailActivity
    {

        protected override List<DetailPage> CreateDetailPages()
        {
            return new List<DetailPage>() { new General(), new Address(), new AttachmentsDetailPage(), new ActLogDetailPage() };
        }

        protected class General : DetailPage
        {
            private PrjFllCode.Reader fllCode = new PrjFllCode.Reader(Texts.fllCode);
            private PrjName.Reader name = new PrjName.Reader(Texts.name);
            private Bool.Reader active = new Bool.Reader(Texts.active);

            public General() : base(Texts.general) { }

            protected override void CreatePage()
            {
                this.AddFragment(new Entry(fllCode));
                this.AddFragment(new Entry(name));
                // The separator splits the code and name entries from the active flag.
                this.AddFragment(new GroupSeparator());
                this.AddFragment(new Entry(active));
            }

            protected override void SetData(string sqlId)
            {
                // Single quotes in the id are doubled so the id stays inside the quoted literal. A
                // null id is treated as an empty string.
                string sql = Tools.Arguments(@"
						select Id, FllCode, Name, Active
						from Projects
						where Id = '{0}'
					", (sqlId ?? "").Replace("'", "''"));
                System.Data.DataRow r = Settings.Server.GetDataRow(sql);
                if (r != null)
                {
                    this.fllCode.Value = r["FllCode"].ToStr();
                    this.name.Value = r["Name"].ToStr();
                    this.active.Value = r["Active"].ToBool();
                }
                else throw new RecordNotFoundException();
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
                // The address reader is built here and is given the postal code and city readers.
                // SetData writes to address, so it needs CreatePage to have run first; otherwise
                // address is still null.
                address = new Org.Address.Reader(R.address, pstCode, cityId);

                this.AddFragment(new Entry(address));
                this.AddFragment(new Entry(pstCode));
                this.AddFragment(new Entry(cityId));
            }

            protected override void SetData(string sqlId)
            {
                // The left join keeps the project row when its city is missing, so CtName can be
                // null while the address still loads.
                string sql = Tools.Arguments(@"
						select T1.Address, T1.PstCode, T1.CityId, T2.Name CtName
						from Projects T1
							left join Cities T2 on T2.Id = T1.CityId
						where T1.Id = '{0}'
					", (sqlId ?? "").Replace("'", "''"));
                System.Data.DataRow r = Settings.Server.GetDataRow(sql);
                if (r != null)
                {
                    this.address.Value = r["Address"].ToStr();
                    this.pstCode.Value = r["PstCode"].ToStr();
                    // The city reader gets its id together with the city name read from the joined
                    // column.
                    this.cityId.Value = Tools.GetIdValue(r, "CityId", "CtName");
                }
                else throw new RecordNotFoundException();
            }
        }
    }
}
