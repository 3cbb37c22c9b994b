/*
 * Browse and detail screens for job types. Browse lists active job types by name, optionally
 * narrowed by an id editor's filter, and shows each name in a list row. Detail shows a general
 * page with the name and active flag, followed by the attachment and activity log pages.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Optimum;
using Optimum.Library;
using System.Collections.Generic;

namespace daltanix.Wrk.JobTypes
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    class Browse : SqlBrowseActivity, IDetail
    {
        protected override View GetListItemView(int position, View view, ViewGroup parent)
        {
            // Inflates a new row only when no recycled view is passed in; otherwise the given view
            // is reused and only its text is reset.
            if (view == null) view = this.LayoutInflater.Inflate(Resource.Layout.BtListItemView, null);

            var row = this[position];

            view.FindViewById<TextView>(Resource.Id.tvBase).Text = row["Name"].ToString();

            return view;
        }

        protected override string SqlSelect()
        {
            var sqlWhere = "";

            // When an id editor opened this list, its condition is appended after the Active
            // filter with a leading "and".
            if (Tools.HasValue(SqlIdEditorWhere)) sqlWhere += $" and {SqlIdEditorWhere}";

            return Tools.Arguments(
                @"
					select Id, Name
					from JobTypes
					where Active = 1
						{0}
					order by Name
				",
			    sqlWhere
            );
        }
    }

    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    class Detail : DetailActivity
    {
        protected override List<DetailPage> CreateDetailPages()
        {
            return new List<DetailPage>()
			{
				new General(),
				new AttachmentsDetailPage(),
				new ActLogDetailPage()
			};
        }

        protected class General : DetailPage
        {
            public General() : base(Texts.general) { }

            JobTpName.Reader name = new JobTpName.Reader(Texts.name);
            Optimum.Bool.Reader active = new Optimum.Bool.Reader(Texts.active);

            protected override void CreatePage()
            {
                AddFragment(new Entry(name));
                AddFragment(new GroupSeparator());
                AddFragment(new Entry(active));
            }

            protected override void SetData(string sqlId)
            {
                // Unlike the browse query, this one does not filter on Active, so inactive job
                // types can still be opened by id.
                var sqlText = Tools.Arguments(@"
						select Id, Name, Active
						from JobTypes
						where Id = {0}
					",
					sqlId);

                var row = Optimum.Settings.Server.GetDataRow(sqlText);

                // An unknown id throws instead of leaving the fields empty.
                if (row == null)
                    throw new RecordNotFoundException();

                name.Value = Tools.ToStr(row["Name"]);
                active.Value = Tools.ToBool(row["Active"]);
            }
        }
    }
}
