/*
 * Lists active cars in a browse activity, showing each car's registration number, mark and the
 * names of its default FlCnsTypes and FlTypes records. The query joins all three tables and adds
 * any filter from the calling editor.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using Optimum.Library;
using R = Optimum.Cnt.Resources.Strings;

namespace Optimum.Cnt.Cars {
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	class Browse : SqlBrowseActivity, IDetail {
		protected override View GetListItemView(int position, View view, ViewGroup parent) {
			// A view is inflated only when the list supplies no recycled one; a recycled view has
			// all three texts overwritten.
			if (view == null) view = LayoutInflater.Inflate(Resource.Layout.cnt_cars_sqlbrowse_lookup_row, null);
			var row = this[position];
			view.FindViewById<TextView>(Resource.Id.registrationNoMark).Text = Tools.Arguments("{0} - {1}", row["RegistrationNo"], row["Mark"]);
			view.FindViewById<TextView>(Resource.Id.dflFlCnsTpName).Text = Tools.ToStr(row["DflFlCnsTpName"]);
			view.FindViewById<TextView>(Resource.Id.dflFlTpName).Text = Tools.ToStr(row["DflFlTpName"]);
			return view;
		}
		protected override string SqlSelect() {
			var sqlWhere = "";
			// The filter is prefixed with "and" because the template's where clause already holds
			// T1.Active = 1. With no filter, {0} becomes empty. The inner joins drop cars that
			// lack either default type.
			if (SqlIdEditorWhere.HasValue()) sqlWhere += " and " + SqlIdEditorWhere;
			return Tools.Arguments(@"
					select T1.Id, T1.RegistrationNo, T1.Mark, T2.Name DflFlCnsTpName, T3.Name DflFlTpName
					from Cars T1
						join FlCnsTypes T2 on T2.Id = T1.DflFlCnsTypeId
						join FlTypes T3 on T3.Id = T1.DflFlTypeId
					where T1.Active = 1
						{0}
					order by T1.RegistrationNo
				", sqlWhere);
		}
	}
}
