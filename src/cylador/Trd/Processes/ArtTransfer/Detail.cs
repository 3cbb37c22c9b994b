/*
 * Builds a portrait-locked detail screen for an article transfer process by taking the base detail
 * pages and inserting two extra pages right after the first one. The first inserted page holds one
 * reader per field, lays them out under group separators and fills them from a single SQL row
 * selected by process id. The second page lists the articles of the transfer's ordering stock
 * transfer voucher, and a nested list fragment binds each row. Both pages receive the process id
 * as a string through SetData and place it into their query text.
 */
using System.Collections.Generic;
using System.Data;
using Android.App;
using Android.Content.PM;
using Optimum;
using Optimum.Library;
using Optimum.Bool;
using Optimum.DocumentNo;
using Optimum.FllName;
using Optimum.Ldg;
using Optimum.Notes;
using Optimum.Org;
using Optimum.Trd;
using Optimum.Trd.StoreId;

namespace cylador.Trd.Processes.ArtTransfer
{
    /// <summary>
    /// Listing KeyboardHidden and Orientation under ConfigurationChanges tells Android to report
    /// those changes to the running activity instead of recreating it.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation)]
    internal class Detail : Optimum.Wrk.Processes.Detail
    {
        protected override List<DetailPage> CreateDetailPages()
        {
            // The two inserts rely on the base list holding at least one page, because
            // List.Insert(1, ...) on an empty list throws ArgumentOutOfRangeException. For
            // example, base pages [A, B] become [A, ArtTransfer, Articles, B].
            List<DetailPage> pages = base.CreateDetailPages();

            pages.Insert(1, new ArtTransfer());
            pages.Insert(2, new Articles());

            return pages;
        }

        private class ArtTransfer : DetailPage
        {
            /// <summary>
            /// The readers are fields so that SetData writes into the same instances that
            /// CreatePage wrapped in Entry fragments.
            /// </summary>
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
            /// Fragments appear in the order they are added. The notes and flag entries have no
            /// separator of their own, so they show at the end of the last group.
            /// </summary>
            protected override void CreatePage()
            {
                this.AddFragment(new GroupSeparator("Sandėliai"));
                AddFragment(new Entry(srcStoreId));
                AddFragment(new Entry(dstStoreId));

                this.AddFragment(new GroupSeparator("Dokumentai"));
                AddFragment(new Entry(orderId));
                AddFragment(new Entry(ordStcTrnVoucherId));
                AddFragment(new Entry(clcStcTrnVoucherId));
                AddFragment(new Entry(rcvStcTrnVoucherId));
                AddFragment(new Entry(stcRcpVoucherId));
                AddFragment(new Entry(invoiceId));

                this.AddFragment(new GroupSeparator("Klientas"));
                AddFragment(new Entry(cstFllName));
                AddFragment(new Entry(cstMobile));
                AddFragment(new Entry(advAmount));

                AddFragment(new Entry(frsTskNotes));
                AddFragment(new Entry(smsSent));
            }

            protected override void SetData(string sqlId)
            {
                // The CTE Q keeps, for each order of this process, the highest invoice number
                // among invoices carrying that order's articles. Stores and the ordering voucher
                // are inner-joined, so if any of them is missing no row is returned. The other
                // documents, the order, the company and the notes are left-joined and may be null.
                // Only the task with a null SourceId is used, and only notes of type 5. Errors
                // inside the try block go to spErrHandler.
                string sql = Tools.Arguments(@"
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

                // When no row comes back the readers are left untouched and keep whatever values
                // they already had.
                DataRow dr = Optimum.Settings.Server.GetDataRow(sql);
                if (dr != null)
                {
                    srcStoreId.Value = IdValue.Create(Tools.ToInt(dr["SrcStrId"]), dr["SrcStrFllCode"].ToString(), false);
                    dstStoreId.Value = IdValue.Create(Tools.ToInt(dr["DstStrId"]), dr["DstStrFllCode"].ToString(), false);
                    // Left-joined columns may hold DBNull, and DBNull.ToString() returns an empty
                    // string. A document that does not exist therefore shows as an empty value.
                    orderId.Value = dr["OrderNo"].ToString();
                    ordStcTrnVoucherId.Value = dr["OrdStcTrnVoucherNo"].ToString();
                    clcStcTrnVoucherId.Value = dr["ClcStcTrnVoucherNo"].ToString();
                    rcvStcTrnVoucherId.Value = dr["RcvStcTrnVoucherNo"].ToString();
                    stcRcpVoucherId.Value = dr["StcRcpVoucherNo"].ToString();
                    invoiceId.Value = dr["InvoiceNo"].ToString();
                    cstFllName.Value = dr["CstFllName"].ToString();
                    cstMobile.Value = dr["CstMobile"].ToString();
                    advAmount.Value = Tools.ToDecimal(dr["AdvAmount"]);
                    // The currency comes from the order's customer company, so a transfer without
                    // an order gets an empty measure.
                    advAmount.Measure = dr["CurrencyId"].ToString();
                    frsTskNotes.Value = dr["FrsTskNotes"].ToString();
                    smsSent.Value = Tools.ToBool(dr["SmsSent"]);
                }
            }
        }

        private class Articles : DetailPage
        {
            /// <summary>
            /// One list instance lives as long as the page. CreatePage adds it to the page and
            /// SetData gives it its query.
            /// </summary>
            private MySqlListFragment list = new MySqlListFragment();

            public Articles() : base("Prekės")
            {
            }

            protected override void CreatePage()
            {
                AddFragment(list);
            }

            protected override void SetData(string sqlId)
            {
                // Reads the lines of the ordering voucher linked to this process. Only the main
                // barcode is joined, and the join is a left join, so an article with no main
                // barcode still appears with a null barcode. In SQL Server nulls sort first, so
                // those rows come first, ordered by name.
                string sql = Tools.Arguments(@"
						select T4.BarCode ArtBarCode, T3.FllName ArtFllName, T1.Quantity OrdQuantity
						from StcTrnVchArticles T1
							join ArtTransfers T2 on T2.OrdStcTrnVoucherId = T1.StcTrnVoucherId
							join Articles T3 on T3.Id = T1.ArticleId
							left join ArtBarCodes T4 on T4.ArticleId = T1.ArticleId and T4.Main = 1
						where T2.ProcessId = {0}
						order by T4.BarCode, T3.FllName
					", sqlId);

                // The list receives the query text, not rows that were already fetched.
                list.SetSql(sql);
            }

            private class MySqlListFragment : SqlListFragment
            {
                protected override Android.Views.View GetListItemView(int position, Android.Views.View view, Android.Views.ViewGroup parent)
                {
                    // A recycled view passed in is reused. A new row view is inflated only when
                    // none is supplied.
                    if (view == null) view = this.Activity.LayoutInflater.Inflate(Resource.Layout.List3Item, null);

                    DataRowView dr = this[position];

                    var tvArticleNo = view.FindViewById<Android.Widget.TextView>(Resource.Id.List3_ArticleNo);
                    tvArticleNo.Text = Tools.ToStr(dr["ArtBarCode"]);

                    var tvQuantity = view.FindViewById<Android.Widget.TextView>(Resource.Id.List3_Quantity);
                    // The ordered quantity is formatted with the formatting of the quantity editor
                    // type.
                    tvQuantity.Text = Tools.Format<Optimum.Trd.Quantity.Editor>(Tools.ToDecimal(dr["OrdQuantity"]));

                    var tvFllName = view.FindViewById<Android.Widget.TextView>(Resource.Id.List3_FllName);
                    tvFllName.Text = Tools.ToStr(dr["ArtFllName"]);
                    // The background is set on every bind, so a reused row view always ends up
                    // transparent whatever state it was in before.
                    tvFllName.SetBackgroundColor(Android.Graphics.Color.Transparent);

                    return view;
                }
            }
        }
    }
}
