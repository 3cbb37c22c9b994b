using Android;
using Android.Widget;

namespace Optimum.Tests;

/// <summary>
/// The jobs that customer menus add: each opens from its customer's menu (DbaSettings.CustomContentKey names the
/// customer), takes scans looked up on the server, and saves through its procedures into the server's tables.
/// </summary>
public class CustomerTests : Phone
{
    /// <summary>Signs in for the customer with the rows given and opens the job from the menu's group.</summary>
    void Open(string customer, string group, string job, string rows = "")
    {
        // The customer key and the extra rows are written before SignIn and OpenFromMenu, so the
        // menu group and job the test opens are seen with them in place.
        Basics();
        // The customer value goes into the SQL text as is, and the extra rows follow after a
        // newline as further statements of the same text. An empty rows string leaves only the
        // update.
        Sql($"update DbaSettings set CustomContentKey = '{customer}'\n" + rows);
        SignIn();
        OpenFromMenu(group, job);
    }

    /// <summary>Article 1 'A1 - White paint' with bar codes 4770000000014 (one) and 4770000000021 (a pack of six), and the
    /// stores the customers' jobs look for by code: MAIN (1, the default), TRANSIT (2), GATAVA (3), BROKAS (4), ŽALIAVOS
    /// (5), GAMYBA (6) and GATAVA.S (7).</summary>
    const string Articles = @"
        insert into Measures (Id, Name) values (1, 'pcs')
        insert into Articles (Id, Code, Name, FllName, MeasureId, ArtGroupId) values (1, 'A1', 'Paint', 'White paint', 1, 1)
        insert into ArtBarCodes (BarCode, ArticleId, Quantity, Main) values ('4770000000014', 1, 1, 1), ('4770000000021', 1, 6, 0)
        insert into Stores (Id, FllCode, Name) values (1, 'MAIN', 'Main store'), (2, 'TRANSIT', 'Transit'), (3, 'GATAVA', 'Finished goods'), (4, 'BROKAS', 'Spoilage'),
            (5, 'ŽALIAVOS', 'Raws'), (6, 'GAMYBA', 'Production'), (7, 'GATAVA.S', 'Shipping')
        update TrdSettings set DflStoreId = 1
        ";

    /// <summary>The text box that follows the label on the screen on top.</summary>
    static EditText Box(string label)
    {
        // Only shown views count, so a label on a hidden page is not matched.
        var views = Host.Top.ContentView.SelfAndDescendants().Where(x => x.IsShown).ToList();
        // When no label matches, FindIndex gives -1 and Skip(-1) skips nothing, so the first shown
        // text box on the screen is returned. First throws when no text box follows at all.
        return views.Skip(views.FindIndex(x => x is TextView t && t is not EditText && t.Text == label)).OfType<EditText>().First();
    }

    /// <summary>Types into the text box that follows the label, as the user does; the next field's focus or a page turn commits it.</summary>
    static void Type(string label, string text) => Host.Run(() => { var box = Box(label); box.RequestFocus(); box.Text = text; });

    /// <summary>Turns the screen's pager to page n, as the user swipes.</summary>
    static void Page(int n) => Host.Run(() => Host.Top.ContentView.SelfAndDescendants().OfType<AndroidX.ViewPager.Widget.ViewPager>().First().CurrentItem = n);

    /// <summary>Scans the bar codes with the hardware scanner (keys, each code ended by its suffix).</summary>
    static void Scan(params string[] codes) => Host.Run(() => Host.Keys(string.Concat(codes.Select(x => x + "\t"))));

    /// <summary>
    /// Each case gives the job, its toast, the query that reads its voucher back and the expected
    /// row joined by spaces. For example, 1 1 2 7 is voucher 1, receipt type 1 (GAM), store 2
    /// (TRANSIT) and quantity 7. Spoilage uses type 2 into store 4 (BROKAS), and the transfer moves
    /// goods from TRANSIT (2) to GATAVA (3).
    /// </summary>
    [Theory]
    [InlineData("Count production", "Sandėlio pajamų orderis įrašytas sėkmingai.",
        "select T1.No, T1.StcRcpTypeId, T2.StoreId, convert(int, T2.Quantity) from StcRcpVouchers T1 join StcRcpVchArticles T2 on T2.StcRcpVoucherId = T1.Id", "1 1 2 7")]
    [InlineData("Count spoilage", "Sandėlio pajamų orderis įrašytas sėkmingai.",
        "select T1.No, T1.StcRcpTypeId, T2.StoreId, convert(int, T2.Quantity) from StcRcpVouchers T1 join StcRcpVchArticles T2 on T2.StcRcpVoucherId = T1.Id", "1 2 4 7")]
    [InlineData("Transfer production to store", "Sandėlio perkėlimo orderis įrašytas sėkmingai.",
        "select T1.No, T2.SrcStoreId, T2.DstStoreId, convert(int, T2.Quantity) from StcTrnVouchers T1 join StcTrnVchArticles T2 on T2.StcTrnVoucherId = T1.Id", "1 2 3 7")]
    public void FenvarexCountedArticlesMakeTheirVoucher(string job, string saved, string voucher, string expected)
    {
        // Both receipt types are seeded, so each case finds the one its job uses.
        Open("fenvarex", "Articles", job, Articles + "insert into StcRcpTypes (Id, FllCode, Name) values (1, 'GAM', 'Production'), (2, 'BRK', 'Spoilage')");
        // One piece plus a pack of six fold into one row under the first bar code, with quantity 1
        // + 6 = 7.
        Scan("4770000000014", "4770000000021");
        Assert.Contains("#0 4770000000014 | 7 | A1 - White paint", Host.Screen());
        Host.Input("tap Save");

        Assert.Equal(saved, Host.Toasts.Last());
        Assert.Equal(expected, string.Join(" ", Sql(voucher).Single()));
        // The scanned total is also kept in the BarCodes table under the signed-in user 'field'.
        Assert.Equal(7, Cell("select convert(int, Quantity) from BarCodes where UserId = 'field'"));
    }

    [Fact]
    public void FenvarexCountRefusesABarCodeTheServerDoesNotKnow()
    {
        // Only the GAM receipt type is seeded, which is enough for Count production.
        Open("fenvarex", "Articles", "Count production", Articles + "insert into StcRcpTypes (Id, FllCode, Name) values (1, 'GAM', 'Production')");
        // 999 is in no ArtBarCodes row, so Save is refused with a message naming it, and no
        // receipt voucher is written.
        Scan("4770000000014", "999");
        Host.Input("tap Save");

        Assert.Equal("Duomenų bazėje nėra prekės brūkšninio kodo 999.", Host.Toasts.Last());
        Assert.Equal(0, Cell("select count(*) from StcRcpVouchers"));
    }

    [Fact]
    public void DalnedexConfectioneryBoxesAddUpInTheDaysReceipt()
    {
        // PrdStcRcpTypeId points the confectionery count at the GAM receipt type.
        Open("dalnedex", "Transactions", "Count confectionery", Articles + @"
            insert into StcRcpTypes (Id, FllCode, Name) values (1, 'GAM', 'Production')
            update TrdSettings set PrdStcRcpTypeId = 1");
        Scan("4770000000014", "4770000000014");
        Host.Input("tap Save");
        // The confirmation counts boxes by scans, so two scans of the single-piece code give 2.
        Assert.StartsWith("Nuskanuotų dėžučių skaičius: 2.", ((Android.App.AlertDialog)Host.TopDialog).Message);
        Host.Input("dialog Yes");
        Assert.Equal("Stock receipt voucher saved successfully.", Host.Toasts.Last());
        // The second save, a pack of six, adds to the same day's receipt rather than making a new
        // voucher.
        Scan("4770000000021");
        Host.Input("tap Save");
        Host.Input("dialog Yes");

        // Two pieces from the first save plus six from the second give one row: voucher 1, type 1,
        // store 1 (the default MAIN) and quantity 8.
        Assert.Equal("1 1 1 8", string.Join(" ", Sql("select T1.No, T1.StcRcpTypeId, T2.StoreId, convert(int, T2.Quantity) from StcRcpVouchers T1 join StcRcpVchArticles T2 on T2.StcRcpVoucherId = T1.Id").Single()));
    }

    [Fact]
    public void DalnedexSaleConfectioneryInvoicesTheScannedBoxesToTheCustomer()
    {
        // Article 1 sells at 2.5 and article 2 at 4, both with a 0.21 VAT tariff. Article 2 has
        // its own bar code, and customer C1 is in a customer group.
        Open("dalnedex", "Transactions", "Sale confectionery", Articles + @"
            update Articles set SlsUntPrice = 2.5, VatTariff = 0.21
            insert into Articles (Id, Code, Name, FllName, MeasureId, ArtGroupId, SlsUntPrice, VatTariff) values (2, 'A2', 'Cake', 'Honey cake', 1, 1, 4, 0.21)
            insert into ArtBarCodes (BarCode, ArticleId, Quantity, Main) values ('4770000000038', 2, 1, 1)
            insert into CstGroups (Id, Name) values (1, 'Retail')
            insert into Companies (Id, Code, Name, CstGroupId) values (1, 'C1', 'Acme Ltd', 1)");
        // The customer is typed on the first page, and the turn to page 1 commits it and brings up
        // the scan list.
        Type("Customer company", "C1");
        Page(1);
        Scan("4770000000014", "4770000000038", "4770000000014");
        Host.Input("tap Save");
        // Three scans count as three boxes, even though two of them are the same article.
        Assert.StartsWith("Nuskanuotų dėžučių skaičius: 3.", ((Android.App.AlertDialog)Host.TopDialog).Message);
        Host.Input("dialog Yes");

        Assert.Equal("Invoice saved successfully.", Host.Toasts.Last());
        // Rows are ordered by article. Article 1 has two pieces: 2 × 2.5 × 1.21 = 6.05. Article 2
        // has one piece: 4 × 1.21 = 4.84. Both rows are for company 1 from store 1.
        Assert.Equal(new[] { "1 1 1 2 2.5 6.05", "1 2 1 1 4 4.84" }, Sql("select T1.CstCompanyId, T2.ArticleId, T2.StoreId, convert(int, T2.Quantity), convert(float, T2.UntPrice), convert(float, T2.ExtPrice) from Invoices T1 join InvArticles T2 on T2.InvoiceId = T1.Id order by T2.ArticleId").Select(r => string.Join(" ", r)));
    }

    [Theory]
    [InlineData("Transfer raws to production", "5 6")]
    [InlineData("Transfer raws to store", "6 5")]
    public void FenvarexRawsAreCountedInPacksAndTransferred(string job, string stores)
    {
        // PckQuantity 5 makes each scan count a whole pack of five.
        Open("fenvarex", "Articles", job, Articles + "update Articles set PckQuantity = 5");
        Scan("4770000000014");
        ZXing.Mobile.MobileBarcodeScanner.ShowToCamera(BarcodePicture("4770000000014", ZXing.BarcodeFormat.CODE_128));
        Host.Input("tap Scan with device camera");
        // Two scans make two packs, so the row shows [2] and 2 × 5 = 10 pieces.
        Assert.Contains("#0 4770000000014 | 10 | [2] | White paint", Host.Screen());
        Host.Input("tap Save");

        Assert.Equal("Sandėlio perkėlimo orderis įrašytas sėkmingai.", Host.Toasts.Last());
        // Store 5 is ŽALIAVOS and store 6 is GAMYBA, so the two cases move the 10 pieces in
        // opposite directions.
        Assert.Equal(stores + " 10", string.Join(" ", Sql("select SrcStoreId, DstStoreId, convert(int, Quantity) from StcTrnVchArticles").Single()));
    }

    [Fact]
    public void FenvarexArticleLocationGoesToTheStoreItsFirstLetterNames()
    {
        Open("fenvarex", "Articles", "Set article location", Articles);
        // Focus goes to the article box first, so the scan fills it with the article's full name.
        Host.Run(() => Box("Prekė").RequestFocus());
        Scan("4770000000014");
        Assert.Equal("White paint", Box("Prekė").Text);
        // X-01 starts with none of the letters G, Z or K that the refusal names, so nothing is
        // saved.
        Scan("X-01");
        Host.Input("tap Save");
        Assert.Equal("Vietos pirmas simbolis nėra nei \"G\", nei \"Z\", nei \"K\".", Host.Toasts.Last());

        Scan("G-01");
        Host.Input("tap Save");
        // G-01 starts with G and puts article 1 in store 3 (GATAVA). The article box is then
        // emptied for the next article.
        Assert.Equal("1 3 G-01", string.Join(" ", Sql("select ArticleId, StoreId, Location from StcLevels").Single()));
        Assert.Empty(Box("Prekė").Text);
    }

    [Fact]
    public void FenvarexInvoiceArticlesOfACustomerAreCollectedForShipping()
    {
        // Acme Ltd has an order from yesterday for three of article 1, due today, and its invoice
        // and delivery dates are set.
        Open("fenvarex", "Articles", "Collect invoice articles", Articles + @"
            insert into Companies (Id, Code, Name, Address, NxtInvDate, NxtDlvDate) values (1, 'C1', 'Acme Ltd', 'Main st. 1', getdate(), dateadd(day, 7, getdate()))
            insert into Orders (No, Date, CstCompanyId) values ('ORD-1', dateadd(day, -1, getdate()), 1)
            insert into OrdArticles (OrderId, ArticleId, Quantity, DlvDate) values (1, 1, 3, getdate())");
        Assert.Contains("#0 Acme Ltd | Main st. 1,", Host.Screen());
        Host.Input("tap Acme Ltd");
        // 0 / 3 reads as collected over ordered.
        Assert.Contains("#0 4770000000014 | 0 / 3 | A1 - White paint", Host.Screen());
        Scan("4770000000014", "4770000000014", "4770000000014");
        Host.Input("tap Save");

        Assert.Equal("Sandėlio perkėlimo orderis įrašytas sėkmingai.", Host.Toasts.Last());
        // Three pieces go from GATAVA (3) to GATAVA.S (7), and the voucher carries the customer's
        // company. The collected customer then leaves the list.
        Assert.Equal("3 7 3", string.Join(" ", Sql("select SrcStoreId, DstStoreId, convert(int, Quantity) from StcTrnVchArticles").Single()));
        Assert.Equal(1, Cell("select CompanyId from StcTrnVouchers"));
        Assert.DoesNotContain("Acme Ltd", Host.Screen());
    }

    [Fact]
    public void DalnedexVanIsLoadedByOrderUnloadedToTheCustomerAndTheRestReturned()
    {
        // Store 8 is a van held by employee 7. MAIN holds ten of article 1, and ORD-1 is dated
        // today for delivery from the van.
        Open("dalnedex", "Transactions", "Loading by orders", Articles + @"
            insert into Stores (Id, FllCode, Name, EmployeeId) values (8, 'VAN', 'Van', 7)
            insert into Companies (Id, Code, Name) values (1, 'C1', 'Acme Ltd')
            insert into Orders (No, Date, CstCompanyId, StoreId, DlvAddress) values ('ORD-1', convert(date, getdate()), 1, 8, 'Main st. 1')
            insert into OrdArticles (OrderId, ArticleId, Quantity, UntPrice, ExtPrice) values (1, 1, 3, 2.5, 7.5)
            insert into Stock (ArticleId, StoreId, Quantity) values (1, 1, 10)");
        Host.Input("tap Save");
        Host.Input("tap ORD-1");
        Assert.Contains("#0 4770000000014 | 0 / 3 | A1 - White paint", Host.Screen());
        Scan("4770000000014", "4770000000014", "4770000000014");
        // All three ordered pieces are scanned, and after the confirmation the order is marked
        // with ClcStatus 3.
        Host.Input("tap Save");
        Host.Input("dialog Yes");
        Assert.Equal("Užsakymo prekių surinkimas įvykdytas sėkmingai.", Host.Toasts.Last());
        Assert.Equal(3, Cell("select ClcStatus from Orders"));

        Host.Input("back");
        OpenFromMenu("Transactions", "Unload by order");
        Host.Input("tap ORD-1");
        // Only two of the three loaded pieces are unloaded, so the mismatch warning comes up. Yes
        // then invoices what was scanned: 2 × 2.5 = 5 from van store 8.
        Scan("4770000000014", "4770000000014");
        Host.Input("tap Save");
        Assert.StartsWith("Surinktos prekės arba jų kiekiai neatitinka dokumento.", ((Android.App.AlertDialog)Host.TopDialog).Message);
        Host.Input("dialog Yes");
        Assert.DoesNotContain("ORD-1", Host.Screen());
        Assert.Equal("C1 1 8 2 2.5 5", string.Join(" ", Sql("select T3.Code, T2.ArticleId, T2.StoreId, convert(int, T2.Quantity), convert(float, T2.UntPrice), convert(float, T2.ExtPrice) from Invoices T1 join InvArticles T2 on T2.InvoiceId = T1.Id join Companies T3 on T3.Id = T1.CstCompanyId where T2.OrderId = 1").Single()));

        OpenFromMenu("Transactions", "Return to store");
        // The one piece left in the van is what Return to store offers.
        Assert.Contains("#0 4770000000014 | 0 / 1 | A1 - White paint", Host.Screen());
        Scan("4770000000014");
        Host.Input("tap Save");
        Assert.Equal("Sandėlio perkėlimo orderis įrašytas sėkmingai.", Host.Toasts.Last());
        // The two transfers, in order, are 3 pieces from MAIN to the van and then 1 piece back.
        Assert.Equal(new[] { "1 8 3", "8 1 1" }, Sql("select SrcStoreId, DstStoreId, convert(int, Quantity) from StcTrnVchArticles order by StcTrnVoucherId").Select(r => string.Join(" ", r)));
        // Only store 1 has a Stock row, with 10 − 3 + 1 = 8.
        Assert.Equal(new[] { "1 8" }, Sql("select StoreId, convert(int, Quantity) from Stock order by StoreId").Select(r => string.Join(" ", r)));
        // The emptied van has nothing left to return.
        OpenFromMenu("Transactions", "Return to store");
        Assert.Empty(Host.Crashes);
    }

    [Theory]
    [InlineData("dorvenia")]
    [InlineData("zentevan")]
    public void TakenArticlesAreTransferredToTheUsingStore(string customer)
    {
        // The user's FilterStore option SHOP goes with the SHOP.FKT and SHOP.SND stores seeded
        // here. Employee 8 is Ann Supply.
        Open(customer, "Articles", "Take articles", Articles + @"
            insert into UsrOptions (UserId, OptionId, Value) values ('field', 'FilterStore', 'SHOP')
            insert into Stores (Id, FllCode, Name) values (8, 'SHOP.FKT', 'Shop stock'), (9, 'SHOP.SND', 'Kitchen')
            insert into Employees (Id, Code, FllName, FunctionId) values (8, 'ASP', 'Ann Supply', 1)");
        Scan("4770000000014", "4770000000021");
        Assert.Contains("#0 4770000000014 | 7 | A1 - White paint", Host.Screen());
        Host.Input("tap Save");

        Assert.Equal("Stock transfer voucher saved successfully.", Host.Toasts.Last());
        // Seven pieces (1 + 6) move from store 8 to store 9. The voucher has Kitchen in its notes,
        // ClcStatus 3 and employee 8 as responsible, and the list is empty after the save.
        Assert.Equal("8 9 7", string.Join(" ", Sql("select SrcStoreId, DstStoreId, convert(int, Quantity) from StcTrnVchArticles").Single()));
        Assert.Equal("Kitchen sunaudojimas 3 8", string.Join(" ", Sql("select Notes, ClcStatus, RspEmployeeId from StcTrnVouchers").Single()));
        Assert.DoesNotContain("#0", Host.Screen());
    }

    [Fact]
    public void ZentevanFullInventoryStartsItsProcessWithTheCountedArticles()
    {
        // The KINV procedure and its CHK task are what the saved inventory becomes as a process.
        Open("zentevan", "Articles", "Full inventory", Articles + @"
            insert into Procedures (Id, Code, Name) values (11, 'KINV', 'Full inventory')
            insert into PrcTasks (Id, Code, Name, ProcedureId) values (21, 'CHK', 'Check the counts', 11)");
        Scan("4770000000014", "4770000000021", "4770000000014");
        // 1 + 6 + 1 = 8 of article 1, all in one row.
        Assert.Contains("#0 4770000000014 | 8 | A1 - White paint", Host.Screen());
        Host.Input("tap Save");

        Assert.Equal("Fact articles list saved successfully.", Host.Toasts.Last());
        Assert.Equal("1 1 8", string.Join(" ", Sql("select T1.Id, T2.ArticleId, convert(int, T2.Quantity) from Processes T1 join FllInvArticles T2 on T2.ProcessId = T1.Id where T1.ProcedureId = 11").Single()));
        // Process 1 gets the CHK task, assigned to employee 7.
        Assert.Equal("21 7", string.Join(" ", Sql("select PrcTaskId, EmployeeId from Tasks where ProcessId = 1").Single()));
    }

    [Fact]
    public void ZentevanDocumentArticlesAreCheckedAndTheInvoiceMarkedCollected()
    {
        // Invoice 7 of Acme Ltd has two of article 1 and the notes 'Urgent'. The user may view and
        // add invoice attachments.
        Open("zentevan", "Articles", "Collect document articles", Articles + @"
            insert into Companies (Id, Code, Name) values (1, 'C1', 'Acme Ltd')
            insert into Invoices (No, Date, CstCompanyId, Notes) values ('7', getdate(), 1, 'Urgent')
            insert into InvArticles (InvoiceId, ArticleId, StoreId, Quantity, UntPrice, Discount, VatTariff, ExtPrice) values (1, 1, 1, 2, 2.5, 0, 0.21, 5)
            insert into Objects (Id, HasAttachments) values ('Invoices', 1)
            insert into UsrObjects (UserId, ObjectId, VwData, VwAttachments, InsAttachments) values ('field', 'Invoices', 1, 1, 1)");
        // Scanning INV-7 opens that invoice's collecting screen.
        Scan("INV-7");
        Assert.IsType<zentevan.Trd.Actions.CollectDocumentArticles.Execute>(Host.Top);
        Assert.Contains("#0 4770000000014 | 0 / 2 | A1 - White paint", Host.Screen());
        Page(1);
        Host.Input("tap Insert new");
        // Insert new sends a camera intent. The test writes a JPEG to the file that intent names
        // and answers Ok, as a camera app would.
        var camera = Host.Intents.Last();
        var photo = AndroidX.Core.Content.FileProvider.GetFileForUri((Android.Net.Uri)camera.Intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput));
        using (var stream = File.Create(photo.AbsolutePath))
            BarcodePicture("parcel").Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, stream);
        camera.Answer(Android.App.Result.Ok);
        Type("Name", "Parcel");
        Host.Input("tap layoutEntryDialogOkButton");
        Assert.Equal("Parcel.jpg", Cell("select Name from Attachments where ModuleId = 'Trd' and ObjectId = 'Invoices' and RecordId = '1'"));
        Assert.True(File.Exists(Path.Combine(WebHosts.FilesFolder, "ERP/Trd/Invoices/1/Parcel.jpg")));
        Assert.Contains("#0 Parcel.jpg | 1.5 (KB) |", Host.Screen());
        Page(0);
        // One of the two pieces is scanned, so Save refuses with the mismatch message.
        Scan("4770000000014");
        Host.Input("tap Save");
        Assert.Equal("Collected articles or quantity do not match document.", Host.Toasts.Last());
        Scan("4770000000014");
        Host.Input("tap Save");

        Assert.Equal("Document is marked as collected.", ((Android.App.AlertDialog)Host.TopDialog).Message);
        Assert.Equal(3, Cell("select ClcStatus from Invoices"));
        // The invoice's earlier notes are kept, followed by a CRLF and the scanner's note. The
        // invoiced quantity stays 2.
        Assert.StartsWith("Urgent\r\nSurinkta su skaneriu. ", (string)Cell("select Notes from Invoices"));
        Assert.Equal(2, Cell("select convert(int, Quantity) from InvArticles"));
    }

    [Fact]
    public void BrirorixWriteOffOrderKeepsWithinTheStoresLimitAndSplitsItsCost()
    {
        // WO is the write-off company in TrdSettings, and store 1 may write off at most 2 of
        // article 1.
        Open("brirorix", "Transactions", "Insert new order", Articles + @"
            insert into CstGroups (Id, Name) values (1, 'Internal')
            insert into Companies (Id, Code, Name, CstGroupId) values (1, 'WO', 'Write-offs', 1)
            update TrdSettings set WrtOffCompanyId = 1
            insert into StrExpArticles (StoreId, ArticleId, Quantity, Expires) values (1, 1, 2, 1)
            update Articles set SlsUntPrice = 2.5");
        Type("Customer", "WO");
        Type("Active", "Yes");
        Page(1);
        Scan("4770000000014", "4770000000014", "4770000000014");
        Assert.Contains("#0 A1 | 3 | White paint", Host.Screen());
        // Three scanned against a limit of 2, so Save is refused and names the article.
        Host.Input("tap Save");
        Assert.Equal("Prekės A1 - White paint viršytas galimas nurašymo kiekis.", Host.Toasts.Last());

        // An expense voucher from before the limit's window takes nothing from it, nor does an order invoiced in two parts.
        Sql(@"update StrExpArticles set Quantity = 5
            insert into StcExpVouchers (No, Date) values ('SEV-1', dateadd(year, -1, getdate()))
            insert into StcExpVchArticles (StcExpVoucherId, ArticleId, StoreId, Quantity) values (1, 1, 1, 4)
            insert into Orders (No, Date, CstCompanyId, StoreId) values ('OLD-1', getdate(), 1, 1)
            insert into OrdArticles (OrderId, ArticleId, Quantity) values (1, 1, 3)
            insert into InvArticles (InvoiceId, ArticleId, OrderId, Quantity) values (1, 1, 1, 1), (2, 1, 1, 2)");
        // The limit is now 5, and neither the year-old voucher of 4 nor the order invoiced 1 + 2
        // counts against it, so 3 fits.
        Host.Input("tap Save");
        Assert.Equal("Order saved successfully.", Host.Toasts.Last());
        // The order screen stays open after saving.
        Assert.IsType<brirorix.Trd.Actions.InsertNewOrder.Execute>(Host.Top);
        Assert.Equal("1 1 3", string.Join(" ", Sql("select T1.CstCompanyId, T1.StoreId, convert(int, T2.Quantity) from Orders T1 join OrdArticles T2 on T2.OrderId = T1.Id where T1.No <> 'OLD-1'").Single()));
        // The order's interest row has employee 7, department 1 and amount 3 × 2.5 = 7.5.
        Assert.Equal("7 1 7.5", string.Join(" ", Sql("select T1.EmployeeId, T1.DepartmentId, convert(float, T1.Amount) from OrdInterests T1").Single()));
    }

    [Fact]
    public void ZenraniaOrderIsWrittenWithItsScannedLines()
    {
        Open("zenrania", "Transactions", "Insert new order", Articles + @"
            insert into CstGroups (Id, Name) values (1, 'Retail')
            insert into Companies (Id, Code, Name, CstGroupId) values (1, 'C1', 'Acme Ltd', 1)
            update Articles set SlsUntPrice = 2.5, VatTariff = 0.21");
        // Customer and Active are typed on the first page, and the page turn commits the last of
        // them.
        Type("Customer", "C1");
        Type("Active", "Yes");
        Page(1);
        Scan("4770000000014", "4770000000021");
        Assert.Contains("#0 A1 | 7 | White paint", Host.Screen());
        Host.Input("tap Save");

        Assert.Equal("Order saved successfully.", Host.Toasts.Last());
        // The new order is No 1 for company 1, with employee 7 responsible, department 1 and
        // Active set.
        Assert.Equal("1 1 7 1 True", string.Join(" ", Sql("select No, CstCompanyId, RspEmployeeId, DepartmentId, Active from Orders").Single()));
        // 7 pieces at 2.5 with a 0.21 tariff give 7 × 2.5 × 1.21 = 21.175, read back as 21.18.
        Assert.Equal("1 7 2.5 21.18", string.Join(" ", Sql("select ArticleId, convert(int, Quantity), convert(float, UntPrice), convert(float, ExtPrice) from OrdArticles").Single()));
        // The customer box is cleared after the save, ready for the next order.
        Assert.Equal("", Box("Customer").Text);
    }
}
