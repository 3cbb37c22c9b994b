/*
 * Extends the base menu by inserting three custom actions and an argument-less item ahead of the
 * standard collect-articles entry. It then removes the standard collect-document-articles entry,
 * so the custom action of that name takes its place.
 */
using Optimum;
using Optimum.Library;
using System.Collections.Generic;
using System.Linq;
using OActions = Optimum.Trd.Actions;
using SActions = zentevan.Trd.Actions;

namespace zentevan
{
	class MenuBuilder : Optimum.Library.MenuBuilder
	{
		public override List<Optimum.Library.MenuItem> GetMenuItems()
		{
			List<Optimum.Library.MenuItem> menuItems = base.GetMenuItems();

			Tools.InsertBeforeMenuItem(menuItems, typeof(OActions.CollectArticles.Execute), new Optimum.Library.MenuItem(typeof(SActions.TakeArticles.Execute), Resource.Drawable.Action));
			Tools.InsertBeforeMenuItem(menuItems, typeof(OActions.CollectArticles.Execute), new Optimum.Library.MenuItem(typeof(SActions.FullInventory.Execute), Resource.Drawable.Action));
			Tools.InsertBeforeMenuItem(menuItems, typeof(OActions.CollectArticles.Execute), new Optimum.Library.MenuItem(typeof(SActions.CollectDocumentArticles.Parameters), Resource.Drawable.Action));
			// An item built with no arguments closes the inserted group.
			Tools.InsertBeforeMenuItem(menuItems, typeof(OActions.CollectArticles.Execute), new Optimum.Library.MenuItem());

			Optimum.Library.MenuItem menuItem = menuItems.Where(x => x.ActivityType == typeof(OActions.CollectDocumentArticles.Parameters)).FirstOrDefault();

			// If the base menu lacks the entry, nothing is removed; only the first match is
			// removed.
			if (menuItem != null)
				menuItems.RemoveAt(menuItems.IndexOf(menuItem));

			return menuItems;
		}
	}
}
