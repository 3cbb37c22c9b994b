/*
 * Drives the phone app's article and transaction screens end to end. Each test seeds the server
 * database and signs in through SignInWithArticles, then opens a screen with OpenFromMenu. It
 * feeds that screen scanner key presses or camera pictures, then checks the listed items, toasts
 * and titles and the rows left on the server. The shared helpers in ArticlePhone read the screen
 * as text through Host and the server through Sql, so the assertions compare plain strings.
 * Seeding must come before SignIn, and a screen is opened only after signing in.
 */
using Android;
using Android.Widget;

namespace Optimum.Tests;

/// <summary>A signed-in phone's article and transaction screens, opened from the main menu and fed by the scanners.</summary>
public abstract class ArticlePhone : Phone
{
    /// <summary>
    /// Signs in with two articles on the server (water A100 with its main code and a code for a pack of 12, juice A200),
    /// a customer C1, the stores MAIN (the default) and VAN, and the rows of more.
    /// </summary>
    protected void SignInWithArticles(string more = "")
    {
        // The seed is one SQL batch with more appended at its end, so a test's extra rows can use
        // the ids fixed here. Article 101 is water and 102 is juice. Bar code 14770000000011
        // counts 12 of article 101, and the main codes 4770000000014 and 4770000000021 count one
        // each.
        Basics();
        Sql(@"
            insert into Measures (Id, Name) values ('pcs', 'pcs')
            insert into ArtGroups (Id, FllCode, Name) values ('DRK', 'DRK', 'Drinks')
            insert into Articles (Id, Code, Name, FllName, MeasureId, ArtGroupId, PckQuantity, SlsUntPrice, VatTariff)
                values (101, 'A100', 'Water', 'Mineral water 0.5 l', 'pcs', 'DRK', 12, 0.5, 0.21), (102, 'A200', 'Juice', 'Apple juice 1 l', 'pcs', 'DRK', 6, 2, 0.21)
            insert into ArtBarCodes (BarCode, ArticleId, Quantity, Main) values ('4770000000014', 101, 1, 1), ('14770000000011', 101, 12, 0), ('4770000000021', 102, 1, 1)
            insert into Companies (Id, Code, Name, CstGroupId, CurrencyId) values (1, 'C1', 'Example Ltd', 1, 'EUR')
            insert into Stores (Id, FllCode, Name) values (1, 'MAIN', 'Main store'), (2, 'VAN', 'Van store')
            update TrdSettings set DflStoreId = 1
            " + more);
        // Seeding comes first, so every row is on the server before the phone signs in.
        SignIn();
    }

    /// <summary>Opens the screen from the main menu, with no toast of the screens before it left.</summary>
    protected static new void OpenFromMenu(string group, string title)
    {
        // Clearing afterwards makes Host.Toasts.Last() in a test refer only to toasts raised on
        // this screen or later.
        Phone.OpenFromMenu(group, title);
        Host.Toasts.Clear();
    }

    /// <summary>Key presses of the hardware scanner: the code, then the scan suffix (a tab unless set).</summary>
    protected static void Scan(string code, string suffix = "\t") => Host.Run(() => Host.Keys(code + suffix));

    /// <summary>
    /// A scan with the phone's camera: the code's picture is shown to the camera and the screen's camera action tapped.
    /// Several screens look the code up on a background thread, so the user waits a second for the answer.
    /// </summary>
    protected static void CameraScan(string code)
    {
        // The picture has to be in front of the camera before the tap below starts the camera
        // scan.
        ZXing.Mobile.MobileBarcodeScanner.ShowToCamera(BarcodePicture(code, ZXing.BarcodeFormat.CODE_128));
        Host.Run(() => Host.Tap("Scan with device camera"), 1000);
    }

    /// <summary>The text box of the editor labelled label, in the open dialog or on the screen.</summary>
    protected static EditText Field(string label) =>
        new[] { Host.TopDialog?.ContentView, Host.Top.ContentView }.Where(v => v != null)
            .Select(v => v.SelfAndDescendants().SkipWhile(x => (x as TextView)?.Text != label).OfType<EditText>().FirstOrDefault()).First(e => e != null);

    /// <summary>Types into the editor labelled label and leaves it, as the user moving on to the next field.</summary>
    protected static void Enter(string label, string text) =>
        Host.Run(() => { var box = Field(label); box.RequestFocus(); box.Text = text; box.ClearFocus(); });

    protected static void SelectTab(int position) =>
        Host.Run(() => Host.Top.FindViewById<AndroidX.ViewPager.Widget.PagerTabStrip>(Resource.Id.tabIndicator).SelectTab(position));

    /// <summary>The rows a query gives on the server, each as its values joined by '|'.</summary>
    protected List<string> Rows(string query) => Sql(query).Select(r => string.Join("|", r.Select(v => v is decimal d ? d.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) : v?.ToString()))).ToList();

    /// <summary>The title the screen's action bar shows.</summary>
    protected static string Title() => Host.Screen().Split('\n')[0].Split('"')[1];

    /// <summary>The list items shown on the screen.</summary>
    protected static List<string> Items() => Host.Screen().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith('#')).Select(l => l[(l.IndexOf(' ') + 1)..]).ToList();
}

public class ArticleTests : ArticlePhone
{
    const string Water = "A100 - Mineral water 0.5 l", Juice = "A200 - Apple juice 1 l";

    [Fact]
    public void CollectArticlesCountsScansOnTheirArticlesMainCodesAndSavesThemToTheServer()
    {
        SignInWithArticles();
        OpenFromMenu("Articles", "Collect articles");

        CameraScan("14770000000011");
        Scan("4770000000014");
        Scan("4770001");

        // The camera scan of the 12-pack code is merged with the main-code scan onto
        // 4770000000014, giving 12 + 1 = 13. The unknown 4770001 stays on its own row with 1.
        Assert.Equal(new[] { $"4770000000014 | 13 | [1]+1 | {Water}", "4770001 | 1 | Article does not exist." }, Items());
        Host.Input("tap Save");
        Assert.Equal("Bar codes were saved to server successfully.", Host.Toasts.Last());
        Assert.Equal(new[] { "4770000000014|13", "4770001|1" }, Rows("select BarCode, Quantity from BarCodes where UserId = 'field' order by BarCode"));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void PullingTheCollectedListKeepsTheScansMergedOnMainCodesWithTheirLocations()
    {
        SignInWithArticles("insert into StcLevels (ArticleId, StoreId, Location) values (101, 1, 'R01')");
        OpenFromMenu("Articles", "Collect articles");
        Scan("14770000000011");
        Scan("4770000000014");

        Host.Input("pull");
        // After the pull the merged row also shows R01, the StcLevels location of article 101 in
        // store 1, the default store MAIN.
        Assert.Equal(new[] { $"4770000000014 | R01 | 13 | [1]+1 | {Water}" }, Items());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void TheLastScanStaysEditableOnItsOwnRowAfterThePullRenumbersTheList()
    {
        SignInWithArticles();
        OpenFromMenu("Articles", "Collect articles");
        Scan("4770000000021");
        Scan("4770000000014");
        Host.Input("pull");

        // The last scan, water, is shown first after the pull, so position 0 is long-clicked. Its
        // quantity 5 replaces the 1 it was counted with.
        Host.Run(() => Host.Top.ContentView.SelfAndDescendants().OfType<AdapterView>().First().PerformItemLongClick(0));
        Host.Input("tap Edit last quantity");
        Enter("Quantity", "5");
        Host.Input("tap Save");

        Assert.Equal(new[] { $"4770000000014 | 5 | {Water}", $"4770000000021 | 1 | {Juice}" }, Items());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void UnknownBarCodeIsAssignedToTheChosenArticleOnTheServerAndCountedUnderItsMainCode()
    {
        SignInWithArticles("insert into UsrObjects (UserId, ObjectId, VwData) values ('field', 'Mbl.AssignBarCode', 1)");
        OpenFromMenu("Articles", "Collect articles");
        Scan("4770000000021");
        Scan("4779999");
        Scan("4779999");

        // Position 1 is the row of the twice-scanned unknown 4779999. Assigning it to A200 with 6
        // per scan adds 2 × 6 = 12 to the single juice scan, giving 13. The server gets a non-main
        // ArtBarCodes row with quantity 6.
        Host.Run(() => Host.Top.ContentView.SelfAndDescendants().OfType<AdapterView>().First().PerformItemLongClick(1));
        Host.Input("tap Assign bar code");
        Enter("Article", "A200");
        Enter("Kiekis", "6");
        Host.Input("tap Save");

        Assert.Equal(new[] { $"4770000000021 | 13 | [2]+1 | {Juice}" }, Items());
        Assert.Equal(new[] { "4779999|102|6|False" }, Rows("select BarCode, ArticleId, Quantity, Main from ArtBarCodes where ArticleId = 102 and BarCode <> '4770000000021'"));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void QuantityBarCodesTheScanSuffixAndTheScanningSignSetTheCountedAmount()
    {
        SignInWithArticles();
        OpenFromMenu("Other", "Settings");
        // The pattern is 2 fixed characters, 14 'b' and 3 'q', 19 in all. The 19-character scan
        // below therefore reads as bar code 14770000000011 with quantity 002, and 2 × 12 = 24.
        Host.Input("type qntBarCodes 29bbbbbbbbbbbbbbqqq");
        Host.Input("type scanSuffix #");
        Host.Input("tap Save");
        OpenFromMenu("Articles", "Collect articles");

        Scan("2914770000000011002", "#");
        Assert.Equal($"4770000000014 | 24 | [2] | {Water}", Assert.Single(Items()));
        // At 4 characters the code is shorter than the 19-character pattern, so it is refused with
        // a toast.
        Scan("2977", "#");
        Assert.Equal("Quantity bar code length is not sufficient to decode bar code and quantity.", Host.Toasts.Last());
        Host.Input("tap Actions");
        Host.Input("tap Change scanning sign");
        // After the sign is changed, a main-code scan takes one away, so 24 − 1 = 23.
        Scan("4770000000014", "#");
        Assert.Equal($"4770000000014 | 23 | [1]+11 | {Water}", Assert.Single(Items()));
        Assert.Empty(Host.Crashes);
    }

    /// <summary>
    /// Orders 1001 and 1002 are dated today and 1003 three days back, all for C1 in store 1. Order
    /// 1001 asks for 24 water and 2 juice. Juice has location R01 in store 1.
    /// </summary>
    const string Orders = @"
        insert into Orders (No, Date, CstCompanyId, StoreId) values ('1001', convert(date, getdate()), 1, 1), ('1002', convert(date, getdate()), 1, 1),
            ('1003', dateadd(day, -3, convert(date, getdate())), 1, 1)
        insert into OrdArticles (OrderId, ArticleId, Quantity) values (1, 101, 24), (1, 102, 2), (2, 102, 1), (3, 102, 1)
        insert into StcLevels (ArticleId, StoreId, Location) values (102, 1, 'R01')";

    [Fact]
    public void ScannedOrderOpensWithItsLinesAndIsSavedAsMissedWhenTheCountDiffersOrLeftUncollected()
    {
        SignInWithArticles(Orders);
        OpenFromMenu("Articles", "Collect document articles");

        Scan("ORD-1001");
        Assert.Equal("Order 1001", Title());
        Assert.Equal(new[] { $"4770000000021 | R01 | 0 / 2 | {Juice}", $"4770000000014 | 0 / 24 | [2] | {Water}" }, Items());
        // ClcStatus is 1 while the order is open. Leaving and answering Yes sets it back to 0.
        Assert.Equal(1, Cell("select ClcStatus from Orders where No = '1001'"));
        Host.Input("back");
        Host.Input("dialog Yes");
        Assert.Equal(0, Cell("select ClcStatus from Orders where No = '1001'"));

        Scan("ORD-1001");
        CameraScan("14770000000011");
        Scan("4770000000021");
        Scan("4770000000021");
        // Two juice scans meet the 2 asked for, so that line leaves the list, and only water at 12
        // of 24 remains. Saving therefore asks a question first and leaves ClcStatus 2.
        Assert.Equal(new[] { $"4770000000014 | 12 / 24 | [2] | {Water}" }, Items());
        Host.Input("tap Save");
        Host.Input("dialog Yes");

        Assert.Equal("Bar codes were saved to server successfully.", Host.Toasts.Last());
        Assert.IsType<Trd.Actions.CollectDocumentArticles.Parameters>(Host.Top);
        Assert.Equal(2, Cell("select ClcStatus from Orders where No = '1001'"));
        Assert.Equal(new[] { "4770000000014|12", "4770000000021|2" }, Rows("select BarCode, Quantity from BarCodes order by BarCode"));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void DocumentListShowsTheFilteredDocumentsAndCollectsTheCheckedOneAsCollected()
    {
        // Order 1002 has ClcStatus 3 and 1003 is three days old, and neither is listed. 1004 has
        // no store and still is, with 5 juice as its only line.
        SignInWithArticles(Orders + " update Orders set ClcStatus = 3 where No = '1002' insert into Orders (No, Date, CstCompanyId) values ('1004', convert(date, getdate()), 1) insert into OrdArticles values (4, 102, 5, null, null, null, null, null, null)");
        OpenFromMenu("Articles", "Collect document articles");
        Enter("Document type", "Order");
        Host.Input("tap Save");

        Assert.Equal("Orders", Title());
        var today = DateTime.Today.ToString("d");
        Assert.Equal(new[] { $"[ ]  | {today} | 1001 | Example Ltd", $"[ ]  | {today} | 1004 | Example Ltd" }, Items());
        Host.Input("tap Save");
        Assert.Equal("No selected documents.", Host.Toasts.Last());
        Host.Input("tap checkBox#0");
        Host.Input("tap checkBox#1");
        Host.Input("tap Save");
        // Both documents' articles, with no single document named in the title.
        Assert.IsType<Trd.Actions.CollectDocumentArticles.Execute>(Host.Top);
        Assert.Equal(2, Items().Count);
        Host.Input("back");
        Host.Input("dialog Yes");
        Host.Input("tap Save");
        Host.Input("tap checkBox#0");
        Host.Input("tap Save");

        Assert.Equal("Order 1001", Title());
        // Two 12-pack scans give 24 water and two juice scans give 2, matching order 1001 exactly.
        // Save then asks nothing and leaves ClcStatus 3.
        for (int i = 0; i < 2; i++) CameraScan("14770000000011");
        Scan("4770000000021");
        Scan("4770000000021");
        Host.Input("tap Save");
        Assert.Equal(3, Cell("select ClcStatus from Orders where No = '1001'"));
        Assert.IsType<Trd.Actions.CollectDocumentArticles.Parameters>(Host.Top);
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void ScannedDocumentNeedsAKnownPrefixAndNumberAndTheListMatchingDocuments()
    {
        SignInWithArticles(Orders);
        OpenFromMenu("Articles", "Collect document articles");

        // The prefix XYZ is not a document type. ORD is accepted, but order 99 does not exist.
        CameraScan("XYZ-5");
        Assert.Equal("Bar code document type is not specified.", Host.Toasts.Last());
        Scan("ORD-99");
        Assert.Equal("Scanned document does not exist.", Host.Toasts.Last());
        Enter("Document type", "Invoice");
        Host.Input("tap Save");
        Assert.Equal("Documents matching specified filters do not exist.", Host.Toasts.Last());
        Assert.IsType<Trd.Actions.CollectDocumentArticles.Parameters>(Host.Top);
    }

    const string Job = @"
        insert into Procedures (Id, Code, Name) values (11, 'RPR', 'Repair')
        insert into Processes (Id, ProcedureId, Description, Status) values (501, 11, 'Repair of ABC123', 0), (502, 11, 'Repair of XYZ789', 3)
        insert into Works (No, ProcessId, CstCompanyId, RegistrationNo) values ('3101', 501, 1, 'ABC123'), ('3102', 502, 1, 'XYZ789')";

    [Fact]
    public void NewArticlesAreTransferredToTheScannedGarageJobAfterTheQuestionOnArticlesItHas()
    {
        // WorkId 1 already holds one water, so saving asks before adding to it. The 12 scanned
        // then give 1 + 12 = 13, and juice gets its single scan.
        SignInWithArticles(Job + " insert into WrkArticles (WorkId, ArticleId, Quantity) values (1, 101, 1)");
        OpenFromMenu("Articles", "Transfer new articles to work");

        Scan("WRK-3101");
        Assert.Equal("Transfer work new articles", Title());
        CameraScan("14770000000011");
        Scan("4770000000021");
        Host.Input("tap Save");
        Assert.Equal($"Article {Water} already exists in specified job.", ((Android.App.AlertDialog)Host.TopDialog).Message);
        Host.Input("dialog Yes");

        Assert.Equal("New articles transferred to work successfully.", Host.Toasts.Last());
        Assert.Equal(new[] { "101|13", "102|1" }, Rows("select ArticleId, Quantity from WrkArticles where WorkId = 1 order by ArticleId"));
        Assert.IsType<Grg.Actions.TransferWorkNewArticles.Parameters>(Host.Top);
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void ReservedArticlesOfTheScannedGarageJobAreCollectedAndTransferred()
    {
        // Water has 24 reserved and juice 0, so only water is listed for collecting.
        SignInWithArticles(Job + " insert into WrkArtProcesses (WorkId, ArticleId, StoreId, RsrQuantity) values (1, 101, 1, 24), (1, 102, 1, 0)");
        OpenFromMenu("Articles", "Transfer reserved articles to work");

        Scan("WRK-3101");
        Assert.Equal(new[] { $"4770000000014 | 0 / 24 | [2] | {Water}" }, Items());
        CameraScan("14770000000011");
        CameraScan("14770000000011");
        Host.Input("tap Save");

        Assert.Equal("Reserved articles transferred to work successfully.", Host.Toasts.Last());
        Assert.Equal(new[] { "101|24" }, Rows("select ArticleId, Quantity from WrkArticles where WorkId = 1"));
        // Collecting all 24 reserved moves them to WrkArticles and brings the reservation down to
        // 0.
        Assert.Equal(0m, Cell("select RsrQuantity from WrkArtProcesses where ArticleId = 101"));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void GarageJobBarCodeNeedsAGarageTransactionPrefixAJobInProgressAndReservations()
    {
        SignInWithArticles(Job);
        OpenFromMenu("Articles", "Transfer reserved articles to work");

        // Only WRK codes are taken here. Work 3102 belongs to process 502, which has Status 3, and
        // is reported as not existing. 3101 has no WrkArtProcesses rows, and the Work field is
        // left empty.
        Scan("ORD-3101");
        Assert.Equal("Bar code document type is not specified or is invalid.", Host.Toasts.Last());
        Scan("WRK-3102");
        Assert.Equal("Specified job number does not exist.", Host.Toasts.Last());
        Scan("WRK-3101");
        Assert.Equal("Specified job has no reserved articles.", Host.Toasts.Last());
        Assert.Equal("", Field("Work").Text);
    }

    [Fact]
    public void ArticleLocationIsSavedForTheScannedArticleInTheScannedStore()
    {
        // Store 2, VAN, already has a row for water, with levels 5 and 50.
        SignInWithArticles("insert into StcLevels (ArticleId, StoreId, Location, RdrLevel, MaxLevel) values (101, 2, 'B9', 5, 50)");
        OpenFromMenu("Articles", "Set article location");

        Host.Run(() => Field("Prekė").RequestFocus());
        Scan("14770000000011");
        Assert.Equal("Mineral water 0.5 l", Field("Prekė").Text);
        // A location code is the store code before the first '-' and the location after it, so
        // VAN-A1-R02 gives location A1-R02. The later MAIN-A3 scan replaces it before the first
        // save.
        CameraScan("VAN-A1-R02");
        Scan("MAIN-A3");
        Host.Input("tap Save");
        Assert.Equal("Article location saved successfully.", Host.Toasts.Last());
        Host.Run(() => Field("Prekė").RequestFocus());
        Scan("4770000000014");
        CameraScan("VAN-A1-R02");
        Host.Input("tap Save");

        // The save for MAIN adds a row for store 1 with levels 1 and 1. The save for VAN changes
        // only the location and keeps 5 and 50. The article field is empty after each save.
        Assert.Equal(new[] { "1|A3|1|1", "2|A1-R02|5|50" }, Rows("select StoreId, Location, RdrLevel, MaxLevel from StcLevels where ArticleId = 101 order by StoreId"));
        Assert.Equal("", Field("Prekė").Text);
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void ArticleLocationNeedsAKnownArticleCodeAndAStoreCodeTheServerKnows()
    {
        SignInWithArticles();
        OpenFromMenu("Articles", "Set article location");

        Host.Run(() => Field("Prekė").RequestFocus());
        Scan("4770999");
        Assert.Equal("Specified article bar code does not exist.", Host.Toasts.Last());
        Scan("4770000000021");
        // A code with no '-' names no store. SHOP is refused by the server with its own message,
        // and no StcLevels row is written.
        Scan("R02");
        Assert.Equal("Bar code store is not specified.", Host.Toasts.Last());
        Scan("SHOP-R02");
        Host.Input("tap Save");
        Assert.Equal("Duomenų bazėje nėra sandėlio pilno kodo \"SHOP\".", Host.Toasts.Last());
        Assert.Empty(Rows("select * from StcLevels"));
    }
}
