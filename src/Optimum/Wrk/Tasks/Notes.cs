/*
 * Lists a task's notes in Id order, showing the date, time, text and author code of each. SetData
 * builds a query filtered by the task id and passes it to the list fragment. The fragment then
 * fills each item view from the row at that position.
 */
using System.Data;
using Android.Widget;

using Optimum.Library;

using System.Globalization;

using Android.Views;
using Android.App;

namespace Optimum.Wrk.Tasks
{
	partial class Detail
	{
        protected class Notes : DetailPage
        {
			protected MySqlListFragment list = new MySqlListFragment();

			public Notes() : base(Texts.notes) { }
			protected override void CreatePage()
			{
				base.AddFragment(list);
			}

			protected override void SetData(string sqlId)
			{
				// As in General, the id goes through int.Parse, so only an integer reaches the
				// query.
				string sqlSelect = Library.Tools.Arguments(@"
						select T1.DtTime, T1.Notes, T2.Code EmpCode
						from TskNotes T1
							join Employees T2 on T2.Id = T1.EmployeeId
						where T1.TaskId = {0}
						order by T1.Id
				", int.Parse(sqlId, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));

				list.SetSql(sqlSelect);
			}

			protected class MySqlListFragment : SqlListFragment
			{
				protected override View GetListItemView(int position, View view, ViewGroup parent)
				{
					// A recycled view is reused as is, and only a null view is inflated from the
					// notes item layout.
					if (view == null) view = this.Activity.LayoutInflater.Inflate(Resource.Layout.Tasks_Detail_Notes_Item, null);
					DataRowView rwView = this[position];
					// Date and time come from the same DtTime value, formatted with the current UI
					// culture's short date and short time patterns.
					view.FindViewById<TextView>(Resource.Id._date).Text = Tools.ToDateTime(rwView["DtTime"]).Value.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern);
					view.FindViewById<TextView>(Resource.Id.time).Text = Tools.ToDateTime(rwView["DtTime"]).Value.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortTimePattern);
					view.FindViewById<TextView>(Resource.Id.notes).Text = Tools.ToStr(rwView["Notes"]);
					view.FindViewById<TextView>(Resource.Id.employeeCode).Text = Tools.ToStr(rwView["EmpCode"]);
					return view;
				}
			}
		}
	}
}
