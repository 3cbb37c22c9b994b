using Android;
using Android.Views;
using Android.Widget;

namespace Optimum.Tests;

/// <summary>The rows of the list on the screen, and the buttons in them.</summary>
static class ListRows
{
    public static ListView List() => Host.Top.ContentView.SelfAndDescendants().OfType<ListView>().First(v => v is not ExpandableListView);
    public static View Button(int row, int id) => List().ItemViews()[row].FindViewById(id);
    public static void Tap(int row, int id) => Host.Run(() => Button(row, id).PerformClick());
    public static void LongPress(int row) => Host.Run(() => List().PerformItemLongClick(row));

    /// <summary>Types into the editor that follows the label (its nth, from 0), as the user does; the next field's focus commits it.</summary>
    public static void Enter(string label, string text, int nth = 0) => Host.Run(() =>
    {
        var views = (Host.TopDialog?.ContentView ?? Host.Top.ContentView).SelfAndDescendants().Where(v => v.IsShown).ToList();
        var at = views.Select((v, i) => (v, i)).Where(x => x.v is TextView t && t is not EditText && t.Text == label).ElementAt(nth).i;
        var box = (EditText)views.Skip(at).First(v => v is EditText);
        box.RequestFocus();
        box.Text = text;
    });
}
