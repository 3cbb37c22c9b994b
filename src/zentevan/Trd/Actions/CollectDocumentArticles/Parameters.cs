/*
 * Overrides the base document-collection parameters screen. A scanned document is refused if the
 * server marks it as collected; otherwise rows from the SQL supplied by the base class are mapped
 * into entries for Execute.Show or DocumentsList.Show. SetData is passed as the callback to both.
 * DocumentCollected is public and static, so it can be called without an instance.
 */
using Android.App;
using Android.Content.PM;
using System;
using System.Linq;
using Optimum.Library;
using Optimum.Trd.DocumentType;

namespace zentevan.Trd.Actions.CollectDocumentArticles
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	[Permission("Mbl.CollectDocumentArticles")]
	class Parameters : Optimum.Trd.Actions.CollectDocumentArticles.Parameters
	{
		protected override void ShowExecute(string sql)
		{
			// This check runs before the article query, so a collected document never reaches that
			// query.
			if (DocumentCollected(general.documentType.Value.Value, general.documentNo.Value))
				throw new Exception(zentevan.Trd.Actions.CollectDocumentArticles.R.xScanned_document_is_collected);

			// Each row must have a non-null ArticleId and Quantity, because .Value on a null
			// result throws.
			var docArticles = Optimum.Library.Tools.GetDataTable(sql, Optimum.Settings.Server).Rows.OfType<System.Data.DataRow>().Select(x =>
				new Execute.DocumentArticle(
					Tools.ToInt(x["ArticleId"]).Value,
					Tools.ToDecimal(x["Quantity"]).Value,
					x["Location"].ToString())
			).ToList();

			if (docArticles != null && docArticles.Any())
				Execute.Show(this, Tools.Arguments("{0} {1}", general.documentType.Text, general.documentNo.Value), general.documentType.Value, general.documentNo.Value, docArticles, null, SetData, null);
			else
			{
				// The document number is cleared before the exception, so the field is empty when
				// the error is shown.
				general.documentNo.ClearValue();
				throw new Exception(Optimum.Trd.Actions.CollectDocumentArticles.R.xScanned_document_does_not_exist);
			}
		}

		protected override void ShowDocumentsList(string sql)
		{
			var docArticles = Optimum.Library.Tools.GetDataTable(sql, Optimum.Settings.Server).Rows.OfType<System.Data.DataRow>().Select(x =>
				new DocumentsList.DocumentArticle(
					x["Date"].ToString(),
					x["No"].ToString(),
					x["Notes"].ToString(),
					Tools.ToInt(x["ClcStatus"]).Value,
					Tools.ToInt(x["Checked"]).Value)
			).ToList();

			if (docArticles != null && docArticles.Any())
			{
				// Titles is indexed by the numeric document type. The generic title is kept only
				// when more than one document matches.
				string title = Titles[general.documentType.Value.Value];

				// With exactly one match, the title becomes the type text plus that document's
				// number. The entry is rebuilt with Checked set to 1, so it is already marked when
				// the list opens.
				if (docArticles.Count == 1)
				{
					title = Tools.Arguments("{0} {1}", general.documentType.Text, docArticles[0].No);
					docArticles = new System.Collections.Generic.List<DocumentsList.DocumentArticle>()
					{
						new DocumentsList.DocumentArticle(
							docArticles[0].Date,
							docArticles[0].No,
							docArticles[0].Notes,
							docArticles[0].ClcStatus,
							1
						)
					};
				}

				DocumentsList.Show(this, title, general.documentType.Value.Value, docArticles, null, SetData, null);
			}
			else
				throw new Exception(Optimum.Trd.Actions.CollectDocumentArticles.R.xDocuments_matching_specified_filters_do_not_exist);
		}

		/// <summary>
		/// Only Invoice and StockTransferVoucher types get a query, checking for a row with this
		/// number and the Collected status.
		/// </summary>
		public static bool DocumentCollected(int documentType, string documentNo)
		{
			string sql = "";

			if (documentType == Tools.ToInt(Option.Invoice))
				sql = Tools.Arguments(@"
						if exists
							(
								select *
								from Invoices
								where No = {0}
									and ClcStatus = {1}
							)
							select 1
						else
							select 0
					",
					Tools.ToSql(documentNo),
					Tools.ToSql(Tools.ToInt(Optimum.Trd.ClcStatus.Option.Collected))
				);
			else if (documentType == Tools.ToInt(Option.StockTransferVoucher))
				sql = Tools.Arguments(@"
						if exists
							(
								select *
								from StcTrnVouchers
								where No = {0}
									and ClcStatus = {1}
							)
							select 1
						else
							select 0
					",
					Tools.ToSql(documentNo),
					Tools.ToSql(Tools.ToInt(Optimum.Trd.ClcStatus.Option.Collected))
				);

			// For any other type, sql stays as initialised, and Tools.HasValue decides whether a
			// server query is made at all.
			if (Tools.HasValue(sql) && Tools.ToBool(Tools.GetDataCell(sql, Optimum.Settings.Server)).Value)
				return true;
			else
				return false;
		}

	}
}
