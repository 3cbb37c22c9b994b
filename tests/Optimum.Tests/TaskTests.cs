#if false // Moves from the laid-out cache to a sync from the stand-in SQL Server; not built until it does.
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

    /// <summary>Types into a text box as the user does: it takes the focus, and keeps the text when the focus leaves.</summary>
    static void Type(EditText box, string text) => Host.Run(() => { box.RequestFocus(); box.Text = text; });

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
        Assert.Equal(Resource.Drawable.priorityHigh, Tasks.ItemViews()[0].FindViewById<ImageView>(Resource.Id.imageViewPriority).ImageResource);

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
    public void TaskOpensItsCustomNamespacesScreenOrTheBase()
    {
        Host.Input("tap Today (1/2)");
        Host.Input("tap Register request");
        Assert.IsType<weltazo.Trd.Processes.Sale.RegisterRequest.Detail>(Host.Top);
        Assert.Contains(Host.Toasts, x => x.StartsWith(NoServer));

        Host.Input("back");
        Host.Input("tap Approve invoice");
        Assert.Equal(typeof(Wrk.Tasks.Detail), Host.Top.GetType());

        Host.Input("back");
        Host.Run(() => Tasks.PerformItemLongClick(1));
        Assert.DoesNotContain("Execute", Host.Screen());
        Host.Input("back");
        Host.Input("tap Later (0/1)");
        Act(3, "Execute");
        Assert.IsType<Wrk.Tasks.SqliteBrowse>(Host.Top);
        Assert.Contains("toast: Custom type _eshop.Trd.Processes.OrdManagement.General does not exist.", Host.Screen());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void ExecuteOpensForTheTaskAndReadsItsRoutesFromTheServer()
    {
        Act(0, "Execute");

        Assert.IsType<Wrk.Tasks.Execute>(Host.Top);
        Assert.Contains(Host.Toasts, x => x.StartsWith(NoServer));
    }

    [Fact]
    public void SelfassignTakesNotesAndSavesToTheServer()
    {
        Device.Network.Type = null;
        Act(0, "Self-assign");
        Assert.IsType<Wrk.Tasks.Selfassign>(Host.Top);
        Assert.Equal("Invoice INV-42 from Example Ltd", Field("Process").Text);

        Type(Field("Notes"), "I take it");
        Device.Network.Type = Android.Net.ConnectivityType.Wifi;
        Host.Input("tap Save");
        Assert.Contains(Host.Toasts, x => x.StartsWith(NoServer));
        Assert.IsType<Wrk.Tasks.Selfassign>(Host.Top);
    }

    [Fact]
    public void TransferLooksUpTheNewEmployeeAndSavesOnTheServer()
    {
        Device.Network.Type = null;
        Act(0, "Transfer");
        Assert.IsType<Wrk.Tasks.Transfer>(Host.Top);

        Type(Field("Notes"), "Please take over");
        Device.Network.Type = Android.Net.ConnectivityType.Wifi;
        Type(Field("Employee"), "EMP7");
        Host.Input("tap Save");
        // The employee's code is looked up on the server, then the transfer is saved there.
        Assert.Equal(2, Host.Toasts.Count(x => x.StartsWith(NoServer)));
    }

    [Fact]
    public void ScheduleOpensForTheTaskAndReadsItsTimesFromTheServer()
    {
        Act(0, "Schedule");

        Assert.IsType<Wrk.Tasks.Schedule>(Host.Top);
        Assert.Contains(Host.Toasts, x => x.StartsWith(NoServer));
    }

    [Fact]
    public void AddNotesRequiresNotesAndSavesThemToTheServer()
    {
        Device.Network.Type = null;
        Act(0, "Add notes");
        Assert.IsType<Wrk.Tasks.AddNotes>(Host.Top);

        Host.Input("tap Save");
        Assert.Contains("Field Notes has no value.", Host.Screen());
        Type(Field("Notes"), "Amount checked");
        Device.Network.Type = Android.Net.ConnectivityType.Wifi;
        Host.Input("tap Save");
        Assert.Contains(Host.Toasts, x => x.StartsWith(NoServer));
    }

    [Fact]
    public void AddAttachmentsQueuesTheTaskPhotoForUpload()
    {
        Device.Network.Type = null;
        Host.Input("tap Today (1/2)");
        Host.Run(() => Tasks.PerformItemLongClick(1));
        Assert.DoesNotContain("Add attachments", Host.Screen());
        Host.Input("back");
        Act(0, "Add attachments");
        Assert.IsType<Wrk.Tasks.AddAttachments>(Host.Top);

        var tiles = Host.Top.ContentView.SelfAndDescendants().OfType<AdapterView>().First(x => x is not ListView).ItemViews();
        Host.Run(() => tiles[0].PerformClick());
        var camera = Host.Intents.Last();
        Assert.Equal(Android.Provider.MediaStore.ActionImageCapture, camera.Intent.Action);
        camera.Answer(Result.Ok);
        Host.Input("tap Save");

        // The photo is queued before the save reaches for the server, which here is out of reach.
        Assert.Contains("No network available.", Host.Toasts);
        var queued = Assert.Single(Settings.Sqlite.Table<Wrk.Tasks.UploadableAttachment>().ToList());
        Assert.Equal((1001, "Photo"), (queued.TaskId, queued.Name));
        Assert.StartsWith(Settings.TemporaryFolder.AbsolutePath, queued.FileName);
    }

    [Fact]
    public void ProcessReaderOpensTheProcessFromTheServer()
    {
        Device.Network.Type = null;
        Act(0, "Add notes");
        var views = Host.Top.ContentView.SelfAndDescendants().ToList();
        var detail = views.Skip(views.IndexOf(Field("Process"))).OfType<Button>().First();
        Device.Network.Type = Android.Net.ConnectivityType.Wifi;
        Host.Run(() => detail.PerformClick());
        // The process's custom namespace is read from the server before its screen opens.
        Assert.Contains(Host.Toasts, x => x.StartsWith(NoServer));
        Assert.IsType<Wrk.Tasks.AddNotes>(Host.Top);
    }
}
#endif
