/*
 * Declares small single-purpose contracts for screen capabilities such as searching, refreshing,
 * adding and saving. IBrowse is the one composite: it bundles search, refresh and item click with
 * a row count, scrolling and a detail action.
 */
using System.Collections.Generic;

namespace Optimum.Library
{
	interface IActions
	{
		List<XAction> GetActions();
	}

	interface IRefresh
	{
		void Refresh();
	}

	interface ISearch
	{
		void Search(string text);
	}

	/// <summary>
	/// Implementers supply an id and a name, and decide for themselves how filter text matches a
	/// row.
	/// </summary>
	interface ISqliteRow
	{
		int Id { get; }
		string Name { get; }
		bool MatchFilter(string filterText);
	}

	interface IFilter
	{
		void Filter();
	}

	interface IItemClick
	{
		void DoItemClick(int position);
	}

	interface IItemLongClick
	{
		void DoItemLongClick(int position);
	}

	interface IBrowse : ISearch, IRefresh, IItemClick
	{
		int Count { get; }
		void Detail();
		void ScrollToPosition(int position);
	}

	interface IDetail
	{
		void Detail();
	}

	interface IAdd
	{
		void Add();
	}

	interface IDefault
	{
		void SetDefault();
	}

	interface IEditorActivity
	{
		System.Collections.ObjectModel.ReadOnlyCollection<EditorFragment> Editors { get; }
		void AddEditor(EditorFragment editor);
	}

	interface ISave
	{
		void Save();
	}

	interface IShowChoice
	{
		void ShowChoice();
	}

	interface ISuggest
	{
		void Suggest();
	}
}

namespace Optimum
{
	interface IDisplayFormattable
	{
		string DisplayFormat { get; }
	}
}
