/*
 * Android list of active CntPrsGroups rows. SqlSelect feeds SqlBrowseActivity, and GetListItemView
 * fills each item of the Browse layout with the group Name while hiding the full-path field.
 */
namespace Optimum.Trd.CntPrsGroups {
    using Android.App;
    using Android.Content.PM;
    using Android.Views;
    using Android.Widget;
    using Library;
    using Optimum;
    using Optimum.Etc;
    using System.Data;

    [Activity(ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	class Browse : SqlBrowseActivity, IDetail {
		// 
		protected override View GetListItemView(int position, View view, ViewGroup parent) {
			// Inflation happens only when no recycled view is supplied.
			if (view == null) view = LayoutInflater.Inflate(Resource.Layout.Browse, null);
			DataRowView
				mRow = this[position];
			TextView
				mFllPath = view.FindViewById<TextView>(Resource.Id.fllPath);
			// The full-path view in the layout goes unused here, so it is collapsed to take no
			// space.
			mFllPath.Visibility = ViewStates.Gone;
			TextView
				mName = view.FindViewById<TextView>(Resource.Id.name);
			mName.Text = mRow["Name"].ToString();
			return view;
		}
		protected override string SqlSelect() {
			string repSearchCondition = "";
			// SqlIdEditorWhere, when set by an opening id editor, is appended with " and " to the
			// Active = 1 filter.
			if (Tools.HasValue(SqlIdEditorWhere))
				repSearchCondition += " and " + SqlIdEditorWhere;
            return Tools.Arguments(@"
					select Id, Name, Active
					from CntPrsGroups
					where Active = 1
						{0}
					order by Name
				",
				repSearchCondition
				);
		}
	}
}
