/*
 * Runs a barcode collection screen on Android that compares what is scanned against a list of
 * document lines. It keeps a local SQLite table in which each row holds a document quantity and a
 * collected quantity. Scans reach InsertArticle from hardware key events, the device camera, a
 * manual article pick or a long-click quantity entry, and then the list is refreshed and scrolled.
 * Refresh sends the whole local table to the server so that rows can be merged per article, and
 * ValidateSave uses that result to require an exact match. The fields barCode, lastRow,
 * lastQuantity and sign are shared across these calls. The nested Articles fragment seeds the
 * table from CreateArticles and offers edits and barcode assignment.
 */
namespace Optimum.Wrk.Tasks.CollectArticles;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using Optimum.Library;
using SQLite;
using Colors = Library.Colors;
using Tools = Library.Tools;

/// <summary>
/// Abstract screen base. Subclasses supply the document lines through CreateArticles and can turn
/// off the list or the exact-match check through the two virtual flags.
/// </summary>
abstract class Execute : Optimum.Wrk.Tasks.Execute, IRefresh
{
    /// <summary>
    /// The page that owns the Articles list. It is only created when ShowArticles is true, and
    /// every path that reads collect.articles relies on that.
    /// </summary>
    protected Collect collect;
    /// <summary>
    /// Holds characters typed by a keyboard-style scanner until the suffix key arrives.
    /// EditTotalQuantity and AssignBarCode also use it to pass a row's barcode to a later dialog
    /// callback, and every consumer clears it afterwards.
    /// </summary>
    string barCode = string.Empty;

    /// <summary>
    /// Document lines from CreateArticles. Articles.OnViewCreated reads them to build the query
    /// that seeds the list.
    /// </summary>
    List<Article> articles;
    /// <summary>
    /// Signed amount added by the most recent insert, already multiplied when an alternative
    /// barcode matched. UpdateLastArticle subtracts it to replace that scan.
    /// </summary>
    decimal lastQuantity;
    /// <summary>
    /// The row changed most recently. The list highlights it, and EditLastQuantity only allows
    /// edits on it.
    /// </summary>
    Wrk_Tasks_CollectArticles_Articles_Row lastRow;
    /// <summary>
    /// Either +1 or -1. It is reset to 1 in CreatePages and flipped by ChangeScanningSign, and
    /// every insert multiplies by it, so -1 makes scans subtract.
    /// </summary>
    int sign;

    /// <summary>
    /// These action objects are kept so their icon and text can be changed later. The two filter
    /// actions also store the filter state in their Text.
    /// </summary>
    XAction changeScanningSign;
    XAction switchArticleFilter;
    XAction switchUnknownArticleFilter;

    /// <summary>
    /// Created lazily by the Scanner and Player properties on first use.
    /// </summary>
    Scanner _scanner;
    MediaPlayer _player;

    /// <summary>
    /// A hardware scanner that types like a keyboard is read here. Accepted characters are appended
    /// by their display label, and the suffix character inserts the collected code with quantity 1.
    /// For example, keys 4, 7, 7 followed by the suffix key call InsertArticle("477", 1).
    /// </summary>
    public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
    {
        if (Settings.IsBarCodeCharacter((char)e.UnicodeChar))
            barCode += e.DisplayLabel;
        else if (Settings.IsBarCodeSuffix((char)e.UnicodeChar))
            try
            {
                InsertArticle(barCode, 1);
            }
            catch (Exception exception)
            {
                Messaging.ShowError(exception);
            }
            finally
            {
                // The buffer is cleared even when the insert throws, so a failed scan does not
                // become a prefix of the next code.
                barCode = string.Empty;
            }

        // Only Back reaches the base handler. Every other key is consumed by returning true.
        if (keyCode == Keycode.Back)
            return base.OnKeyDown(keyCode, e);
        else
            return true;
    }

    /// <summary>
    /// Leaving the screen needs confirmation. Passing null as the negative callback means answering
    /// no does nothing.
    /// </summary>
    public override void OnBackPressed()
    {
        try
        {
            Messaging.ShowQuestion(R.mAre_you_sure_you_want_to_cancel, this, () =>
            {
                try
                {
                    base.OnBackPressed();
                }
                catch (Exception exception)
                {
                    Messaging.ShowError(exception);
                }
            }, null);
        }
        catch (Exception exception)
        {
            Messaging.ShowError(exception);
        }
    }

    /// <summary>
    /// The document lines are loaded before the Collect page exists, because the fragment reads
    /// execute.articles when its view is created.
    /// </summary>
    protected override List<Page> CreatePages()
    {
        if (ShowArticles)
            articles = CreateArticles();

        List<Page> pages = base.CreatePages();
        sign = 1;

        // The Collect page is put in front of the pages the base created.
        if (ShowArticles)
            pages.Insert(0, collect = new Collect());

        return pages;
    }

    /// <summary>
    /// The scan and filter actions are only added when the list is shown. Otherwise the three
    /// action fields stay null.
    /// </summary>
    protected override List<XAction> CreateActions()
    {
        List<XAction> actions = base.CreateActions();

        if (ShowArticles)
        {
            actions.Add(new XAction(R.scanWithDeviceCamera, Resource.Mipmap.ic_scanner, ScanWithDeviceCamera, true));
            actions.Add(changeScanningSign = new XAction(R.changeScanningSign, Resource.Mipmap.ic_scanner_change, ChangeScanningSign));
            actions.Add(new XAction(R.insertArticle, Resource.Mipmap.ic_add, InsertArticleAction));
            actions.Add(switchArticleFilter = new XAction(R.notCollectedArticles, Resource.Drawable.ic_252, SwitchArticleFilter));
            actions.Add(switchUnknownArticleFilter = new XAction(R.knownAndUnknownArticles, Resource.Drawable.ic_253, SwitchUnknownArticleFilter));
        }

        return actions;
    }

    /// <summary>
    /// Returns no document lines by default, which leaves the list empty until scans add rows.
    /// </summary>
    protected virtual List<Article> CreateArticles() { return []; }

    public void Refresh()
    {
        // Q1 maps each local row to an article: first by an ArtBarCodes match, where the quantity
        // is multiplied by that barcode's Quantity, then by matching the full "Code - FllName"
        // text. The article's main barcode replaces the scanned one, and unmatched rows keep their
        // own barcode with no article. Q2 sums the collected quantities per barcode, article and
        // location and keeps the largest document quantity. Q3 adds names and pack quantity and
        // numbers the rows, putting located rows first when any exist. For example, B2 with
        // Quantity 6 scanned twice plus its main B1 scanned three times gives one B1 row with
        // 2*6+3=15.
        string sql = Tools.Arguments(@"
					;with Q1 (BarCode, ArticleId, Location, ClcQuantity, DcmQuantity) as
					(
						select
							case
								when T2.ArticleId is not null then (select BarCode from ArtBarCodes where ArticleId = T2.ArticleId and Main = 1)
								when T3.Id is not null then (select BarCode from ArtBarCodes where ArticleId = T3.Id and Main = 1)
								else T1.BarCode
							end BarCode,
							isnull(T2.ArticleId, T3.Id), T1.Location, T1.Quantity * isnull(T2.Quantity, 1), T1.DcmQuantity
						from ({0}) T1
							left join ArtBarCodes T2 on T2.BarCode = T1.BarCode
							left join Articles T3 on isnull(T3.Code + ' - ', '') + T3.FllName = T1.FllName
					),
					Q2 (BarCode, ArticleId, Location, ClcQuantity, DcmQuantity) as
					(
						select BarCode, ArticleId, Location, sum(ClcQuantity), max(DcmQuantity)
						from Q1
						group by BarCode, ArticleId, Location
					),
					Q3 (BarCode, FllName, Location, ClcQuantity, DcmQuantity, DcmPckQuantity, RowNo) as
					(
						select isnull(T3.BarCode, T1.BarCode) BarCode, isnull(T2.Code + ' - ', '') + T2.FllName FllName, T1.Location, T1.ClcQuantity, T1.DcmQuantity, isnull(T2.PckQuantity, 1),
							row_number() over 
								(
									order by 
										case 
											when exists (select * from Q1 where Location is not null) then 
												case 
													when T1.Location is not null then 0 
													else 1 
												end
											else 1
										end,
										T1.Location, T3.BarCode, T2.FllName
								)
						from Q2 T1
							left join Articles T2 on T2.Id = T1.ArticleId
							left join ArtBarCodes T3 on T3.ArticleId = T1.ArticleId and T3.Main = 1
					)
					select RowNo Id, RowNo + 1000000 Name, BarCode, FllName, Location, DcmQuantity, DcmPckQuantity, ClcQuantity
					from Q3
				", SqlArticles);

        // Row Id and Name are replaced by the server's RowNo and RowNo + 1000000, so the local Ids
        // change on every Refresh. Any row object held from before no longer matches a stored row
        // by key, so lastRow is looked up again after the table is refilled.
        IEnumerable<Wrk_Tasks_CollectArticles_Articles_Row> rows = Tools.GetDataTable(sql, Settings.Server).Rows.OfType<DataRow>().AsEnumerable().
            Select(x => new Wrk_Tasks_CollectArticles_Articles_Row
            {
                Id = Tools.ToInt(x[IdExtra]).Value,
                Name = x["Name"].ToString(),
                BarCode = x["BarCode"].ToString(),
                FllName = x["FllName"].ToString(),
                Location = x["Location"].ToString(),
                ClcQuantity = Convert.ToDecimal(x["ClcQuantity"]),
                DcmQuantity = Convert.ToDecimal(x["DcmQuantity"]),
                DcmPckQuantity = Convert.ToDecimal(x["DcmPckQuantity"])
            });

        // The local table is only replaced when the server returns rows. An empty result leaves
        // the local rows unchanged.
        if (rows != null && rows.Any())
        {
            // Dropping and recreating the table clears it before the renumbered rows are inserted
            // in one transaction.
            Settings.Sqlite.DropTable<Wrk_Tasks_CollectArticles_Articles_Row>();
            Settings.Sqlite.CreateTable<Wrk_Tasks_CollectArticles_Articles_Row>(CreateFlags.None);
            Settings.Sqlite.InsertAll(rows, true);
            // The row is matched by barcode, or by full name when it had no barcode. lastRow
            // becomes null when nothing matches.
            if (lastRow != null)
                lastRow = Settings.Sqlite.Table<Wrk_Tasks_CollectArticles_Articles_Row>().AsEnumerable().FirstOrDefault(x => Tools.HasValue(lastRow.BarCode) ? x.BarCode == lastRow.BarCode : x.FllName == lastRow.FllName);
            // This local variable is the list fragment, not the field holding the document lines.
            Articles articles = collect.articles;
            articles.Refresh(false);

            for (int i = 0; i < articles.Count; i++)
                if (articles[i].BarCode == lastRow?.BarCode)
                {
                    articles.ScrollToPosition(i);
                    break;
                }
        }
    }

    /// <summary>
    /// When both flags are set, Refresh first merges the rows per article. Then every listed row
    /// must be known, appear in the document and match the document quantity exactly. The first
    /// failing row throws, and base validation only runs when all rows pass. For example,
    /// DcmQuantity 5 with ClcQuantity 7 raises the larger-than error.
    /// </summary>
    protected override void ValidateSave()
    {
        if (ValidateExactMatch && ShowArticles)
        {
            Refresh();
            Articles collectedArticles = collect.articles;

            for (int i = 0; i < collectedArticles.Count; i++)
            {
                if (!Tools.HasValue(collectedArticles[i].FllName))
                    throw new Exception(Tools.Arguments(R.xArticle_bar_code_0_does_not_exist, collectedArticles[i].BarCode));

                // Document lines reject non-positive quantities, so a zero document quantity marks
                // a row that was only scanned.
                if (collectedArticles[i].DcmQuantity == 0)
                    throw new Exception(Tools.Arguments(R.xArticle_0_1_is_not_specified_in_collection_list, collectedArticles[i].BarCode, collectedArticles[i].FllName));

                if (collectedArticles[i].ClcQuantity > collectedArticles[i].DcmQuantity)
                    throw new Exception(Tools.Arguments(R.xArticle_0_1_collected_quantity_is_larger_than_specified_in_collection_list, collectedArticles[i].BarCode, collectedArticles[i].FllName));

                if (collectedArticles[i].ClcQuantity < collectedArticles[i].DcmQuantity)
                    throw new Exception(Tools.Arguments(R.xArticle_0_1_collected_quantity_is_less_than_specified_in_collection_list, collectedArticles[i].BarCode, collectedArticles[i].FllName));
            }
        }

        base.ValidateSave();
    }

    /// <summary>
    /// Turns the local table into an inline select joined with union all, with each value written
    /// as an SQL literal by Tools.ToSql. Column aliases appear only in the first select, because a
    /// union takes its column names from there.
    /// </summary>
    protected string SqlArticles
    {
        get
        {
            StringBuilder sql = new();
            IEnumerable<Wrk_Tasks_CollectArticles_Articles_Row> rows = Settings.Sqlite.Table<Wrk_Tasks_CollectArticles_Articles_Row>().AsEnumerable();

            if (rows.Any())
            {
                foreach (Wrk_Tasks_CollectArticles_Articles_Row row in rows)
                    if (sql.Length == 0)
                        sql.Append(Tools.Arguments("select {0} BarCode, {1} FllName, {2} Quantity, {3} DcmQuantity, {4} Location", Tools.ToSql(row.BarCode), Tools.ToSql(row.FllName), Tools.ToSql(row.ClcQuantity), Tools.ToSql(row.DcmQuantity), Tools.ToSql(row.Location)));
                    else
                        sql.Append(Tools.Arguments(" union all select {0}, {1}, {2}, {3}, {4}", Tools.ToSql(row.BarCode), Tools.ToSql(row.FllName), Tools.ToSql(row.ClcQuantity), Tools.ToSql(row.DcmQuantity), Tools.ToSql(row.Location)));
            }
            else
                sql.Append("select '' BarCode, '' FllName, 0 Quantity, 0 DcmQuantity, '' Location where 1 = 2");

            return sql.ToString();
        }
    }

    /// <summary>
    /// Resolves a scan in a fixed order. An existing row with the same barcode is updated first.
    /// Next comes an alternative barcode from the local alternative table, which is counted on its
    /// main barcode. Otherwise a new unknown row is added. If the resulting row still has no name,
    /// the server is asked for the article and the amount is moved onto its main barcode row.
    /// </summary>
    void InsertArticle(string barCode, decimal quantity)
    {
        string fllName;
        decimal pckQuantity = 1;
        decimal quantity2;

        // For example, with sign -1 and quantity 1, lastQuantity is -1 and the matched row loses
        // one.
        lastQuantity = sign * quantity;
        Wrk_Tasks_CollectArticles_Articles_Row row = Settings.Sqlite.Table<Wrk_Tasks_CollectArticles_Articles_Row>().AsEnumerable().FirstOrDefault(x => x.BarCode == barCode);

        // 1. Jei brūkšninis kodas jau yra atrinktose prekėse, tai priskaičiuojama nurodytą kiekyje
        if (row != null)
        {
            row.ClcQuantity += lastQuantity;
            lastRow = row;
            // A row with both quantities at zero is deleted. An extra article scanned and then
            // scanned back therefore disappears, while document rows stay at 0.
            if (lastRow.ClcQuantity == 0 && lastRow.DcmQuantity == 0)
                Settings.Sqlite.Delete(lastRow);
            else
                Settings.Sqlite.Update(lastRow);
        }
        else
        {
            // 2. jei alternatyvus brūkšninis kodas jau yra atrinktose prekėse, tai prie pagrindinio brūkšninio kodo priskaičiuojama nurodytas kiekis
            var alternativeRow = Settings.Sqlite.Table<Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_AlternativeArticles_Row>().AsEnumerable().FirstOrDefault(x => x.BarCode == barCode);
            if (alternativeRow != null)
            {
                // The alternative barcode's Quantity acts as a multiplier. For example, 12 per
                // scan adds 12 to the main barcode row.
                lastQuantity *= alternativeRow.Quantity;
                row = Settings.Sqlite.Table<Wrk_Tasks_CollectArticles_Articles_Row>().AsEnumerable().FirstOrDefault(x => x.BarCode == alternativeRow.MainBarCode);

                if (row != null)
                {
                    row.ClcQuantity += lastQuantity;
                    lastRow = row;
                    if (lastRow.ClcQuantity == 0 && lastRow.DcmQuantity == 0)
                        Settings.Sqlite.Delete(lastRow);
                    else
                        Settings.Sqlite.Update(lastRow);
                }
                else
                {
                    // The new row gets the alternative's name and pack quantity. DcmQuantity 0
                    // marks it as not in the document.
                    lastRow = new Wrk_Tasks_CollectArticles_Articles_Row
                    {
                        BarCode = alternativeRow.MainBarCode,
                        FllName = alternativeRow.FllName,
                        ClcQuantity = lastQuantity,
                        DcmQuantity = 0,
                        DcmPckQuantity = alternativeRow.PckQuantity
                    };
                    Settings.Sqlite.Insert(lastRow);
                }
            }
            else
            {
                // 3. prekė neatrinktose prekėse
                lastRow = new Wrk_Tasks_CollectArticles_Articles_Row
                {
                    BarCode = barCode,
                    ClcQuantity = lastQuantity,
                    DcmQuantity = 0,
                    DcmPckQuantity = pckQuantity
                };
                // The row has no name, so the server lookup below runs for it.
                Settings.Sqlite.Insert(lastRow);
            }
        }
        Articles articles = collect.articles;
        articles.Refresh(false);

        for (int i = 0; i < articles.Count; i++)
            if (articles[i].BarCode == lastRow?.BarCode)
            {
                articles.ScrollToPosition(i);
                break;
            }

        // The server is only asked when the affected row has no name, for example a new unknown
        // barcode or an earlier unknown row.
        if (!Tools.HasValue(lastRow.FllName))
        {
            // Joins the scanned barcode (T3) to its article's main barcode (T1). T3.Quantity gives
            // the multiplier. Without a main barcode there is no result, and the row stays
            // unknown.
            var article = Tools.GetDataTable(Tools.Arguments(@"
					select T1.BarCode, T3.Quantity, isnull(T2.PckQuantity, 1) PckQuantity, isnull(T2.Code + ' - ', '') + T2.FllName FllName
					from ArtBarCodes T1
						join Articles T2 on T2.Id = T1.ArticleId
						join ArtBarCodes T3 on T3.ArticleId = T1.ArticleId
					where T1.Main = 1
						and T3.BarCode = {0}
				", Tools.ToSql(barCode)), Settings.Server).Rows.OfType<DataRow>().Select(x => new
				{
					BarCode = Tools.ToStr(x["BarCode"]),
					Quantity = Tools.ToDecimal(x["Quantity"]).Value,
					PckQuantity = Tools.ToDecimal(x["PckQuantity"]).Value,
					FllName = Tools.ToStr(x["FllName"])
				}).FirstOrDefault();

            if (article != null)
            {
                fllName = article.FllName;
                // Recomputed from the raw quantity and the server's multiplier, not from
                // lastQuantity.
                quantity2 = sign * quantity * article.Quantity;
                pckQuantity = article.PckQuantity;
                row = Settings.Sqlite.Table<Wrk_Tasks_CollectArticles_Articles_Row>().AsEnumerable().FirstOrDefault(x => x.BarCode == article.BarCode);
                if (row != null)
                {
                    row.FllName = fllName;
                    // When the scanned code is the main barcode itself, this row already received
                    // lastQuantity above, so it is taken back before adding quantity2. For
                    // example, 1 + 1 - 1 = 1 when the multiplier is 1.
                    row.ClcQuantity = row.ClcQuantity + quantity2 - (barCode != article.BarCode ? 0 : lastQuantity);
                    row.DcmPckQuantity = pckQuantity;
                    lastRow = row;
                    if (lastRow.ClcQuantity == 0 && lastRow.DcmQuantity == 0)
                        Settings.Sqlite.Delete(lastRow);
                    else
                        Settings.Sqlite.Update(lastRow);
                }
                else
                {
                    lastRow = new Wrk_Tasks_CollectArticles_Articles_Row
                    {
                        BarCode = article.BarCode,
                        FllName = fllName,
                        ClcQuantity = quantity2,
                        DcmQuantity = 0,
                        DcmPckQuantity = pckQuantity
                    };
                    Settings.Sqlite.Insert(lastRow);
                }

                // The amount added earlier to the scanned barcode's row is reversed there. For
                // example, an unknown X scanned once with main M and multiplier 6 gives M +6 and X
                // 1-1=0, and X is then deleted.
                if (barCode != article.BarCode)
                {
                    row = Settings.Sqlite.Table<Wrk_Tasks_CollectArticles_Articles_Row>().AsEnumerable().FirstOrDefault(x => x.BarCode == barCode);
                    if (row != null)
                    {
                        row.ClcQuantity = row.ClcQuantity - lastQuantity;
                        if (row.ClcQuantity == 0 && row.DcmQuantity == 0)
                            Settings.Sqlite.Delete(row);
                        else
                            Settings.Sqlite.Update(row);
                    }
                    else
                    {
                        // When the scanned barcode has no row, a row holding the negated amount is
                        // inserted instead.
                        row = new Wrk_Tasks_CollectArticles_Articles_Row
                        {
                            BarCode = barCode,
                            ClcQuantity = -lastQuantity,
                            DcmQuantity = 0,
                            DcmPckQuantity = pckQuantity
                        };
                        Settings.Sqlite.Insert(row);
                    }
                }

                // The list is refreshed again because the rows changed, and it is scrolled to the
                // main barcode row.
                articles.Refresh(false);

                for (int i = 0; i < articles.Count; i++)
                    if (articles[i].BarCode == lastRow?.BarCode)
                    {
                        articles.ScrollToPosition(i);
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Only adds to an existing row matched by full name. When no row matches, nothing is stored
    /// and lastRow and lastQuantity keep their earlier values, but the list is still refreshed.
    /// </summary>
    void InsertArticleWithoutBarCode(string fllName, decimal quantity)
    {
        Wrk_Tasks_CollectArticles_Articles_Row row = Settings.Sqlite.Table<Wrk_Tasks_CollectArticles_Articles_Row>().AsEnumerable().FirstOrDefault(x => x.FllName == fllName);

        // 1. Prekė jau yra atrinktose prekėse, tai priskaičiuojama nurodytą kiekyje
        if (row != null)
        {
            lastQuantity = sign * quantity;
            row.ClcQuantity += lastQuantity;
            lastRow = row;
            if (lastRow.ClcQuantity == 0 && lastRow.DcmQuantity == 0)
                Settings.Sqlite.Delete(lastRow);
            else
                Settings.Sqlite.Update(lastRow);
        }
        Articles articles = collect.articles;
        articles.Refresh(false);

        for (int i = 0; i < articles.Count; i++)
            if (articles[i].FllName == fllName)
            {
                articles.ScrollToPosition(i);
                break;
            }
    }

    /// <summary>
    /// Inserts for the barcode EditTotalQuantity placed in the shared buffer, then clears the
    /// buffer.
    /// </summary>
    void InsertArticle(decimal quantity)
    {
        try
        {
            InsertArticle(barCode, quantity);
        }
        catch (Exception exception)
        {
            Messaging.ShowError(exception);
        }
        finally
        {
            barCode = string.Empty;
        }
    }

    /// <summary>
    /// Replaces the last scanned amount instead of adding to it. For example, with ClcQuantity 20
    /// after a last addition of 12, entering 3 with sign 1 gives 20-12+3=11, and lastQuantity
    /// becomes 3. EditLastQuantity makes sure lastRow is set first.
    /// </summary>
    void UpdateLastArticle(decimal quantity)
    {
        try
        {
            // lastRow must still be the stored row. Refresh looks it up again after renumbering.
            lastRow.ClcQuantity = lastRow.ClcQuantity - lastQuantity + quantity * sign;
            lastQuantity = quantity * sign;
            if (lastRow.ClcQuantity == 0 && lastRow.DcmQuantity == 0)
                Settings.Sqlite.Delete(lastRow);
            else
                Settings.Sqlite.Update(lastRow);
            collect.articles.Refresh(false);
        }
        catch (Exception exception)
        {
            Messaging.ShowError(exception);
        }
    }

    /// <summary>
    /// After one call every scan subtracts, and the icon switches to the reversed version.
    /// </summary>
    void ChangeScanningSign()
    {
        sign *= -1;
        changeScanningSign.IconId = sign > 0 ? Resource.Mipmap.ic_scanner_change : Resource.Mipmap.ic_scanner_change_reversed;
    }

    /// <summary>
    /// Asks for an article. On save its id is turned into a barcode, which then follows the normal
    /// scan path.
    /// </summary>
    void InsertArticleAction()
    {
        Trd.ArticleId.Editor articleId = new(R.article);
        EntryDialog.Show(this, R.insertArticle, null, [new Entry(articleId)], Texts.save, () => InsertArticleAction(articleId.Value), null);
    }

    void InsertArticleAction(int? articleId)
    {
        try
        {
            // The query does not filter on Main, so any barcode of the article may come back.
            // InsertArticle then maps it to the main barcode if needed.
            string barCode = Tools.ToStr(Tools.GetDataCell(Tools.Arguments("select BarCode from ArtBarCodes where ArticleId = {0}", articleId), Settings.Server));
            if (Tools.HasValue(barCode))
                InsertArticle(barCode, 1);
            else
                throw new Exception(R.xArticle_bar_code_is_not_specified);
        }
        catch (Exception exception)
        {
            Messaging.ShowError(exception);
        }
    }

    /// <summary>
    /// Reads one barcode with the camera, beeps and inserts quantity 1. As an async void method,
    /// all errors must be caught here.
    /// </summary>
    async void ScanWithDeviceCamera()
    {
        try
        {
            CancellationTokenSource cts = new();

            // The continuation runs on the calling UI context, so InsertArticle there touches the
            // list and database on the UI thread. Errors inside it are rethrown and reach the
            // outer catch through await.
            await Scanner.Scan(new ZXing.Mobile.MobileBarcodeScanningOptions { PureBarcode = true }).ContinueWith(t =>
            {
                try
                {
                    // A dismissed scan or empty text inserts nothing and plays no beep.
                    if (t.Result != null && Tools.HasValue(t.Result.Text))
                    {
                        Player.Start();
                        InsertArticle(t.Result.Text, 1);
                    }
                }
                catch (Exception)
                {
                    cts.Cancel();
                    throw;
                }
            }, cts.Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }
        catch (Exception exception)
        {
            Messaging.ShowError(exception);
        }
    }

    /// <summary>
    /// Each filter action's Text names the view it will switch to next, not the current one. This
    /// method sets the collected half of the filter and keeps the unknown-only half by reading the
    /// other action's Text. The collected half shows only rows whose collected and document
    /// quantities differ.
    /// </summary>
    void SwitchArticleFilter()
    {
        if (switchArticleFilter.Text == R.collectedAndNotCollectedArticles)
        {
            if (switchUnknownArticleFilter.Text == R.knownAndUnknownArticles)
                collect.articles.Where = x => !Tools.HasValue(x.FllName);
            else
                collect.articles.Where = null;

            switchArticleFilter.IconId = Resource.Drawable.ic_252;
            switchArticleFilter.Text = R.notCollectedArticles;
        }
        else
        {
            if (switchUnknownArticleFilter.Text == R.knownAndUnknownArticles)
                collect.articles.Where = x => x.DcmQuantity != x.ClcQuantity && !Tools.HasValue(x.FllName);
            else
                // tik nepilnai surinktos ir nesurinktos prekės
                collect.articles.Where = x => x.DcmQuantity != x.ClcQuantity;

            switchArticleFilter.IconId = Resource.Drawable.ic_253;
            switchArticleFilter.Text = R.collectedAndNotCollectedArticles;
        }

        // Rebuilds the options menu so the new icon and text appear.
        InvalidateOptionsMenu();
        collect.articles.Refresh(false);
    }

    /// <summary>
    /// Mirrors SwitchArticleFilter for the unknown-only half of the filter, which keeps rows
    /// without a name. It keeps the collected half by reading switchArticleFilter.Text.
    /// </summary>
    void SwitchUnknownArticleFilter()
    {
        if (switchUnknownArticleFilter.Text == R.knownAndUnknownArticles)
        {
            if (switchArticleFilter.Text == R.collectedAndNotCollectedArticles)
                // tik nepilnai surinktos ir nesurinktos prekės
                collect.articles.Where = x => x.DcmQuantity != x.ClcQuantity;
            else
                // visos prekės
                collect.articles.Where = null;

            switchUnknownArticleFilter.IconId = Resource.Mipmap.ic_check;
            switchUnknownArticleFilter.Text = R.unknownArticles;
        }
        else
        {
            if (switchArticleFilter.Text == R.collectedAndNotCollectedArticles)
                collect.articles.Where = x => x.DcmQuantity != x.ClcQuantity && !Tools.HasValue(x.FllName);
            else
                collect.articles.Where = x => !Tools.HasValue(x.FllName);

            switchUnknownArticleFilter.IconId = Resource.Drawable.ic_253;
            switchUnknownArticleFilter.Text = R.knownAndUnknownArticles;
        }

        InvalidateOptionsMenu();
        collect.articles.Refresh(false);
    }

    /// <summary>
    /// Subclasses can override this to skip the exact-match checks in ValidateSave.
    /// </summary>
    protected virtual bool ValidateExactMatch { get => true; }
    /// <summary>
    /// When overridden to false, no Collect page and no scan or filter actions are created.
    /// </summary>
    protected virtual bool ShowArticles { get => true; }

    /// <summary>
    /// Created once with the Application on the first camera scan and reused after that.
    /// </summary>
    Scanner Scanner
    {
        get
        {
            if (_scanner == null)
                _scanner = new Scanner(Application);
            return _scanner;
        }
    }

    /// <summary>
    /// The beep sound is created once and reused for every camera scan.
    /// </summary>
    MediaPlayer Player
    {
        get
        {
            if (_player == null)
                _player = MediaPlayer.Create(this, Resource.Raw.beep);
            return _player;
        }
    }

    /// <summary>
    /// An immutable document line. The constructor rejects zero or negative quantities.
    /// </summary>
    protected class Article
    {
        public Article(int articleId, decimal quantity, string location = null)
        {
            if (quantity <= 0) throw new ArgumentException("quantity <= 0");
            ArticleId = articleId;
            Quantity = quantity;
            Location = location;
        }

        public int ArticleId { get; private set; }
        public decimal Quantity { get; private set; }
        public string Location { get; private set; }
    }

    /// <summary>
    /// A page that contains only the Articles list fragment.
    /// </summary>
    protected class Collect : Page
    {
        public Articles articles = new();

        public Collect() : base(R.collect) { }

        protected override void CreatePage() { AddFragment(articles); }
    }

    /// <summary>
    /// The list of collection rows, backed by the local SQLite table and shown with quantity
    /// coloring and row actions.
    /// </summary>
    protected class Articles : SqliteListFragment<Wrk_Tasks_CollectArticles_Articles_Row>
    {
        Android.Graphics.Color lastItemBackground;
        Android.Graphics.Color defaultItemBackground;

        public Articles() : base(true)
        {
            // Each new list starts from an empty local table, so rows left from earlier screens
            // are dropped.
            Settings.Sqlite.DropTable<Wrk_Tasks_CollectArticles_Articles_Row>();

            lastItemBackground = Colors.LastItemBackground.ToAndroid();
            // Alpha 128 makes both row backgrounds half transparent.
            lastItemBackground.A = 128;

            defaultItemBackground = Colors.PageBackgroundCompact.ToAndroid();
            defaultItemBackground.A = 128;
        }

        /// <summary>
        /// Builds an inline select from the document lines, with the first line as a plain select
        /// and later lines joined by union all. With no lines, the placeholder returns no rows. The
        /// query inner-joins Articles, so ids that are not found are dropped. It sorts like Refresh
        /// and starts every ClcQuantity at 0. Both switch calls then run from the starting texts
        /// and end with a view of only rows whose quantities differ, both known and unknown.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            try
            {
                base.OnViewCreated(view, savedInstanceState);
                Execute execute = (Execute)Activity;
                string sqlArticles = "select null, null, null where 1 > 2";

                foreach (Article article in execute.articles)
                    if (article == execute.articles.First())
                        sqlArticles = Tools.Arguments(" select {0}, {1}, {2}", Tools.ToSql(article.ArticleId), Tools.ToSql(article.Quantity), Tools.ToSql(article.Location));
                    else
                        sqlArticles += Tools.Arguments(" union all select {0}, {1}, {2}", Tools.ToSql(article.ArticleId), Tools.ToSql(article.Quantity), Tools.ToSql(article.Location));

                string sql = Tools.Arguments(@"
with Q1 (ArticleId, Quantity, Location) as -- dokumento prekės
(
	{0}
),
Q2 (BarCode, FllName, Location, DcmQuantity, DcmPckQuantity, RowNo) as
(
	select T3.BarCode, isnull(T2.Code + ' - ', '') + T2.FllName FllName, T1.Location, T1.Quantity, isnull(T2.PckQuantity, 1),
		row_number() over 
			(
				order by 
					case 
						when exists (select * from Q1 where Location is not null) then 
							case 
								when T1.Location is not null then 0 
								else 1 
							end
						else 1
					end,
					T1.Location, T3.BarCode, T2.FllName
			)
	from Q1 T1
		join Articles T2 on T2.Id = T1.ArticleId
		left join ArtBarCodes T3 on T3.ArticleId = T1.ArticleId and T3.Main = 1
)
select RowNo Id, RowNo + 1000000 Name, BarCode, FllName, Location, DcmQuantity, DcmPckQuantity, 0 ClcQuantity
from Q2
						", sqlArticles);
                // The query is handed to the base list as a delegate.
                SetSql(() => sql);

                ((Execute)Activity).SwitchArticleFilter();
                ((Execute)Activity).SwitchUnknownArticleFilter();
            }
            catch (Exception exception)
            {
                Messaging.ShowError(exception);
            }
        }

        /// <summary>
        /// Reuses the row view when one is given. The last changed row is highlighted, matched by
        /// barcode or by name when it has no barcode.
        /// </summary>
        protected override View GetListItemView(int position, View view, ViewGroup parent)
        {
            if (view == null)
                view = Activity.LayoutInflater.Inflate(Resource.Layout.fragment_wrk_tasks_collectarticles_row, null);

            Wrk_Tasks_CollectArticles_Articles_Row row = this[position];
            Execute execute = (Execute)Activity;

            if (execute.lastRow != null && (Tools.HasValue(execute.lastRow.BarCode) ? row.BarCode == execute.lastRow.BarCode : row.FllName == execute.lastRow.FllName))
                view.SetBackgroundColor(lastItemBackground);
            else
                view.SetBackgroundColor(defaultItemBackground);

            TextView textView = view.FindViewById<TextView>(Resource.Id.tvBarCode);
            textView.Text = row.BarCode;

            textView = view.FindViewById<TextView>(Resource.Id.tvLocation);
            textView.Text = row.Location;

            textView = view.FindViewById<TextView>(Resource.Id.tvQuantity);
            // Shows collected over document quantity, for example "3 / 5".
            textView.Text = Tools.Arguments("{0} / {1}", Quantity.Format(row.ClcQuantity), Quantity.Format(row.DcmQuantity));

            // Transparent means equal, and yellow means partly collected. Red covers every other
            // case. For example, 3 of 5 is yellow, while 0 of 5, 6 of 5 or a negative count is
            // red.
            if (row.ClcQuantity == row.DcmQuantity)
                textView.SetBackgroundColor(Android.Graphics.Color.Transparent);
            else if (row.ClcQuantity > 0 && row.ClcQuantity < row.DcmQuantity)
                textView.SetBackgroundColor(Colors.YellowBackground.ToAndroid());
            else
                textView.SetBackgroundColor(Colors.RedBackground.ToAndroid());

            textView = view.FindViewById<TextView>(Resource.Id.tvPackageQuantity);
            textView.Text = Quantity.Format(row.DcmPckQuantity, row.DcmQuantity);
            // The pack line is hidden when Quantity.Format gives no text.
            textView.Visibility = Tools.HasValue(textView.Text) ? ViewStates.Visible : ViewStates.Gone;

            textView = view.FindViewById<TextView>(Resource.Id.tvFllName);

            if (Tools.HasValue(row.FllName))
            {
                textView.Text = row.FllName;
                textView.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
            else
            {
                textView.Text = R.mArticle_does_not_exist;
                textView.SetBackgroundColor(Colors.RedBackground.ToAndroid());
            }

            return view;
        }

        /// <summary>
        /// Opens article details by looking up the row's main barcode on the server. A row with no
        /// registered main barcode throws.
        /// </summary>
        protected override void DoItemClick(int position)
        {
            int? articleId = Tools.ToInt(Tools.GetDataCell(Tools.Arguments("select ArticleId from ArtBarCodes where BarCode = {0} and Main = 1", Tools.ToSql(this[position].BarCode)), Settings.Server));

            if (!articleId.HasValue)
                throw new Exception(R.xArticle_does_not_exist);

            Android.Content.Intent intent = new(Activity, typeof(Trd.Articles.Detail));
            intent.PutExtra(nameof(Wrk_Tasks_CollectArticles_Articles_Row.Id), articleId.Value);
            StartActivity(intent);
        }

        /// <summary>
        /// Offers quantity edits. Barcode assignment is only offered when the setting allows it and
        /// the row either has no name or has a name but no barcode.
        /// </summary>
        protected override void DoItemLongClick(int position)
        {
            List<ChoiceDialog.IconItem> choiceDialogItems = [];

            choiceDialogItems.Add(new ChoiceDialog.IconItem(R.editLastQuantity, Resource.Mipmap.ic_edit, () => EditLastQuantity(position)));

            choiceDialogItems.Add(new ChoiceDialog.IconItem(R.addQuantity, Resource.Mipmap.ic_add, () => EditTotalQuantity(position)));

            if (Settings.AvailableAssignBarCode && (!Tools.HasValue(this[position].FllName) || (Tools.HasValue(this[position].FllName) && !Tools.HasValue(this[position].BarCode))))
                choiceDialogItems.Add(new ChoiceDialog.IconItem(R.assignBarCode, Resource.Mipmap.ic_edit, () => AssignBarCode(position)));

            ChoiceDialog.Show(Activity, R.actions, null, choiceDialogItems);
        }

        /// <summary>
        /// The dialog starts with lastQuantity, and editing is only allowed on the row whose
        /// barcode equals lastRow's. Save calls UpdateLastArticle.
        /// </summary>
        void EditLastQuantity(int position)
        {
            Wrk_Tasks_CollectArticles_Articles_Row row = this[position];
            Execute execute = (Execute)Activity;
            Trd.Quantity.Editor quantity = new(R.quantity) { Value = execute.lastQuantity };

            if (execute.lastRow == null || row.BarCode != execute.lastRow.BarCode)
                throw new Exception(R.xOnly_last_scanned_article_quantity_could_be_changed);

            EntryDialog.Show(Activity, R.editLastQuantity, null, [new Entry(quantity)], Texts.save, () => execute.UpdateLastArticle(quantity.Value.Value), null);
        }

        /// <summary>
        /// Puts the row's barcode in the shared buffer for InsertArticle(decimal), and cancel
        /// clears it. A row without a barcode is added to by name instead.
        /// </summary>
        void EditTotalQuantity(int position)
        {
            int quantity = 1;

            {
                Wrk_Tasks_CollectArticles_Articles_Row row = this[position];
                Execute execute = (Execute)Activity;
                Trd.Quantity.Editor quantityEntry = new(R.quantity) { Value = quantity };

                execute.barCode = row.BarCode;

                if (Tools.HasValue(execute.barCode))
                    EntryDialog.Show(Activity, R.addQuantity, null, [new Entry(quantityEntry)], Texts.save, () => execute.InsertArticle(quantityEntry.Value.Value), () => execute.barCode = string.Empty);
                else
                    EntryDialog.Show(Activity, R.addQuantity, null, [new Entry(quantityEntry)], Texts.save, () => execute.InsertArticleWithoutBarCode(row.FllName, quantityEntry.Value.Value), () => execute.barCode = string.Empty);
            }
        }

        /// <summary>
        /// A row with a barcode, which means an unknown article, asks for an article and a
        /// multiplier. A named row without a barcode asks for a barcode to register.
        /// </summary>
        void AssignBarCode(int position)
        {
            int quantity = 1;

            if (Tools.HasValue(this[position].BarCode))
            {
                ((Execute)Activity).barCode = this[position].BarCode;
                Trd.ArticleId.Editor articleId = new(R.article);
                Trd.Quantity.Editor quantityEntry = new(R.quantity) { Value = quantity };
                // The name is built as "Code - Name" so it matches FllName as the queries produce
                // it.
                EntryDialog.Show(Activity, R.assignBarCode, null, [new Entry(articleId), new Entry(quantityEntry)], Texts.save, () => AssignBarCode(articleId.Value, Tools.Arguments("{0}{1}", Tools.HasValue(articleId.Code) ? Tools.Arguments("{0} - ", articleId.Code) : "", articleId.Name), quantityEntry.Value.Value), () => ((Execute)Activity).barCode = string.Empty);
            }
            else
            {
                Trd.ArtBarCode.Editor artBarCode = new(R.barCode);
                EntryDialog.Show(Activity, R.assignBarCode, null, [new Entry(artBarCode)], Texts.save, () => AssignBarCode(artBarCode.Value, this[position].FllName), null);
            }
        }

        /// <summary>
        /// Registers the buffered barcode for the article on the server. It becomes Main only when
        /// the article has no barcodes yet, and the article's main barcode comes back. The local
        /// row for that article is then looked for, first by main barcode with a name, then by name
        /// without a barcode. If found, the scanned row is merged into it and deleted. For example,
        /// X with 2, multiplier 6, and M with 4 gives M 4+12=16.
        /// </summary>
        void AssignBarCode(int? articleId, string articleName, decimal quantity)
        {
            try
            {
                string barCode = ((Execute)Activity).barCode;
                ((Execute)Activity).barCode = string.Empty;

                // First throws when no row holds the barcode, and the catch below reports it.
                Wrk_Tasks_CollectArticles_Articles_Row row1 = Settings.Sqlite.Table<Wrk_Tasks_CollectArticles_Articles_Row>().AsEnumerable().Where(x => x.BarCode == barCode).First();

                barCode = Tools.GetDataCell(Tools.Arguments(@"
							begin try
								declare @ArticleId dtArticleId, @BarCode dtArtBarCode, @Quantity dtQuantity

								select @ArticleId = {0}, @BarCode = {1}, @Quantity = {2}

								insert into ArtBarCodes (ArticleId, BarCode, Quantity, Main)
								select @ArticleId, @BarCode, @Quantity, iif(exists (select * from ArtBarCodes where ArticleId = @ArticleId), 0, 1)

								select BarCode
								from ArtBarCodes
								where ArticleId = @ArticleId
									and Main = 1	
							end try
							begin catch
								execute spErrHandler
							end catch
						", Tools.ToSql(articleId), Tools.ToSql(barCode), Tools.ToSql(quantity)), Settings.Server).ToString();

                Wrk_Tasks_CollectArticles_Articles_Row row2 = Settings.Sqlite.Table<Wrk_Tasks_CollectArticles_Articles_Row>().AsEnumerable().Where(x => x.BarCode == barCode && x.FllName != null).FirstOrDefault();

                if (row2 == null)
                    row2 = Settings.Sqlite.Table<Wrk_Tasks_CollectArticles_Articles_Row>().AsEnumerable().Where(x => x.FllName == articleName && x.BarCode == null).FirstOrDefault();

                // With no other row, or when the match is the scanned row itself, that row is
                // renamed and rebarcoded in place, and its count is multiplied.
                if (row2 == null || row1.BarCode == row2.BarCode)
                {
                    row1.FllName = articleName;
                    row1.BarCode = barCode;
                    row1.ClcQuantity = row1.ClcQuantity * quantity;
                    Settings.Sqlite.Update(row1);
                    ((Execute)Activity).lastRow = row1;
                }
                else
                {
                    row2.ClcQuantity += row1.ClcQuantity * quantity;
                    row2.BarCode = barCode;
                    Settings.Sqlite.Update(row2);
                    Settings.Sqlite.Delete(row1);
                    ((Execute)Activity).lastRow = row2;
                }

                // This refreshes the list fragment, not the server round trip in Execute.Refresh.
                Refresh(false);

                for (int i = 0; i < Count; i++)
                    if (this[i].BarCode == barCode)
                    {
                        ScrollToPosition(i);
                        break;
                    }
            }
            catch (Exception exception)
            {
                Messaging.ShowError(exception);
            }
        }

        /// <summary>
        /// The server refuses a barcode that already exists, finds the article by its full name and
        /// adds the barcode as main with quantity 1. Locally, an unknown row already holding that
        /// barcode is merged into the named row.
        /// </summary>
        void AssignBarCode(string barCode, string articleName)
        {
            try
            {
                Tools.Execute(Tools.Arguments(@"
						begin try
							declare @ArticleId dtArticleId, @ArtFllName dtNotes, @BarCode dtArtBarCode

							select @ArtFllName = {0}, @BarCode = {1}

							if exists (select * from ArtBarCodes where BarCode = @BarCode)
								raiserror ('Nurodytas brūkšninis kodas jau priskirtas kitai prekei.', 16, 1)

							select @ArticleId = Id
							from Articles
							where isnull(Code + ' - ', '') + FllName = @ArtFllName

							insert into ArtBarCodes (ArticleId, BarCode, Quantity, Main)
							select @ArticleId, @BarCode, 1, 1
						end try
						begin catch
							execute spErrHandler
						end catch
					", Tools.ToSql(articleName), Tools.ToSql(barCode)), Settings.Server);

                Wrk_Tasks_CollectArticles_Articles_Row row2 = Settings.Sqlite.Table<Wrk_Tasks_CollectArticles_Articles_Row>().AsEnumerable().Where(x => x.BarCode == barCode && x.FllName == null).FirstOrDefault();
                Wrk_Tasks_CollectArticles_Articles_Row row1 = Settings.Sqlite.Table<Wrk_Tasks_CollectArticles_Articles_Row>().AsEnumerable().Where(x => x.FllName == articleName).FirstOrDefault();

                if (row2 == null)
                {
                    row1.BarCode = barCode;
                    Settings.Sqlite.Update(row1);
                    ((Execute)Activity).lastRow = row1;
                }
                else
                {
                    row1.ClcQuantity += row2.ClcQuantity;
                    row1.BarCode = barCode;
                    Settings.Sqlite.Update(row1);
                    Settings.Sqlite.Delete(row2);
                    ((Execute)Activity).lastRow = row1;
                }

                Refresh(false);

                for (int i = 0; i < Count; i++)
                    if (this[i].BarCode == barCode)
                    {
                        ScrollToPosition(i);
                        break;
                    }
            }
            catch (Exception exception)
            {
                Messaging.ShowError(exception);
            }
        }
    }

    /// <summary>
    /// A local table row. The server numbering from Refresh replaces Id, and Name is RowNo +
    /// 1000000 as text.
    /// </summary>
    public class Wrk_Tasks_CollectArticles_Articles_Row : ISqliteRow
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string BarCode { get; set; }
        public string FllName { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// DcmQuantity is the document quantity, 0 for rows that were only scanned. ClcQuantity is
        /// the signed collected quantity.
        /// </summary>
        public decimal DcmQuantity { get; set; }
        public decimal DcmPckQuantity { get; set; }
        public decimal ClcQuantity { get; set; }

        /// <summary>
        /// Returns true for every text, so text filtering never hides a row.
        /// </summary>
        public bool MatchFilter(string filterText)
        {
            return true;
        }
    }
}
