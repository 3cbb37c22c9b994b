/*
 * Builds a return-to-store screen on top of the shared document-article collecting activity, so
 * that an employee hands back all stock held in their own store. On create it loads the expected
 * articles and quantities from the server. On save it requires every collected quantity to equal
 * the expected one. It then sends the locally stored collected rows from SQLite to the server
 * procedure. After a successful save it clears those local rows and refreshes the list.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content.PM;
using Optimum;
using Optimum.Library;
using Optimum.Trd.Actions.CollectDocumentArticles;
using static Optimum.Trd.Actions.CollectDocumentArticles.Execute;

namespace dalnedex.Trd.Actions.ReturnToStore
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = (ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden))]
	[Optimum.Library.Permission("ReturnToStore")]
	class Execute : Optimum.Trd.Actions.CollectDocumentArticles.Execute, ISave
	{
		protected override void OnCreate(global::Android.OS.Bundle bundle)
		{
			_title = R._Execute;
			// Resolves the default employee's store, raising an error if there is none or more
			// than one. Stock is summed per article for that store, and the highest StcLevels
			// location is attached, or null when the article has no level row.
			_items = Tools.GetDataTable(@"
					begin try
						declare @EmployeeId dtEmployeeId, @EmpStoreId dtStoreId

						execute spGetDflEmployee @EmployeeId output

						select @EmpStoreId = Id
						from Stores
						where EmployeeId = @EmployeeId

						if @EmpStoreId is null
							raiserror ('Duomenų bazėje nėra nurodyto darbuotojo sandėlio.', 16, 1)

						if exists(select count(*) from Stores where EmployeeId = @EmployeeId having count(*) > 1)
							raiserror ('Duomenų bazėje yra daugiau nei vienas nurodyto darbuotojo sandėlys.', 16, 1)						

						;with Q1 (ArticleId, Quantity) as
						(
							select ArticleId, sum(Quantity)
							from Stock
							where StoreId = @EmpStoreId
							group by ArticleId
						)
						select T1.ArticleId, T1.Quantity, max(T2.Location) Location
						from Q1 T1
							left join StcLevels T2 on T2.ArticleId = T1.ArticleId and T2.StoreId = @EmpStoreId
						group by T1.ArticleId, T1.Quantity
					end try
					begin catch
						execute spErrHandler
					end catch
				", Settings.Server).Rows.OfType<DataRow>().Select(x => new DocumentArticle(Tools.ToInt(x["ArticleId"]).Value, Tools.ToDecimal(x["Quantity"]).Value, x["Location"].ToString())).ToList();
			base.OnCreate(bundle);
		}

		protected override void ValidateSave()
		{
			// A custom validateHandler replaces the built-in quantity check entirely.
			if (validateHandler == null)
			{
				var articles = general.articles;

				for (var i = 0; i < articles.Count; i ++)
				{
					// Collected 5 against 3 expected hits the first message, and 2 against 3 hits
					// the second, so every article must match exactly.
					if (articles[i].ClcQuantity > articles[i].DcmQuantity)
						throw new Exception(Tools.Arguments("Prekės {0} ({1}) surinktas kiekis didesnis už dokumente numatytą kiekį.", articles[i].BarCode, articles[i].FllName));

					if (articles[i].ClcQuantity != articles[i].DcmQuantity)
						throw new Exception(Tools.Arguments("Prekės {0} ({1}) surinktas kiekis neatitinka dokumente numatyto kiekio.", articles[i].BarCode, articles[i].FllName));
				}

				// Reached only when all articles match.
				Save2();
			}
			else
				validateHandler(this);
		}

		protected override void ProcessSave()
		{
			base.ProcessSave();

			var articles = new StringBuilder();
			// Collected rows come from the local SQLite table, not from the on-screen list.
			var query = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().AsEnumerable();
			string s;

			if (query.Any())
			{
				// Rows (A,2) and (B,1) become "select A BarCode, 2 Quantity union all select B,
				// 1", with values formatted by Tools.ToSql.
				foreach (var x in query)
					if (articles.Length == 0)
						articles.Append(Tools.Arguments("select {0} BarCode, {1} Quantity", Tools.ToSql(x.BarCode), Tools.ToSql(x.ClcQuantity)));
					else
						articles.Append(Tools.Arguments(" union all select {0}, {1}", Tools.ToSql(x.BarCode), Tools.ToSql(x.ClcQuantity)));
			}
			else
				articles.Append("select '' BarCode, 0 Quantity where 1 = 2");

			// The temp table is reused by clearing it, since it may already exist on this
			// connection. Quantities are summed per barcode and zero totals dropped. An unknown
			// barcode or a negative total raises an error before spReturnToStore_Execute runs.
			s = Tools.Arguments(@"
					begin try
						declare @ErrMessage dtNotes 

						if object_id('tempdb..#ReturnedArticles') is null
							create table #ReturnedArticles
							(
								BarCode dtArtBarCode not null,
								Quantity dtQuantity not null
							)
						else
							delete #ReturnedArticles

						insert into #ReturnedArticles (BarCode, Quantity)
						select BarCode, sum(Quantity)
						from ({0}) T
						group by BarCode
						having sum(Quantity) <> 0

						select @ErrMessage = 'Duomenų bazėje nėra prekės brūkšninio kodo ' + BarCode + '.'
						from #ReturnedArticles T
						where not exists (select * from ArtBarCodes where BarCode = T.BarCode)

						if @ErrMessage is not null
							raiserror (@ErrMessage, 16, 1)

						select @ErrMessage = 'Prekės, kurios brūkšninis kodas ' + BarCode + ', surinktas kiekis yra neigiamas.'
						from #ReturnedArticles
						group by BarCode
						having sum(Quantity) < 0

						if @ErrMessage is not null
							raiserror (@ErrMessage, 16, 1)

						execute spReturnToStore_Execute
					end try
					begin catch
						execute spErrHandler
					end catch
				", articles.ToString());
			Settings.Server.Execute(s);
		}

		protected override void ProcessLongSaveSuccess()
		{
			Messaging.ShowToast("Sandėlio perkėlimo orderis įrašytas sėkmingai.");
			// Local collected rows are removed only after success, so a failed save keeps them for
			// a retry.
			Settings.Sqlite.DeleteAll<Trd_Actions_CollectDocumentArticles_Articles_Row>();
			general.articles.Refresh(false);
		}
	}
}
