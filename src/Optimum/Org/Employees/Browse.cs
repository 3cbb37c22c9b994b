/*
 * Lists active employees with their function names from the server, optionally narrowed by the id
 * editor's filter, showing each row in Android's built-in two-line item.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using Optimum;
using Optimum.Library;

namespace Optimum.Org.Employees
{
	[Activity(ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden, ScreenOrientation = ScreenOrientation.Portrait)]
	class Browse : SqlBrowseActivity, IDetail
	{
		protected override View GetListItemView(int position, View view, ViewGroup parent)
		{
			// A recycled view already has the two-line layout, so only its texts are replaced.
			if (view == null) view = LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem2, null);
			var row = this[position];
			view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = row["FllName"].ToString();
			view.FindViewById<TextView>(Android.Resource.Id.Text2).Text = row["FncName"].ToString();
			return view;
		}

		protected override string SqlSelect()
		{
			string w = "";
			// Present when the list was opened from an id editor; its filter is appended as an
			// extra "and" clause. The inner join to Functions drops employees without a matching
			// function.
			if (Tools.HasValue(SqlIdEditorWhere)) w += " and " + SqlIdEditorWhere;

			return Tools.Arguments(
				@"
					select Employees.Id, Employees.FllName Name, Employees.FllName, Functions.Name FncName, Employees.Phone, Employees.Mobile, Employees.EMail
					from Employees
						join Functions on Functions.Id = Employees.FunctionId
					where Employees.Active = 1
						{0}
					order by Employees.FllName
				", w);
		}
	}
}
