/*
 * Runs as the Android in-call service: when the telecom system hands it a call, it looks the
 * caller's number up in local SQLite tables (employees first, then contact persons, then
 * companies), can mirror the match into the device contacts, and shows a call screen and a
 * call-style notification. AllCalls and OngoingCall are static so the CallInfo activity and the
 * notification code read the same state this service writes. OnCallAdded builds and registers an
 * OngoingCall and then calls StartCallInfo; OnCallRemoved drops disconnected calls and either
 * picks the next current call or closes the screen through a broadcast. Each of these changes also
 * posts the current number and matched ids to a server procedure in the background. The nested
 * Contact class caches the device contacts, joined from several provider queries, and writes
 * changes back as batched content provider operations.
 */
using Android.Content;
using Android.Provider;
using Android.Database;
using System.Collections.Generic;
using System.Linq;
using Android.Telecom;
using Android.Net;
using Android.Graphics;
using System;
using AndroidX.Core.Content.Pm;
using Android.App;

namespace Optimum.Mbl
{
#pragma warning disable CA1416
  /// <summary>
  /// The bind permission and the IN_CALL_SERVICE_UI meta-data let the telecom system bind this
  /// service as the in-call user interface and deliver OnCallAdded and OnCallRemoved to it.
  /// </summary>
  [Service(Exported = true, Permission = "android.permission.BIND_INCALL_SERVICE")]
  [MetaData("android.telecom.IN_CALL_SERVICE_UI", Value = "true")]
  [IntentFilter(new[] { "android.telecom.InCallService" })]

  class PhoneService : InCallService
  {
    // NormalizePhoneNo keeps this as its only non-digit character, and only at the first position
    // after trimming.
    public const string Plus = "+";
    // AcceptCall and DeclineCall are set as actions on the intents that the notification buttons
    // send to CallInfo.CallActionReceiver. They also make the two PendingIntents distinct even
    // though both use request code 0.
    public const string AcceptCall = "acceptCall";
    public const string DeclineCall = "declineCall";

    // Every call this service is tracking. Entries are added in OnCallAdded and removed in
    // OnCallRemoved once their State is Disconnected. Calls with no number get special handling in
    // several places.
    public static List<OngoingCall> AllCalls { get; set; } = new List<OngoingCall>();
    // The call the screen and notification show. OnCallAdded sets it to the newest call.
    // OnCallRemoved sets it to the first call without a number, or else the first remaining call,
    // or null when none remain.
    public static OngoingCall OngoingCall { get; private set; } = null;

    public static CallInfo activity = null;

    // Set the first time StartCallInfo runs, so the null check there keeps the receiver from being
    // registered again for this service instance.
    FinishReceiver finishReceiver = null;

    // Not exported, so the "FinishCallInfo" action sent by FinishCallInfo reaches it from within
    // the app.
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] { "FinishCallInfo" })]
    public class FinishReceiver : BroadcastReceiver
    {
      // Closes the CallInfo screen and then unregisters this receiver, so one broadcast ends one
      // registration. Any exception from either step is swallowed.
      public override void OnReceive(Context context, Intent intent)
      {
        try
        {
          CallInfo.FinishActivity();
          context.UnregisterReceiver(this);
        }
        catch { }
      }
    }

    // Reads the number, handles duplicates, and looks for a match in the employee, contact person
    // and company tables in that order. The first match fills the display texts, colors and ids.
    // The method then posts the ids to the server, registers a new OngoingCall and shows the
    // screen. Any exception is shown through ShowError rather than thrown back to the telecom
    // system.
    public override void OnCallAdded(Call call)
    {
      try
      {
        base.OnCallAdded(call);
        // Applies the configured language before any Resx string is read, so the notification
        // built later uses that language.
        Library.Language.SetUiLanguage(Settings.Language);

        // For a tel: handle the scheme-specific part is the number without the scheme. A call with
        // no details or no handle, such as a hidden number, leaves this null.
        string incomingNumber = call?.GetDetails()?.GetHandle()?.SchemeSpecificPart;
        var state = OngoingCall.GetCallState(call);
        // Handles a second call from a number that is already tracked. A ringing one is rejected
        // and a connecting one is disconnected; in any other state it is tracked like a new call.
        // Two null numbers compare equal, so a ringing second call without a number is also
        // rejected when one is already tracked.
        if (AllCalls.Any(x => x.Number == incomingNumber))
        {
          if (state == CallState.Ringing)
          {
            // The false argument rejects the call without sending a text reply, so the empty
            // message is not used.
            call.Reject(false, "");
            return;
          }
          else if (state == CallState.Connecting)
          {
            call.Disconnect();
            return;
          }
        }
        // All of these stay null when no table matches. That null strText1 later makes the code
        // fall back to the device contact name and the blue background.
        string strText1 = null;
        string strText2 = null;
        string strText3 = null;
        int? cntColor = default;
        int? cmpColor = default;
        int? companyId = default;
        int? cntPersonId = default;
        int? employeeId = default;
        // Employees are checked first, so an employee wins over a contact person or company with
        // the same normalized number.
        var employee = FindEmployee(incomingNumber);
        if (employee != null)
        {
          strText1 = employee.FllName;
          strText2 = employee.FncName;
          employeeId = employee.Id;
          // The note passed here holds the employee id. SaveToPhoneContacts uses the note as its
          // first key for finding a device contact created earlier, so the same employee is
          // updated rather than added twice.
          if (Settings.SaveContacts)
            SaveToPhoneContacts(
              displayName: employee.FllName,
              companyName: null,
              functionName: employee.FncName,
              phoneNo: employee.Phone,
              mobileNo: employee.Mobile,
              eMail: employee.EMail,
              notes: Library.Tools.Arguments("EmployeeId={0}", employee.Id)
            );
        }
        else
        {
          // Only reached when no employee matched. A contact person supplies all three texts and
          // both colors.
          var cntPerson = FindContactPerson(incomingNumber);
          if (cntPerson != null)
          {
            strText1 = cntPerson.FllName;
            strText2 = cntPerson.CmpName;
            strText3 = cntPerson.FncName;
            cntColor = cntPerson.GetColor();
            cmpColor = cntPerson.GetCmpColor();
            cntPersonId = cntPerson.Id;
            // A CompanyId of 0 is treated as "no company" and leaves companyId null, so the server
            // receives null for it.
            if (cntPerson.CompanyId != 0)
              companyId = cntPerson.CompanyId;
            if (Settings.SaveContacts)
              SaveToPhoneContacts(
                displayName: cntPerson.FllName,
                companyName: cntPerson.CmpName,
                functionName: cntPerson.FncName,
                phoneNo: cntPerson.Phone,
                mobileNo: cntPerson.Mobile,
                eMail: cntPerson.EMail,
                notes: Library.Tools.Arguments("CntPersonId={0}", cntPerson.Id)
              );
          }
          else
          {
            // Last lookup. The company's own color goes into the cntColor slot, and cmpColor stays
            // null.
            var cmp = FindCompany(incomingNumber);
            if (cmp != null)
            {
              strText1 = cmp.Name;
              strText2 = cmp.FllAddress;
              cntColor = cmp.GetColor();
              companyId = cmp.Id;
              if (Settings.SaveContacts)
                SaveToPhoneContacts(
                  displayName: cmp.Name,
                  companyName: cmp.Name,
                  functionName: null,
                  phoneNo: cmp.Phone,
                  mobileNo: cmp.Mobile,
                  eMail: cmp.EMail,
                  notes: Library.Tools.Arguments("CompanyId={0}", cmp.Id)
                );
            }
          }
        }
        // Runs on a background task, so the call setup below does not wait for the server.
        SaveCallInfo(incomingNumber, companyId, cntPersonId, employeeId);
        // text1 falls back to the device contact name, which is "" when the provider has no match.
        // cntColor uses the matched color only when strText1 has a value. For example, a contact
        // person whose FllName is blank gets BlueBackground even though a color was found.
        // supportsHac needs Bluetooth enabled and the headset profile connected.
        var newCall = new OngoingCall(
          service: this,
          call: call,
          text1: Library.Tools.HasValue(strText1) ? strText1 : GetContactNameByPhoneNumber(incomingNumber),
          text2: strText2,
          text3: strText3,
          cntColor: Library.Tools.HasValue(strText1) ? cntColor : (int?)Library.Tools.ToAndroid(Library.Colors.BlueBackground),
          cmpColor: cmpColor,
          number: incomingNumber,
          supportsHac: BluetoothIsOn && HeadsetState == Android.Bluetooth.ProfileState.Connected,
          companyId: companyId,
          cntPersonId: cntPersonId,
          employeeId: employeeId
        );
        // A call without a number takes the smallest StrTime among the calls already tracked,
        // instead of keeping its own.
        if (!Library.Tools.HasValue(incomingNumber))
          newCall.StrTime = AllCalls.Min(x => x.StrTime);
        // The call is added and made current before StartCallInfo runs, because StartCallInfo and
        // SetupNotification read OngoingCall and AllCalls.
        AllCalls.Add(newCall);
        // Routes this call's state changes to the OngoingCall's callback. OnCallRemoved
        // unregisters it when the call is pruned.
        call.RegisterCallback(newCall.Callback);
        OngoingCall = newCall;
        StartCallInfo();
      }
      catch (Exception ex)
      {
        Library.Messaging.ShowError(ex);
      }
    }

    // Does not look for the removed call itself. It prunes every tracked call whose State is
    // Disconnected, closes the screen if nothing is left, and otherwise picks a new current call,
    // resumes it if held and redraws the screen. It then refreshes missed calls and posts the
    // current call's data, or four nulls, to the server.
    public override void OnCallRemoved(Call call)
    {
      try
      {
        base.OnCallRemoved(call);
        Library.Language.SetUiLanguage(Settings.Language);

        // Where is lazy, so this query runs again in the loop and again inside the RemoveAll
        // predicate.
        var disconnectedCalls = AllCalls.Where(x => x.State.Value == CallState.Disconnected);
        if (disconnectedCalls != null)
        {
          // Unregisters the callback of each pruned entry that has both a Call and a Callback.
          foreach (var removable in disconnectedCalls)
            if (removable.Call != null && removable.Callback != null)
              call.UnregisterCallback(removable.Callback);
          AllCalls.RemoveAll(x => disconnectedCalls.Contains(x));
        }
        // With no calls left, the notification is cancelled and the broadcast closes CallInfo
        // through FinishReceiver.
        if (AllCalls.Count == 0)
          FinishCallInfo();
        // A call without a number is preferred. For example, with [A with a number, B without
        // one], B becomes current. With an empty list, OngoingCall becomes null and the block
        // below is skipped.
        OngoingCall = AllCalls.Any(x => !Library.Tools.HasValue(x.Number))
          ? AllCalls.Where(x => !Library.Tools.HasValue(x.Number)).FirstOrDefault()
          : AllCalls.FirstOrDefault();
        if (OngoingCall != null)
        {
          // A held call that becomes current is resumed, for example the waiting party once the
          // other call has ended.
          if (OngoingCall.State.Value == CallState.OnHold)
            OngoingCall.Call.Unhold();
          StartCallInfo();
        }
        RefreshMissedCalls();
        // When no calls remain, every argument is null, which records that nothing is active.
        SaveCallInfo(OngoingCall?.Number, OngoingCall?.CompanyId, OngoingCall?.CntPersonId, OngoingCall?.EmployeeId);
      }
      catch (Exception ex)
      {
        // Recovery path: close the screen, clear the current call, try to disconnect every tracked
        // call, empty the list, and post nulls. Each call gets its own try so one failure does not
        // stop the others. The outer catch keeps a second error from leaving this method.
        Library.Messaging.ShowError(ex);
        try
        {
          FinishCallInfo();
          OngoingCall = null;
          if (AllCalls != null)
          {
            foreach (var oldCall in AllCalls)
            {
              try
              {
                if (oldCall.Call != null)
                {
                  if (oldCall.Callback != null)
                    call.UnregisterCallback(oldCall.Callback);
                  oldCall.Call.Disconnect();
                }
              }
              catch { }
            }
            AllCalls.Clear();
          }
          RefreshMissedCalls();
          SaveCallInfo(null, null, null, null);
        }
        catch { }
      }
    }

    // Registers FinishReceiver on first use, then opens or refreshes CallInfo and reposts the
    // notification. OngoingCall must already be set, because its State is read at the end.
    void StartCallInfo()
    {
      if (finishReceiver == null)
      {
        // Above API 33, registration goes through ContextCompat on the application context and
        // passes an explicit flags value, which the platform requires for runtime receivers from
        // API 34 on. Older versions register on the service itself.
        if ((int)Settings.AndroidVersion > 33)
        {
          var context = Android.App.Application.Context;
          finishReceiver = new FinishReceiver();
          AndroidX.Core.Content.ContextCompat.RegisterReceiver(
              context,
              finishReceiver,
              new IntentFilter("FinishCallInfo"),
              4);
        }
        else
        {
          finishReceiver = new FinishReceiver();
          RegisterReceiver(finishReceiver, new IntentFilter("FinishCallInfo"));
        }
      }
      // NewTask is needed to start an activity from a service context. ClearTop removes any
      // activities stacked above an existing CallInfo.
      StartActivity(new Intent(Android.App.Application.Context, typeof(CallInfo))
        .AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop));
      SetupNotification(OngoingCall.State.Value);
    }
    // Cancels the call notification and broadcasts "FinishCallInfo". FinishReceiver then closes
    // the CallInfo screen and unregisters itself.
    void FinishCallInfo()
    {
      var context = Android.App.Application.Context;
      var manager = (Android.App.NotificationManager)context.GetSystemService(Context.NotificationService);
      manager.Cancel(notificationId);
      SendBroadcast(new Intent("FinishCallInfo"));
    }

    // One id for every call notification, so each Notify replaces the previous one and a single
    // Cancel removes it.
    const int notificationId = Settings.Notification.CallNotificationId;
    // Closes the screen and cancels the notification when the service is torn down, so no ongoing
    // call notification outlives it. Errors are reported, not thrown.
    public override void OnDestroy()
    {
      try
      {
        base.OnDestroy();
        CallInfo.FinishActivity();
        var context = Android.App.Application.Context;
        var manager = (Android.App.NotificationManager)context.GetSystemService(Context.NotificationService);
        manager.Cancel(notificationId);
      }
      catch (Exception ex)
      {
        Library.Messaging.ShowError(ex);
      }
    }

    // Builds the call notification. The full-screen intent opens CallInfo, and the accept and
    // decline actions broadcast to CallInfo.CallActionReceiver. All three PendingIntents use
    // request code 0 with UpdateCurrent. Accept and decline stay separate because their intents
    // differ in action.
    public static void SetupNotification(CallState state)
    {
      var context = Android.App.Application.Context;
      var callIntent = new Intent(context, typeof(CallInfo))
        .AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
      var fullScreenIntent = PendingIntent.GetActivity(
        context,
        0,
        callIntent,
        PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent
      );

      var acceptIntent = new Intent(context, typeof(CallInfo.CallActionReceiver));
      acceptIntent.SetAction(AcceptCall);
      var acceptCallPendingIntent = PendingIntent.GetBroadcast(
        context,
        0,
        acceptIntent,
        PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent
      );
      var declineIntent = new Intent(context, typeof(CallInfo.CallActionReceiver));
      declineIntent.SetAction(DeclineCall);
      var declineCallPendingIntent = PendingIntent.GetBroadcast(
        context,
        0,
        declineIntent,
        PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent
      );
      // Uses Text1 of the current call and falls back to the formatted number only when that first
      // part is null.
      var text = (OngoingCall == null ? null : Library.Tools.ToStr(OngoingCall.Text1)) ?? FormatPhone(OngoingCall?.Number);
      // The person is named with the activeCall text when there is display text, and with the
      // conferenceCall text otherwise.
      var caller = new AndroidX.Core.App.Person.Builder()
        .SetName(Library.Tools.HasValue(text) ? Resx.Optimum.Mbl.PhoneService.activeCall : Resx.Optimum.Mbl.PhoneService.conferenceCall)
        .SetIcon(AndroidX.Core.Graphics.Drawable.IconCompat.CreateWithResource(context, 2131165532))
        .SetImportant(true)
        .Build();

      // The incoming style, with answer and decline buttons, is used only while ringing and when
      // no call without a number is tracked. Otherwise the ongoing style is used, with decline
      // only. For example, a second call ringing while a numberless call is tracked shows as
      // ongoing.
      var callStyle = !AllCalls.Any(x => !Library.Tools.HasValue(x.Number)) && state == CallState.Ringing
        ? AndroidX.Core.App.NotificationCompat.CallStyle.ForIncomingCall(caller, declineCallPendingIntent, acceptCallPendingIntent)
        : AndroidX.Core.App.NotificationCompat.CallStyle.ForOngoingCall(caller, declineCallPendingIntent);

      // SetOngoing keeps the user from swiping it away. The true argument marks the full-screen
      // intent as high priority. Public visibility shows the content on the lock screen.
      var notification = new AndroidX.Core.App.NotificationCompat.Builder(context, Settings.Notification.CallChannelId)
        .SetSmallIcon(2131165304)
        .SetContentText(text)
        .SetFullScreenIntent(fullScreenIntent, true)
        .SetCategory(AndroidX.Core.App.NotificationCompat.CategoryCall)
        .SetOngoing(true)
        .SetColor(1935163)
        .SetVisibility(AndroidX.Core.App.NotificationCompat.VisibilityPublic)
        .SetStyle(callStyle)
        .AddPerson(caller)
        .Build();
      var notificationManager = AndroidX.Core.App.NotificationManagerCompat.From(context);
      // The channel is created only when missing, so an existing channel keeps whatever importance
      // it already has.
      if (Settings.AndroidVersion >= Library.AndroidVersion.Oreo && notificationManager.GetNotificationChannel(Settings.Notification.CallChannelId) == null)
      {
        var channel = new NotificationChannel(Settings.Notification.CallChannelId, Settings.Notification.CallChannelName, NotificationImportance.Low);
        notificationManager.CreateNotificationChannel(channel);
      }
      notificationManager.Notify(notificationId, notification);
    }

    // PhoneLookup matches the number the way the contacts provider compares phone numbers, not as
    // an exact string. Returns the first match's display name, or "" when there is no match or no
    // cursor.
    string GetContactNameByPhoneNumber(string phone)
    {
      string name = "";
      var cursor = ContentResolver.Query(Android.Net.Uri.WithAppendedPath(ContactsContract.PhoneLookup.ContentFilterUri, Android.Net.Uri.Encode(phone)), new[] { ContactsContract.Contacts.InterfaceConsts.DisplayName }, null, null, null);
      if (cursor != null)
      {
        if (cursor.MoveToFirst())
          name = cursor.GetString(0);
        cursor.Close();
      }
      return name;
    }

    // Runs Browse.RefreshMissedCalls on a background task after a fixed 500 ms pause. Nothing
    // waits for it, and any error is caught inside the task.
    void RefreshMissedCalls()
    {
      var cts = new System.Threading.CancellationTokenSource();
      var s = System.Threading.Tasks.Task.Factory.StartNew(() =>
      {
        try
        {
          System.Threading.Thread.Sleep(500);
          Mbl.MissedCalls.Browse.RefreshMissedCalls();
        }
        catch
        {
          cts.Cancel();
        }
      }, cts.Token);
    }

    // Null when the Bluetooth manager or its adapter is unavailable.
    private static Android.Bluetooth.BluetoothAdapter DefaultBluetoothAdapter =>
      ((Android.Bluetooth.BluetoothManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.BluetoothService))
        ?.Adapter;

    // False when there is no adapter as well as when it is turned off.
    public static bool BluetoothIsOn => DefaultBluetoothAdapter?.IsEnabled == true;
    // State of the headset profile on the default adapter. OnCallAdded reads it together with
    // BluetoothIsOn to set supportsHac.
    public static Android.Bluetooth.ProfileState HeadsetState => DefaultBluetoothAdapter.GetProfileConnectionState(Android.Bluetooth.ProfileType.Headset);

    // Validates and normalizes the number, and throws with a localized message when either step
    // yields nothing. Devices with telephony dial directly with ActionCall, which needs the call
    // permission. Others use ActionView and leave the tel: link to another app.
    public static void Call(Android.App.Activity context, string no)
    {
      if (!Library.Tools.HasValue(no))
        throw new Exception(Resx.Optimum.Mbl.PhoneService.xPhone_numer_is_not_specified);
      string _no = NormalizePhoneNo(no);
      if (!Library.Tools.HasValue(_no))
        throw new Exception(Library.Tools.Arguments(Resx.Optimum.Mbl.PhoneService.xSpecified_phone_number_0_is_invalid, (no)));
      Intent intent;
      if (!Exists)
        intent = new Intent(Intent.ActionView);
      else
        intent = new Intent(Intent.ActionCall);
      intent.SetData(Android.Net.Uri.Parse(Library.Tools.Arguments("tel:{0}", _no)));
      context.StartActivity(intent);
    }

    // Unlike Call, this refuses devices without telephony before checking the number. It then
    // opens an sms: link with the normalized number.
    public static void SendSms(Android.App.Activity context, string no)
    {
      if (!Exists)
        throw new Exception(Resx.Optimum.Mbl.PhoneService.xYour_device_has_no_phone);
      if (!Library.Tools.HasValue(no))
        throw new Exception(Resx.Optimum.Mbl.PhoneService.xPhone_numer_is_not_specified);
      string _no = NormalizePhoneNo(no);
      if (!Library.Tools.HasValue(_no))
        throw new Exception(Library.Tools.Arguments(Resx.Optimum.Mbl.PhoneService.xSpecified_phone_number_0_is_invalid, (no)));
      Intent intent = new Intent(Intent.ActionView);
      intent.SetData(Android.Net.Uri.Parse(Library.Tools.Arguments("sms:{0}", _no)));
      context.StartActivity(intent);
    }

    // After trimming, keeps a leading plus and every character char.IsDigit accepts, which
    // includes non-ASCII digits. A plus anywhere else is dropped. With CacheNtnAcsCode "0" and
    // CacheIntCntCode "32", " 0470 12-34 " keeps "04701234" and becomes "+324701234", while "+1
    // (2)" stays "+12". When HasValue rejects the kept characters, the result is null.
    public static string NormalizePhoneNo(string no)
    {
      string no2 = "";
      if (Library.Tools.HasValue(no))
      {
        no = no.Trim();
        for (int i = 0; i < no.Length; i++)
          if ((i == 0 && no.Substring(i, 1) == Plus) || char.IsDigit(no, i))
            no2 += no.Substring(i, 1);
      }
      if (!Library.Tools.HasValue(no2))
        return null;
      else if (no2.StartsWith(Plus))
        return no2;
      else if (no2.StartsWith(Settings.CacheNtnAcsCode))
        return Plus + Settings.CacheIntCntCode + no2.Substring(Settings.CacheNtnAcsCode.Length);
      else
        return Plus + Settings.CacheIntCntCode + no2;
    }

    // False when the telephony manager reports no phone type, for example on a device without a
    // cellular radio.
    public static bool Exists
    {
      get
      {
        var manager = (Android.Telephony.TelephonyManager)Android.App.Application.Context.GetSystemService(global::Android.Content.Context.TelephonyService);
        return manager.PhoneType != Android.Telephony.PhoneType.None;
      }
    }

    // AsEnumerable loads the whole table into memory so the comparison can run NormalizePhoneNo on
    // both stored numbers of each row. The first row matching on Mobile or Phone wins. Any
    // exception, such as a missing table, yields null, the same as no match.
    public static Optimum.Org.Employees.SqliteBrowse.Org_Employees_Row FindEmployee(string phoneNo)
    {
      try
      {
        if (!Library.Tools.HasValue(phoneNo))
          return null;
        phoneNo = NormalizePhoneNo(phoneNo);
        return Settings.Sqlite.Table<Optimum.Org.Employees.SqliteBrowse.Org_Employees_Row>()
          .AsEnumerable()
          .FirstOrDefault(x => NormalizePhoneNo(x.Mobile) == phoneNo || NormalizePhoneNo(x.Phone) == phoneNo);
      }
      catch { }
      return null;
    }
    // Same matching as FindEmployee, over the contact person table.
    public static Optimum.Trd.CntPersons.SqliteBrowse.Trd_CntPersons_Row FindContactPerson(string phoneNo)
    {
      try
      {
        if (!Library.Tools.HasValue(phoneNo))
          return null;
        phoneNo = NormalizePhoneNo(phoneNo);
        return Settings.Sqlite.Table<Optimum.Trd.CntPersons.SqliteBrowse.Trd_CntPersons_Row>()
          .AsEnumerable()
          .FirstOrDefault(x => NormalizePhoneNo(x.Mobile) == phoneNo || NormalizePhoneNo(x.Phone) == phoneNo);
      }
      catch { }
      return null;
    }
    // Same matching as FindEmployee, over the company table.
    public static Optimum.Trd.Companies.SqliteBrowse.Trd_Companies_Row FindCompany(string phoneNo)
    {
      try
      {
        if (!Library.Tools.HasValue(phoneNo))
          return null;
        phoneNo = NormalizePhoneNo(phoneNo);
        return Settings.Sqlite.Table<Optimum.Trd.Companies.SqliteBrowse.Trd_Companies_Row>()
          .AsEnumerable()
          .FirstOrDefault(x => NormalizePhoneNo(x.Mobile) == phoneNo || NormalizePhoneNo(x.Phone) == phoneNo);
      }
      catch { }
      return null;
    }

    // Returns the input unchanged when the formatter throws, so callers always get something to
    // show.
    public static string FormatPhone(string phone)
    {
      string result;
      try
      {
        result = Org.Phone.Editor.Format(phone);
      }
      catch { result = phone; }
      return result;
    }

    // Requires a display name and a note. Looks for an existing device contact by exact note, then
    // by exact display name, then by the mobile number in either number field, then by the phone
    // number in either field. The first hit is updated and otherwise a new contact is inserted.
    // These comparisons use the raw strings, so "0470 12 34" and "047012 34" do not match. Reading
    // Contact.List here also loads the cache that Insert appends to.
    public static void SaveToPhoneContacts(string displayName, string companyName, string functionName, string phoneNo, string mobileNo, string eMail, string notes)
    {
      if (!Library.Tools.HasValue(displayName))
        throw new ArgumentNullException("displayName");
      if (!Library.Tools.HasValue(notes))
        throw new ArgumentNullException("notes");
      var contact = Contact.List.FirstOrDefault(x => x.Note == notes);
      if (contact == null)
        contact = Contact.List.FirstOrDefault(x => x.FullName == displayName);
      if (contact == null && Library.Tools.HasValue(mobileNo))
        contact = Contact.List.FirstOrDefault(x => x.Mobile == mobileNo || x.Phone == mobileNo);
      if (contact == null && Library.Tools.HasValue(phoneNo))
        contact = Contact.List.FirstOrDefault(x => x.Phone == phoneNo || x.Mobile == phoneNo);
      if (contact != null)
        contact.Update(displayName, companyName, functionName, mobileNo, phoneNo, eMail, notes);
      else
        Contact.Insert(displayName, companyName, functionName, mobileNo, phoneNo, eMail, notes);
    }

    // Sends the call data to the server on a background thread only when a network is connected,
    // over a connection of its own: the screens' connection is used on the UI thread meanwhile.
    // Errors are swallowed, so the call itself is never held up.
    static void SaveCallInfo(
      string incommingNumber,
      int? companyId,
      int? cntPersonId,
      int? employeeId
    )
    {
      var cts = new System.Threading.CancellationTokenSource();
      var s = System.Threading.Tasks.Task.Factory.StartNew(() =>
      {
        try
        {
          if (Settings.NetworkConnected)
          {
            var server = new Library.Server();
            server.Connect(Settings.ServerName, Settings.DatabaseName, Settings.Username, Settings.Password);
            Library.Tools.Execute(
              Library.Tools.Arguments(
                "spSetCallInfo {0}, {1}, {2}, {3}",
                Library.Tools.ToSql(incommingNumber),
                Library.Tools.ToSql(companyId),
                Library.Tools.ToSql(cntPersonId),
                Library.Tools.ToSql(employeeId)
              )
              , server
            );
            server.Disconnect();
          }
        }
        catch
        {
          cts.Cancel();
        }
      }, cts.Token);
    }

    // In-memory view of the device contacts, built once on the first read of List. Insert appends
    // to it and Update changes the fields of the cached entry, so the cache follows changes made
    // through this class but not changes made elsewhere.
    public class Contact
    {
      static List<Contact> list;

      Contact()
      {
      }

      /// <summary>
      /// Builds one entry from a contact and one optional row of each kind; a null row leaves its
      /// fields null.
      /// </summary>
      Contact(
        Contact contact,
        ContactOrganization contactOrganization,
        ContactMobile contactMobile,
        ContactPhone contactPhone,
        ContactEMail contactEMail,
        ContactNote contactNote
      )
      {
        ContactId = contact.ContactId;
        FullName = contact.FullName;
        if (contactOrganization != null)
        {
          CompanyName = contactOrganization.CompanyName;
          FunctionName = contactOrganization.FunctionName;
        }
        if (contactMobile != null)
          Mobile = contactMobile.Mobile;
        if (contactPhone != null)
          Phone = contactPhone.Phone;
        if (contactEMail != null)
          EMail = contactEMail.EMail;
        if (contactNote != null)
          Note = contactNote.Note;
      }

      public int? ContactId { get; private set; }
      public string FullName { get; private set; }
      public string CompanyName { get; private set; }
      public string FunctionName { get; private set; }
      public string Mobile { get; private set; }
      public string Phone { get; private set; }
      public string EMail { get; private set; }
      public string Note { get; private set; }

      /// <summary>
      /// Requires a name and at least one of mobile or phone. The first operation creates a raw
      /// contact with no account type or name. Each later row uses a back reference to index 0, so
      /// it attaches to that raw contact within the same batch.
      /// </summary>
      public static void Insert(string fullName, string companyName, string functionName, string mobile, string phone, string eMail, string note)
      {
        var ops = new System.Collections.Generic.List<ContentProviderOperation>();
        if (!Library.Tools.HasValue(fullName))
          throw new Exception("!fullName.HasValue()");
        if (!Library.Tools.HasValue(mobile) && !Library.Tools.HasValue(phone))
          throw new Exception("!mobile.HasValue() && !phone.HasValue()");
        ops.Add(ContentProviderOperation.NewInsert(ContactsContract.RawContacts.ContentUri)
          .WithValue(ContactsContract.RawContacts.InterfaceConsts.AccountType, null)
          .WithValue(ContactsContract.RawContacts.InterfaceConsts.AccountName, null)
          .Build()
        );
        //Display name of the contact
        ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
          .WithValueBackReference(ContactsContract.Data.InterfaceConsts.RawContactId, 0)
          .WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, "vnd.android.cursor.item/name")
          .WithValue(ContactsContract.CommonDataKinds.StructuredName.InterfaceConsts.Data1, fullName)
          .Build()
        );
        // Phone and mobile rows are told apart only by their label, "Phone" or "Mobile". Update,
        // EliminateDuplicateNumbers and ContactMobile/ContactPhone find them by that label (column
        // data3).
        if (Library.Tools.HasValue(phone))
          ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
            .WithValueBackReference(ContactsContract.Data.InterfaceConsts.RawContactId, 0)
            .WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, "vnd.android.cursor.item/phone_v2")
            .WithValue(ContactsContract.CommonDataKinds.Phone.Number, phone)
            .WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Type, 0) //https://developer.android.com/reference/android/provider/ContactsContract.CommonDataKinds.CommonColumns#TYPE_CUSTOM
            .WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Label, "Phone")
            .Build()
          );
        if (Library.Tools.HasValue(mobile))
          ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
            .WithValueBackReference(ContactsContract.Data.InterfaceConsts.RawContactId, 0)
            .WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, "vnd.android.cursor.item/phone_v2")
            .WithValue(ContactsContract.CommonDataKinds.Phone.Number, mobile)
            .WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Type, 0) //https://developer.android.com/reference/android/provider/ContactsContract.CommonDataKinds.CommonColumns#TYPE_CUSTOM
            .WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Label, "Mobile")
            .Build()
          );
        if (Library.Tools.HasValue(eMail))
          ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
            .WithValueBackReference(ContactsContract.Data.InterfaceConsts.RawContactId, 0)
            .WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, "vnd.android.cursor.item/email_v2")
            .WithValue(ContactsContract.Data.InterfaceConsts.Data1, eMail)
            .WithValue(ContactsContract.CommonDataKinds.Email.InterfaceConsts.Type, 0) //https://developer.android.com/reference/android/provider/ContactsContract.CommonDataKinds.CommonColumns#TYPE_CUSTOM
            .WithValue(ContactsContract.CommonDataKinds.Email.InterfaceConsts.Label, "Work")
            .Build()
          );
        // Title holds the function and Company holds the company. ContactOrganization.GetList
        // reads them back as Data4 and Data1.
        if (Library.Tools.HasValue(companyName) || Library.Tools.HasValue(functionName))
          ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
            .WithValueBackReference(ContactsContract.Data.InterfaceConsts.RawContactId, 0)
            .WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, "vnd.android.cursor.item/organization")
            .WithValue(ContactsContract.CommonDataKinds.Organization.Title, Library.Tools.ToStr(functionName, "")) // Function
            .WithValue(ContactsContract.CommonDataKinds.Organization.Company, Library.Tools.ToStr(companyName, ""))
            .Build()
          );
        if (Library.Tools.HasValue(note))
          ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
            .WithValueBackReference(ContactsContract.Data.InterfaceConsts.RawContactId, 0)
            .WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, "vnd.android.cursor.item/note")
            .WithValue(ContactsContract.Data.InterfaceConsts.Data1, note)
            .Build()
          );
        // results[0] belongs to the raw contact insert. Its row gives the aggregated contact id
        // stored in the cache, which Update later filters by.
        var results = Android.App.Application.Context.ContentResolver.ApplyBatch(ContactsContract.Authority, ops);
        var cursor = Android.App.Application.Context.ContentResolver.Query(results[0].Uri, new[] { ContactsContract.Data.InterfaceConsts.ContactId }, null, null, null);
        cursor.MoveToNext();
        int contactId = cursor.GetInt(0);
        cursor.Close();

        // Relies on the cache already being loaded; SaveToPhoneContacts reads List before it calls
        // Insert.
        list.Add(new Contact
        {
          ContactId = contactId,
          FullName = fullName,
          CompanyName = companyName,
          FunctionName = functionName,
          Phone = phone,
          Mobile = mobile,
          EMail = eMail,
          Note = note,
        });
      }

      /// <summary>
      /// Same preconditions as Insert. After de-duplicating numbers, each field is compared with
      /// the cached value. If the cached value is empty, a new row is inserted; if the new value is
      /// empty, the row is deleted; otherwise the row is updated. Cached fields are set while the
      /// operations are collected, and one batch applies them at the end.
      /// </summary>
      public void Update(string fullName, string companyName, string functionName, string mobile, string phone, string eMail, string note)
      {
        var ops = new System.Collections.Generic.List<ContentProviderOperation>();
        if (!Library.Tools.HasValue(fullName))
          throw new Exception("!fullName.HasValue()");
        if (!Library.Tools.HasValue(mobile) && !Library.Tools.HasValue(phone))
          throw new Exception("!mobile.HasValue() && !phone.HasValue()");

        EliminateDuplicateNumbers(ContactId.ToString());

        string strFilterWhere;
        string[] strFilterArgs;
        // StructuredName Data1 is the display name column, so only the name row of this contact
        // changes.
        if (fullName != FullName)
        {
          strFilterWhere = "contact_id = ? AND mimetype = ? ";
          strFilterArgs = new[] { ContactId.ToString(), "vnd.android.cursor.item/name" };
          ops.Add(ContentProviderOperation.NewUpdate(ContactsContract.Data.ContentUri)
            .WithSelection(strFilterWhere, strFilterArgs)
            .WithValue(ContactsContract.CommonDataKinds.StructuredName.InterfaceConsts.Data1, fullName)
            .Build()
          );
          FullName = fullName;
        }
        // Example: cached company and function both empty and new company "X", so an organization
        // row is inserted. Cached "X" and both new values empty, so it is deleted. Any other
        // change updates the existing row.
        if (companyName != CompanyName || functionName != FunctionName)
        {
          if (!Library.Tools.HasValue(CompanyName) && !Library.Tools.HasValue(FunctionName))
          {
            strFilterWhere = "contact_id = ? ";
            strFilterArgs = new[] { ContactId.ToString() };
            var cl = new CursorLoader(
              Android.App.Application.Context,
              ContactsContract.Data.ContentUri,
              null,
              strFilterWhere,
              strFilterArgs,
              null
            );
            // LoadInBackground runs the query on the current thread. The first data row's
            // raw_contact_id is used, so for a contact aggregated from several raw contacts the
            // new row attaches to whichever comes first.
            var cursor = (ICursor)cl.LoadInBackground();
            if (cursor != null)
            {
              cursor.MoveToFirst();
              string raw_contact_id = cursor.GetString(cursor.GetColumnIndex("raw_contact_id"));
              ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
                .WithValue(ContactsContract.Data.InterfaceConsts.RawContactId, raw_contact_id)
                .WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, "vnd.android.cursor.item/organization")
                .WithValue(ContactsContract.CommonDataKinds.Organization.Title, functionName) // Function
                .WithValue(ContactsContract.CommonDataKinds.Organization.Company, companyName)
                .Build()
              );
            }
          }
          else if (!Library.Tools.HasValue(companyName) && !Library.Tools.HasValue(functionName))
          {
            strFilterWhere = "contact_id = ? AND mimetype = ? ";
            strFilterArgs = new[] { ContactId.ToString(), "vnd.android.cursor.item/organization" };
            ops.Add(ContentProviderOperation.NewDelete(ContactsContract.Data.ContentUri)
              .WithSelection(strFilterWhere, strFilterArgs)
              .Build()
            );
          }
          else
          {
            strFilterWhere = "contact_id = ? AND mimetype = ? ";
            strFilterArgs = new[] { ContactId.ToString(), "vnd.android.cursor.item/organization" };
            ops.Add(ContentProviderOperation.NewUpdate(ContactsContract.Data.ContentUri)
              .WithSelection(strFilterWhere, strFilterArgs)
              .WithValue(ContactsContract.CommonDataKinds.Organization.Title, functionName) // Function
              .WithValue(ContactsContract.CommonDataKinds.Organization.Company, companyName)
              .Build()
            );

          }
          CompanyName = companyName;
          FunctionName = functionName;
        }
        if (mobile != Mobile)
        {
          if (!Library.Tools.HasValue(Mobile))
          {
            strFilterWhere = "contact_id = ? ";
            strFilterArgs = new[] { ContactId.ToString() };
            var cl = new CursorLoader(
              Android.App.Application.Context,
              ContactsContract.Data.ContentUri,
              null,
              strFilterWhere,
              strFilterArgs,
              null
            );
            var cursor = (ICursor)cl.LoadInBackground();
            if (cursor != null)
            {
              cursor.MoveToFirst();
              string raw_contact_id = cursor.GetString(cursor.GetColumnIndex("raw_contact_id"));
              ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
                .WithValue(ContactsContract.Data.InterfaceConsts.RawContactId, raw_contact_id)
                .WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, "vnd.android.cursor.item/phone_v2")
                .WithValue(ContactsContract.CommonDataKinds.Phone.Number, mobile)
                .WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Type, 0) //https://developer.android.com/reference/android/provider/ContactsContract.CommonDataKinds.CommonColumns#TYPE_CUSTOM
                .WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Label, "Mobile")
                .Build()
              );
            }
          }
          else if (!Library.Tools.HasValue(mobile))
          {
            // Type 0 in data2 and the "Mobile" label in data3 limit the delete to the mobile row
            // written by this class.
            strFilterWhere = "contact_id = ? AND mimetype = ? AND data2 = ? AND data3 = ? ";
            strFilterArgs = new[] { ContactId.ToString(), "vnd.android.cursor.item/phone_v2", Convert.ToString(0), "Mobile" };
            ops.Add(ContentProviderOperation.NewDelete(ContactsContract.Data.ContentUri)
              .WithSelection(strFilterWhere, strFilterArgs)
              .Build()
            );
          }
          else
          {
            strFilterWhere = "contact_id = ? AND mimetype = ? AND data2 = ? AND data3 = ? ";
            strFilterArgs = new[] { ContactId.ToString(), "vnd.android.cursor.item/phone_v2", Convert.ToString(0), "Mobile" };
            ops.Add(ContentProviderOperation.NewUpdate(ContactsContract.Data.ContentUri)
              .WithSelection(strFilterWhere, strFilterArgs)
              .WithValue(ContactsContract.CommonDataKinds.Phone.Number, mobile)
              .Build()
            );
          }
          Mobile = mobile;
        }
        if (phone != Phone)
        {
          if (!Library.Tools.HasValue(Phone))
          {
            strFilterWhere = "contact_id = ? ";
            strFilterArgs = new[] { ContactId.ToString() };
            var cl = new CursorLoader(
              Android.App.Application.Context,
              ContactsContract.Data.ContentUri,
              null,
              strFilterWhere,
              strFilterArgs,
              null
            );
            var cursor = (ICursor)cl.LoadInBackground();
            if (cursor != null)
            {
              cursor.MoveToFirst();
              string raw_contact_id = cursor.GetString(cursor.GetColumnIndex("raw_contact_id"));
              ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
                .WithValue(ContactsContract.Data.InterfaceConsts.RawContactId, raw_contact_id)
                .WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, "vnd.android.cursor.item/phone_v2")
                .WithValue(ContactsContract.CommonDataKinds.Phone.Number, phone)
                .WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Type, 0) //https://developer.android.com/reference/android/provider/ContactsContract.CommonDataKinds.CommonColumns#TYPE_CUSTOM
                .WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Label, "Phone")
                .Build()
              );
            }
          }
          else if (!Library.Tools.HasValue(phone))
          {
            // Type and Label are the data2 and data3 columns, so this is the same selection as the
            // mobile case with the "Phone" label.
            strFilterWhere = "contact_id = ? AND mimetype = ? AND " + Convert.ToString(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Type) + " = ? AND " + Convert.ToString(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Label) + " = ? ";
            strFilterArgs = new[] { ContactId.ToString(), "vnd.android.cursor.item/phone_v2", Convert.ToString(0), "Phone" };
            ops.Add(ContentProviderOperation.NewDelete(ContactsContract.Data.ContentUri)
              .WithSelection(strFilterWhere, strFilterArgs)
              .Build()
            );
          }
          else
          {
            strFilterWhere = "contact_id = ? AND mimetype = ? AND " + Convert.ToString(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Type) + " = ? AND " + Convert.ToString(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Label) + " = ? ";
            strFilterArgs = new[] { ContactId.ToString(), "vnd.android.cursor.item/phone_v2", Convert.ToString(0), "Phone" };
            ops.Add(ContentProviderOperation.NewUpdate(ContactsContract.Data.ContentUri)
              .WithSelection(strFilterWhere, strFilterArgs)
              .WithValue(ContactsContract.CommonDataKinds.Phone.Number, phone)
              .Build()
            );
          }
          Phone = phone;
        }
        if (eMail != EMail)
        {
          if (!Library.Tools.HasValue(EMail))
          {
            strFilterWhere = "contact_id = ? ";
            strFilterArgs = new[] { ContactId.ToString() };
            var cl = new CursorLoader(
              Android.App.Application.Context,
              ContactsContract.Data.ContentUri,
              null,
              strFilterWhere,
              strFilterArgs,
              null
            );
            var cursor = (ICursor)cl.LoadInBackground();
            if (cursor != null)
            {
              cursor.MoveToFirst();
              string raw_contact_id = cursor.GetString(cursor.GetColumnIndex("raw_contact_id"));
              ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
                .WithValue(ContactsContract.Data.InterfaceConsts.RawContactId, raw_contact_id)
                .WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, "vnd.android.cursor.item/email_v2")
                .WithValue(ContactsContract.Data.InterfaceConsts.Data1, eMail)
                .WithValue(ContactsContract.CommonDataKinds.Email.InterfaceConsts.Type, 0) //https://developer.android.com/reference/android/provider/ContactsContract.CommonDataKinds.CommonColumns#TYPE_CUSTOM
                .WithValue(ContactsContract.CommonDataKinds.Email.InterfaceConsts.Label, "Work")
                .Build()
              );
            }
          }
          else if (!Library.Tools.HasValue(eMail))
          {
            // The Phone Type and Label constants name the common data2 and data3 columns, which
            // email rows use too. This selection therefore finds the "Work" email row.
            strFilterWhere = "contact_id = ? AND mimetype = ? AND " + Convert.ToString(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Type) + " = ? AND " + Convert.ToString(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Label) + " = ? ";
            strFilterArgs = new[] { ContactId.ToString(), "vnd.android.cursor.item/email_v2", Convert.ToString(0), "Work" };
            ops.Add(ContentProviderOperation.NewDelete(ContactsContract.Data.ContentUri)
              .WithSelection(strFilterWhere, strFilterArgs)
              .Build()
            );
          }
          else
          {
            strFilterWhere = "contact_id = ? AND mimetype = ? AND " + Convert.ToString(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Type) + " = ? AND " + Convert.ToString(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Label) + " = ? ";
            strFilterArgs = new[] { ContactId.ToString(), "vnd.android.cursor.item/email_v2", Convert.ToString(0), "Work" };
            ops.Add(ContentProviderOperation.NewUpdate(ContactsContract.Data.ContentUri)
              .WithSelection(strFilterWhere, strFilterArgs)
              .WithValue(ContactsContract.Data.InterfaceConsts.Data1, eMail)
              .Build()
            );
          }
          EMail = eMail;
        }
        if (note != Note)
        {
          if (!Library.Tools.HasValue(Note))
          {
            strFilterWhere = "contact_id = ? ";
            strFilterArgs = new[] { ContactId.ToString() };
            var cl = new CursorLoader(
              Android.App.Application.Context,
              ContactsContract.Data.ContentUri,
              null,
              strFilterWhere,
              strFilterArgs,
              null
            );
            var cursor = (ICursor)cl.LoadInBackground();
            if (cursor != null)
            {
              cursor.MoveToFirst();
              string raw_contact_id = cursor.GetString(cursor.GetColumnIndex("raw_contact_id"));
              ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
                .WithValue(ContactsContract.Data.InterfaceConsts.RawContactId, raw_contact_id)
                .WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, "vnd.android.cursor.item/note")
                .WithValue(ContactsContract.Data.InterfaceConsts.Data1, note)
                .Build()
              );
            }
          }
          else if (!Library.Tools.HasValue(note))
          {
            // Only the note row goes; it is matched by mimetype alone.
            strFilterWhere = "contact_id = ? AND mimetype = ? ";
            strFilterArgs = new[] { ContactId.ToString(), "vnd.android.cursor.item/note" };
            ops.Add(ContentProviderOperation.NewDelete(ContactsContract.Data.ContentUri)
              .WithSelection(strFilterWhere, strFilterArgs)
              .Build()
            );
          }
          else
          {
            strFilterWhere = "contact_id = ? AND mimetype = ? ";
            strFilterArgs = new[] { ContactId.ToString(), "vnd.android.cursor.item/note" };
            ops.Add(ContentProviderOperation.NewUpdate(ContactsContract.Data.ContentUri)
              .WithSelection(strFilterWhere, strFilterArgs)
              .WithValue(ContactsContract.Data.InterfaceConsts.Data1, note)
              .Build()
            );
          }
          Note = note;
        }
        // One batch for all collected operations. When nothing differs from the cache, the list is
        // empty.
        Android.App.Application.Context.ContentResolver.ApplyBatch(ContactsContract.Authority, ops);
      }

      /// <summary>
      /// Reads every phone row of the contact labeled "Phone" or "Mobile" and keeps each distinct
      /// label and number pair once, skipping rows with a null label or number. It then deletes all
      /// such rows and inserts one row per pair. For example, two "Mobile" rows with the same
      /// number and one "Phone" row end up as one of each. The delete runs immediately, before the
      /// batch of inserts.
      /// </summary>
      void EliminateDuplicateNumbers(string contactId)
      {
        var phoneNumbers = new List<PhoneNumber>();
        var ops = new System.Collections.Generic.List<ContentProviderOperation>();
        var cl = new CursorLoader(
          Android.App.Application.Context,
          ContactsContract.CommonDataKinds.Phone.ContentUri,
          null,
          "contact_id = ? AND (data3 = ? OR data3 = ? )",
          new[] { contactId, "Phone", "Mobile" },
          null
        );
        var cursor = (ICursor)cl.LoadInBackground();
        if (cursor.Count > 0)
        {
          while (cursor.MoveToNext())
          {
            var label = cursor.GetString(cursor.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Label));
            var number = cursor.GetString(cursor.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.Number));
            if (label != null && number != null && !phoneNumbers.Any(x => x.Label == label && x.Number == number))
              phoneNumbers.Add(new PhoneNumber { Label = label, Number = number });
          }
        }
        cursor.Close();
        Android.App.Application.Context.ContentResolver.Delete(ContactsContract.Data.ContentUri, "contact_id = ? AND (data3 = 'Mobile' OR data3 = 'Phone')", new[] { contactId });
        for (var i = 0; i < phoneNumbers.Count; i++)
        {
          cl = new CursorLoader(
            Android.App.Application.Context,
            ContactsContract.Data.ContentUri,
            null,
            "contact_id = ? ",
            new[] { contactId },
            null
          );
          // After the delete, any remaining row of the contact, such as its name row, supplies the
          // raw_contact_id for the reinserted number.
          cursor = (ICursor)cl.LoadInBackground();
          if (cursor != null)
          {
            cursor.MoveToFirst();
            string raw_contact_id = cursor.GetString(cursor.GetColumnIndex("raw_contact_id"));
            ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
              .WithValue(ContactsContract.Data.InterfaceConsts.RawContactId, raw_contact_id)
              .WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, "vnd.android.cursor.item/phone_v2")
              .WithValue(ContactsContract.CommonDataKinds.Phone.Number, phoneNumbers[i].Number)
              .WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Type, 0) //https://developer.android.com/reference/android/provider/ContactsContract.CommonDataKinds.CommonColumns#TYPE_CUSTOM
              .WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Label, phoneNumbers[i].Label)
              .Build()
            );
          }
        }
        if (ops.Any())
          Android.App.Application.Context.ContentResolver.ApplyBatch(ContactsContract.Authority, ops);
      }

      /// <summary>
      /// Loads every contact's id and display name, then left-joins organization, mobile, phone,
      /// email and note rows by contact id. A contact with two mobiles and two emails yields four
      /// entries. A contact with none of these rows yields one entry with null fields. The list can
      /// therefore hold several entries with the same ContactId.
      /// </summary>
      static List<Contact> GetList()
      {
        var result = new List<Contact>();
        var cl = new CursorLoader(
          Android.App.Application.Context,
          ContactsContract.Contacts.ContentUri,
          null,
          null,
          null,
          null
        );
        var cursor = (ICursor)cl.LoadInBackground();
        var idIdx = cursor.GetColumnIndex(ContactsContract.Contacts.InterfaceConsts.Id);
        var idx = cursor.GetColumnIndex(ContactsContract.Contacts.InterfaceConsts.DisplayName);
        if (cursor.Count > 0)
        {
          while (cursor.MoveToNext())
          {
            result.Add(new Contact
            {
              ContactId = cursor.GetInt(idIdx),
              FullName = cursor.GetString(idx),
            });
          }
        }
        cursor.Close();

        var organizations = ContactOrganization.GetList();
        var mobiles = ContactMobile.GetList();
        var phones = ContactPhone.GetList();
        var emails = ContactEMail.GetList();
        var notes = ContactNote.GetList();

        // Each GroupJoin, SelectMany and DefaultIfEmpty(null) step is a left join, so contacts
        // missing a kind of row are kept, with a null for that kind.
        return result
          .GroupJoin(
            organizations,
            x => x.ContactId,
            y => y.ContactId,
            (x, y) => new { Contact = x, ContactOrganization = y.DefaultIfEmpty(null) }
          )
          .SelectMany(
            xy => xy.ContactOrganization,
            (x, y) => new { x.Contact, ContactOrganization = y }
          )
          .GroupJoin(
            mobiles,
            x => x.Contact.ContactId,
            y => y.ContactId,
            (x, y) => new { x.Contact, x.ContactOrganization, ContactMobile = y.DefaultIfEmpty(null) }
          )
          .SelectMany(
            xy => xy.ContactMobile,
            (x, y) => new { x.Contact, x.ContactOrganization, ContactMobile = y }
          )
          .GroupJoin(
            phones,
            x => x.Contact.ContactId,
            y => y.ContactId,
            (x, y) => new { x.Contact, x.ContactOrganization, x.ContactMobile, ContactPhone = y.DefaultIfEmpty(null) }
          )
          .SelectMany(
            xy => xy.ContactPhone,
            (x, y) => new { x.Contact, x.ContactOrganization, x.ContactMobile, ContactPhone = y }
          )
          .GroupJoin(
            emails,
            x => x.Contact.ContactId,
            y => y.ContactId,
            (x, y) => new { x.Contact, x.ContactOrganization, x.ContactMobile, x.ContactPhone, ContactEMail = y.DefaultIfEmpty(null) }
          )
          .SelectMany(
            xy => xy.ContactEMail,
             (x, y) => new { x.Contact, x.ContactOrganization, x.ContactMobile, x.ContactPhone, ContactEMail = y }
          )
          .GroupJoin(
            notes,
            x => x.Contact.ContactId,
            y => y.ContactId,
            (x, y) => new { x.Contact, x.ContactOrganization, x.ContactMobile, x.ContactPhone, x.ContactEMail, ContactNote = y.DefaultIfEmpty(null) }
          )
          .SelectMany(
            xy => xy.ContactNote,
            (x, y) => new { x.Contact, x.ContactOrganization, x.ContactMobile, x.ContactPhone, x.ContactEMail, ContactNote = y }
          )
          .Select(x => new Contact(x.Contact, x.ContactOrganization, x.ContactMobile, x.ContactPhone, x.ContactEMail, x.ContactNote))
          .ToList();
      }

      /// <summary>
      /// Built on first access. AsReadOnly wraps the same list, so contacts added later by Insert
      /// show up through it.
      /// </summary>
      public static System.Collections.Generic.IReadOnlyCollection<Contact> List
      {
        get
        {
          if (list == null)
            list = GetList();
          return list.AsReadOnly();
        }
      }
    }

    // Organization rows: Data1 holds the company and Data4 holds the title, which this code uses
    // as the function.
    class ContactOrganization
    {
      public int ContactId;
      public string CompanyName;
      public string FunctionName;

      public static List<ContactOrganization> GetList()
      {
        var result = new List<ContactOrganization>();
        var cl = new CursorLoader(
          Android.App.Application.Context,
          ContactsContract.Data.ContentUri,
          null,
          "mimetype = ?",
          new[] { "vnd.android.cursor.item/organization" },
          null
        );
        var cursor = (ICursor)cl.LoadInBackground();
        var contactIdIdx = cursor.GetColumnIndex(ContactsContract.Data.InterfaceConsts.ContactId);
        var companyNameIdx = cursor.GetColumnIndex(ContactsContract.Data.InterfaceConsts.Data1);
        var functionNameIdx = cursor.GetColumnIndex(ContactsContract.Data.InterfaceConsts.Data4);
        if (cursor.Count > 0)
        {
          while (cursor.MoveToNext())
          {
            result.Add(new ContactOrganization
            {
              ContactId = cursor.GetInt(contactIdIdx),
              CompanyName = cursor.GetString(companyNameIdx),
              FunctionName = cursor.GetString(functionNameIdx),
            });
          }
        }
        cursor.Close();

        return result;
      }
    }

    // Only phone rows whose label is "Mobile", as written by Insert and Update. Numbers saved with
    // a standard type and no such label are not included.
    class ContactMobile
    {
      public int ContactId;
      public string Mobile;

      public static List<ContactMobile> GetList()
      {
        var result = new List<ContactMobile>();
        var cl = new CursorLoader(
          Android.App.Application.Context,
          ContactsContract.CommonDataKinds.Phone.ContentUri,
          null,
          "data3 = ? ",
          new[] { "Mobile" },
          null
        );
        var cursor = (ICursor)cl.LoadInBackground();
        var contactIdIdx = cursor.GetColumnIndex(ContactsContract.Data.InterfaceConsts.ContactId);
        var mobileIdx = cursor.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.Number);
        if (cursor.Count > 0)
        {
          while (cursor.MoveToNext())
          {
            result.Add(new ContactMobile
            {
              ContactId = cursor.GetInt(contactIdIdx),
              Mobile = cursor.GetString(mobileIdx),
            });
          }
        }
        cursor.Close();

        return result;
      }
    }

    // Only phone rows whose label is "Phone", matching the rows Insert and Update write for the
    // landline number.
    class ContactPhone
    {
      public int ContactId;
      public string Phone;

      public static List<ContactPhone> GetList()
      {
        var result = new List<ContactPhone>();
        var cl = new CursorLoader(
          Android.App.Application.Context,
          ContactsContract.CommonDataKinds.Phone.ContentUri,
          null,
          "data3 = ? ",
          new[] { "Phone" },
          null
        );
        var cursor = (ICursor)cl.LoadInBackground();
        var contactIdIdx = cursor.GetColumnIndex(ContactsContract.Data.InterfaceConsts.ContactId);
        var phoneIdx = cursor.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.Number);
        if (cursor.Count > 0)
        {
          while (cursor.MoveToNext())
          {
            result.Add(new ContactPhone
            {
              ContactId = cursor.GetInt(contactIdIdx),
              Phone = cursor.GetString(phoneIdx),
            });
          }
        }
        cursor.Close();

        return result;
      }
    }

    // Unlike the phone lists, reads every email row regardless of its label.
    class ContactEMail
    {
      public int ContactId;
      public string EMail;

      public static List<ContactEMail> GetList()
      {
        var result = new List<ContactEMail>();
        var cl = new CursorLoader(
          Android.App.Application.Context,
          ContactsContract.CommonDataKinds.Email.ContentUri,
          null,
          null,
          null,
          null
        );
        var cursor = (ICursor)cl.LoadInBackground();
        var contactIdIdx = cursor.GetColumnIndex(ContactsContract.Data.InterfaceConsts.ContactId);
        var eMailIdx = cursor.GetColumnIndex(ContactsContract.Data.InterfaceConsts.Data1);
        if (cursor.Count > 0)
        {
          while (cursor.MoveToNext())
          {
            result.Add(new ContactEMail
            {
              ContactId = cursor.GetInt(contactIdIdx),
              EMail = cursor.GetString(eMailIdx),
            });
          }
        }
        cursor.Close();

        return result;
      }
    }

    // Note rows. SaveToPhoneContacts matches their text first when looking for an existing
    // contact.
    class ContactNote
    {
      public int ContactId;
      public string Note;

      public static List<ContactNote> GetList()
      {
        var result = new List<ContactNote>();
        var cl = new CursorLoader(
          Android.App.Application.Context,
          ContactsContract.Data.ContentUri,
          null,
          "mimetype = ?",
          new[] { "vnd.android.cursor.item/note" },
          null
        );
        var cursor = (ICursor)cl.LoadInBackground();
        var contactIdIdx = cursor.GetColumnIndex(ContactsContract.Data.InterfaceConsts.ContactId);
        var noteIdx = cursor.GetColumnIndex(ContactsContract.Data.InterfaceConsts.Data1);
        if (cursor.Count > 0)
        {
          while (cursor.MoveToNext())
          {
            result.Add(new ContactNote
            {
              ContactId = cursor.GetInt(contactIdIdx),
              Note = cursor.GetString(noteIdx),
            });
          }
        }
        cursor.Close();

        return result;
      }
    }

    // Label and number pair that EliminateDuplicateNumbers uses to keep each combination once.
    class PhoneNumber
    {
      public string Label;
      public string Number;
    }
  }
#pragma warning restore CA1416
}
