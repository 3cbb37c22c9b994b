/*
 * Detail activity for one CntPrsFunctions record, made of a General page plus attachment and
 * activity-log pages. General reads Name and Active by id through Settings.Server and shows them
 * in a text reader and a Bool reader.
 */
namespace Optimum.Trd.CntPrsFunctions {
    using Android.App;
    using Android.Content.PM;
    using Library;
    using Optimum;
    using Optimum.Etc;
    using System.Collections.Generic;
	using System.Data;
	using Trd.CntPrsFncName;

	[Activity(ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	class Detail : DetailActivity {

		protected override List<DetailPage> CreateDetailPages() {
			return new List<DetailPage>() {
				new General(),
				new AttachmentsDetailPage(),
				new ActLogDetailPage()
			};
		}

		// 
		protected class General : DetailPage {
			/// <summary>
			/// Reader here is Trd.CntPrsFncName.Reader, brought in by the using directive above.
			/// </summary>
			Reader
				name = new Reader(Texts.name);
			Bool.Reader
				active = new Bool.Reader(Texts.active);
			public General()
				: base(Texts.general) {
			}
			protected override void CreatePage() {
				AddFragment(new Entry(name));
				AddFragment(new GroupSeparator());
				AddFragment(new Entry(active));
			}
			protected override void SetData(string sqlId) {
				// sqlId is inserted into the query text as-is by Tools.Arguments, so it must
				// already be a valid SQL id literal.
				DataRow mRow = Settings.Server.GetDataRow(Tools.Arguments(@"
						select Name, Active
						from CntPrsFunctions
						where Id = {0}
					",
					sqlId));
				// A missing record raises RecordNotFoundException instead of leaving the fields
				// empty.
				if (mRow != null) {
					// Tools.ToStr and Tools.ToBool convert the raw column values before they are
					// assigned to the readers.
					name.Value = Tools.ToStr(mRow["Name"]);
					active.Value = Tools.ToBool(mRow["Active"]);
				} else throw new RecordNotFoundException();
			}
		}
	}
}
