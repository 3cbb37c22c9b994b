/*
 * Extends the base library menu by inserting a take-articles item, then an empty MenuItem, ahead
 * of the collect-articles entry in the list the base builder returns.
 */
using Optimum;
using Optimum.Library;
using System.Collections.Generic;
using Library = Optimum.Library;

namespace dorvenia
{
	internal class MenuBuilder : Library.MenuBuilder
	{
		public override List<MenuItem> GetMenuItems()
		{
			var items = base.GetMenuItems();

			Library.Tools.InsertBeforeMenuItem(items, typeof(Optimum.Trd.Actions.CollectArticles.Execute), new MenuItem(typeof(Trd.Actions.TakeArticles.Execute), Resource.Drawable.take_articles));
			Library.Tools.InsertBeforeMenuItem(items, typeof(Optimum.Trd.Actions.CollectArticles.Execute), new MenuItem());

			return items;
		}
	}
}
