/*
 * Stock page of the article detail, listing per store the quantity on hand, the reserved amount
 * and the available amount.
 */
using Android.Views;
using Android.Widget;
using Optimum.Library;
using System.Data;

namespace Optimum.Trd.Articles;

partial class Detail
{
	new protected class Stock : DetailPage
	{
		MySqlListFragment list = new();

        public Stock() : base(R._Stock)
        {
        }

        protected override void CreatePage()
        {
			AddFragment(list);
        }

        /// <summary>
        /// Q1 sums the ordered quantity of the article per store over active orders. Q2 sums the
        /// invoiced quantity of that article per store, but only on active orders that also order
        /// it. Reserved is Ordered minus Delivered, and Available is Quantity minus Ordered plus
        /// Delivered. With stock 10, ordered 4 and delivered 1, Reserved is 3 and Available is 7. A
        /// store with no orders gets a null Reserved, and only stores with a Stock row appear.
        /// </summary>
        protected override void SetData(string sqlId)
        {
			const string SQL = """
			with Q1 (StoreId, Ordered) as
			(
				select T2.StoreId, sum(T1.Quantity)
				from OrdArticles T1
					join Orders T2 on T2.Id = T1.OrderId and T2.Active = 1
				where T1.ArticleId = {0}
				group by T2.StoreId
			),
			Q2 (StoreId, Delivered) as
			(
				select T2.StoreId, sum(T3.Quantity)
				from Orders T2
					join InvArticles T3 on T3.OrderId = T2.Id
				where T2.Active = 1 and T3.ArticleId = {0}
					and exists (select 1 from OrdArticles T1 where T1.OrderId = T2.Id and T1.ArticleId = {0})
				group by T2.StoreId
			)
			select T3.FllCode StrFllCode, T3.Name StrName, T1.Quantity,
				Q1.Ordered - isnull(Q2.Delivered, 0) Reserved,
				T1.Quantity - isnull(Q1.Ordered, 0) + isnull(Q2.Delivered, 0) Available
			from Stock T1
				join Stores T3 on T3.Id = T1.StoreId
				left join Q1 on Q1.StoreId = T1.StoreId
				left join Q2 on Q2.StoreId = T1.StoreId
			where T1.ArticleId = {0}
			order by T3.FllCode
			""";
			string sql = Tools.Arguments(SQL, sqlId);
            list.SetSql(sql);
        }

        private class MySqlListFragment : SqlListFragment
        {
            protected override View GetListItemView(int position, View view, ViewGroup parent)
            {
                // The view is inflated only when none is recycled, and all its fields are
                // rewritten each time.
                view ??= Activity.LayoutInflater.Inflate(Resource.Layout.Trd_Articles_Detail_Stock, null);
                DataRowView row = this[position];
                view.FindViewById<TextView>(Resource.Id.name).Text = Tools.ToStr(row["StrFllCode"]) + " - " + Tools.ToStr(row["StrName"]);
                view.FindViewById<TextView>(Resource.Id.quantity_label).Text = R.quantity;
                // All three amounts are formatted the same way as the quantity editor formats its
                // values.
                view.FindViewById<TextView>(Resource.Id.quantity).Text = Tools.Format<Quantity.Editor>(row["Quantity"]);
                view.FindViewById<TextView>(Resource.Id.reserved_label).Text = R.reserved;
                view.FindViewById<TextView>(Resource.Id.reserved).Text = Tools.Format<Quantity.Editor>(row["Reserved"]);
                view.FindViewById<TextView>(Resource.Id.available_label).Text = R.available;
                view.FindViewById<TextView>(Resource.Id.available).Text = Tools.Format<Quantity.Editor>(row["Available"]);
				return view;
            }
        }
    }
}
