/*
 * Swaps the standard InsertNewOrder menu entry for the brirorix one and leaves the rest of the
 * base menu as it is.
 */
using Optimum.Library;

namespace brirorix;

class MenuBuilder : Optimum.Library.MenuBuilder
{
    public override List<MenuItem> GetMenuItems()
    {
        List<MenuItem> menuItems = base.GetMenuItems();
        Tools.InsertBeforeMenuItem(menuItems, typeof(Optimum.Trd.Actions.InsertNewOrder.Execute), new MenuItem(typeof(brirorix.Trd.Actions.InsertNewOrder.Execute), 2131165447));
        // Both inserts use the same anchor, so the empty item lands after the custom entry and
        // takes the standard entry's slot once that entry is removed.
        Tools.InsertBeforeMenuItem(menuItems, typeof(Optimum.Trd.Actions.InsertNewOrder.Execute), new MenuItem());

        MenuItem? standardOrder = menuItems.FirstOrDefault(mi => mi.ActivityType == typeof(Optimum.Trd.Actions.InsertNewOrder.Execute));
        if (standardOrder != null)
            menuItems.RemoveAt(menuItems.IndexOf(standardOrder));

        return menuItems;
    }
}
