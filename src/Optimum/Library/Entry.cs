/*
 * Wraps one EditorFragment in a labelled row. On view creation it registers the editor with the
 * hosting IEditorActivity, creates a container with a computed id, and adds the editor fragment
 * into that container. In compact mode the label sits above the editor, icon buttons sit to the
 * right, and a separator line sits below. Otherwise the label sits above a row holding the editor
 * and one square text button for each of IShowChoice, ISuggest, IDetail and IActions the editor
 * implements. Clicks are forwarded to the editor, and its EnabledChanged event recolors the label
 * and shows or hides buttons.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gestures;
using Android.Text;
using Android.Util;
using AndroidX.Core.Widget;
using Android.Views;
using AndroidX.Fragment.App;
using Android.Widget;

namespace Optimum.Library
{
    internal class Entry : Fragment
    {
        #region data

        /// <summary>
        /// Container ids are 1000 plus the editor count after registering, so the first editor gets
        /// 1001 and the second 1002. Add(id, Editor) must find this row's container under that id.
        /// </summary>
        const int InitialId = 1000;
        /// <summary>
        /// Starting button side in dp; editor_LayoutChange later resizes the buttons to the
        /// editor's height.
        /// </summary>
        const int InitialButtonSize = 32;
        const string ShowChoiceButtonText = "...";
        const string SuggestButtonText = "A";
        const string DetailButtonText = "?";
        const string ShowActionsButtonText = "!";

        private TextView label;
        /// <summary>
        /// Buttons stay null unless the editor implements the matching interface, and separator
        /// stays null outside compact mode, hence the null checks wherever they are used.
        /// </summary>
        private Button showChoice;
        private Button suggest;
        private Button detail;
        private Button showActions;
        private View separator;
        /// <summary>
        /// Stored apart from the view so it can be set before OnCreateView; SetSeparatorVisible
        /// applies it once separator exists.
        /// </summary>
        private bool _separatorVisible = true;

        #endregion

        #region construction

        public Entry(EditorFragment editor) : base()
        {
            // A null editor is rejected at construction, so Editor is non-null everywhere else.
            Editor = editor ?? throw new ArgumentNullException(nameof(editor));
        }

        #endregion

        #region properties

        public EditorFragment Editor { get; private set; }

        public bool SeparatorVisible
        {
            get
            {
                return _separatorVisible;
            }
            set
            {
                _separatorVisible = value;
                SetSeparatorVisible();
            }
        }

        #endregion

        #region methods

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            LinearLayout view = null;

            try
            {
                var id = InitialId;

                // Registering before reading Editors.Count makes the count include this editor. A
                // host that is not an IEditorActivity throws, the catch reports it, and null is
                // returned as the view.
                if (Activity is IEditorActivity activity)
                {
                    activity.AddEditor(Editor);
                    id = id + activity.Editors.Count;
                }
                else
                    throw new Exception("Activity is not IEditorActivity.");

                view = new LinearLayout(Activity);
                view.Orientation = Orientation.Vertical;

                // 8 dp, used as the horizontal padding, the label's top margin and the editor's
                // bottom margin.
                var p = Tools.Dp2Px(Resources, 8);

                view.SetPadding(p, 0, p, 0);

                // Compact mode is taken from a PageActivity host; any other host gets the full
                // layout.
                var isCompact = false;

                if (Activity is PageActivity pageActivity)
                    isCompact = pageActivity.Compact;

                if (isCompact)
                {
                    var horizontalLayout = new LinearLayout(Activity);
                    horizontalLayout.Orientation = Orientation.Horizontal;
                    view.AddView(horizontalLayout);

                    // Width 0 with weight 1 gives this column all width left after the icon
                    // buttons, which keep their fixed 60 dp.
                    var compactLayout2 = new LinearLayout(Activity);
                    compactLayout2.Orientation = Orientation.Vertical;
                    compactLayout2.LayoutParameters = new LinearLayout.LayoutParams(
                        0,
                        ViewGroup.LayoutParams.WrapContent)
                    {
                        Weight = 1
                    };
                    horizontalLayout.AddView(compactLayout2);

                    label = new TextView(Activity);
                    AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(label, Android.Resource.Style.TextAppearanceSmall);
                    label.Text = Editor.Label;

                    label.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                        ViewGroup.LayoutParams.WrapContent)
                    {
                        TopMargin = p
                    };

                    compactLayout2.AddView(label);

                    // In this branch the container gets no LayoutChange handler, so nothing is
                    // resized to the editor's height.
                    var editorLayout = new LinearLayout(Activity);
                    editorLayout.Orientation = Orientation.Vertical;
                    editorLayout.Id = id;
                    editorLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.WrapContent)
                    {
                        BottomMargin = p
                    };

                    Editor.EnabledChanged += editor_EnabledChanged;

                    // Commit only schedules the transaction; editorLayout is attached below before
                    // the fragment is placed into it.
                    Activity.SupportFragmentManager.BeginTransaction().Add(id, Editor).Commit();

                    compactLayout2.AddView(editorLayout);

                    // Compact mode turns Detail into an info icon and each action into its own
                    // icon. The action list is read once here, unlike the full layout, which reads
                    // it on every click.
                    if (Editor is IDetail)
                        horizontalLayout.AddView(new CompactButton(Activity, Resource.Drawable.blue_info_outline_24, ((IDetail)Editor).Detail));

                    if (Editor is IActions actions)
                    {
                        foreach (var item in actions.GetActions())
                            horizontalLayout.AddView(new CompactButton(Activity, item.IconId, item.Action));
                    }

                    // 1 dp line under the row; SeparatorVisible controls whether it is shown.
                    separator = new View(Activity);
                    separator.SetBackgroundResource(Resource.Color.LightBlueGrayBorders);
                    separator.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Tools.Dp2Px(Resources, 1));
                    view.AddView(separator);
                }
                else
                {
                    label = new TextView(Activity);
                    AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(label, Android.Resource.Style.TextAppearanceSmall);
                    label.Text = Editor.Label;

                    label.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                        ViewGroup.LayoutParams.WrapContent)
                    {
                        TopMargin = p
                    };
                    view.AddView(label);

                    var horizontalLayout = new LinearLayout(Activity);
                    horizontalLayout.Orientation = Orientation.Horizontal;
                    horizontalLayout.LayoutParameters = new LinearLayout.LayoutParams(
                        ViewGroup.LayoutParams.MatchParent,
                        ViewGroup.LayoutParams.MatchParent)
                    {
                        BottomMargin = p
                    };
                    view.AddView(horizontalLayout);

                    // The container takes the remaining width, and its LayoutChange resizes the
                    // buttons to match its height.
                    var layout = new LinearLayout(Activity);
                    layout.Orientation = Orientation.Vertical;
                    layout.LayoutParameters = new LinearLayout.LayoutParams(
                        0,
                        ViewGroup.LayoutParams.WrapContent)
                    {
                        Weight = 1
                    };
                    layout.Id = id;
                    layout.LayoutChange += editor_LayoutChange;

                    Editor.EnabledChanged += editor_EnabledChanged;

                    Activity.SupportFragmentManager.BeginTransaction().Add(id, Editor).Commit();

                    horizontalLayout.AddView(layout);

                    // Buttons get 4 dp gaps and start as 32 dp squares until the first layout pass
                    // reports the editor's real size.
                    p = Tools.Dp2Px(Resources, 4);
                    var s = Tools.Dp2Px(Resources, InitialButtonSize);

                    // Buttons are added in a fixed order: choice, suggest, detail, actions.
                    if (Editor is IShowChoice)
                    {
                        showChoice = new Button(Activity, ShowChoiceButtonText);

                        showChoice.LayoutParameters = new LinearLayout.LayoutParams(s, s)
                        {
                            LeftMargin = p
                        };

                        showChoice.Click += showChoice_Click;
                        horizontalLayout.AddView(showChoice);
                    }

                    if (Editor is ISuggest)
                    {
                        suggest = new Button(Activity, SuggestButtonText);

                        suggest.LayoutParameters = new LinearLayout.LayoutParams(s, s)
                        {
                            LeftMargin = p
                        };

                        suggest.Click += suggest_Click;
                        horizontalLayout.AddView(suggest);
                    }

                    if (Editor is IDetail)
                    {
                        detail = new Button(Activity, DetailButtonText);

                        detail.LayoutParameters = new LinearLayout.LayoutParams(s, s)
                        {
                            LeftMargin = p
                        };

                        detail.Click += detail_Click;
                        horizontalLayout.AddView(detail);
                    }

                    if (Editor is IActions)
                    {
                        showActions = new Button(Activity, ShowActionsButtonText);

                        showActions.LayoutParameters = new LinearLayout.LayoutParams(s, s)
                        {
                            LeftMargin = p
                        };

                        showActions.Click += showActions_Click;
                        horizontalLayout.AddView(showActions);
                    }

                }

                // Called once directly so the label color and button visibility match the editor's
                // current state before any EnabledChanged is raised.
                editor_EnabledChanged(Editor, new EventArgs());
                SetSeparatorVisible();
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }

            return view;
        }

        /// <summary>
        /// Uses e.Bottom as the button side. The container sits at the top of its row, so this is
        /// its height; for example, a 120 px editor gives 120 × 120 px buttons with 4 dp gaps.
        /// </summary>
        private void editor_LayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
            try
            {
                var p = Tools.Dp2Px(Resources, 4);

                if (showChoice != null)
                    showChoice.LayoutParameters = new LinearLayout.LayoutParams(e.Bottom, e.Bottom)
                    {
                        LeftMargin = p
                    };

                if (suggest != null)
                    suggest.LayoutParameters = new LinearLayout.LayoutParams(e.Bottom, e.Bottom)
                    {
                        LeftMargin = p
                    };

                if (detail != null)
                    detail.LayoutParameters = new LinearLayout.LayoutParams(e.Bottom, e.Bottom)
                    {
                        LeftMargin = p
                    };

                if (showActions != null)
                    showActions.LayoutParameters = new LinearLayout.LayoutParams(e.Bottom, e.Bottom)
                    {
                        LeftMargin = p
                    };
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        /// <summary>
        /// Disabled or read-only hides choice and suggest, while actions hide only when disabled.
        /// This handler never touches the detail button or the compact icon buttons, and the label
        /// color follows Enabled alone.
        /// </summary>
        private void editor_EnabledChanged(object sender, EventArgs e)
        {
            try
            {
                if (Editor.Enabled)
                    label.SetTextColor(Colors.TextDefault.ToAndroid());
                else
                    label.SetTextColor(Colors.TextDisabled.ToAndroid());

                if (showChoice != null)
                    if (Editor.Enabled && !Editor.ReadOnly)
                        showChoice.Visibility = ViewStates.Visible;
                    else
                        showChoice.Visibility = ViewStates.Gone;

                if (suggest != null)
                    if (Editor.Enabled && !Editor.ReadOnly)
                        suggest.Visibility = ViewStates.Visible;
                    else
                        suggest.Visibility = ViewStates.Gone;

                if (showActions != null)
                    if (Editor.Enabled)
                        showActions.Visibility = ViewStates.Visible;
                    else
                        showActions.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        /// <summary>
        /// The cast holds because this button exists only when Editor implements IShowChoice; the
        /// other click handlers follow the same pattern.
        /// </summary>
        private void showChoice_Click(object sender, EventArgs e)
        {
            try
            {
                ((IShowChoice)Editor).ShowChoice();
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        private void suggest_Click(object sender, EventArgs e)
        {
            try
            {
                ((ISuggest)Editor).Suggest();
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        private void detail_Click(object sender, EventArgs e)
        {
            try
            {
                ((IDetail)Editor).Detail();
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        private void showActions_Click(object sender, EventArgs e)
        {
            try
            {
                // Actions are read again on each click and listed in a ChoiceDialog titled with
                // the editor's label.
                var items = ((IActions)Editor).GetActions();
                var iconItems = new List<ChoiceDialog.IconItem>();

                foreach (var i in items)
                    iconItems.Add(new ChoiceDialog.IconItem(i.Text, i.IconId, i.Action));

                ChoiceDialog.Show(Activity, Editor.Label, null, iconItems);
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        /// <summary>
        /// Does nothing before OnCreateView or outside compact mode, because separator is null
        /// then.
        /// </summary>
        private void SetSeparatorVisible()
        {
            if (separator != null)
                if (SeparatorVisible)
                    separator.Visibility = ViewStates.Visible;
                else
                    separator.Visibility = ViewStates.Gone;
        }

        #endregion

        /// <summary>
        /// Icon button for compact rows: 60 dp wide, full row height, with the theme's
        /// selectable-item background, running the action given at construction on each click.
        /// </summary>
        class CompactButton : ImageButton
        {
            #region data

            Action action;

            #endregion

            #region construction

            public CompactButton(Context context, int resourceId, Action action) :
                base(context)
            {
                this.SetImageResource(resourceId);
                this.LayoutParameters = new LinearLayout.LayoutParams(Tools.Dp2Px(Resources, 60), ViewGroup.LayoutParams.MatchParent);

                var typedValue = new TypedValue();
                // Resolves the theme attribute to its final drawable resource id, following
                // references because resolveRefs is true.
                context.Theme.ResolveAttribute(Android.Resource.Attribute.SelectableItemBackground, typedValue, true);
                this.SetBackgroundResource(typedValue.ResourceId);

                this.action = action;

                Click += this_Click;
            }

            #endregion

            #region methods

            /// <summary>
            /// Exceptions thrown by the action are reported through Messaging.ShowError rather than
            /// propagated.
            /// </summary>
            private void this_Click(object sender, EventArgs e)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Messaging.ShowError(ex);
                }
            }

            #endregion
        }
    }
}
