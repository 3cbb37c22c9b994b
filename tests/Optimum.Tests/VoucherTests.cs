/*
 * Exercises the sales order and stock voucher screens through ArticlePhone's helpers.
 * SignInWithArticles seeds extra SQL and signs in, and OpenFromMenu opens a new document. Enter,
 * Scan, CameraScan, SelectTab, Field and Items fill and read its pages. Each test saves the
 * document and reads the server rows back with Rows, whose columns come joined by '|'.
 */
using Android;

namespace Optimum.Tests;

/// <summary>
/// The sales order and stock voucher screens: a header page, an articles page filled from scanned bar codes looked up on
/// the server (or from the article editor), and Save, which numbers the document and writes it with its lines.
/// </summary>
public class VoucherTests : ArticlePhone
{
    /// <summary>
    /// A T-SQL expression for today's date without its time, compared with the Date column so that
    /// each saved document must carry today's date.
    /// </summary>
    const string Today = "convert(date, getdate())";

    [Fact]
    public void SalesOrderPricesScannedArticlesForTheCustomerAndIsSavedWithItsLines()
    {
        // The customer owes 605 on invoice 9 less the 500 paid, which is 105 against a limit of
        // 100, so picking the customer warns. The seeded order 41 makes the new number 42, and
        // group DRK gets a 10% discount.
        SignInWithArticles(@"
            insert into CmpSlsArtGroups (CompanyId, ArtGroupId, Discount) values (1, 'DRK', 0.1)
            insert into Orders (No, Date, CstCompanyId) values ('41', getdate(), 1)
            update Companies set DbtLimit = 100 where Id = 1
            insert into Invoices (No, Date, CstCompanyId) values ('9', getdate(), 1)
            insert into InvArticles (InvoiceId, ArticleId, Quantity, ExtPrice) values (1, 101, 1000, 605)
            insert into InvPayments (InvoiceId, Date, Amount) values (1, getdate(), 500)");
        OpenFromMenu("Transactions", "Insert new order");
        Assert.Equal("MAIN", Field("Store").Text);
        SelectTab(1);
        // A scan made before a customer is chosen is refused without adding a line.
        Scan("4770000000021");
        Assert.Equal("Customer is not specified.", Host.Toasts.Last());

        SelectTab(0);
        Enter("Customer", "C1");
        Assert.Equal("The customer's debt 105.00 exceeds its debt limit 100.00.", ((Android.App.AlertDialog)Host.TopDialog).Message);
        Host.Input("dialog OK");
        ListRows.Enter("Active", "Yes");
        SelectTab(1);
        CameraScan("14770000000011");
        // Two scans of the same bar code add up on one line, giving quantity 2 for A200.
        Scan("4770000000021");
        Scan("4770000000021");
        Assert.Equal(new[] { "A100 | 12 | [1] | Mineral water 0.5 l", "A200 | 2 | Apple juice 1 l" }, Items());
        SelectTab(2);
        // The totals follow from the lines: 12 × 0.5 = 6.00 and 2 × 2 = 4.00. Less 10%, that gives
        // 5.40 + 3.60 = 9.00; VAT at 21% is 1.89, and the extended price is 10.89.
        Assert.Equal(new[] { "2", "14.00", "9.00 (EUR)", "1.89 (EUR)", "10.89 (EUR)" }, new[] { "Position count", "Quantity", "Price", "VAT", "Extended price" }.Select(l => Field(l).Text));
        Host.Input("tap Save");

        Assert.Equal("Order saved successfully.", Host.Toasts.Last());
        // A successful save clears the form for the next order.
        Assert.Equal("", Field("Customer").Text);
        // The seeded order 41 is Id 1, so the new order is Id 2, numbered 42, for employee 7 and
        // store 1.
        Assert.Equal(new[] { "42|1|7|1|True" }, Rows($"select No, CstCompanyId, RspEmployeeId, StoreId, Active from Orders where Id = 2 and Date = {Today}"));
        // Each ExtPrice is quantity × unit price less discount plus VAT: 12 × 0.5 × 0.9 × 1.21 =
        // 6.534, stored as 6.53.
        Assert.Equal(new[] { "101|12|0.5|0.1|0.21|6.53", "102|2|2|0.1|0.21|4.36" },
            Rows("select ArticleId, Quantity, UntPrice, Discount, VatTariff, ExtPrice from OrdArticles where OrderId = 2 order by ArticleId"));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void OrderForTheCallersCompanyTakesItsPriceAndTheDeliveryDateFromStockInTheArticleEditor()
    {
        // The call logged for user 'field' names a contact person of company 1, which fills the
        // customer and contact on a new order. Company 1 has its own price of 1.8 for article 102,
        // which has 2 in stock and a delivery time of 7 days.
        SignInWithArticles(@"
            insert into CntPersons (FrsName, LstName, CompanyId) values ('Ona', 'Buyer', 1)
            insert into CallInfo (DtTime, UserId, Phone, CntPersonId) values (getdate(), 'field', '+37060000001', 1)
            insert into CmpSlsArticles (CompanyId, ArticleId, UntPrice, Discount) values (1, 102, 1.8, 0)
            update Articles set DlvTime = 7 where Id = 102
            insert into Stock (ArticleId, StoreId, Quantity) values (102, 1, 2)");
        OpenFromMenu("Transactions", "Insert new order");
        Assert.Equal(new[] { "Example Ltd", "Ona Buyer" }, new[] { "Customer", "Contact person" }.Select(l => Field(l).Text));
        SelectTab(1);
        Host.Input("tap Insert article");
        Assert.Equal("Insert new order article.", Title());

        Enter("Article", "A200");
        Assert.Equal(new[] { "1.80 (EUR)", "0.00%", "21.00%", "2.18 (EUR)", DateTime.Today.ToString("d") },
            new[] { "Unit price", "Discount", "VAT tariff", "Extended price", "Delivery date" }.Select(l => Field(l).Text));
        Enter("Quantity", "3");
        // Quantity 3 gives 5.40 × 1.21 = 6.534, shown as 6.53. It also exceeds the stock of 2, so
        // the delivery date moves by the article's 7 days.
        Assert.Equal(new[] { "6.53 (EUR)", DateTime.Today.AddDays(7).ToString("d") }, new[] { "Extended price", "Delivery date" }.Select(l => Field(l).Text));
        Host.Input("tap Save");

        Assert.Equal(new[] { "A200 | 3 | Apple juice 1 l" }, Items());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void StockReceiptVoucherIsSavedWithTheScannedAndTheEditedArticlesInItsStore()
    {
        SignInWithArticles("insert into StcRcpTypes (Id, FllCode, Name) values (1, 'PUR', 'Purchase'), (2, 'RTR', 'Return') update TrdSettings set RtrStcRcpTypeId = 2");
        OpenFromMenu("Transactions", "Insert new stock receipt voucher");
        Enter("Stock receipt type", "RTR");
        // Looking up RTR, the type set as the return type in TrdSettings, finds no record; after
        // back only PUR is listed.
        Assert.IsType<Trd.StcRcpTypes.Browse>(Host.Top);
        Assert.Empty(Items());
        Host.Input("back");
        Assert.Equal(new[] { "PUR | Purchase" }, Items());
        Host.Input("tap PUR");
        Assert.Equal("Purchase", Field("Stock receipt type").Text);
        ListRows.Enter("Store", "VAN");
        SelectTab(1);
        CameraScan("14770000000011");
        // The camera scan and the hand scan both add to article 101, which ends with quantity 13.
        Scan("4770000000014");
        Host.Input("tap Insert article");
        CameraScan("4770000000021");
        Assert.Equal("Apple juice 1 l", Field("Article").Text);
        Enter("Quantity", "4");
        Enter("Articles unit cost", "1.5");
        Assert.StartsWith("6.00", Field("Articles cost").Text);
        // The first Save closes the article editor, and the second saves the voucher.
        Host.Input("tap Save");
        Host.Input("tap Save");

        Assert.Equal("Stock receipt voucher saved successfully.", Host.Toasts.Last());
        Assert.Equal(new[] { "1|1|7" }, Rows($"select No, StcRcpTypeId, RspEmployeeId from StcRcpVouchers where Date = {Today}"));
        // Scanned lines carry unit cost 0 while the edited line keeps 1.5; both go to the store
        // picked in the header.
        Assert.Equal(new[] { "101|2|13|0", "102|2|4|1.5" }, Rows("select ArticleId, StoreId, Quantity, UntCost from StcRcpVchArticles order by ArticleId"));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void StockExpenditureVoucherNeedsItsTypeArticlesAndKnownBarCodesAndIsSaved()
    {
        SignInWithArticles("insert into StcExpTypes (Id, FllCode, Name) values (1, 'SCR', 'Scrap')");
        OpenFromMenu("Transactions", "Insert new stock expenditure voucher");
        // Save checks the type first and the articles after it.
        Host.Input("tap Save");
        Assert.Equal("Field Stock expenditure type has no value.", Host.Toasts.Last());
        Enter("Stock expenditure type", "Scrap");
        Host.Input("tap Save");
        Assert.Equal("No articles.", Host.Toasts.Last());
        SelectTab(1);
        Scan("4770999");
        // An unknown bar code is refused without adding a line.
        Assert.Equal("Specified article bar code does not exist.", Host.Toasts.Last());
        Scan("4770000000021");
        Host.Input("tap Save");

        Assert.Equal("Stock expenditure voucher saved successfully.", Host.Toasts.Last());
        Assert.Equal(new[] { "1|1" }, Rows($"select No, StcExpTypeId from StcExpVouchers where Date = {Today}"));
        Assert.Equal(new[] { "102|1|1" }, Rows("select ArticleId, StoreId, Quantity from StcExpVchArticles"));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void StockTransferVoucherMovesTheScannedArticlesBetweenItsStores()
    {
        // The seeded voucher 7 is Id 1, so the new voucher is Id 2, numbered 8.
        SignInWithArticles("insert into StcTrnVouchers (No, Date) values ('7', getdate())");
        OpenFromMenu("Transactions", "Insert new stock transfer voucher");
        Assert.Equal(new[] { "MAIN", "MAIN" }, new[] { "Source store", "Destination store" }.Select(l => Field(l).Text));
        Enter("Destination store", "Van");
        ListRows.Enter("Notes", "To the van");
        SelectTab(1);
        Scan("4770000000014");
        Scan("4770000000014");
        Host.Input("tap Actions");
        // Changing the scanning sign makes the next scan subtract, so 1 + 1 - 1 leaves quantity 1.
        Host.Input("tap Change scanning sign");
        Scan("4770000000014");
        Host.Input("tap Save");

        Assert.Equal("Stock transfer voucher saved successfully.", Host.Toasts.Last());
        Assert.Equal(new[] { "8|To the van" }, Rows($"select No, Notes from StcTrnVouchers where Id = 2 and Date = {Today}"));
        // The single line moves article 101 from store 1 to store 2, the store chosen as
        // destination.
        Assert.Equal(new[] { "101|1|2|1" }, Rows("select ArticleId, SrcStoreId, DstStoreId, Quantity from StcTrnVchArticles"));
        Assert.Empty(Host.Crashes);
    }
}
