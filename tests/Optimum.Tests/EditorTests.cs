/*
 * Checks the entry dialog's required-field rule and the signature and voice-note attachment
 * editors. OpenTaskAttachments seeds one task with two optional single-file slots, signs in and
 * opens its Add attachments screen from the task list. Thumbnails finds a slot's grid by its
 * label, and Tap clicks a view on the host. MediaRecorder.Recorded and MediaPlayer.Played list the
 * files recorded and played, which the voice test compares.
 */
using Android;
using Android.Views;
using Android.Widget;
using Optimum.Wrk.Tasks;

namespace Optimum.Tests;

/// <summary>The entry dialog, and the signature and voice fields of a task's attachments with their own screens.</summary>
public class EditorTests : Phone
{
    /// <summary>A task synced from the server with its signature and voice-note attachment slots; its attachments open from the task list.</summary>
    void OpenTaskAttachments()
    {
        Basics();
        // Both slots are Single and not Required (.jpg and .mp3). The task is assigned to employee
        // 7 and not yet executed, so it is the first row of the list.
        Sql(@"
            insert into Procedures (Id, Code, Name, Active) values (11, 'DLV', 'Delivery', 1)
            insert into PrcTasks (Id, Code, Name, ProcedureId, Priority) values (21, 'DLV', 'Deliver', 11, 1)
            insert into PrcTskAttachments (PrcTaskId, Name, Extension, Single, Required) values (21, 'Customer signature', '.jpg', 1, 0), (21, 'Voice note', '.mp3', 1, 0)
            insert into Processes (Id, ProcedureId, Description, Status, Priority, EmployeeId) values (501, 11, 'Order 12', 0, 1, 7)
            insert into Tasks (Id, ProcessId, PrcTaskId, EmployeeId, Executed, Scheduled, Assigned, InsDtTime) values (1001, 501, 21, 7, 0, 0, 1, getdate())");
        SignIn();
        // A long click on the first task row opens its menu.
        Host.Run(() => Host.Top.ContentView.SelfAndDescendants().OfType<AdapterView>().First().PerformItemLongClick(0));
        Host.Input("tap Add attachments");
        Assert.IsType<AddAttachments>(Host.Top);
        Assert.Contains("EditText: Order 12", Host.Screen());
    }

    /// <summary>The thumbnails of the field with this label.</summary>
    static IReadOnlyList<View> Thumbnails(string label)
    {
        // Climbs the parents from the label until the subtree holds a GridView; the first grid
        // below that nearest ancestor is the field's.
        View v = Host.Top.ContentView.SelfAndDescendants().OfType<TextView>().First(t => t.Text == label);
        while (!v.SelfAndDescendants().OfType<GridView>().Any()) v = (View)v.Parent;
        return v.SelfAndDescendants().OfType<GridView>().First().ItemViews();
    }

    static void Tap(View view) => Host.Run(() => view.PerformClick());

    [Fact]
    public void EntryDialogAsksForTheRequiredArticleAndGivesTheLookedUpOneBack()
    {
        Basics();
        Sql(@"
            insert into Measures (Id, Name) values ('pcs', 'pcs')
            insert into ArtGroups (Id, FllCode, Name) values ('DRK', 'DRK', 'Drinks')
            insert into Articles (Id, Code, Name, FllName, MeasureId, ArtGroupId, Product, PckQuantity) values (101, 'A100', 'Water', 'Mineral water 0.5 l', 'pcs', 'DRK', 1, 12)
            insert into ArtBarCodes (BarCode, ArticleId, Quantity, Main) values ('4770000000014', 101, 1, 1)");
        SignIn();
        OpenFromMenu("Articles", "Collect articles");
        Host.Input("tap Actions");
        Host.Input("tap Insert article");
        Assert.IsType<Library.EntryDialog>(Host.Top);
        Assert.Contains("Insert article", Host.Screen());

        // Saving with the required field empty keeps the dialog open and names the field in a
        // toast.
        Host.Input("tap Save");
        Assert.IsType<Library.EntryDialog>(Host.Top);
        Assert.Equal("Field Article has no value.", Host.Toasts.Last());

        Host.Run(() =>
        {
            // The code goes into the first box, and clearing focus commits it for the lookup.
            var box = Host.Top.ContentView.SelfAndDescendants().OfType<EditText>().First();
            box.RequestFocus();
            box.Text = "A100";
            box.ClearFocus();
        });
        Host.Input("tap Save");
        // The dialog closes back to Collect articles, which shows the looked-up article's full
        // name.
        Assert.IsType<Trd.Actions.CollectArticles.Execute>(Host.Top);
        Assert.Contains("Mineral water 0.5 l", Host.Screen());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void SignatureIsDrawnSavedToAFileAndShown()
    {
        OpenTaskAttachments();
        // The first thumbnail of the empty slot opens the signature editor.
        Tap(Thumbnails("Customer signature")[0]);
        Host.Input("draw SignatureView");
        Host.Input("tap Save");

        Assert.IsType<AddAttachments>(Host.Top);
        // Exactly one .jpg must be in the temporary folder.
        var file = Directory.GetFiles(Settings.TemporaryFolder.AbsolutePath, "*.jpg").Single();
        using (var image = Android.Graphics.BitmapFactory.DecodeFile(file))
            Assert.Contains(Enumerable.Range(0, image.Width), x => image.GetPixel(x, image.Height / 2) != image.GetPixel(0, 0));
        // Once the slot is filled, its thumbnail opens the image viewer.
        Tap(Thumbnails("Customer signature")[0]);
        Assert.Equal("ShowImageActivity", Host.Top.GetType().Name);
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void VoiceNoteIsRecordedSavedAndPlayedWithItsLength()
    {
        OpenTaskAttachments();
        Tap(Thumbnails("Voice note")[0]);
        // The single image button starts and stops recording.
        var record = Host.Top.ContentView.SelfAndDescendants().OfType<ImageButton>().Single();

        Tap(record);
        // About 1.2 seconds between the taps shows as a length of 00:01.
        Thread.Sleep(1200);
        Tap(record);
        Host.Input("tap Save");

        Assert.IsType<AddAttachments>(Host.Top);
        var file = Assert.Single(Android.Media.MediaRecorder.Recorded);
        Assert.True(File.Exists(file));
        Tap(Thumbnails("Voice note")[0]);
        Assert.Contains("Time TextView: 00:00 / 00:01", Host.Screen());
        Host.Input("tap Play");
        // Play opens the very file that was recorded.
        Assert.Equal(file, Assert.Single(Android.Media.MediaPlayer.Played));
        Assert.Empty(Host.Crashes);
    }
}
