/*
 * Replaces the library's new-order menu entry with this app's own order activity.
 */
using Optimum.Library;
using Optimum.Trd.Actions.InsertNewOrder;
using System.Collections.Generic;
using System.Linq;

namespace zenrania
{
	class MenuBuilder : Optimum.Library.MenuBuilder
	{
		public override List<MenuItem> GetMenuItems()
		{
			List<MenuItem> menuItems = base.GetMenuItems();

			// Trace: [A, X] becomes [A, custom, X], then [A, custom, blank, X] after the next
			// insert, and [A, custom, blank] once X is removed below.
			Tools.InsertBeforeMenuItem(menuItems, typeof(Optimum.Trd.Actions.InsertNewOrder.Execute), new Optimum.Library.MenuItem(typeof(zenrania.Trd.Actions.InsertNewOrder.Execute), Optimum.Resource.Drawable.Order));
			Tools.InsertBeforeMenuItem(menuItems, typeof(Optimum.Trd.Actions.InsertNewOrder.Execute), new Optimum.Library.MenuItem());

			MenuItem menuItem = (from x in menuItems where x.ActivityType == typeof(Optimum.Trd.Actions.InsertNewOrder.Execute) select x).FirstOrDefault();
			if (menuItem != null)
				menuItems.RemoveAt(menuItems.IndexOf(menuItem));

			return menuItems;
		}
	}
}
