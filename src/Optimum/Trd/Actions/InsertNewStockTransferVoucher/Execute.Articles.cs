/*
 * Shows and edits the article lines of a stock transfer voucher. The Articles list page draws each
 * stored row as a list item. Its toolbar actions call back into the hosting Execute activity to
 * scan with the camera, flip the scan sign or add an article by hand. ArticlesEdit edits one row.
 * GetData takes the title, row and mode that the list page currently holds, SetData copies that
 * row into editors, and GetRow2Save builds a new row from the editors. Choosing an article asks
 * the server for its package quantity.
 */
using System.Collections.Generic;
using Optimum.Library;

using L = Optimum.Library;
using Views = Android.Views;
using Actions = Android.App;

namespace Optimum.Trd.Actions.InsertNewStockTransferVoucher
{
    partial class Execute
    {
        class Articles : SubtableEditPage<Trd_Actions_InsertNewStockTransferVoucher_Execute_Articles_Row, ArticlesEdit>
        {
            public Articles() : base(R.articles, R.mInsert_stock_transfer_voucher_article, R.mCopy_stock_transfer_voucher_article, R.mEdit_stock_transfer_voucher_article) { }

            /// <summary>
            /// A recycled view is reused when one is passed in, and the layout is inflated only on
            /// first use. Slot m1 gets the name, m2 the code, m4 the quantity and m3 the package
            /// breakdown.
            /// </summary>
            protected override Views::View GetListItemView(int position, Views::View view, Views::ViewGroup parent)
            {
                if (view == null) view = Activity.LayoutInflater.Inflate(Resource.Layout.list_item_50, null);

                var row = this[position];

                view.FindViewById<Android.Widget.TextView>(Resource.Id.m1).Text = row.Name.ToStr();
                view.FindViewById<Android.Widget.TextView>(Resource.Id.m4).Text = L.Quantity.Format(row.Quantity);

                var m3 = view.FindViewById<Android.Widget.TextView>(Resource.Id.m3);
                m3.Text = L.Quantity.Format(row.PckQuantity, row.Quantity);
                // Gone, not Invisible, removes the empty breakdown from the layout, so rows
                // without one take no blank line.
                m3.Visibility = m3.Text.HasValue() ? Views.ViewStates.Visible : Views.ViewStates.Gone;

                view.FindViewById<Android.Widget.TextView>(Resource.Id.m2).Text = row.Code.ToStr();

                return view;
            }

            /// <summary>
            /// The sign action is kept in activity.changeScanningSign so that ChangeScanningSign
            /// can swap its icon later. That field stays null until this method has run.
            /// </summary>
            public override List<XAction> CreateActions()
            {
                var activity = (Execute)Activity;
                return new List<XAction>
                {
                    new XAction(R.scanWithDeviceCamera,Resource.Drawable.barcode, activity.ScanWithDeviceCamera, true),
                    (activity.changeScanningSign = new XAction(R.changeScanningSign,Resource.Drawable.sign_plus_white, activity.ChangeScanningSign)),
                    new XAction(R.insertArticle,Resource.Drawable.ic_action_add_article, Add)
                };
            }
        }

        [Actions::Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden)]
        class ArticlesEdit : SubtableEditActivity<Trd_Actions_InsertNewStockTransferVoucher_Execute_Articles_Row>
        {
            /// <summary>
            /// Set in CreatePages. SetData, GetRow2Save and CreateActions all dereference it, so
            /// they depend on CreatePages running first.
            /// </summary>
            General general;

            protected override System.Collections.Generic.List<Page> CreatePages()
            {
                general = new General();
                return new System.Collections.Generic.List<Page> { general };
            }

            /// <summary>
            /// Takes the row the list page is pointing at, so the list page must set CurrentTitle,
            /// CurrentRow and CurrentMode before this activity starts.
            /// </summary>
            protected override void GetData(out string title, out Trd_Actions_InsertNewStockTransferVoucher_Execute_Articles_Row row, out EditFormMode mode)
            {
                var articlesPage = GetActivity<Execute>().articles;
                title = articlesPage.CurrentTitle;
                row = articlesPage.CurrentRow;
                mode = articlesPage.CurrentMode;
            }

            protected override void SetData()
            {
                var defaultQuantity = 1;

                // A null Row means a new line: the article stays empty and the quantity starts at
                // 1.
                if (Row != null)
                {
                    general.articleId.Value = Row.Id;
                    general.quantity.Value = Row.Quantity;
                    general.pckQuantity.Value = Row.PckQuantity;
                }
                else general.quantity.Value = defaultQuantity;
            }

            protected override Trd_Actions_InsertNewStockTransferVoucher_Execute_Articles_Row GetRow2Save()
            {
                // Each Value.Value unwraps a nullable editor value. Saving with no article,
                // quantity or package quantity set therefore throws instead of storing a default.
                return new Trd_Actions_InsertNewStockTransferVoucher_Execute_Articles_Row { Id = general.articleId.Value.Value, Code = general.articleId.Name, Name = general.articleId.Code, Quantity = general.quantity.Value.Value, PckQuantity = general.pckQuantity.Value.Value };
            }

            protected override List<XAction> CreateActions()
            {
                // The scan action comes before the base actions and receives both the article
                // editor and the quantity editor.
                var result = new List<XAction>
                {
                    new ArticleId.ScanXAction(general.articleId, general.quantity, true)
                };
                result.AddRange(base.CreateActions());
                return result;
            }

            class General : Page
            {
                /// <summary>
                /// The article lookup is limited to rows with Articles.Product = 1.
                /// </summary>
                public ArticleId.Editor articleId = new ArticleId.Editor(R.article) { SqlWhere = "Articles.Product = 1" };
                public Quantity.Editor quantity = new Quantity.Editor(R.quantity);
                public Quantity.Editor pckQuantity = new Quantity.Editor(R.quantity);

                public General() : base(L.Texts.general) { }

                protected override void CreatePage()
                {
                    // The handler keeps the quantity's measure and the package quantity in step
                    // with whichever article is chosen.
                    articleId.ValueChanged += articleId_ValueChanged;
                    AddFragment(new L.Entry(articleId));

                    quantity.ValidMinValue = quantity.MinValue;

                    // Only the article and quantity entries are shown. pckQuantity is filled from
                    // code, by SetData or by the article handler.
                    AddFragment(new L.Entry(quantity));
                }

                void articleId_ValueChanged(object sender, System.EventArgs e)
                {
                    try
                    {
                        if (articleId.HasValue)
                        {
                            quantity.Measure = articleId.Measure;
                            // The query runs against Settings.Server on every article change.
                            // isnull makes an article with no package quantity give 1.
                            pckQuantity.Value = Tools.ToDecimal(Tools.GetDataCell(Tools.Arguments("select isnull(PckQuantity, 1) PckQuantity from Articles where Id = {0}", articleId.SqlValue), Settings.Server));
                        }
                    }
                    catch (System.Exception exc)
                    {
                        // A failed lookup is reported and not rethrown, so the editors keep their
                        // earlier measure and package quantity.
                        Messaging.ShowError(exc);
                    }
                }
            }
        }
    }
}
