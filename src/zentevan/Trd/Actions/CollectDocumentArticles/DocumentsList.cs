/*
 * Extends the shared document-picking activity with two extra save checks and its own execute
 * step. Show checks its arguments, copies them into static fields of the base activity and starts
 * this subclass through an Intent, so those fields must be set before the activity runs.
 * ShowExecute loads articles from the server and opens the execute screen.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Optimum;
using Optimum.Db.Managed;
using Optimum.Library;
using Optimum.Trd.Actions.CollectDocumentArticles;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace zentevan.Trd.Actions.CollectDocumentArticles
{
	[Activity(ScreenOrientation = ScreenOrientation.Landscape, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, NoHistory = true)]
	class DocumentsList : Optimum.Trd.Actions.CollectDocumentArticles.DocumentsList
	{
		/// <summary>
		/// Hides the base handler with one typed to this subclass. Because it is static, the latest
		/// Show call sets the handler for every instance.
		/// </summary>
		protected static new Action<DocumentsList> _validateHandler;

		/// <summary>
		/// After the base checks and the caller's handler, the checked rows in the local SQLite
		/// table must name at most one distinct document number, and that number must not already
		/// be collected.
		/// </summary>
		protected override void ValidateSave()
		{
			base.ValidateSave();

			// A null handler is skipped. The handler runs before the one-document and
			// already-collected checks, so an exception thrown by the handler stops both checks.
			_validateHandler?.Invoke(this);

			//---------------------------------------------------------------------------------------------------------
			if (Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_DocumentsList_Row>().AsEnumerable().Where(x => x.Checked == 1).Select(x => x.No).Distinct().Count() > 1)
				throw new Exception(R.xMarked_more_than_one_document);

			//---------------------------------------------------------------------------------------------------------
			if (Parameters.DocumentCollected(documentType, Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_DocumentsList_Row>().AsEnumerable().Where(x => x.Checked == 1).Select(x => x.No).FirstOrDefault()))
				throw new Exception(R.xSelected_document_is_collected);
		}

		protected override void ShowExecute(string sql)
		{
			// Each server row becomes an article built from its ArticleId, Quantity and Location
			// columns. An empty result leads to the exception in the else branch.
			var items = Tools.GetDataTable(sql, Settings.Server).Rows.OfType<DataRow>().Select(x => new Optimum.Trd.Actions.CollectDocumentArticles.Execute.DocumentArticle((int)Tools.ToInt(x["ArticleId"]), (decimal)Tools.ToDecimal(x["Quantity"]), x["Location"].ToString())).ToList();

			if (items != null && items.Any())
			{
				string title = base.Title;
				int? type = null;
				string no = string.Empty;

				// This list is deduplicated, so checked rows of the same document give Count 1.
				var nos = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_DocumentsList_Row>().AsEnumerable().Where(x => x.Checked == 1).Select(x => x.No).Distinct().ToList();

				// When no number or several distinct numbers are checked, the base title, a null
				// type and an empty number are passed on. For example, checked rows with No "A1"
				// and "A1" give nos ["A1"], so the title becomes the type's option text followed
				// by " A1".
				if (nos.Count == 1)
				{
					title = Tools.Arguments("{0} {1}", Optimum.Trd.DocumentType.Editor.Options[documentType], nos[0]);
					type = documentType;
					no = nos[0];
				}

				Execute.Show(this, title, type, no, items, null, SetData, null);
			}
			else
				throw new Exception(Optimum.Trd.Actions.CollectDocumentArticles.R.xDocuments_does_not_exist_or_they_contains_only_articles);
		}

		/// <summary>
		/// Hides the base Show. An empty item list is rejected with ArgumentNullException, just
		/// like a null list.
		/// </summary>
		new public static void Show(Context context, string title, int documentType, List<DocumentArticle> items, Action<DocumentsList> validateHandler, Action saveHandler, Action cancelHandler)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			if (!Tools.HasValue(title))
				throw new ArgumentNullException(nameof(title));

			if (items == null || !items.Any())
				throw new ArgumentNullException(nameof(items));

			Optimum.Trd.Actions.CollectDocumentArticles.DocumentsList._title = title;
			Optimum.Trd.Actions.CollectDocumentArticles.DocumentsList._documentType = documentType;
			Optimum.Trd.Actions.CollectDocumentArticles.DocumentsList._items = items;
			_validateHandler = validateHandler;
			Optimum.Trd.Actions.CollectDocumentArticles.DocumentsList._saveHandler = saveHandler;
			Optimum.Trd.Actions.CollectDocumentArticles.DocumentsList._cancelHandler = cancelHandler;

			// Android creates the activity type named here, so the overridden ValidateSave and
			// ShowExecute are the ones that run.
			context.StartActivity(new Intent(context, typeof(DocumentsList)));
		}
	}
}
