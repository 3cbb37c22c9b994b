/*
 * Shows the action history of one record as a list, newest first. SetData builds a query over
 * ActLog filtered by object id and record id and hands it to the list fragment that CreatePage
 * added. Each row shows the entry's date, time, action text and user. When no objectId is passed
 * in, it is taken from the hosting activity's type name.
 */
using System;
using System.Globalization;

namespace Optimum.Library;

/// <summary>Detail activity page with the action history of a record</summary>
/// <param name='objectId'>Optional. Default is the third part of detail activity's class fullname.</param> 
internal class ActLogDetailPage : DetailPage
{
	public ActLogDetailPage(string objectId = null) : base(Resx.Optimum.Library.ActLogDetailPage._History)
	{
		this.objectId = objectId;
	}

	//main controls
	class MySqlListFragment : SqlListFragment
	{
		protected override Android.Views.View GetListItemView(int position, Android.Views.View view, Android.Views.ViewGroup parent)
		{
			//inflate
			if (view == null)
				view = Activity.LayoutInflater.Inflate(Resource.Layout.sqllist_actlog_detailpage_item, null);

			//set data
			var r = this[position];
			// DtTime is read with .Value, so each ActLog row must carry a time; date and time are
			// formatted with the current UI culture's short patterns.
			view.FindViewById<Android.Widget.TextView>(Resource.Id.DateTextView).Text = Tools.ToDateTime(r["DtTime"]).Value.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern);
			view.FindViewById<Android.Widget.TextView>(Resource.Id.TimeTextView).Text = Tools.ToDateTime(r["DtTime"]).Value.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortTimePattern);
			// The stored Action number is used as an index into Options to get the text shown.
			view.FindViewById<Android.Widget.TextView>(Resource.Id.ActionTextView).Text = Optimum.Scr.ActLogAction.Reader.Options[Tools.ToInt(r["Action"]).Value];
			view.FindViewById<Android.Widget.TextView>(Resource.Id.UserIdTextView).Text = Tools.ToStr(r["UserId"]);

			//return
			return view;
		}
	}

	// controls
	string objectId;
	MySqlListFragment list = new MySqlListFragment();

	// page
	protected override void CreatePage()
	{
		AddFragment(list);
	}

	protected override void SetData(string sqlId)
	{
		//get objectId
		if (!Tools.HasValue(objectId))
			objectId = Activity.GetType().FullName.Split('.')[2];

		//set sql
		string sql = Tools.Arguments(@"
					select DtTime, Action, UserId
					from ActLog
					where ObjectId = {0} 
						and RecordId = {1}
					order by DtTime desc
				", Tools.ToSql(objectId), Tools.ToSql(sqlId));
		list.SetSql(sql);
	}
}
