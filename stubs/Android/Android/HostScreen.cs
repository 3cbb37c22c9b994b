// The stand-in host's screen and input: shows what the phone shows as text, and takes, as a launcher
// program or a test gives them, the user's taps, typing, presses, strokes, pulls, Back, notification taps
// and the app's icon, the scanner's keys and the camera's pictures, other apps' answers, and what the phone
// itself does (calls, sync, network).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Preference;

namespace Android
{
    public static partial class Host
    {
        static int toastsShown, intentsShown, crashesShown;

        static string IdName(View v) => v.Id > 0 ? Content.Res.Resources.System.IdName(v.Id) : null;

        /// <summary>The screen as text: the activity on top, its views, the open dialog, the shown notifications, and new toasts, intents and crashes.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            var a = Top;
            if (a == null) sb.AppendLine("(no activity)");
            else
            {
                var bar = (a as AppCompatActivity)?.SupportActionBar?.DescribeState() ?? a.Title;
                sb.AppendLine($"== {a.GetType().FullName}" + (string.IsNullOrEmpty(bar) ? "" : $" \"{bar}\""));
                var items = a.OptionsMenu?.Items.Where(x => x.IsVisible).Select(x => x.Title + (x.ActionView is SearchView { Query.Length: > 0 } sv ? $" [{sv.Query}]" : "")).ToList();
                if (items?.Count > 0) sb.AppendLine("menu: " + string.Join(" | ", items));
                if (OpenMenu != null) sb.AppendLine("open menu: " + string.Join(" | ", OpenMenu.Items.Where(x => x.IsVisible).Select(x => x.Title)));
                if (a.ContentView != null) Describe(sb, a.ContentView, 1);
            }
            foreach (var d in Dialogs.ToList())
            {
                sb.AppendLine($"-- dialog{(string.IsNullOrEmpty(d.Title) ? "" : $" \"{d.Title}\"")}");
                if (d is AlertDialog ad)
                {
                    if (!string.IsNullOrEmpty(ad.Message)) sb.AppendLine("  " + ad.Message);
                    for (int i = 0; i < ad.Items.Count; i++) sb.AppendLine($"  #{i} {ad.Items[i]}");
                    if (ad.Buttons.Count > 0) sb.AppendLine("  buttons: " + string.Join(" | ", ad.Buttons.Values));
                }
                if (d.ContentView != null) Describe(sb, d.ContentView, 1);
            }
            foreach (var n in Device.Notifications.Shown) sb.AppendLine("notification " + n);
            foreach (var t in Toasts.Skip(toastsShown)) sb.AppendLine("toast: " + t);
            foreach (var s in Intents.Skip(intentsShown)) sb.AppendLine("sent: " + s.Intent);
            foreach (var c in Crashes.Skip(crashesShown)) sb.AppendLine("crash: " + c.GetType().Name + ": " + c.Message);
            toastsShown = Toasts.Count; intentsShown = Intents.Count; crashesShown = Crashes.Count;
            return sb.ToString().TrimEnd();
        }

        static void Describe(StringBuilder sb, View v, int depth)
        {
            if (v.Visibility != ViewStates.Visible) return;
            var state = v.DescribeState();
            var name = IdName(v) ?? (v as PreferenceView)?.Preference.Key;
            bool group = v is ViewGroup and not AdapterView;
            if (!group || name != null || state != null)
            {
                sb.Append(new string(' ', depth * 2)).Append(name ?? "-").Append(' ').Append(v.GetType().Name);
                if (!string.IsNullOrEmpty(state)) sb.Append(": ").Append(state.Replace("\n", " / "));
                sb.AppendLine();
                depth++;
            }
            if (v is AdapterView || v is AutoCompleteTextView { IsPopupShowing: true })
            {
                var items = (v as AdapterView)?.ItemViews() ?? ((AutoCompleteTextView)v).ItemViews().ToList();
                for (int i = 0; i < items.Count; i++)
                {
                    var texts = items[i].SelfAndDescendants().Where(x => x.IsShown).Select(x => x.DescribeState()).Where(x => !string.IsNullOrEmpty(x));
                    sb.Append(new string(' ', depth * 2)).Append('#').Append(i).Append(' ').AppendLine(string.Join(" | ", texts));
                }
                return;
            }
            if (v is ViewGroup g)
                foreach (var c in g.Children.ToList()) Describe(sb, c, depth);
        }

        static IEnumerable<View> Visible(View root) =>
            root == null || root.Visibility != ViewStates.Visible ? Enumerable.Empty<View>()
            : new[] { root }.Concat(root is ViewGroup g ? g.Children.ToList().SelectMany(Visible) : Enumerable.Empty<View>());

        /// <summary>What the user's touches reach: an open dialog takes them all, as a modal dialog does; else the activity on top.</summary>
        static View Touched => TopDialog != null ? TopDialog.ContentView : Top?.ContentView;

        /// <summary>The view the user means by ID: its id name, a preference key, the text it shows, or for a view
        /// without id name its type; while a dialog is open, in the dialog only. ID#N is the Nth (from 0) of the shown views ID names.</summary>
        public static View Find(string id)
        {
            var views = Visible(Touched).ToList();
            (id, var n) = Nth(id);
            var names = new Func<View, bool>[]
            {
                v => IdName(v) == id, v => v is PreferenceView p && (p.Preference.Key == id || p.Preference.Title == id),
                v => v is TextView t && t.Text == id, v => v.DescribeState() == id, v => IdName(v) == null && v.GetType().Name == id
            };
            return names.Select(named => views.Where(named).ToList()).FirstOrDefault(x => x.Count > 0)?.ElementAtOrDefault(n);
        }

        /// <summary>ID#N: ID and N; a plain ID is its first (0).</summary>
        static (string id, int n) Nth(string id)
        {
            var hash = id.LastIndexOf('#');
            return hash > 0 && int.TryParse(id.Substring(hash + 1), out var n) ? (id.Substring(0, hash), n) : (id, 0);
        }

        /// <summary>One line of input: what the user does (tap ID, type ID TEXT, item ID N, long ID [N], check ID N, tab TITLE,
        /// dialog BUTTON, draw ID, back, pull [ID], notification N [ACTION], launch), the scanner and camera see (keys TEXT, scan FILE),
        /// other apps answer (answer ok FILE, answer cancel) and the phone does (ring NUMBER, hangup, pickup, sync,
        /// network wifi|mobile|none, tel NUMBER).</summary>
        public static void Input(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            var rest = parts.Length > 1 ? parts[1] : "";
            var t = rest.Split(' ', 2);
            Exception wrong = null;
            Action input = parts[0] switch
            {
                "tap" => () => Tap(rest),
                "type" => () => Type(t[0], t.Length > 1 ? t[1] : ""),
                "item" => () => Item(t[0], int.Parse(t[1])),
                "long" => () => { if (t.Length > 1) { var list = List(t[0]); list.PerformItemLongClick(Row(list, int.Parse(t[1]))); } else (Find(rest) ?? throw new ArgumentException("Nothing to press: " + rest)).PerformLongClick(); },
                "check" => () => { var list = List(t[0]); list.ItemViews()[Row(list, int.Parse(t[1]))].SelfAndDescendants().OfType<CompoundButton>().First().PerformClick(); },
                "tab" => () => SelectTab(rest),
                "dialog" => () => PressDialog(rest),
                "draw" => () => Draw(Find(rest) ?? throw new ArgumentException("Nothing to draw on: " + rest)),
                "back" => Back,
                "pull" => () => Pull(rest),
                "notification" => () => TapNotification(t[0], t.Length > 1 ? t[1] : null),
                "launch" => () => { if (Top == null) StartLauncher(null); },
                "keys" => () => Keys(System.Text.RegularExpressions.Regex.Unescape(rest)),
                "scan" => () => ZXing.Mobile.MobileBarcodeScanner.ShowToCamera(ExistingFile(rest)),
                "answer" => () => Answer(rest),
                "ring" => () => Device.Phone.Ring(rest),
                "hangup" => () => (Device.Phone.Calls.LastOrDefault() ?? throw new ArgumentException("No call")).SetState(Telecom.CallState.Disconnected),
                "pickup" => () => (Device.Phone.Calls.LastOrDefault(c => c.State is Telecom.CallState.Connecting or Telecom.CallState.Dialing)
                    ?? throw new ArgumentException("No call is dialing")).SetState(Telecom.CallState.Active),
                "sync" => () => Device.Sync.Perform(),
                "network" => () => Device.Network.Change(rest == "none" ? null : Enum.Parse<Net.ConnectivityType>(rest, true)),
                "tel" => () => StartActivity(Application.Context, new Content.Intent("android.intent.action.DIAL", Net.Uri.Parse("tel:" + rest)), (Action<Result, Content.Intent>)null),
                _ => throw new ArgumentException("Unknown input: " + line)
            };
            // A line that names nothing on the screen, or what is not there, is the user's mistake, not the app's crash:
            // what Host throws, in its own methods or in the lambdas above.
            Run(() => { try { input(); } catch (ArgumentException e) when (e.TargetSite?.DeclaringType is { } type && (type == typeof(Host) || type.DeclaringType == typeof(Host))) { wrong = e; } });
            if (wrong != null) throw wrong;
        }

        public static void Tap(string id)
        {
            if (id == "home" && TopDialog == null && Top is AppCompatActivity ac && ac.SupportActionBar?.TapHome() == true) return;
            var menu = TopDialog != null ? Enumerable.Empty<MenuItem>()
                : (OpenMenu?.All() ?? Enumerable.Empty<MenuItem>()).Concat(Top?.OptionsMenu?.All() ?? Enumerable.Empty<MenuItem>());
            var view = Find(id);
            if (view == null)
            {
                var (title, n) = Nth(id);
                var item = menu.Where(x => x.IsVisible && (x.Title == title || x.ItemId.ToString() == title)).ElementAtOrDefault(n)
                    ?? throw new ArgumentException("Nothing to tap: " + id);
                TapMenuItem(item);
                return;
            }
            if (!view.Enabled) return;
            // A tap reaches the nearest view that handles it; in a list that is the list's item.
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.Parent is AdapterView av && v is not AdapterView)
                {
                    if (v.PerformClick()) return;
                    av.PerformItemClick(av.IndexOfChild(v));
                    return;
                }
                if (v.PerformClick()) return;
            }
        }

        public static void Type(string id, string text)
        {
            // A menu item's search box: tapping it opens the box, the user types the query.
            if (TopDialog == null && Top?.OptionsMenu?.All().FirstOrDefault(x => x.IsVisible && x.Title == id && x.ActionView is SearchView) is { } search)
            {
                search.ExpandActionView();
                ((SearchView)search.ActionView).SetQuery(text, false);
                return;
            }
            var view = Find(id) ?? throw new ArgumentException("Nothing to type into: " + id);
            if (view is PreferenceView p) { p.Preference.UserInput(text); return; }
            if (view is not EditText e || !e.Enabled || !e.Focusable) throw new ArgumentException(id + " takes no text");
            e.RequestFocus();
            e.Text = text;
        }

        /// <summary>Types characters as key presses, as a hardware scanner does.</summary>
        public static void Keys(string text)
        {
            foreach (var ch in text)
            {
                var (code, shift) = KeyEvent.ForChar(ch);
                var meta = shift ? MetaKeyStates.ShiftOn : MetaKeyStates.None;
                Top?.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, code) { MetaState = meta });
                Top?.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, code) { MetaState = meta });
            }
        }

        public static void Item(string id, int n)
        {
            var view = Find(id);
            if ((id == "dialog" || view == null) && TopDialog is AlertDialog ad && ad.Items.Count > 0) { ad.PressItem(Row(ad.Items.Count, n)); return; }
            if (view is AutoCompleteTextView { IsPopupShowing: true } box) { box.PerformCompletion(Row(box.ItemViews().Count(), n)); return; }
            var list = List(id, view);
            list.PerformItemClick(Row(list, n));
        }

        static AdapterView List(string id, View view = null) => (view ?? Find(id)) as AdapterView ?? throw new ArgumentException("No list: " + id);

        /// <summary>Item n of the shown items: a phone's user can touch no other.</summary>
        static int Row(AdapterView list, int n) => Row(list.ItemViews().Count, n);
        static int Row(int count, int n) => n >= 0 && n < count ? n : throw new ArgumentException($"No item {n}: {count} shown");

        /// <summary>Turns the paged screen to the page with that title, as tapping its tab does.</summary>
        static void SelectTab(string title)
        {
            foreach (var strip in Visible(Touched).OfType<AndroidX.ViewPager.Widget.PagerTabStrip>())
            {
                var pages = strip.Parent is AndroidX.ViewPager.Widget.ViewPager pager ? pager.Adapter : null;
                for (int i = 0; i < (pages?.Count ?? 0); i++)
                    if (pages.GetPageTitle(i) == title) { strip.SelectTab(i); return; }
            }
            throw new ArgumentException("No tab " + title);
        }

        /// <summary>Pulls the shown list (the one that holds ID, else the first) down from its top, as the user does to refresh it.</summary>
        static void Pull(string id)
        {
            var inside = id.Length == 0 ? null : Find(id) ?? throw new ArgumentException("Nothing to pull: " + id);
            var layout = Visible(Touched).OfType<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>()
                .FirstOrDefault(l => inside == null || l.SelfAndDescendants().Contains(inside)) ?? throw new ArgumentException("No list to pull");
            layout.PullToRefresh();
        }

        /// <summary>Taps the shown notification N, or its action button with that title, as the notification shade does.</summary>
        static void TapNotification(string n, string action)
        {
            var posted = Device.Notifications.Shown.LastOrDefault(x => x.Id.ToString() == n.TrimStart('#')) ?? throw new ArgumentException("No notification " + n);
            if (action == null) Device.Notifications.Tap(posted.Id, posted.Tag);
            else if (posted.Notification.Actions.Any(a => a.Title == action)) Device.Notifications.TapAction(posted.Id, action, posted.Tag);
            else throw new ArgumentException("Notification " + n + " has no action " + action);
        }

        /// <summary>A finger stroke across the middle of the view.</summary>
        static void Draw(View view)
        {
            float w = view.Width, h = view.Height;
            view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, w / 4, h / 2));
            view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Move, w / 2, h / 3));
            view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Move, w * 3 / 4, h / 2));
            view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, w * 3 / 4, h / 2));
        }

        /// <summary>The full path of the file that a line names; a file that is not there is the user's mistake.</summary>
        static string ExistingFile(string name)
        {
            var file = System.IO.Path.GetFullPath(name);
            return System.IO.File.Exists(file) ? file : throw new ArgumentException("No file " + file);
        }

        /// <summary>Answers the app's last request to another app: the camera writes the picture FILE where the app
        /// asked, a picker returns FILE; or the other app is cancelled.</summary>
        static void Answer(string how)
        {
            var sent = Intents.LastOrDefault(x => x.WantsResult) ?? throw new ArgumentException("No request to answer");
            if (how == "cancel") { sent.Answer(Result.Canceled); return; }
            if (!how.StartsWith("ok ")) throw new ArgumentException("answer ok FILE or answer cancel");
            var file = ExistingFile(how.Substring(3));
            if (sent.Intent.GetParcelableExtra(Provider.MediaStore.ExtraOutput) is Net.Uri output)
            {
                System.IO.File.Copy(file, output.Scheme == "file" ? output.Path : AndroidX.Core.Content.FileProvider.GetFileForUri(output).AbsolutePath, true);
                sent.Answer(Result.Ok);
            }
            else sent.Answer(Result.Ok, new Content.Intent().SetData(Net.Uri.FromFile(new Java.IO.File(file))));
        }

        public static void PressDialog(string button)
        {
            if (TopDialog is not AlertDialog d) throw new ArgumentException("No dialog with buttons is open");
            if (d.Press(button)) return;
            if (Enum.TryParse<Content.DialogButtonType>(button, true, out var kind) && d.Press(kind)) return;
            var i = d.Items.ToList().IndexOf(button);
            if (i < 0) throw new ArgumentException("No button or item " + button);
            d.PressItem(i);
        }

        public static void Back()
        {
            if (TopDialog != null) { TopDialog.OnBackPressed(); return; }
            if (OpenMenu != null) { OpenMenu = null; return; }
            var a = Top;
            if (a == null) return;
            if (!a.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Back))) { }
            a.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Back));
        }
    }
}
