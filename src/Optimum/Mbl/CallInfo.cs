/*
 * Shows the call held in PhoneService.OngoingCall and lets the user answer or end it, either from
 * this screen or from the notification actions. OnCreate builds the views and registers the
 * instance in PhoneService.activity. OnCreate and OnResume both call ShowCall, which reads the
 * current call afresh each time. Answer and HangUp are static and act on OngoingCall, so
 * CallActionReceiver can use them when no screen exists.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Telecom;
using Android.Views;
using Android.Widget;

namespace Optimum.Mbl
{
#pragma warning disable CA1416
  // The call screen that PhoneService opens for its current call: who calls (or the conference),
  // the number, and the answer and hang-up buttons. It is built in code, like DetailInfo, so it
  // needs no layout. PhoneService.activity holds the instance on screen.
  [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden, ExcludeFromRecents = true)]
  class CallInfo : Activity
  {
    /// <summary>
    /// Null until OnCreate builds the views. ShowCall returns at once while it is null, so a call
    /// to ShowCall that comes too early does nothing.
    /// </summary>
    LinearLayout layout;
    TextView text1;
    TextView text2;
    TextView text3;
    /// <summary>
    /// Shows the formatted number only when text1 already holds a name, so the number is never
    /// shown twice.
    /// </summary>
    TextView number;
    ImageView answer;

    protected override void OnCreate(Bundle savedInstanceState)
    {
      try
      {
        base.OnCreate(savedInstanceState);
        Library.Language.SetUiLanguage(Settings.Language);
        // Registered before the views exist. Anything that reaches the instance through
        // PhoneService meets the layout guard in ShowCall until the views are built.
        PhoneService.activity = this;

        layout = new LinearLayout(this);
        layout.Orientation = Orientation.Vertical;
        layout.SetGravity(GravityFlags.Center);
        layout.SetPadding(Library.Tools.Dp2Px(Resources, 16), 0, Library.Tools.Dp2Px(Resources, 16), 0);

        text1 = new TextView(this);
        text1.Gravity = GravityFlags.Center;
        text1.TextSize = 26;
        text1.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
        layout.AddView(text1);

        text2 = new TextView(this);
        text2.Gravity = GravityFlags.Center;
        AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(text2, Android.Resource.Style.TextAppearanceLarge);
        layout.AddView(text2);

        text3 = new TextView(this);
        text3.Gravity = GravityFlags.Center;
        AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(text3, Android.Resource.Style.TextAppearanceLarge);
        layout.AddView(text3);

        number = new TextView(this);
        number.Gravity = GravityFlags.Center;
        AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(number, Android.Resource.Style.TextAppearanceLarge);
        layout.AddView(number);

        var buttons = new LinearLayout(this);
        buttons.Orientation = Orientation.Horizontal;
        buttons.SetGravity(GravityFlags.Center);
        buttons.SetPadding(0, Library.Tools.Dp2Px(Resources, 32), 0, 0);
        layout.AddView(buttons);

        answer = new ImageView(this);
        answer.SetImageResource(Resource.Drawable.OptCalling);
        answer.SetPadding(Library.Tools.Dp2Px(Resources, 24), 0, Library.Tools.Dp2Px(Resources, 24), 0);
        // The handlers act on whatever call PhoneService holds at click time, not on the call that
        // was shown when the screen was built.
        answer.Click += (sender, e) => Answer();
        buttons.AddView(answer);

        var hangUp = new ImageView(this);
        hangUp.SetImageResource(Resource.Drawable.ImgRedSmallClose);
        hangUp.SetPadding(Library.Tools.Dp2Px(Resources, 24), 0, Library.Tools.Dp2Px(Resources, 24), 0);
        hangUp.Click += (sender, e) => HangUp();
        buttons.AddView(hangUp);

        SetContentView(layout);
        ShowCall();
      }
      catch (Exception ex)
      {
        Library.Messaging.ShowError(ex);
      }
    }

    protected override void OnResume()
    {
      try
      {
        base.OnResume();
        // The call may have changed or ended while the screen was hidden, so it is shown afresh.
        ShowCall();
      }
      catch (Exception ex)
      {
        Library.Messaging.ShowError(ex);
      }
    }

    // PhoneService restarts the screen with ClearTop, so the new instance may already have taken
    // the field when the old one is destroyed.
    protected override void OnDestroy()
    {
      base.OnDestroy();
      if (PhoneService.activity == this)
        PhoneService.activity = null;
    }

    // The screen follows PhoneService.OngoingCall and closes when no call is left. A call without
    // a number is the conference; a caller without a name shows the formatted number.
    public void ShowCall()
    {
      if (layout == null)
        return;
      var call = PhoneService.OngoingCall;
      if (call == null)
      {
        Finish();
        return;
      }
      string formattedNumber = PhoneService.FormatPhone(call.Number);
      // Example: Number "123" with Text1 "Jonas" puts "Jonas" in text1 and the formatted 123 in
      // number. With Text1 empty, text1 shows the formatted number and number is hidden. With an
      // empty Number, text1 shows the conference label.
      if (!Library.Tools.HasValue(call.Number))
        ShowText(text1, Resx.Optimum.Mbl.PhoneService.conferenceCall);
      else
        ShowText(text1, Library.Tools.HasValue(call.Text1) ? call.Text1 : formattedNumber);
      ShowText(text2, call.Text2);
      ShowText(text3, call.Text3);
      ShowText(number, Library.Tools.HasValue(call.Text1) ? formattedNumber : null);
      // ToColor yields a nullable colour. When CntColor gives none, the page takes
      // PageBackgroundCompact.
      layout.SetBackgroundColor(Library.Tools.ToAndroid(Library.Tools.ToColor(call.CntColor) ?? Library.Colors.PageBackgroundCompact));
      // The transparent branch is needed because the same views are reused for later calls and
      // would otherwise keep the last company colour.
      if (call.CmpColor != null)
        text2.SetBackgroundColor(Library.Tools.ToAndroid(Library.Tools.ToColor(call.CmpColor).Value));
      else
        text2.SetBackgroundColor(Android.Graphics.Color.Transparent);
      answer.Visibility = call.State == CallState.Ringing ? ViewStates.Visible : ViewStates.Gone;
    }

    static void ShowText(TextView view, string text)
    {
      view.Text = text;
      // Hidden views take no room, so the centred column closes up around the lines that have
      // text.
      view.Visibility = Library.Tools.HasValue(text) ? ViewStates.Visible : ViewStates.Gone;
    }

    public static void FinishActivity()
    {
      var activity = PhoneService.activity;
      // The field is cleared before Finish, so PhoneService stops reaching the closing screen and
      // the check in OnDestroy finds nothing left to clear. When no screen is open, nothing else
      // happens.
      PhoneService.activity = null;
      activity?.Finish();
    }

    static void Answer()
    {
      var call = PhoneService.OngoingCall;
      // The null-conditional makes a missing call count as not ringing, so a late tap does
      // nothing.
      if (call?.State == CallState.Ringing)
        call.Call.Answer(VideoProfileState.AudioOnly);
    }

    // A ringing call is rejected; any other call is disconnected.
    static void HangUp()
    {
      var call = PhoneService.OngoingCall;
      if (call == null)
        return;
      // Reject(false, "") declines the call without sending a text reply.
      if (call.State == CallState.Ringing)
        call.Call.Reject(false, "");
      else
        call.Call.Disconnect();
    }

    // Receives the answer and decline actions of the call notification.
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class CallActionReceiver : BroadcastReceiver
    {
      public override void OnReceive(Context context, Intent intent)
      {
        try
        {
          // A null intent, or any other action, is ignored.
          if (intent?.Action == PhoneService.AcceptCall)
            Answer();
          else if (intent?.Action == PhoneService.DeclineCall)
            HangUp();
        }
        catch (Exception ex)
        {
          Library.Messaging.ShowError(ex);
        }
      }
    }
  }
}
