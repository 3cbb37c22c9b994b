/*
 * Transfers the articles collected by the base screen into a chosen work and store. Show puts the
 * work id, store id and completion callback into static fields before starting the activity, since
 * the intent it builds carries no extras. Saving first asks about each collected article the work
 * already has; those given the second answer go into notTransferable, which ProcessSave excludes
 * from the server batch. On success the callback runs, a toast shows and the screen closes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;

using Optimum.Library;

namespace Optimum.Grg.Actions.TransferWorkNewArticles
{
    [Activity(ScreenOrientation=ScreenOrientation.Portrait, ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation|Android.Content.PM.ConfigChanges.KeyboardHidden)]
    internal class Execute : Trd.Actions.CollectArticles.Execute
	{
        /// <summary>
        /// Shared by every instance, so a later Show overwrites them.
        /// </summary>
        private static Action _saveHandler;
        private static int _workId;
        private static int _storeId;
        private List<int> notTransferable;

        public static void Show(Context context, int workId, int storeId, Action saveHandler)
        {
            _workId = workId;
            _storeId = storeId;
            _saveHandler = saveHandler;
            context.StartActivity(new Intent(context, typeof(Execute)));
        }

        /// <summary>
        /// Save only runs the validation; the actual save is started from ValidateSave once the
        /// questions are answered.
        /// </summary>
        public override void Save()
        {
            ValidateSave();
        }

        protected override void ValidateSave()
        {
            base.ValidateSave();

            notTransferable = new List<int>();

            // Lists articles already attached to the work whose collected SqlArticles barcodes sum
            // to a positive quantity.
            var articles = Tools.GetDataTable(
              Tools.Arguments(@"
					select T1.ArticleId, isnull(T2.Code + ' - ', '') + T2.FllName ArtFllName
					from WrkArticles T1
						join Articles T2 on T2.Id = T1.ArticleId
					where T1.WorkId = {0}
						and exists
							(
								select *
								from ({1}) F1
									join ArtBarCodes F2 on F2.BarCode = F1.BarCode
								where F2.ArticleId = T1.ArticleId
								group by F1.BarCode
								having sum(F1.Quantity) > 0
							)
				",Tools.ToSql(_workId), SqlArticles),
                Settings.Server).Rows.OfType<System.Data.DataRow>();
            if (articles.Any())
            {
                // One question is shown per duplicate article; only the first article's handlers
                // start the save, so answers to the other questions only add ids to
                // notTransferable.
                foreach (var article in articles) Messaging.ShowWarningQuestion(Tools.Arguments(R.mArticle_0_already_exists_in_specified_job, article["ArtFllName"]), this,
                    () => { if (article == articles.First()) ProcessLongSave(); },
                    () => 
                    {
                        try 
                        {
                            notTransferable.Add(article["ArticleId"].ToInt().Value);

                            if (article == articles.First())
                            { 
                                // If every collected row is excluded, for example 3 of 3, nothing
                                // is left to transfer, so the error is shown instead of saving.
                                if (notTransferable.Count() == Settings.Sqlite.Table<Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row>().Count())
                                    throw new Exception(R.xNo_transferable_article_specified);

                                ProcessLongSave();
                            }  
                        } 
                        catch (Exception ex) 
                        {
                            ex.ShowError();
                        }
                    });
            } 
            else ProcessLongSave();
        }

        protected override void ProcessSave()
        {
            base.ProcessSave();

            var sql = "";
            // The filter is inserted as {2} in the batch below; with no exclusions it stays empty
            // and every positive article is transferred.
            if (notTransferable.Any()) sql = "and T2.ArticleId not in (" + string.Join(", ", notTransferable.Select(x => x.ToSql())) + ")";

			// Rebuilds per-article totals in #TrnWrkArticles from the current login's positive
			// BarCodes quantities, then hands the work id and store id to spTrnWrkArticles; errors
			// are routed to spErrHandler.
			Tools.Execute(Tools.Arguments(@"
				begin try
					if object_id('tempdb..#TrnWrkArticles') is null
						create table #TrnWrkArticles
						(
							ArticleId dtArticleId not null,
							Quantity dtQuantity not null,
							unique (ArticleId)
						)
					else
						delete #TrnWrkArticles

					insert into #TrnWrkArticles (ArticleId, Quantity)
					select T2.ArticleId, sum(T1.Quantity)
					from BarCodes T1
						join ArtBarCodes T2 on T2.BarCode = T1.BarCode
					where T1.UserId = suser_sname()
						and T1.Quantity > 0
						{2}
					group by T2.ArticleId

					execute spTrnWrkArticles {0}, {1}, 1
				end try
				begin catch
					execute spErrHandler
				end catch
			", _workId.ToSql(), _storeId.ToSql(), sql), Settings.Server);
		}

        protected override void ProcessLongSaveSuccess()
        {
            _saveHandler?.Invoke();
            Messaging.ShowToast(R.mNew_articles_transferred_to_work_successfully);
            Finish();
        }
    }
}
