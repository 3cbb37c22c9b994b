/*
 * Lists in-progress works in a two-line list, with the process description above the customer
 * company name, narrowed by any filter coming from the work id editor.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Optimum.Grg.Works;
using static Optimum.Library.Tools;

namespace Optimum.Grg.Works
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
    class Browse : Library.SqlBrowseActivity, Library.IDetail
    {
        protected override View GetListItemView(int position, View view, ViewGroup parent)
        {
            // A recycled row view is reused; a new one is inflated only when none is passed in.
            if (view == null) view = LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem2, null);
            var row = this[position];
            // Description and Name here must match the column names selected in SqlSelect.
            view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = row["Description"].ToString();
            view.FindViewById<TextView>(Android.Resource.Id.Text2).Text = row["Name"].ToString();
            return view;
        }

        protected override string SqlSelect()
        {
            var where = "";
            // The editor filter is added after the status test with and; when it is empty, every
            // in-progress work appears, ordered by description.
            if (Library.Tools.HasValue(SqlIdEditorWhere)) where += " and " + SqlIdEditorWhere;
            return Library.Tools.Arguments
            (
                @"
					select Works.Id, Processes.Description, Companies.Name
					from Works
						join Processes on Processes.Id = Works.ProcessId
						join Companies on Companies.Id = Works.CstCompanyId
					where Processes.Status = {0}
						{1}
					order by Processes.Description
				",
                Library.Tools.ToSql(Library.Tools.ToInt(Wrk.PrcStatus.Option.InProgress)),
                where
            );
        }
    }
}
