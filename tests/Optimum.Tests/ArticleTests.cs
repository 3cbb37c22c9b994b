#if false // Moves from the laid-out cache to a sync from the stand-in SQL Server; not built until it does.
using Android;
using Android.Widget;
using Optimum.Trd.Actions.CollectArticles;

namespace Optimum.Tests;

/// <summary>A synced phone's article and transaction screens, opened from the main menu and fed by the hardware scanner.</summary>
public abstract class ArticlePhone : Phone
{
    protected const string NoServer = "connection to SQL Server";

    protected ArticlePhone()
    {
        SyncedPhone.Prepare(Home);
    }

    /// <summary>
    /// Starts the app (on the article location screen, used last, which asks the server nothing on opening), opens the
    /// drawer, expands the group and taps its entry with that title (the nth of that title).
    /// </summary>
    protected static void OpenFromMenu(string group, string title, int nth = 0)
    {
        StartOn<Trd.Actions.SetArticleLocation.Execute>();
        Host.Input("tap home");
        List<string> Entries()
        {
            var items = Host.Screen().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith('#')).ToList();
            return items.Skip(items.FindIndex(l => l.EndsWith(" " + group))).Where(l => l.EndsWith(" " + title)).ToList();
        }
        // The current screen's group opens expanded.
        if (Entries().Count == 0) Host.Input("tap " + group);
        var entry = Entries()[nth];
        Host.Input("item activityBaseMenu " + entry.Split(' ')[0].TrimStart('#'));
    }

    /// <summary>Starts the app on the screen of type T, as the launcher does when that screen was the last one used.</summary>
    protected static void StartOn<T>()
    {
        Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit()
            .PutString("currentMenuItem", typeof(T).FullName).Commit();
        Host.Launch();
        Assert.IsType<T>(Host.Top);
        Host.Toasts.Clear();
    }

    /// <summary>Key presses of the hardware scanner: the code, then the scan suffix (a tab unless set).</summary>
    protected static void Scan(string code) => Host.Run(() => Host.Keys(code + "\t"));

    /// <summary>
    /// A scan with the phone's camera: the code's image is handed to the camera and the screen's camera action tapped.
    /// The user waits up to quietMs for an answer that comes from a background thread.
    /// </summary>
    protected static void CameraScan(string code, int quietMs = 300)
    {
        var data = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.CODE_128, Options = new ZXing.Common.EncodingOptions { Width = 400, Height = 100 } }.Write(code);
        var bitmap = Android.Graphics.Bitmap.CreateBitmap(data.Width, data.Height, Android.Graphics.Bitmap.Config.Argb8888);
        for (int y = 0; y < data.Height; y++)
            for (int x = 0; x < data.Width; x++)
            {
                int i = (y * data.Width + x) * 4;
                bitmap.SetPixel(x, y, unchecked((int)0xff000000) | data.Pixels[i + 2] << 16 | data.Pixels[i + 1] << 8 | data.Pixels[i]);
            }
        ZXing.Mobile.MobileBarcodeScanner.ShowToCamera(bitmap);
        Host.Run(() => Host.Tap("Scan with device camera"), quietMs);
    }

    /// <summary>The text box of the editor labelled label.</summary>
    protected static EditText Field(string label) =>
        Host.Top.ContentView.SelfAndDescendants().SkipWhile(v => (v as TextView)?.Text != label).OfType<EditText>().First();

    protected static void SelectTab(int position) =>
        Host.Run(() => Host.Top.FindViewById<AndroidX.ViewPager.Widget.PagerTabStrip>(Resource.Id.tabIndicator).SelectTab(position));
}

public class ArticleTests : ArticlePhone
{
    static List<Execute.Trd_Actions_CollectArticles_Articles_Row> Counted() =>
        Settings.Sqlite.Table<Execute.Trd_Actions_CollectArticles_Articles_Row>().OrderBy(x => x.Name).ToList();

    [Fact]
    public void CollectArticlesCountsScansInTheCacheAndSavesThemToTheServer()
    {
        OpenFromMenu("Articles", "Collect articles");
        CameraScan("14770000000011");
        Scan("4770001");

        var rows = Counted();
        Assert.Equal(("4770000000014", 12m, "A100 - Mineral water 0.5 l"), (rows[0].Name, rows[0].Quantity, rows[0].FllName));
        Assert.Equal(("4770001", 1m, null), (rows[1].Name, rows[1].Quantity, rows[1].FllName));
        var screen = Host.Screen();
        Assert.Contains("4770000000014 | 12 | [1] | A100 - Mineral water 0.5 l", screen);
        Assert.Contains("4770001 | 1 | Article does not exist.", screen);
        Assert.Contains(Host.Toasts, t => t.Contains(NoServer));

        Host.Toasts.Clear();
        Host.Input("tap Save");
        Assert.Contains(Host.Toasts, t => t.Contains(NoServer));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void QuantityBarCodesAndTheScanningSignSetTheCountedAmount()
    {
        Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit()
            .PutString("qntBarCodes", "29bbbbbbbbbbbbbbqqq").Commit();
        StartOn<Execute>();

        Scan("2914770000000011002");
        Assert.Equal(24m, Counted().Single().Quantity);

        Scan("2977");
        Assert.Equal("Quantity bar code length is not sufficient to decode bar code and quantity.", Host.Toasts.Last());
        Scan("14770000000011");
        Assert.Equal(36m, Counted().Single().Quantity);

        Host.Input("tap Actions");
        Host.Input("tap Change scanning sign");
        Scan("14770000000011");
        Assert.Equal(24m, Counted().Single().Quantity);
        Scan("2914770000000011002");
        Assert.Empty(Counted());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void DocumentArticlesFindTheScannedDocumentThenListAndCollectItsArticles()
    {
        OpenFromMenu("Articles", "Collect document articles");
        Assert.Contains("TextView: Document type", Host.Screen());

        Scan("ORD-1001");
        Assert.Contains("AutoCompleteTextView: Order", Host.Screen());
        Assert.Contains(Host.Toasts, t => t.Contains(NoServer));

        // What the screens show once the server has answered with the documents and their lines.
        Host.Toasts.Clear();
        Host.Run(() => Trd.Actions.CollectDocumentArticles.DocumentsList.Show(Host.Top, "Orders", 0,
            new() { new("2026-12-01", "1001", "Example Ltd", 0, 1) }, null, () => { }, null));
        Assert.IsType<Trd.Actions.CollectDocumentArticles.DocumentsList>(Host.Top);
        Assert.Contains("\"Orders\"", Host.Screen());
        Assert.Contains(Host.Toasts, t => t.Contains(NoServer));

        Host.Toasts.Clear();
        Host.Run(() => Trd.Actions.CollectDocumentArticles.Execute.Show(Host.Top, "Order 1001", 0, "1001",
            new() { new(101, 2, "A-01") }, null, () => { }));
        Assert.IsType<Trd.Actions.CollectDocumentArticles.Execute>(Host.Top);
        Assert.Contains("\"Order 1001\"", Host.Screen());
        Assert.Contains(Host.Toasts, t => t.Contains(NoServer));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void ScannedDocumentWithAnUnknownPrefixIsRejected()
    {
        StartOn<Trd.Actions.CollectDocumentArticles.Parameters>();
        CameraScan("XYZ-5");

        Assert.Equal("Bar code document type is not specified.", Host.Toasts.Single());
    }

    [Fact]
    public void NewArticlesAreCountedForTheScannedGarageJob()
    {
        OpenFromMenu("Articles", "Transfer new articles to work");
        Assert.IsType<Grg.Actions.TransferWorkNewArticles.Parameters>(Host.Top);
        Host.Toasts.Clear();
        Scan("WRK-3101");
        Assert.Contains(Host.Toasts, t => t.Contains(NoServer));

        // The collecting screen the job's lookup opens.
        Host.Run(() => Grg.Actions.TransferWorkNewArticles.Execute.Show(Host.Top, 3101, 1, () => { }));
        Scan("14770000000011");
        Assert.Contains("4770000000014 | 12 | [1] | A100 - Mineral water 0.5 l", Host.Screen());

        Host.Toasts.Clear();
        Host.Input("tap Save");
        Assert.Contains(Host.Toasts, t => t.Contains(NoServer));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void ReservedArticlesAreLookedUpForTheScannedGarageJob()
    {
        OpenFromMenu("Articles", "Transfer reserved articles to work");
        Assert.IsType<Grg.Actions.TransferWorkReservedArticles.Parameters>(Host.Top);
        Scan("WRK-3101");
        Assert.Contains(Host.Toasts, t => t.Contains(NoServer));

        Host.Toasts.Clear();
        Host.Run(() => Grg.Actions.TransferWorkReservedArticles.Execute.Show(Host.Top, "Transfer reserved articles", 3101,
            new() { new(101, 2, "A-01") }, null, () => { }, null));
        Assert.Contains("\"Transfer reserved articles\"", Host.Screen());
        Assert.Contains(Host.Toasts, t => t.Contains(NoServer));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void GarageJobBarCodeNeedsAGarageTransactionPrefix()
    {
        StartOn<Grg.Actions.TransferWorkReservedArticles.Parameters>();
        Scan("ORD-1001");

        Assert.Equal("Bar code document type is not specified or is invalid.", Host.Toasts.Last());
        Assert.Equal("", Field("Work").Text);
    }

    [Fact]
    public void ArticleLocationLooksUpTheScannedArticle()
    {
        OpenFromMenu("Articles", "Set article location");
        Host.Run(() => Field("Prekė").PerformClick());
        Scan("4770000000014");

        Assert.Contains(Host.Toasts, t => t.Contains(NoServer));
        Host.Input("tap Save");
        Assert.Equal("Field Prekė has no value.", Host.Toasts.Last());
    }

    [Fact]
    public void ArticleLocationBarCodeNeedsAStoreCode()
    {
        StartOn<Trd.Actions.SetArticleLocation.Execute>();
        Host.Run(() => Field("Vieta").PerformClick());

        CameraScan("A1-R02");
        Assert.Equal("A1-R02", Field("Vieta").Text);
        Scan("R02");
        Assert.Equal("Bar code store is not specified.", Host.Toasts.Last());
        Assert.Equal("", Field("Vieta").Text);
    }
}
#endif
