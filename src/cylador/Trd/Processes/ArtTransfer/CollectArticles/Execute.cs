/*
 * Runs the article-collection step of a stock transfer as an Android activity. CreateArticles
 * loads the expected lines from the ordering voucher of the transfer that owns the task. Save only
 * starts ValidateSave, which checks every collected line and then saves, either straight away or
 * after the user accepts a warning. The save runs the batch from SqlSave, and
 * ProcessLongSaveSuccess then shows the new collection voucher number.
 */
using System;
using System.Data;
using System.Linq;
using Android.Content.PM;
using Optimum.Wrk.Tasks.CollectArticles;
using static Optimum.Library.Tools;

namespace cylador.Trd.Processes.ArtTransfer.CollectArticles
{
	[Android.App.Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden)]

	class Execute : Optimum.Wrk.Tasks.CollectArticles.Execute
	{
		/// <summary>
		/// The task id comes from the intent extra and defaults to 0, which selects no task, so the
		/// list comes back empty. ArticleId and Quantity are read through .Value, so a null in
		/// either column throws.
		/// </summary>
		protected override System.Collections.Generic.List<Article> CreateArticles()
		{
			string sql;

			sql = Optimum.Library.Tools.Arguments(@"
					select T1.ArticleId, T1.Quantity
					from StcTrnVchArticles T1
						join ArtTransfers T2 on T2.OrdStcTrnVoucherId = T1.StcTrnVoucherId
						join Tasks T3 on T3.ProcessId = T2.ProcessId
					where T3.Id = {0}
				", Optimum.Library.Tools.ToSql(Intent.GetIntExtra(IdExtra, 0)));

			return Optimum.Library.Tools.GetDataTable(sql, Optimum.Settings.Server).Rows.
				OfType<DataRow>().
				Select(x => new Article(x["ArticleId"].ToInt().Value, x["Quantity"].ToDecimal().Value)).
				ToList();
		}

		/// <summary>
		/// Nothing is written here: the write happens when ValidateSave calls Save2, either
		/// directly or through the warning callback.
		/// </summary>
		public override void Save()
		{
			ValidateSave();
		}

		protected override void ValidateSave()
		{
			Refresh();

			bool exactMatch = true;

			var artIssues = collect.articles;

			// Each line is checked in this order: an unknown barcode (no FllName), an article
			// missing from the document, then a collected quantity above the document quantity.
			// The first line that fails throws and stops the save. With a document quantity of 5,
			// collecting 3 passes but clears exactMatch, while collecting 6 throws.
			for (int i = 0; i < artIssues.Count; i++)
			{
				if (!artIssues[i].FllName.HasValue())
					throw new Exception(Optimum.Library.Tools.Arguments("Prekės, kurios brūkšninis kodas {0} duomenų bazėje nėra.", artIssues[i].BarCode));

				if (artIssues[i].DcmQuantity == 0)
					throw new Exception(Optimum.Library.Tools.Arguments("Prekės {0} ({1}) dokumente nėra.", artIssues[i].BarCode, artIssues[i].FllName));

				if (artIssues[i].ClcQuantity > artIssues[i].DcmQuantity)
					throw new Exception(Optimum.Library.Tools.Arguments("Prekės {0} ({1}) surinktas kiekis didesnis už dokumente numatytą kiekį.", artIssues[i].BarCode, artIssues[i].FllName));

				if (artIssues[i].ClcQuantity != artIssues[i].DcmQuantity)
					exactMatch = false;
			}

			// The base checks run only after every line has passed, and an exception from them
			// stops both the prompt and the save.
			base.ValidateSave();

			// Any shortfall raises a warning question with Save2 as its callback, and an exact
			// match saves at once.
			if (!exactMatch)
				Optimum.Library.Messaging.ShowWarningQuestion(R.mArticles_list_have_inaccuracy, this, Save2);
			else
				Save2();
		}

		/// <summary>
		/// Errors are shown to the user rather than thrown, because this method can also run as the
		/// dialog callback.
		/// </summary>
		private void Save2()
		{
			try
			{
				ProcessLongSave();
			}
			catch (Exception ex)
			{
				Optimum.Library.Messaging.ShowError(ex);
			}
		}

		protected override void ProcessLongSaveSuccess()
		{
			string msg;

			// When no order is linked, the concatenation is null, so isnull falls back to the
			// voucher number alone. With voucher 120 and order 45, the text becomes "120.@Užsakymo
			// numeris 45", and replacing '@' with a newline puts the order on a second line.
			msg = Optimum.Library.Tools.Arguments("Įrašyto surinkimo perkėlimo orderio numeris {0}.",
				Optimum.Library.Tools.GetDataCell(Optimum.Library.Tools.Arguments(@" 
						select isnull(convert(varchar (12), T2.No) + '.@Užsakymo numeris ' + convert(varchar (12), T3.No), T2.No)
						from ArtTransfers T1
							join StcTrnVouchers T2 on T2.Id = T1.ClcStcTrnVoucherId
							left join Orders T3 on T3.Id = T1.OrderId
						where T1.ProcessId = {0}
					", Optimum.Library.Tools.ToSql(processId.Value.Id)), Optimum.Settings.Server))
					.Replace("@", "\n");

			// The base success handling runs only when the information dialog calls it back.
			Optimum.Library.Messaging.ShowInformation(msg, this, base.ProcessLongSaveSuccess);
		}

		protected override string SqlSave()
		{
			string sqlFillSuggestedEmployeesTable;

			// routes.First() throws if routes is empty, and the suggested employees are tied to
			// the destination task of the first route.
			sqlFillSuggestedEmployeesTable = SqlFillSuggestedEmployeesTable(processId.Value.Id, routes.First().DstPrcTaskId.Value.Id);

			// Placeholders: {0} is the base save SQL, {1} the collected-article query, {2} the
			// task id and {3} the suggested-employee insert. The scanned barcodes are summed per
			// barcode, keeping nonzero totals. Only positive totals are mapped to articles, and
			// only the stored procedure and the base SQL run inside the transaction.
			return Optimum.Library.Tools.Arguments(@"
					begin try
						declare @RspEmployeeId dtEmployeeId, @ProcessId dtProcessId

						delete BarCodes
						where UserId = suser_sname()

						if object_id('tempdb..#ArtTransferCollectArticles') is null
							create table #ArtTransferCollectArticles
							(
								ArticleId dtArticleId not null,
								Quantity dtQuantity not null,
								unique (ArticleId)
							)
						else
							delete #ArtTransferCollectArticles

						insert into BarCodes (UserId, BarCode, Quantity)
						select suser_sname(), isnull(BarCode, ''), sum(Quantity)
						from ({1}) T
						group by BarCode
						having sum(Quantity) <> 0

						insert into #ArtTransferCollectArticles(ArticleId, Quantity)
						select T2.ArticleId, sum(T1.Quantity)
						from BarCodes T1
							join ArtBarCodes T2 on T2.BarCode = T1.BarCode
						where T1.UserId = suser_sname()
							and T1.Quantity > 0
						group by T2.ArticleId

						execute spGetDflEmployee @RspEmployeeId output

						select @ProcessId = ProcessId
						from Tasks
						where Id = {2}

                        delete #ExcTask_SgsEmployees
                        
                        {3}

						begin transaction

						execute spArtTransferCollectArticles @ProcessId, @RspEmployeeId

						{0}

						commit transaction
					end try
					begin catch
						execute spErrHandler
					end catch	
				", base.SqlSave(), SqlArticles, Optimum.Library.Tools.ToSql(Intent.GetIntExtra(IdExtra, 0)), sqlFillSuggestedEmployeesTable);
		}

		/// <summary>
		/// Pairs each active employee whose DefaultStore option equals the full code of the
		/// destination store with the given task id. The #ExcTask_SgsEmployees temp table must
		/// already exist, and SqlSave clears it before this insert.
		/// </summary>
		public static string SqlFillSuggestedEmployeesTable(int processId, int prcTasks)
		{
			return Optimum.Library.Tools.Arguments(@"
					insert into #ExcTask_SgsEmployees (PrcTaskId, EmployeeId)
					select {1}, T4.Id
                    from ArtTransfers T1
						join Stores T2 on T2.Id = T1.DstStoreId
						join UsrOptions T3 on T3.Value = T2.FllCode
						join Employees T4 on T4.Code = T3.UserId                       
                    where T1.ProcessId = {0}
						and T3.OptionId = 'DefaultStore'
						and T4.Active = 1
				", Optimum.Library.Tools.ToSql(processId), Optimum.Library.Tools.ToSql(prcTasks));
		}

		/// <summary>
		/// Returns false, because mismatches are handled here through exactMatch and the warning
		/// prompt.
		/// </summary>
		protected override bool ValidateExactMatch
		{
			get
			{
				return false;
			}
		}
	}
}
