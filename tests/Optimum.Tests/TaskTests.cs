using Android;
using Android.App;
using Android.Graphics;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using ZXing.Mobile;

namespace Optimum.Tests;

/// <summary>The cached task list (job 9), the actions its long-press menu opens (10-15), and the process view (16).</summary>
public class TaskTests : Phone
{
    const string NoServer = "A network-related or instance-specific error occurred while establishing a connection to SQL Server";

    public TaskTests()
    {
        SyncedPhone.Prepare(Home);
        Host.Launch();
    }

    static IEnumerable<int> Shown => ((Wrk.Tasks.SqliteBrowse)Host.Top).GetList.Select(x => x.Id);
    static ListView Tasks => Host.Top.ContentView.SelfAndDescendants().OfType<ListView>().First();

    /// <summary>Long-presses the task at position n and picks the action from the program's menu.</summary>
    static void Act(int n, string action)
    {
        Host.Run(() => Tasks.PerformItemLongClick(n));
        Host.Input("tap ( ) " + action);
    }

    static Bitmap Barcode(string text)
    {
        var data = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 200, Height = 200 } }.Write(text);
        var bitmap = Bitmap.CreateBitmap(data.Width, data.Height, Bitmap.Config.Argb8888);
        for (int y = 0; y < data.Height; y++)
            for (int x = 0; x < data.Width; x++)
                bitmap.SetPixel(x, y, data.Pixels[(y * data.Width + x) * 4] == 0 ? unchecked((int)0xff000000) : -1);
        return bitmap;
    }

    /// <summary>The text box that follows the label on the screen on top.</summary>
    static EditText Field(string label)
    {
        var views = Host.Top.ContentView.SelfAndDescendants().ToList();
        return views.Skip(views.FindIndex(x => x is TextView t && t is not EditText && t.Text == label)).OfType<EditText>().First();
    }

    [Fact]
    public void TaskListShowsCachedTasksGroupedAndNarrowsThemBySearchOrScan()
    {
        Host.Input("tap Today (1/2)");
        var screen = Host.Screen();
        Assert.IsType<Wrk.Tasks.SqliteBrowse>(Host.Top);
        Assert.Contains("Today (1/2) | 00001001 | Today |", screen);
        Assert.Contains("| Check the amount | Invoice INV-42 from Example Ltd | Approve invoice | Invoice approval", screen);
        Assert.Contains("This week (0/1)", screen);
        Assert.Contains("Later (0/1)", screen);

        Host.Input("tap Search");
        Host.Run(() => Host.Top.OptionsMenu.All().Select(x => x.ActionView).OfType<SearchView>().First().SetQuery("acme", false));
        Assert.Equal(new[] { 1002 }, Shown);

        MobileBarcodeScanner.ShowToCamera(Barcode("SF-42"));
        Host.Input("tap Actions");
        Host.Input("tap Scan document");
        Assert.Equal(new[] { 1001 }, Shown);

        MobileBarcodeScanner.ShowToCamera(Barcode("42"));
        Host.Input("tap Actions");
        Host.Input("tap Scan document");
        Assert.Contains("toast: Bar code document type is not specified.", Host.Screen());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void Scratch()
    {
        Host.Input("tap Today (1/2)");
        Console.Error.WriteLine(Host.Screen());
        Host.Input("tap Actions");
        Console.Error.WriteLine(Host.Screen());
        MobileBarcodeScanner.ShowToCamera(Barcode("SF-42"));
        Host.Input("tap Scan document");
        Console.Error.WriteLine(Host.Screen());
        Device.Network.Type = null;
        Act(0, "Add attachments");
        var tiles = Host.Top.ContentView.SelfAndDescendants().OfType<AdapterView>().First(x => x is not ListView).ItemViews();
        Host.Run(() => tiles[0].PerformClick());
        Console.Error.WriteLine(Host.Screen());
        foreach (var i in Host.Intents) Console.Error.WriteLine(i.Intent + " " + string.Join(",", i.Intent.Extras?.KeySet() ?? new List<string>()));
        Host.Intents.Last().Answer(Result.Ok);
        Console.Error.WriteLine(Host.Screen());
        foreach (var c in Host.Crashes) Console.Error.WriteLine(c);
    }
}
