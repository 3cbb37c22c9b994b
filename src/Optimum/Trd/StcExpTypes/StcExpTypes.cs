/*
 * Browse list and detail screens for StcExpTypes rows. Browse lists active rows ordered by
 * FllCode, adding SqlIdEditorWhere when it is set. Detail shows one row's code, name and active
 * flag, followed by attachment and activity log pages.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

#pragma warning disable IDE0022

namespace Optimum.Trd.StcExpTypes;

[Activity(ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
class Browse : Library.SqlBrowseActivity, Library.IDetail {
	/// <summary>
	/// A passed-in view is reused as it is; the row layout is inflated only when none is given.
	/// </summary>
	protected override View GetListItemView(int position, View view, ViewGroup parent) {
		if (view == null)
			view = LayoutInflater.Inflate(Resource.Layout.FllCodeNameIdFreeListItem, null);
		var row = this[position];
		view.FindViewById<TextView>(Resource.Id.fllCode).Text = row["FllCode"].ToString();
		view.FindViewById<TextView>(Resource.Id.name).Text = row["Name"].ToString();
		return view;
	}

	/// <summary>
	/// A non-empty SqlIdEditorWhere is added with "and"; when it is empty every active type is
	/// listed.
	/// </summary>
	protected override string SqlSelect() {
		string where = "";
		if (Library.Tools.HasValue(SqlIdEditorWhere))
			where += " and " + SqlIdEditorWhere;
		return Library.Tools.Arguments(@"
					select Id, FllCode, Name, Active
					from StcExpTypes
					where Active = 1
						{0}
					order by FllCode
				", where);
	}
}

[Activity(ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
class Detail : Library.DetailActivity {
	/// <summary>
	/// Page order is general fields, then attachments, then the activity log.
	/// </summary>
	protected override List<Library.DetailPage> CreateDetailPages() =>
		[
			new General(),
			new Library.AttachmentsDetailPage(),
			new Library.ActLogDetailPage()
		];

	protected class General : Library.DetailPage {
		Trd.StcExpTpFllCode.Reader fllCode = new(Library.Texts.fllCode);
		Trd.StcExpTpName.Reader name = new(Library.Texts.name);
		Bool.Reader active = new(Library.Texts.active);

		public General() : base(Library.Texts.general) {
		}

		/// <summary>
		/// Code and name come first, then a separator, then the active flag.
		/// </summary>
		protected override void CreatePage() {
			AddFragment(new Library.Entry(fllCode));
			AddFragment(new Library.Entry(name));
			AddFragment(new Library.GroupSeparator());
			AddFragment(new Library.Entry(active));
		}

		/// <summary>
		/// Looks the row up by id without the Active filter, so an inactive type still shows here;
		/// no row raises RecordNotFoundException.
		/// </summary>
		protected override void SetData(string sqlId) {
			string sql = Library.Tools.Arguments(@"
						select Id, FllCode, Name, Active
						from StcExpTypes
						where Id = {0}
					", sqlId);
			var dr = Settings.Server.GetDataRow(sql);
			if (dr != null) {
				fllCode.Value = Library.Tools.ToStr(dr["FllCode"]);
				name.Value = Library.Tools.ToStr(dr["Name"]);
				active.Value = Library.Tools.ToBool(dr["Active"]);
			} else
				throw new Library.RecordNotFoundException();
		}
	}
}
