/*
 * Process detail screen that puts an extra page in front of the base contact detail pages. The
 * nested page shows the order number, the article, the quantity with its measure, and the receipt
 * and expense voucher numbers. One query keyed on the process id loads all of them. When no row
 * exists, the fields are left untouched.
 */
using Android.App;
using Android.Content.PM;
using Optimum.Library;
using Optimum.Trd;
using System.Collections.Generic;

namespace zentevan.Trd.Processes.PntProduction
{
	[Android.App.Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]

	class Detail : Optimum.Trd.Processes.Contacts.Detail
	{
		protected override List<DetailPage> CreateDetailPages()
		{
			List<DetailPage> detailPages = base.CreateDetailPages();

			// Index 0 makes this page the first in the list, before every base page.
			detailPages.Insert(0, new PntProduction());

			return detailPages;
		}

		class PntProduction : DetailPage
		{
			private Optimum.DocumentNo.Reader orderId = new Optimum.DocumentNo.Reader("Užsakymas");
			private Optimum.Trd.ArticleId.Reader articleId = new Optimum.Trd.ArticleId.Reader("Prekė");
			private Optimum.Trd.Quantity.Reader quantity = new Optimum.Trd.Quantity.Reader("Kiekis");
			private Optimum.DocumentNo.Reader stcRcpVoucherId = new Optimum.DocumentNo.Reader("Sandėlio pajamų orderis");
			private Optimum.DocumentNo.Reader stcExpVoucherId = new Optimum.DocumentNo.Reader("Sandėlio išlaidų orderis");

			public PntProduction() : base("Dažų gamyba")
			{
			}

			protected override void CreatePage()
			{
				AddFragment(new Optimum.Library.Entry(orderId));
				AddFragment(new Optimum.Library.Entry(articleId));
				AddFragment(new Optimum.Library.Entry(quantity));
				AddFragment(new Optimum.Library.Entry(stcRcpVoucherId));
				AddFragment(new Optimum.Library.Entry(stcExpVoucherId));
			}

			/// <summary>
			/// sqlId goes into the query text unchanged, so it must already be in SQL literal form.
			/// </summary>
			protected override void SetData(string sqlId)
			{ 
				// The voucher tables are left-joined so a production without receipt or expense
				// vouchers still returns a row, with those numbers empty.
				string sql =
					Tools.Arguments(
					@"
						select T1.ArticleId, T3.FllName ArtFllName, T1.Quantity, T4.Name MsrName, T2.No OrderNo, T5.No StcRcpVoucherNo, T6.No StcExpVoucherNo
						from PntProduction T1
							join Orders T2 on T2.Id = T1.OrderId
							join Articles T3 on T3.Id = T1.ArticleId
							join Measures T4 on T4.Id = T3.MeasureId
							left join StcRcpVouchers T5 on T5.Id = T1.StcRcpVoucherId
							left join StcExpVouchers T6 on T6.Id = T1.StcExpVoucherId
						where T1.ProcessId = {0}
                    ", sqlId
					);

				System.Data.DataRow dataRow = Optimum.Settings.Server.GetDataRow(sql);

				// With no row, every reader keeps whatever value it already had.
				if (dataRow != null)
				{
					orderId.Value = dataRow["OrderNo"].ToString();
					articleId.Value = Tools.GetIdValue(dataRow, "ArticleId", "ArtFllName");
					quantity.Value = dataRow["Quantity"].ToDecimal();
					// The measure name comes from the article's measure, reached through the
					// Articles join.
					quantity.Measure = dataRow["MsrName"].ToString();
					stcRcpVoucherId.Value = dataRow["StcRcpVoucherNo"].ToString();
					stcExpVoucherId.Value = dataRow["StcExpVoucherNo"].ToString();
				}
			}

		}

	}
}
