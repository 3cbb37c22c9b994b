#if false // Moves from the laid-out cache to a sync from the stand-in SQL Server; not built until it does.
using Android;

namespace Optimum.Tests;

/// <summary>
/// The sales order and stock voucher screens: a header page, an articles page whose rows live in the
/// local cache and are filled from scanned bar codes looked up on the server, and an article editor.
/// </summary>
public class VoucherTests : ArticlePhone
{
    /// <summary>Opens the transaction from the menu, scans a bar code (keys or camera) on its articles page and opens its article editor.</summary>
    static void ScanAndInsertArticle(string title, bool camera = false)
    {
        OpenFromMenu("Transactions", title);
        Assert.Contains(Host.Toasts, t => t.Contains(NoServer));
        Assert.Contains("[GENERAL] | ARTICLES", Host.Screen());
        Assert.DoesNotContain("Scan with device camera", Host.Screen());

        SelectTab(1);
        Assert.Contains("Scan with device camera", Host.Screen());
        Host.Toasts.Clear();
        // The camera's answer is looked up on a background thread.
        if (camera) CameraScan("4770000000014", 15000);
        else Scan("4770000000014");
        Assert.Contains(Host.Toasts, t => t.Contains(NoServer));

        Host.Input("tap Insert article");
        Assert.Equal("ArticlesEdit", Host.Top.GetType().Name);
    }

    [Fact]
    public void SalesOrderLooksUpScannedArticlesAndOpensTheArticleEditor()
    {
        ScanAndInsertArticle("Insert new order", camera: true);

        Assert.Empty(Settings.Sqlite.Table<Trd.Actions.InsertNewOrder.Execute.Trd_Actions_InsertNewOrder_Execute_Articles_Row>());
        var screen = Host.Screen();
        Assert.Contains("\"Insert new order article.\"", screen);
        Assert.Contains("TextView: Unit price", screen);
        Host.Input("back");
        Host.Input("tap Save");
        Assert.Equal("Field Customer has no value.", Host.Toasts.Last());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void StockReceiptVoucherLooksUpScannedArticlesAndOpensTheArticleEditor()
    {
        ScanAndInsertArticle("Insert new stock receipt voucher");

        Assert.Empty(Settings.Sqlite.Table<Trd.Actions.InsertNewStockReceiptVoucher.Execute.Trd_Actions_InsertNewStockReceiptVoucher_Execute_Articles_Row>());
        // The editor asks the server for the national currency before it shows its fields.
        Assert.Contains("\"Insert stock receipt voucher article.\"", Host.Screen());
        Assert.Contains(NoServer, Host.Toasts.Last());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void StockExpenditureVoucherLooksUpScannedArticlesAndOpensTheArticleEditor()
    {
        ScanAndInsertArticle("Insert new stock expenditure voucher");

        Assert.Empty(Settings.Sqlite.Table<Trd.Actions.InsertNewStockExpenditureVoucher.Execute.Trd_Actions_InsertNewStockExpenditureVoucher_Execute_Articles_Row>());
        Assert.Contains("TextView: Quantity", Host.Screen());
        Host.Input("back");
        Host.Input("tap Save");
        Assert.Equal("Field Stock expenditure type has no value.", Host.Toasts.Last());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void StockTransferVoucherLooksUpScannedArticlesAndOpensTheArticleEditor()
    {
        ScanAndInsertArticle("Insert new stock transfer voucher");

        Assert.Empty(Settings.Sqlite.Table<Trd.Actions.InsertNewStockTransferVoucher.Execute.Trd_Actions_InsertNewStockTransferVoucher_Execute_Articles_Row>());
        Assert.Contains("TextView: Quantity", Host.Screen());
        Host.Input("back");
        Host.Input("tap Save");
        Assert.Equal("Field Source store has no value.", Host.Toasts.Last());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void OrderTotalsAddUpTheCachedLines()
    {
        StartOn<Trd.Actions.InsertNewOrder.Execute>();
        // Two lines as resolved scans leave them in the cache.
        Settings.Sqlite.InsertAll(new[]
        {
            new Trd.Actions.InsertNewOrder.Execute.Trd_Actions_InsertNewOrder_Execute_Articles_Row { Id = 101, Code = "A100 - Mineral water 0.5 l", Name = "A100", Quantity = 3, PckQuantity = 12, UntPrice = 10, Discount = 0.1m, Price = 27, VatTariff = 0.21m, ExtPrice = 32.67m, DlvDate = DateTime.Today },
            new Trd.Actions.InsertNewOrder.Execute.Trd_Actions_InsertNewOrder_Execute_Articles_Row { Id = 102, Code = "A200 - Apple juice 1 l", Name = "A200", Quantity = 2, PckQuantity = 6, UntPrice = 5, Discount = 0, Price = 10, VatTariff = 0.21m, ExtPrice = 12.10m, DlvDate = DateTime.Today },
        });

        SelectTab(2);
        var screen = Host.Screen();
        Assert.Contains("GENERAL | ARTICLES | [TOTALS]", screen);
        Assert.Equal(new[] { "2", "5.00", "37.00", "7.77", "44.77" },
            new[] { "Position count", "Quantity", "Price", "VAT", "Extended price" }.Select(l => Field(l).Text.Split(' ')[0]));
    }
}
#endif
