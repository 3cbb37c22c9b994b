/*
 * Creates a non-focusable button with a rounded background that changes between the pressed and
 * default colors from Colors, medium text appearance, the ButtonText color and zero padding.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using AndroidX.Core.Widget;
using Exception = System.Exception;

namespace Optimum.Library;

class Button : Android.Widget.Button
{
    public Button(Context context, string text) : base(context)
    {
        // Any text for which Tools.HasValue reports no value is rejected with
        // ArgumentNullException.
        if (!Tools.HasValue(text)) throw new ArgumentNullException(nameof(text));
        Text = text;
        Focusable = false;
        GradientDrawable pressedBackground = new();
        pressedBackground.SetColor(Tools.ToAndroid(Colors.ButtonBackgroundPressed));
        pressedBackground.SetCornerRadius(Tools.Dp2Px(Resources, Tools.CornerRadiusDP));
        GradientDrawable normalBackground = new();
        normalBackground.SetColor(Tools.ToAndroid(Colors.ButtonBackgroundDefault));
        normalBackground.SetCornerRadius(Tools.Dp2Px(Resources, Tools.CornerRadiusDP));
        StateListDrawable stateList = new();
        // The pressed entry must come before the empty state set, which matches every state.
        stateList.AddState(new int[] { Android.Resource.Attribute.StatePressed }, pressedBackground);
        stateList.AddState(new int[] { }, normalBackground);
        Background = stateList;
        TextViewCompat.SetTextAppearance(this, Android.Resource.Style.TextAppearanceMedium);
        SetTextColor(Tools.ToAndroid(Colors.ButtonText));
        SetPadding(0, 0, 0, 0);
    }
}
