/*
 * Shows the details of an article transfer process as an Android activity. Two pages are added
 * after the first base page: a header with stores, documents and customer data, and a list of the
 * ordered articles. Each page's SetData places the given sqlId into its query. The header copies
 * one result row into its readers, and the list page hands its query to the list fragment.
 */
using System.Collections.Generic;
using System.Data;
using Android.Content.PM;
using Optimum;
using Optimum.Library;
using Optimum.Trd;
using static Optimum.Library.Tools;

namespace vallato.Trd.Processes.ArtTransfer
{
	[Android.App.Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden)]
	class Detail : Optimum.Wrk.Processes.Detail
	{
		protected override List<DetailPage> CreateDetailPages()
		{
			List<DetailPage> lst;

			lst = base.CreateDetailPages();

			// Insert(1) needs the base list to hold at least one page, so the two pages land right
			// after the first base page.
			lst.Insert(1, new ArtTransfer());
			lst.Insert(2, new Articles());

			return lst;
		}

		private class ArtTransfer : DetailPage
		{
			protected Optimum.Trd.StoreId.Reader srcStoreId = new Optimum.Trd.StoreId.Reader("Išeities sandėlys");
			protected Optimum.Trd.StoreId.Reader dstStoreId = new Optimum.Trd.StoreId.Reader("Galutinis paskirties sandėlys");
			protected Optimum.DocumentNo.Reader orderId = new Optimum.DocumentNo.Reader("Kliento užsakymas");
			protected Optimum.DocumentNo.Reader ordStcTrnVoucherId = new Optimum.DocumentNo.Reader("Užsakymo sandėlio perkėlimo orderis");
			protected Optimum.DocumentNo.Reader clcStcTrnVoucherId = new Optimum.DocumentNo.Reader("Surinkimo sandėlio perkėlimo orderis");
			protected Optimum.DocumentNo.Reader rcvStcTrnVoucherId = new Optimum.DocumentNo.Reader("Priėmimo sandėlio perkėlimo orderis");
			protected Optimum.DocumentNo.Reader stcRcpVoucherId = new Optimum.DocumentNo.Reader("Sandėlio pajamų orderis");
            protected Optimum.DocumentNo.Reader invoiceId = new Optimum.DocumentNo.Reader("Sąskaita-faktūra");
			protected Optimum.FllName.Reader cstFllName = new Optimum.FllName.Reader("Pavadinimas");
            protected Optimum.Org.Phone.Reader cstMobile = new Optimum.Org.Phone.Reader("Telefonas", true, true);
            protected Optimum.Ldg.Amount.Reader advAmount = new Optimum.Ldg.Amount.Reader("Avanso suma");
			protected Optimum.Notes.Reader frsTskNotes = new Optimum.Notes.Reader("Pastabos");
			protected Optimum.Bool.Reader smsSent = new Optimum.Bool.Reader("Sms žinutė išsiųsta");

			public ArtTransfer() : base("Prekių persiuntimas")
			{

			}

			/// <summary>
			/// The fragments appear in the order they are added. The notes and SMS flag follow the
			/// customer group without a separator of their own.
			/// </summary>
			protected override void CreatePage()
			{
				AddFragment(new Optimum.Library.GroupSeparator("Sandėliai"));
				AddFragment(new Optimum.Library.Entry(srcStoreId));
				AddFragment(new Optimum.Library.Entry(dstStoreId));

				AddFragment(new Optimum.Library.GroupSeparator("Dokumentai"));
				AddFragment(new Optimum.Library.Entry(orderId));
				AddFragment(new Optimum.Library.Entry(ordStcTrnVoucherId));
				AddFragment(new Optimum.Library.Entry(clcStcTrnVoucherId));
				AddFragment(new Optimum.Library.Entry(rcvStcTrnVoucherId));
				AddFragment(new Optimum.Library.Entry(stcRcpVoucherId));
				AddFragment(new Optimum.Library.Entry(invoiceId));

				AddFragment(new Optimum.Library.GroupSeparator("Klientas"));
				AddFragment(new Optimum.Library.Entry(cstFllName));
			    AddFragment(new Optimum.Library.Entry(cstMobile));
                AddFragment(new Optimum.Library.Entry(advAmount));

				AddFragment(new Optimum.Library.Entry(frsTskNotes));
				AddFragment(new Optimum.Library.Entry(smsSent));
			}

			protected override void SetData(string sqlId)
			{
				string sql;
				DataRow dr;

				// Q keeps the highest invoice number per order linked to the process. The inner
				// joins to both stores and the ordering voucher mean the query returns no row if
				// any of them is missing, while the other documents simply come back null. Only
				// the task with a null SourceId is read, and only notes of the type held in
				// @ExcTskNtType. sqlId goes into the text unchanged, so the caller must pass
				// SQL-ready text.
				sql = Tools.Arguments(@"
						begin try
							declare @ExcTskNtType dtTskNtType

							select @ExcTskNtType = 5

							; with Q (OrderId, InvoiceNo) as
							(
								select T1.OrderId, max(T2.No)
								from InvArticles T1
									join Invoices T2 on T2.Id = T1.InvoiceId
 									join ArtTransfers T3 on T3.OrderId = T1.OrderId
								where T3.ProcessId = {0}
								group by T1.OrderId
							)
							select T3.Id SrcStrId, T3.FllCode SrcStrFllCode, T4.Id DstStrId, T4.FllCode DstStrFllCode, T5.No OrdStcTrnVoucherNo, T6.No ClcStcTrnVoucherNo, T7.No RcvStcTrnVoucherNo, T8.No StcRcpVoucherNo, T9.No OrderNo,
								T11.InvoiceNo, T1.CstFllName, T1.CstMobile, T1.AdvAmount, T10.CurrencyId, T12.Notes FrsTskNotes, T1.SmsSent
							from ArtTransfers T1
								join Tasks T2 on T2.ProcessId = T1.ProcessId
								join Stores T3 on T3.Id = T1.SrcStoreId
								join Stores T4 on T4.Id = T1.DstStoreId
								join StcTrnVouchers T5 on T5.Id = T1.OrdStcTrnVoucherId
								left join StcTrnVouchers T6 on T6.Id = T1.ClcStcTrnVoucherId
								left join StcTrnVouchers T7 on T7.Id = T1.RcvStcTrnVoucherId
								left join StcRcpVouchers T8 on T8.Id = T1.StcRcpVoucherId
								left join Orders T9 on T9.Id = T1.OrderId
								left join Companies T10 on T10.Id = T9.CstCompanyId
								left join Q T11 on T11.OrderId = T1.OrderId
								left join TskNotes T12 on T12.TaskId = T2.Id and T12.Type = @ExcTskNtType
							where T1.ProcessId = {0}
								and T2.SourceId is null
						end try
						begin catch
							execute spErrHandler
						end catch
                    ", sqlId);

				dr = Optimum.Settings.Server.GetDataRow(sql);

				// When no row comes back, every reader keeps its previous value.
				if (dr != null)
				{
					srcStoreId.Value = IdValue.Create(dr["SrcStrId"].ToInt(), dr["SrcStrFllCode"].ToString(), false);
					dstStoreId.Value = IdValue.Create(dr["DstStrId"].ToInt(), dr["DstStrFllCode"].ToString(), false);
					orderId.Value = dr["OrderNo"].ToString();
					ordStcTrnVoucherId.Value = dr["OrdStcTrnVoucherNo"].ToString();
					clcStcTrnVoucherId.Value = dr["ClcStcTrnVoucherNo"].ToString();
					rcvStcTrnVoucherId.Value = dr["RcvStcTrnVoucherNo"].ToString();
					stcRcpVoucherId.Value = dr["StcRcpVoucherNo"].ToString();
					invoiceId.Value = dr["InvoiceNo"].ToString();
					cstFllName.Value = dr["CstFllName"].ToString();
					cstMobile.Value = dr["CstMobile"].ToString();
					advAmount.Value = dr["AdvAmount"].ToDecimal();
					// The currency comes from the company of the order's customer, so it is null
					// when no order is linked.
					advAmount.Measure = dr["CurrencyId"].ToString();
					frsTskNotes.Value = dr["FrsTskNotes"].ToString();
					smsSent.Value = dr["SmsSent"].ToBool();
				}
			}
		}

		private class Articles : DetailPage
		{
			MySqlListFragment list = new MySqlListFragment();

			public Articles() : base("Prekės")
			{

			}

			protected override void CreatePage()
			{
				AddFragment(list);
			}

			protected override void SetData(string sqlId)
			{
				string sql;

				// Returns one row per line of the ordering voucher. The barcode comes from a left
				// join on the main barcode, so articles without one show an empty barcode and sort
				// first. An article with several main barcodes appears once for each of them.
				sql = Tools.Arguments(@"
						select T4.BarCode ArtBarCode, T3.FllName ArtFllName, T1.Quantity OrdQuantity
						from StcTrnVchArticles T1
							join ArtTransfers T2 on T2.OrdStcTrnVoucherId = T1.StcTrnVoucherId
							join Articles T3 on T3.Id = T1.ArticleId
							left join ArtBarCodes T4 on T4.ArticleId = T1.ArticleId and T4.Main = 1
						where T2.ProcessId = {0}
						order by T4.BarCode, T3.FllName
					", sqlId);

				list.SetSql(sql);
			}

			class MySqlListFragment : SqlListFragment
			{
				protected override Android.Views.View GetListItemView(int position, Android.Views.View view, Android.Views.ViewGroup parent)
				{
					DataRowView dr;
					Android.Widget.TextView tv;
					Android.Widget.TextView tv2;
					Android.Widget.TextView tv3;

					// Views are reused when Android passes one in, so every field below is set
					// again each time.
					if (view == null)
						view = Activity.LayoutInflater.Inflate(Resource.Layout.ExcArticle, null);

					dr = this[position];

					tv = view.FindViewById<Android.Widget.TextView>(Resource.Id.ArtBarCode);
					tv.Text = Tools.ToStr(dr["ArtBarCode"]);

					tv2 = view.FindViewById<Android.Widget.TextView>(Resource.Id.OrdQuantity);
					// The ordered quantity is formatted with the Quantity editor's format.
					tv2.Text = Tools.Format<Optimum.Trd.Quantity.Editor>(Tools.ToDecimal(dr["OrdQuantity"]));

					tv3 = view.FindViewById<Android.Widget.TextView>(Resource.Id.ArtFllName);
					tv3.Text = Tools.ToStr(dr["ArtFllName"]);
					// The background is reset on every call, because a reused view keeps whatever
					// background was set on it earlier.
					tv3.SetBackgroundColor(Android.Graphics.Color.Transparent);

					return view;
				}
			}

		}
	}
}
