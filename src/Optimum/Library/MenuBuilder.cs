/*
 * Builds the ordered list of entries for the application's menu. Each entry is a MenuItem with a
 * category, an activity type to open and an icon. Entries made with only a category get no title,
 * so they report themselves as separators and split the list into groups. Three private subclasses
 * add a count badge by overriding GetCount with a value read from Settings. Every call creates
 * fresh items, so each item's availability, which MenuItem works out from the user's permissions
 * in its constructor, reflects Settings at the moment of the call.
 */
using System.Collections.Generic;

namespace Optimum.Library
{
    /// <summary>
    /// Holds no state. Its only behaviour is GetMenuItems, which is virtual so that a subclass can
    /// return a different list.
    /// </summary>
    class MenuBuilder
    {
        /// <summary>
        /// The list order is the display order. The MenuItem constructor that takes an activity
        /// type throws ArgumentNullException on null and reads the type's PermissionAttribute, so
        /// building this list also looks entries up in Settings.UsrObjects.
        /// </summary>
        public virtual List<MenuItem> GetMenuItems()
        {
            List<MenuItem> items = new List<MenuItem>();

            items.Add(new TasksMenuItem());

            items.Add(new ClockingMenuItem());

            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.contacts, typeof(Cnt.Trips.SqliteBrowse), Resource.Drawable.qm));

            items.Add(new MissedCallsMenuItem());

            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.contacts, typeof(Mbl.DetailInfo.DetailInfo), Resource.Drawable.mi_arrow));

            // Category-only entry: its Title stays null, so Separator is true and ActivityType is
            // null, marking a break before the browse entries that follow.
            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.contacts));

            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.contacts, typeof(Trd.CntPersons.SqliteBrowse), Resource.Drawable.p));

            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.contacts, typeof(Trd.Companies.SqliteBrowse), Resource.Drawable.c));

            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.contacts, typeof(Org.Employees.SqliteBrowse), Resource.Drawable.e));

            // Title-less separator opening the articles entries.
            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.articles));

            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.articles, typeof(Trd.Actions.CollectArticles.Execute), Resource.Drawable.a_chk1));

            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.articles, typeof(Trd.Actions.CollectDocumentArticles.Parameters), Resource.Drawable.a_chk1));

            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.articles, typeof(Grg.Actions.TransferWorkNewArticles.Parameters), Resource.Drawable.a_chk1));

            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.articles, typeof(Grg.Actions.TransferWorkReservedArticles.Parameters), Resource.Drawable.a_chk1));

            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.articles, typeof(Trd.Actions.SetArticleLocation.Execute), Resource.Drawable.l));

            // Title-less separator opening the transactions entries.
            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.transactions));

            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.transactions, typeof(Trd.Actions.InsertNewOrder.Execute), Resource.Drawable.directions_arrow1));

            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.transactions, typeof(Trd.Actions.InsertNewStockReceiptVoucher.Execute), Resource.Drawable.directions_arrow1));

            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.transactions, typeof(Trd.Actions.InsertNewStockExpenditureVoucher.Execute), Resource.Drawable.directions_arrow1));

            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.transactions, typeof(Trd.Actions.InsertNewStockTransferVoucher.Execute), Resource.Drawable.directions_arrow1));

            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.other, typeof(Settings), Resource.Drawable.gear));

            items.Add(new MenuItem(Resx.Optimum.Library.MenuBuilder.other, typeof(CheckForUpdate), Resource.Drawable.download));

            return items;
        }

        /// <summary>
        /// Adds Settings.TasksCounts as the count of the tasks browse entry; GetCountNotable keeps
        /// the base result of false.
        /// </summary>
        private class TasksMenuItem : MenuItem
        {
            public TasksMenuItem() :
                base(Resx.Optimum.Library.MenuBuilder.contacts, typeof(Wrk.Tasks.SqliteBrowse), Resource.Drawable.task)
            {
            }

            public override string GetCount()
            {
                return Settings.TasksCounts;
            }
        }

        /// <summary>
        /// Opens Grg.Clocking and shows Settings.ClockingsCount as its count; it reuses the same
        /// icon as the tasks entry.
        /// </summary>
        private class ClockingMenuItem : MenuItem
        {
            public ClockingMenuItem() :
                base(Resx.Optimum.Library.MenuBuilder.contacts, typeof(Grg.Clocking), Resource.Drawable.task)
            {
            }

            public override string GetCount()
            {
                return Settings.ClockingsCount;
            }
        }

        /// <summary>
        /// Shows Settings.MissedCallsCount as the count of the missed-calls browse entry.
        /// </summary>
        private class MissedCallsMenuItem : MenuItem
        {
            public MissedCallsMenuItem() :
                base(Resx.Optimum.Library.MenuBuilder.contacts, typeof(Mbl.MissedCalls.Browse), Resource.Drawable.mi_arrow)
            {
            }

            public override string GetCount()
            {
                return Settings.MissedCallsCount;
            }
        }
    }
}
