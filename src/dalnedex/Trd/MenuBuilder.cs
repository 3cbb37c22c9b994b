/*
 * Extends the library's menu by inserting entries in front of the InsertNewOrder entry: actions
 * from this namespace and from fenvarex.Trd, plus two parameterless MenuItem() entries.
 */
using Optimum.Library;
using Optimum.Trd.Actions;
using InsertNewOrder = Optimum.Trd.Actions.InsertNewOrder;
using System.Collections.Generic;

namespace dalnedex.Trd
{
	internal class MenuBuilder : Optimum.Library.MenuBuilder
	{
		public override List<Optimum.Library.MenuItem> GetMenuItems()
		{
			// Starts from the base list, so every library entry is kept.
			List<Optimum.Library.MenuItem> menuItems = base.GetMenuItems();

			// Every insert targets the InsertNewOrder entry, and all items pass the same int
			// argument.
			Tools.InsertBeforeMenuItem(menuItems, typeof(InsertNewOrder.Execute), new MenuItem(typeof(Actions.LoadingByOrders.Parameters), (int?)2131165447));
			Tools.InsertBeforeMenuItem(menuItems, typeof(InsertNewOrder.Execute), new MenuItem(typeof(Actions.UnloadByOrder.Execute), (int?)2131165447));
			Tools.InsertBeforeMenuItem(menuItems, typeof(InsertNewOrder.Execute), new MenuItem(typeof(Actions.ReturnToStore.Execute), (int?)2131165447));
			Tools.InsertBeforeMenuItem(menuItems, typeof(InsertNewOrder.Execute), new MenuItem());
			Tools.InsertBeforeMenuItem(menuItems, typeof(InsertNewOrder.Execute), new MenuItem(typeof(fenvarex.Trd.Actions.CountProduction.Execute), (int?)2131165447));
			Tools.InsertBeforeMenuItem(menuItems, typeof(InsertNewOrder.Execute), new MenuItem(typeof(fenvarex.Trd.Actions.CollectInvoiceArticles.Execute), (int?)2131165447));
			Tools.InsertBeforeMenuItem(menuItems, typeof(InsertNewOrder.Execute), new MenuItem(typeof(Actions.CountConfectionery.Execute), (int?)2131165447));
			Tools.InsertBeforeMenuItem(menuItems, typeof(InsertNewOrder.Execute), new MenuItem(typeof(Actions.SaleConfectionery.Execute), (int?)2131165447));
			Tools.InsertBeforeMenuItem(menuItems, typeof(InsertNewOrder.Execute), new MenuItem());
			// The InsertNewOrder entry itself stays in the list.
			return menuItems;
		}
	}
}
