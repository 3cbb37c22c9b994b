/*
 * Browses and shows FlCnsTypes records. Browse lists the active ones by name and narrows them with
 * any filter from the editor that opened it. Detail builds three pages, and its General page loads
 * one record by Id into read-only name and active fields.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Optimum.Library;
using R = Optimum.Cnt.Resources.Strings;

namespace Optimum.Cnt.FlCnsTypes {
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	class Browse : SqlBrowseActivity, IDetail {
		protected override View GetListItemView(int position, View view, ViewGroup parent) {
			if (view == null) view = LayoutInflater.Inflate(Resource.Layout.cnt_flcnstypes_sqlbrowse_lookup_row, null);
			var row = this[position];
			// Name is converted with ToString directly, where Cars uses Tools.ToStr.
			view.FindViewById<TextView>(Resource.Id.name).Text = row["Name"].ToString();
			return view;
		}
		protected override string SqlSelect() {
			var sqlWhere = "";
			// A leading "and" is needed because Active = 1 already opens the where clause. An
			// empty filter leaves {0} blank.
			if (SqlIdEditorWhere.HasValue()) sqlWhere += " and " + SqlIdEditorWhere;
			return Tools.Arguments(@"
					select Id, Name
					from FlCnsTypes
					where Active = 1
						{0}
					order by Name
				", sqlWhere);
		}
	}

	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	class Detail : DetailActivity {
		/// <summary>
		/// The General page comes first in the list. The attachment and activity-log pages are
		/// built with null arguments.
		/// </summary>
		protected override List<DetailPage> CreateDetailPages() {
			return new List<DetailPage> {
				new General(),
				new AttachmentsDetailPage(null, null),
				new ActLogDetailPage(null)
			};
		}
		protected class General : DetailPage {
			Cnt.FlCnsTpName.Reader name = new Cnt.FlCnsTpName.Reader(Texts.name);
			Optimum.Bool.Reader active = new Optimum.Bool.Reader(Texts.active);
			public General() : base(Texts.general) {
			}

			protected override void CreatePage() {
				// The separator placed between the entries splits name from active into two
				// groups.
				AddFragment(new Entry(name));
				AddFragment(new GroupSeparator());
				AddFragment(new Entry(active));
			}
			protected override void SetData(string sqlId) {
				var sql = Tools.Arguments(@"
						select Id, Name, Active
						from FlCnsTypes
						where Id = {0}
					", sqlId);
				// The sqlId text is placed into the query as given, so it must already be in SQL
				// form.
				var row = Settings.Server.GetDataRow(sql);
				// A missing row raises RecordNotFoundException instead of leaving the fields
				// empty.
				if (row != null) {
					name.Value = Tools.ToStr(row["Name"]);
					active.Value = Tools.ToBool(row["Active"]);
				}
				else throw new RecordNotFoundException();
			}
		}
	}
}
