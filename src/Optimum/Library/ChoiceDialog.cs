/*
 * Shows a modal list of choices, each running its own action when tapped, either as a plain
 * tappable list or as radio buttons with one preselected. Each public Show overload checks its
 * arguments, places them in static fields and then constructs a ChoiceDialog, whose constructor
 * copies those values into instance fields, clears the statics and builds and shows the dialog.
 * The static fields are therefore only a hand-off from Show to the constructor and must be set
 * immediately before each construction. Exceptions raised while building the dialog or running an
 * action are passed to Messaging.ShowError, not thrown to the caller.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content.Resources;
using AndroidX.Core.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using static Android.Graphics.Paint;
using Xamarin.Essentials;
using Android.Graphics.Drawables;

namespace Optimum.Library
{
    class ChoiceDialog
    {
        /// <summary>
        /// One choice with a text label and the action to run when it is tapped; both are required,
        /// and the constructor throws ArgumentNullException when the text has no value or the
        /// action is null.
        /// </summary>
        public class Item
        {
            public Item(string text, Action action)
            {
                if (!text.HasValue()) throw new ArgumentNullException(nameof(text));
                if (action == null) throw new ArgumentNullException(nameof(action));
                Text = text;
                Action = action;
            }

            public string Text { get; private set; }
            public Action Action { get; private set; }
        }

        /// <summary>
        /// Like Item, but also carries a drawable resource id that is drawn to the left of the
        /// label.
        /// </summary>
        public class IconItem
        {
            public IconItem(string text, int iconId, Action action)
            {
                if (!text.HasValue()) throw new ArgumentNullException(nameof(text));
                if (action == null) throw new ArgumentNullException(nameof(action));
                Text = text;
                IconId = iconId;
                Action = action;
            }

            public string Text { get; private set; }
            public int IconId { get; private set; }
            public Action Action { get; private set; }
        }

        /// <summary>
        /// Values staged by Show for the next constructor call; the constructor resets each one to
        /// null after copying it.
        /// </summary>
        private static string _title;
        private static int? _iconId;
        private static List<Item> _items;
        private static List<IconItem> _iconItems;
        private static int? _selectedItem;
        private static bool? _radioButtons;

        /// <summary>
        /// Per-dialog copies of the staged values; exactly one of items and iconItems is expected
        /// to be non-null, and radioButtons must have a value.
        /// </summary>
        private string title;
        private int? iconId;
        private List<Item> items;
        private List<IconItem> iconItems;
        private int? selectedItem;
        private bool? radioButtons;

        /// <summary>
        /// Takes its input only from the static fields set by Show, not from parameters, so
        /// constructing it directly without calling Show first would find them null. The context
        /// must be an Activity, because its LayoutInflater is used.
        /// </summary>
        public ChoiceDialog(Context context)
        {
            try
            {
                title = _title;
                iconId = _iconId;
                items = _items;
                iconItems = _iconItems;
                selectedItem = _selectedItem;
                radioButtons = _radioButtons;
                // Clearing the statics here keeps a list or selection from one call from leaking
                // into the next; the overloads that take no selection never set _selectedItem, so
                // they rely on this reset.
                _title = null;
                _iconId = null;
                _items = null;
                _iconItems = null;
                _selectedItem = null;
                _radioButtons = null;
                var builder = new AlertDialog.Builder(new ContextThemeWrapper(context, Resource.Style.AlertLightDialog));
                var dialog = builder.Create();
                var view = ((Activity)context).LayoutInflater.Inflate(Resource.Layout.choice, null);
                dialog.SetTitle(title);
                if (iconId != null) dialog.SetIcon((int)iconId);
                View tempView;
                // The dialog can sit above other apps: from Android O it uses ApplicationOverlay
                // and on M through N it uses SystemAlert, but only when overlay permission is
                // granted. Below M it always uses SystemAlert, because no runtime permission check
                // exists there.
                if (Settings.AndroidVersion >= BuildVersionCodes.O)
                {
                    if (Android.Provider.Settings.CanDrawOverlays(context)) dialog.Window.SetType(WindowManagerTypes.ApplicationOverlay);
                }
                else if (Settings.AndroidVersion >= BuildVersionCodes.M)
                {
                    if (Android.Provider.Settings.CanDrawOverlays(context)) dialog.Window.SetType(WindowManagerTypes.SystemAlert);
                }
                else dialog.Window.SetType(WindowManagerTypes.SystemAlert);
                var padding = Tools.Dp2Px(context.Resources, 8);
                var divider = ResourcesCompat.GetDrawable(context.Resources, Resource.Color.divider, null);
                var innerLayout = view.FindViewById<LinearLayout>(Resource.Id.layout);
                // Only one list is filled, so the Item list takes priority and the IconItem list
                // is used only when the Item list is null.
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        var radioButton = new RadioButton(context);
                        TextViewCompat.SetTextAppearance(radioButton, Android.Resource.Style.TextAppearanceMedium);
                        radioButton.SetPadding(0, padding, padding, padding);
                        // In radio mode the normal radio circle stays and the row is indented by
                        // the padding. In plain-list mode the circle is replaced by a transparent
                        // drawable, and the row shows the divider colour only while pressed.
                        if (radioButtons.Value)
                        {
                            radioButton.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent) { LeftMargin = padding };
                        }
                        else
                        {
                            radioButton.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                            var pressedDrawable = new StateListDrawable();
                            pressedDrawable.AddState(new int[] { Android.Resource.Attribute.StatePressed }, divider);
                            pressedDrawable.AddState(new int[] { }, ResourcesCompat.GetDrawable(context.Resources, Android.Resource.Color.Transparent, null));
                            radioButton.Background = pressedDrawable;
                            radioButton.SetButtonDrawable(ResourcesCompat.GetDrawable(context.Resources, Android.Resource.Color.Transparent, null));
                            radioButton.SetPadding(padding, padding, padding, padding);
                        }
                        radioButton.Text = item.Text;
                        // The dialog is dismissed before the action runs, so an action that opens
                        // another dialog is not covered by this one, and an exception from the
                        // action is still shown through Messaging.ShowError.
                        radioButton.Click += (a, b) =>
                        {
                            try
                            {
                                dialog.Dismiss();
                                item.Action();
                            }
                            catch (Exception ex)
                            {
                                Messaging.ShowError(ex);
                            }
                        };
                        // The row is checked only in radio mode and only when its position in the
                        // list equals selectedItem. A selectedItem outside the list range leaves
                        // every row unchecked.
                        if (radioButtons.Value && selectedItem != null && items.IndexOf(item) == selectedItem) radioButton.Checked = true;
                        innerLayout.AddView(radioButton);
                        // After each row comes a 1 dp line in the divider colour, which separates
                        // the rows.
                        tempView = new View(context);
                        tempView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, Tools.Dp2Px(context.Resources, 1));
                        tempView.SetBackgroundResource(Resource.Color.divider);
                        innerLayout.AddView(tempView);
                    }
                }
                else
                {
                    foreach (var item in iconItems)
                    {
                        var radioButton = new RadioButton(context);
                        TextViewCompat.SetTextAppearance(radioButton, Android.Resource.Style.TextAppearanceMedium);
                        radioButton.SetPadding(0, padding, padding, padding);
                        if (radioButtons.Value)
                        {
                            radioButton.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent) { LeftMargin = padding };
                        }
                        else
                        {
                            radioButton.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                            var pressedDrawable = new StateListDrawable();
                            pressedDrawable.AddState(new int[] { Android.Resource.Attribute.StatePressed }, divider);
                            pressedDrawable.AddState(new int[] { }, ResourcesCompat.GetDrawable(context.Resources, Android.Resource.Color.Transparent, null));
                            radioButton.Background = pressedDrawable;
                            radioButton.SetButtonDrawable(ResourcesCompat.GetDrawable(context.Resources, Android.Resource.Color.Transparent, null));
                            radioButton.SetPadding(padding, padding, padding, padding);
                        }
                        // The label goes through Tools.Arguments with a single placeholder, not
                        // straight into Text as in the Item branch.
                        radioButton.Text = Tools.Arguments("{0}", item.Text);
                        // The icon is placed at the start of the row at its own size, with a
                        // 25-pixel gap before the text.
                        radioButton.SetCompoundDrawablesWithIntrinsicBounds(item.IconId, 0, 0, 0);
                        radioButton.CompoundDrawablePadding = 25;
                        radioButton.Click += (a, b) =>
                        {
                            try
                            {
                                dialog.Dismiss();
                                item.Action();
                            }
                            catch (Exception ex)
                            {
                                Messaging.ShowError(ex);
                            }
                        };
                        if (radioButtons.Value && selectedItem != null && iconItems.IndexOf(item) == selectedItem) radioButton.Checked = true;
                        innerLayout.AddView(radioButton);
                        tempView = new View(context);
                        tempView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, Tools.Dp2Px(context.Resources, 1));
                        tempView.SetBackgroundResource(Resource.Color.divider);
                        innerLayout.AddView(tempView);
                    }
                }
                // Every row added a trailing divider, so the last child is always a divider, and
                // removing it leaves none under the final row. For example, three items give six
                // children, and this leaves five. Show rejects empty lists, so at least one
                // divider exists to remove.
                innerLayout.RemoveViewAt(innerLayout.ChildCount - 1);
                dialog.SetView(view);
                dialog.Show();
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        /// <summary>
        /// Shows a plain tappable list without radio buttons. It throws ArgumentNullException when
        /// the title has no value or the list is null or empty.
        /// </summary>
        public static void Show(Context context, string title, int? iconId, List<Item> items)
        {
            if (!title.HasValue()) throw new ArgumentNullException(nameof(title));
            if (items == null || !items.Any()) throw new ArgumentNullException(nameof(items));
            _title = title;
            _iconId = iconId;
            _items = items;
            _radioButtons = false;
            new ChoiceDialog(context);
        }

        /// <summary>
        /// Same as the overload below with no title icon.
        /// </summary>
        public static void Show(Context context, string title, List<IconItem> items) => Show(context, title, null, items);

        public static void Show(Context context, string title, int? iconId, List<IconItem> items)
        {
            if (!title.HasValue()) throw new ArgumentNullException(nameof(title));
            if (items == null || !items.Any()) throw new ArgumentNullException(nameof(items));
            _title = title;
            _iconId = iconId;
            _iconItems = items;
            _radioButtons = false;
            new ChoiceDialog(context);
        }

        /// <summary>
        /// Shows radio buttons with the row at index selectedItem checked; a null selectedItem
        /// checks no row.
        /// </summary>
        public static void Show(Context context, string title, int? iconId, List<Item> items, int? selectedItem)
        {
            if (!title.HasValue()) throw new ArgumentNullException(nameof(title));
            if (items == null || !items.Any()) throw new ArgumentNullException(nameof(items));
            _title = title;
            _iconId = iconId;
            _items = items;
            _selectedItem = selectedItem;
            _radioButtons = true;
            new ChoiceDialog(context);
        }

        public static void Show(Context context, string title, int? iconId, List<IconItem> items, int? selectedItem)
        {
            if (!title.HasValue()) throw new ArgumentNullException(nameof(title));
            if (items == null || !items.Any()) throw new ArgumentNullException(nameof(items));
            _title = title;
            _iconId = iconId;
            _iconItems = items;
            _selectedItem = selectedItem;
            _radioButtons = true;
            new ChoiceDialog(context);
        }
    }
}
