#if false // Moves from the laid-out cache to a sync from the stand-in SQL Server; not built until it does.
using Android;
using Android.Graphics;
using AndroidX.ViewPager.Widget;
using ArticleRow = Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row;
using ZXing.Mobile;

namespace Optimum.Tests;

/// <summary>The jobs that customer menus add: each opens from its customer's drawer menu and takes scans, rows and save.</summary>
public class CustomerTests : Phone
{
    const string NoServer = "error occurred while establishing a connection to SQL Server";

    /// <summary>A phone synced for the customer; the drawer's group is opened and its item tapped.</summary>
    Type Open(string customer, string group, int item)
    {
        SyncedPhone.Prepare(Home, customer);
        Host.Launch();
        Host.Input("tap home");
        Host.Input("tap " + group);
        Host.Input("item activityBaseMenu " + item);
        return Host.Top?.GetType();
    }

    static void Keys(string code) => Host.Run(() => Host.Keys(code + "\t"));

    static Bitmap BarCode(string text)
    {
        var data = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.CODE_128, Options = new ZXing.Common.EncodingOptions { Width = 400, Height = 100 } }.Write(text);
        var bitmap = Bitmap.CreateBitmap(data.Width, data.Height, Bitmap.Config.Argb8888);
        for (int y = 0; y < data.Height; y++)
            for (int x = 0; x < data.Width; x++)
            {
                int i = (y * data.Width + x) * 4;
                bitmap.SetPixel(x, y, unchecked((int)0xff000000) | data.Pixels[i + 2] << 16 | data.Pixels[i + 1] << 8 | data.Pixels[i]);
            }
        return bitmap;
    }

    static void Camera(string code)
    {
        MobileBarcodeScanner.ShowToCamera(BarCode(code));
        Host.Input("tap Scan with device camera");
    }

    string LastToast => Host.Toasts.LastOrDefault();

    [Theory]
    [InlineData("brirorix", typeof(brirorix.Trd.Actions.InsertNewOrder.Execute), "Nenurodytas klientas.")]
    [InlineData("zenrania", typeof(zenrania.Trd.Actions.InsertNewOrder.Execute), NoServer)]
    public void OrderEntryTakesScansAndChecksTheCustomer(string customer, Type screen, string scanned)
    {
        Assert.Equal(screen, Open(customer, "Transactions", 12));
        Assert.Contains("[GENERAL] | ARTICLES | TOTALS", Host.Screen());
        Assert.Contains(NoServer, LastToast);
        Host.Toasts.Clear();

        Keys("4770000000014");
        Assert.Contains(Host.Toasts, t => t.Contains(scanned));

        Host.Input("tap Save");
        Assert.Equal("Field Customer has no value.", LastToast);
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void TakenArticlesAreCountedInTheCacheAndTheListAsksTheServer()
    {
        Assert.Equal(typeof(dorvenia.Trd.Actions.TakeArticles.Execute), Open("dorvenia", "Articles", 11));

        Keys("4770000000014");
        Assert.Contains(NoServer, LastToast);
        Camera("14770000000011");

        var row = Assert.Single(Settings.Sqlite.Table<ArticleRow>().ToList());
        Assert.Equal("4770000000014", row.Name);
        Assert.Equal(13, row.Quantity);
        Assert.Empty(Host.Crashes);
    }

    [Theory]
    [InlineData("zentevan", "Articles", 11, typeof(zentevan.Trd.Actions.TakeArticles.Execute))]
    [InlineData("zentevan", "Articles", 12, typeof(zentevan.Trd.Actions.FullInventory.Execute))]
    [InlineData("fenvarex", "Articles", 13, typeof(fenvarex.Trd.Actions.CountProduction.Execute))]
    [InlineData("fenvarex", "Articles", 14, typeof(fenvarex.Trd.Actions.CountSpoilage.Execute))]
    [InlineData("fenvarex", "Articles", 15, typeof(fenvarex.Trd.Actions.TransferProductionToStore.Execute))]
    [InlineData("dalnedex", "Transactions", 18, typeof(dalnedex.Trd.Actions.CountConfectionery.Execute))]
    public void ScannedArticlesAreCountedInTheCacheAndSavedToTheServer(string customer, string group, int item, Type screen)
    {
        Assert.Equal(screen, Open(customer, group, item));

        Keys("4770000000014");
        Camera("14770000000011");

        var row = Assert.Single(Settings.Sqlite.Table<ArticleRow>().ToList());
        Assert.Equal("4770000000014", row.Name);
        Assert.Equal(13, row.Quantity);
        Assert.Contains("4770000000014 | 13", Host.Screen());

        Host.Input("tap Save");
        Assert.Contains(Host.Toasts, t => t.Contains(NoServer));
        Assert.Empty(Host.Crashes);
    }

    [Theory]
    [InlineData(11, typeof(fenvarex.Trd.Actions.TransferRawsToProduction.Execute))]
    [InlineData(12, typeof(fenvarex.Trd.Actions.TransferRawsToStore.Execute))]
    public void RawsTransferLooksUpTheScannedArticleOnTheServer(int item, Type screen)
    {
        Assert.Equal(screen, Open("fenvarex", "Articles", item));

        Keys("4770000000014");
        Assert.Contains(NoServer, LastToast);
        Host.Toasts.Clear();
        Camera("4770000000014");
        Assert.Contains(NoServer, LastToast);
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void DocumentArticlesAskForTheDocumentType()
    {
        Assert.Equal(typeof(zentevan.Trd.Actions.CollectDocumentArticles.Parameters), Open("zentevan", "Articles", 13));
        Assert.Contains("Show collected documents", Host.Screen());

        Keys("ORD000123");
        Assert.Equal("Bar code document type is not specified.", LastToast);
        Camera("ORD000123");
        Assert.Equal("Bar code document type is not specified.", LastToast);
        Host.Input("tap Save");
        Assert.Equal("Field Document type has no value.", LastToast);
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void ArticleLocationNeedsTheScannedArticle()
    {
        Assert.Equal(typeof(fenvarex.Trd.Actions.SetArticleLocation.Execute), Open("fenvarex", "Articles", 17));

        Keys("4770000000014");
        Host.Input("tap Save");
        Assert.Equal("Field Prekė has no value.", LastToast);
        Assert.Empty(Host.Crashes);
    }

    [Theory]
    [InlineData("fenvarex", "Articles", 16, typeof(fenvarex.Trd.Actions.CollectInvoiceArticles.Execute))]
    [InlineData("dalnedex", "Transactions", 13, typeof(dalnedex.Trd.Actions.UnloadByOrder.Execute))]
    public void ListFromTheServerShowsTheConnectionError(string customer, string group, int item, Type screen)
    {
        Assert.Equal(screen, Open(customer, group, item));

        Assert.Contains("No records", Host.Screen());
        Assert.Contains(NoServer, LastToast);
        Assert.Empty(Host.Crashes);
    }

    [Theory]
    [InlineData(12, typeof(dalnedex.Trd.Actions.LoadingByOrders.Parameters))]
    [InlineData(14, typeof(dalnedex.Trd.Actions.ReturnToStore.Execute))]
    public void ScreenThatReadsTheServerWhileCreatedStopsThere(int item, Type screen)
    {
        Open("dalnedex", "Transactions", item);

        // The query runs while the screen is made, outside any handler of the code: the error escapes.
        var crash = Assert.Single(Host.Crashes);
        Assert.Contains(NoServer, (crash.InnerException ?? crash).Message);
        Assert.Contains(screen.FullName, crash.ToString());
    }
}
#endif
