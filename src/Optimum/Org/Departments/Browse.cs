/*
 * List screen of active departments ordered by full code, showing code and name in two columns.
 * When the list is opened from an Id editor, that editor's filter is appended to the active-only
 * condition.
 */
using System.Data;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Optimum.Library;

namespace Optimum.Org.Departments
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	internal class Browse : SqlBrowseActivity, IDetail
	{
		protected override View GetListItemView(int position, View view, ViewGroup parent)
		{
			// Android hands back recycled rows, so a new view is inflated only when none is
			// supplied.
			if (view == null)
				view = LayoutInflater.Inflate(Resource.Layout.listViewItem2Columns, null);

			DataRowView dataRowView = this[position];

			TextView col1 = view.FindViewById<TextView>(Resource.Id.tvColumn1);
			col1.Text = dataRowView["FllCode"].ToString();

			TextView col2 = view.FindViewById<TextView>(Resource.Id.tvColumn2);
			col2.Text = dataRowView["Name"].ToString();

			return view;
		}

		protected override string SqlSelect()
		{
			string sqlWhereIdEditor = "";
			// The extra filter joins with " and ", because the query's where clause always starts
			// with Active = 1.
			if (Tools.HasValue(SqlIdEditorWhere))
				sqlWhereIdEditor = $" and {SqlIdEditorWhere}";

			return Tools.Arguments(@"
					select Id, FllCode, Name, Active
					from Departments
					where Active = 1
						{0}
					order by FllCode
				",
				sqlWhereIdEditor
			);
		}
	}
}
