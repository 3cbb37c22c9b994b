/*
 * Lists active StcRcpTypes rows and shows one row's FllCode, Name and Active flag on a detail
 * screen. Browse narrows its query with any SqlIdEditorWhere the framework supplies. Detail's
 * General page reloads the row by Id and throws RecordNotFoundException when it no longer exists.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Optimum.Library;

namespace Optimum.Trd.StcRcpTypes
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	class Browse : SqlBrowseActivity, IDetail
	{
		protected override global::Android.Views.View GetListItemView(int position, global::Android.Views.View view, global::Android.Views.ViewGroup parent)
		{
			// Inflates the custom two-line layout only for a new view; a recycled view already has
			// it and only needs its texts replaced.
			if (view == null)
				view = LayoutInflater.Inflate(Resource.Layout.simple_list_item_2_mod, null);

			System.Data.DataRowView dataRow = this[position];

			view.FindViewById<global::Android.Widget.TextView>(Resource.Id.line1).Text = dataRow["FllCode"].ToString();
			view.FindViewById<global::Android.Widget.TextView>(Resource.Id.text2).Text = dataRow["Name"].ToString();

			return view;
		}

		protected override string SqlSelect()
		{
			string sqlWhere = "";
			// Any extra filter is appended after Active = 1 with a leading and, so an empty filter
			// leaves only the active-row condition.
			if (Tools.HasValue(SqlIdEditorWhere))
				sqlWhere += " and " + SqlIdEditorWhere;

			return Tools.Arguments(@"
					select Id, FllCode, Name, Active
					from StcRcpTypes
					where Active = 1
						{0}
					order by FllCode
				", sqlWhere);
		}
	}

	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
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
			public General()
				: base(Texts.general)
			{
			}

			StcRcpTpFllCode.Reader fllCode = new StcRcpTpFllCode.Reader(Texts.fllCode);
			StcRcpTpName.Reader name = new StcRcpTpName.Reader(Texts.name);
			Bool.Reader active = new Bool.Reader(Texts.active);

			/// <summary>
			/// Fragments are added in display order, with a separator setting the Active flag apart
			/// from the identifying fields.
			/// </summary>
			protected override void CreatePage()
			{
				AddFragment(new Entry(fllCode));
				AddFragment(new Entry(name));
				AddFragment(new GroupSeparator());
				AddFragment(new Entry(active));
			}

			protected override void SetData(string sqlId)
			{
				string sqlCommand = Tools.Arguments(@"
						select Id, FllCode, Name, Active
						from StcRcpTypes
						where Id = {0}
					", sqlId);
				global::System.Data.DataRow dataRow = Settings.Server.GetDataRow(sqlCommand);
				// A missing row, for example one deleted after the list loaded, raises
				// RecordNotFoundException instead of leaving the readers unfilled.
				if (dataRow != null)
				{
					fllCode.Value = Tools.ToStr(dataRow["FllCode"]);
					name.Value = Tools.ToStr(dataRow["Name"]);
					active.Value = Tools.ToBool(dataRow["Active"]);
				}
				else
					throw new RecordNotFoundException();
			}
		}
	}
}
