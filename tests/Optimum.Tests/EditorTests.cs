#if false // Moves from the laid-out cache to a sync from the stand-in SQL Server; not built until it does.
using Android;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Optimum.Wrk.Tasks;

namespace Optimum.Tests;

/// <summary>The entry dialog, and the signature and voice fields of a task's attachments with their own screens.</summary>
public class EditorTests : Phone
{
    /// <summary>A synced phone, offline, with task 7 cached and its signature and voice-note attachment slots; the task's attachments open from the task list.</summary>
    void OpenTaskAttachments()
    {
        SyncedPhone.Prepare(Home);
        Settings.Sqlite.CreateTable<SqliteBrowse.Wrk_Tasks_Row>();
        Settings.Sqlite.DeleteAll<SqliteBrowse.Wrk_Tasks_Row>();
        Settings.Sqlite.DeleteAll<AddableAttachment>();
        Settings.Sqlite.Insert(new SqliteBrowse.Wrk_Tasks_Row { Id = 7, Name = "Deliver", PrcTskName = "Deliver", PrcDescription = "Order 12", PrcName = "Sales", DtTime = "2026-12-13 10:00", EmployeeId = "1", ProcedureId = 1, ProcessId = 2, PrcTaskId = 3 });
        Settings.Sqlite.Insert(new AddableAttachment { TaskId = 7, Name = "Customer signature", Extension = ".jpg", Single = true });
        Settings.Sqlite.Insert(new AddableAttachment { TaskId = 7, Name = "Voice note", Extension = ".mp3", Single = true });
        Device.Network.Type = null;
        Host.Launch();
        Host.Run(() => Host.Top.ContentView.SelfAndDescendants().OfType<AdapterView>().First().PerformItemLongClick(0));
        Host.Input("tap Add attachments");
        Assert.IsType<AddAttachments>(Host.Top);
    }

    /// <summary>The thumbnails of the field with this label.</summary>
    static IReadOnlyList<View> Thumbnails(string label)
    {
        View v = Host.Top.ContentView.SelfAndDescendants().OfType<TextView>().First(t => t.Text == label);
        while (!v.SelfAndDescendants().OfType<GridView>().Any()) v = (View)v.Parent;
        return v.SelfAndDescendants().OfType<GridView>().First().ItemViews();
    }

    static void Tap(View view) => Host.Run(() => view.PerformClick());

    [Fact]
    public void EntryDialogAsksForTheRequiredArticle()
    {
        SyncedPhone.Prepare(Home);
        Host.Open(new Intent(Application.Context, typeof(Trd.Actions.CollectArticles.Execute)));
        Host.Input("tap Actions");
        Host.Input("tap Insert article");
        Assert.IsType<Library.EntryDialog>(Host.Top);
        Assert.Contains("Insert article", Host.Screen());

        Host.Input("tap Save");

        Assert.IsType<Library.EntryDialog>(Host.Top);
        Assert.Equal("Field Article has no value.", Host.Toasts.Last());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void SignatureIsDrawnSavedToAFileAndShown()
    {
        OpenTaskAttachments();
        Tap(Thumbnails("Customer signature")[0]);
        var pad = Host.Top.ContentView.SelfAndDescendants().Single(v => v.GetType().Name == "SignatureView");

        Host.Run(() =>
        {
            pad.Layout(0, 0, 400, 200);
            pad.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, 50, 100));
            pad.DispatchTouchEvent(new MotionEvent(MotionEventActions.Move, 200, 60));
            pad.DispatchTouchEvent(new MotionEvent(MotionEventActions.Move, 350, 140));
            pad.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, 350, 140));
        });
        Host.Input("tap Save");

        Assert.IsType<AddAttachments>(Host.Top);
        var file = Directory.GetFiles(Settings.TemporaryFolder.AbsolutePath, "*.jpg").Single();
        using (var image = Android.Graphics.BitmapFactory.DecodeFile(file))
            Assert.NotEqual(image.GetPixel(0, 0), image.GetPixel(200, 72));
        Tap(Thumbnails("Customer signature")[0]);
        Assert.Equal("ShowImageActivity", Host.Top.GetType().Name);
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void VoiceNoteIsRecordedSavedAndPlayedWithItsLength()
    {
        OpenTaskAttachments();
        Tap(Thumbnails("Voice note")[0]);
        var record = Host.Top.ContentView.SelfAndDescendants().OfType<ImageButton>().Single();

        Tap(record);
        Thread.Sleep(1200);
        Tap(record);
        Host.Input("tap Save");

        Assert.IsType<AddAttachments>(Host.Top);
        var file = Assert.Single(Android.Media.MediaRecorder.Recorded);
        Assert.True(File.Exists(file));
        Tap(Thumbnails("Voice note")[0]);
        Assert.Contains("Time TextView: 00:00 / 00:01", Host.Screen());
        Host.Input("tap Play");
        Assert.Equal(file, Assert.Single(Android.Media.MediaPlayer.Played));
        Assert.Empty(Host.Crashes);
    }
}
#endif
