/*
 * Extends the base library's menu list with seven fenvarex action entries and one
 * default-constructed item, all placed ahead of the base CollectArticles entry. It then drops the
 * base library's own SetArticleLocation entry, so the fenvarex version appears in its place.
 */
using Android.Content;
using Optimum;
using Optimum.Library;
using System;
using System.Collections.Generic;
using System.Linq;

namespace fenvarex
{
	class MenuBuilder : Optimum.Library.MenuBuilder
	{
		public override List<MenuItem> GetMenuItems()
		{
			var result = base.GetMenuItems();

			// Every insert uses the same anchor, so the new items keep the order written here:
			// each lands just before CollectArticles and after the items inserted before it.
			result.InsertBeforeMenuItem(typeof(Optimum.Trd.Actions.CollectArticles.Execute), new MenuItem(typeof(Trd.Actions.TransferRawsToProduction.Execute), Resource.Mipmap.show));
			result.InsertBeforeMenuItem(typeof(Optimum.Trd.Actions.CollectArticles.Execute), new MenuItem(typeof(Trd.Actions.TransferRawsToStore.Execute), Resource.Mipmap.show));
			result.InsertBeforeMenuItem(typeof(Optimum.Trd.Actions.CollectArticles.Execute), new MenuItem(typeof(Trd.Actions.CountProduction.Execute), Resource.Mipmap.show));
			result.InsertBeforeMenuItem(typeof(Optimum.Trd.Actions.CollectArticles.Execute), new MenuItem(typeof(Trd.Actions.CountSpoilage.Execute), Resource.Mipmap.show));
			result.InsertBeforeMenuItem(typeof(Optimum.Trd.Actions.CollectArticles.Execute), new MenuItem(typeof(Trd.Actions.TransferProductionToStore.Execute), Resource.Mipmap.show));
			result.InsertBeforeMenuItem(typeof(Optimum.Trd.Actions.CollectArticles.Execute), new MenuItem(typeof(Trd.Actions.CollectInvoiceArticles.Execute), Resource.Mipmap.show));
			result.InsertBeforeMenuItem(typeof(Optimum.Trd.Actions.CollectArticles.Execute), new MenuItem(typeof(Trd.Actions.SetArticleLocation.Execute), Resource.Mipmap.about));

			// The item built with no arguments ends up last among the inserted ones, directly
			// before CollectArticles.
			result.InsertBeforeMenuItem(typeof(Optimum.Trd.Actions.CollectArticles.Execute), new MenuItem());
			// This finds the base Optimum SetArticleLocation entry and removes it, so only the
			// fenvarex entry inserted above remains.
			var menuItem = result.Where(x => x.ActivityType == typeof(Optimum.Trd.Actions.SetArticleLocation.Execute)).First();

			if (menuItem != null)
				result.RemoveAt(result.IndexOf(menuItem));

			// The list is returned with the base items, the inserted items and the one removal
			// applied.
			return result;
		}
	}
}
