/*
 * Abstract activity that shows a SQL query as a list in a private fragment, with subclasses
 * supplying the query and each row's view. The fragment loads the query once its view exists and
 * routes clicks: when the activity was started for a result it returns the row's Id and finishes,
 * otherwise the activity's DoItemClick opens a detail activity found by reflection.
 */
using AndroidX.Fragment.App;
using Android.Content;
using Android.OS;
using Android.Views;
using System;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Optimum.Library;

abstract class SqlBrowseActivity : BaseActivity, IBrowse, ISearch, IRefresh, IItemClick
{
	/// <summary>
	/// Set only by CreateContent; the methods that use it need the content to exist first.
	/// </summary>
	private MySqlListFragment list;

	#region protected methods

	protected abstract View GetListItemView(
		int position,
		View view,
		ViewGroup parent
		);

	protected abstract string SqlSelect();

	#endregion protected methods

	#region protected override - Inherited from BaseActivity

	protected override Fragment CreateContent()
	{
		return list = new MySqlListFragment();
	}

	#endregion protected override - Inherited from BaseActivity

	#region public - Inherited from IBrowse

	public void Refresh()
	{
		list.SetSql(SqlSelect());
	}

	public void Search(string searchText)
	{
		list.FilterText = searchText;
	}

	public void DoItemClick(
		int position
	   )
	{
		if (this is IDetail)
		{
			// For an activity in namespace Optimum.Customers this looks up the type
			// Optimum.Customers.Detail in this assembly.
			string detailActivityClassName = GetType().Namespace + ".Detail";
			Type detailActivityType = Assembly.GetExecutingAssembly().GetType(detailActivityClassName);

			var row = this[position];

			var intent = new Intent(this, detailActivityType);
			// The unboxing cast needs an Id column holding int values.
			intent.PutExtra("Id", (int)row["Id"]);
			StartActivity(intent);
		}
	}

	public void Detail()
	{
	}

	public void ScrollToPosition(
		int position
	   )
	{
		list.ScrollToPosition(position);
	}

	public DataRowView this[
		int position
	   ]
	{
		get
		{
			return list[position];
		}
	}

	public int Count
	{
		get
		{
			return list.Count;
		}
	}

	/// <summary>
	/// Passes on the SqlWhere extra only when the activity was launched for a result; otherwise
	/// null.
	/// </summary>
	protected string SqlIdEditorWhere
	{
		get
		{
			if (CallingActivity != null)
				return Intent.GetStringExtra("SqlWhere");
			else
				return null;
		}
	}

	#endregion public - Inherited from IBrowse

	private class MySqlListFragment : SqlListFragment
	{
		#region public override - Inherited from Fragment

		public override void OnViewCreated(
			View view,
			Bundle savedInstanceState
		   )
		{
			try
			{
				base.OnViewCreated(view, savedInstanceState);
				// Errors from the query are shown to the user instead of ending view creation.
				SetSql(((SqlBrowseActivity)Activity).SqlSelect());
			}
			catch (Exception x)
			{
				Messaging.ShowError(x);
			}
		}

		#endregion public override - Inherited from Fragment

		#region protected override - Inherited from SqlListFragment

		protected override View GetListItemView(
			int position,
			View view,
			ViewGroup parent
		   )
		{
			return ((SqlBrowseActivity)Activity).GetListItemView(position, view, parent);
		}

		protected override void DoItemClick(
			int position
		   )
		{
			// Started for a result: returns the clicked row's Id with Result.Ok and closes the
			// browse screen.
			if (Activity.CallingActivity != null)
			{
				var intent = new Intent();
				var row = this[position];
				intent.PutExtra("Id", (int)row["Id"]);
				Activity.SetResult(Android.App.Result.Ok, intent);
				Activity.Finish();
			}
			else if (Activity is IItemClick)
				((IItemClick)Activity).DoItemClick(position);
		}

		protected override void DoItemLongClick(
			int position
		   )
		{
			if (Activity is IItemLongClick)
				((IItemLongClick)Activity).DoItemLongClick(position);
		}

		#endregion protected override - Inherited from SqlListFragment
	}
}
