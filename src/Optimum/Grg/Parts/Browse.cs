/*
 * List screen of active parts, sorted by code and then by name. Each row shows only the part name.
 * Any filter from SqlIdEditorWhere is added after the Active condition with "and".
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Optimum.Library;

namespace Optimum.Grg.Parts {
  [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation|ConfigChanges.KeyboardHidden|ConfigChanges.ScreenSize)]
  internal class Browse : SqlBrowseActivity, IDetail {
    protected override View GetListItemView(int position, View view, ViewGroup parent) {
      if (view == null)
        view = LayoutInflater.Inflate(Resource.Layout.src_Optimum_Grg_CommonDataSources_DataSources_Parts_ListItem, null);

      var row = this[position];
      
      view.FindViewById<TextView>(Resource.Id.lstName).Text = row["Name"].ToString();
      
      return view;
    }

    protected override string SqlSelect() {      
      string sqlWhere = "";
      if (SqlIdEditorWhere.HasValue()) sqlWhere += " and " + SqlIdEditorWhere;

      return Tools.Arguments(
                @"
select Parts.Id Id, Parts.Code Code, Parts.Name Name
from Parts
where Parts.Active = 1 
	{0}
order by Parts.Code, Parts.Name
				", sqlWhere);
    }
  }
}
