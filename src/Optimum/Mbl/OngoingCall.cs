using System;
using Android.Telecom;

namespace Optimum.Mbl
{
#pragma warning disable CA1416
  // A call that PhoneService tracks: the Telecom call, what the call screen shows about the other
  // party (texts, colours, number) and the ids of the employee, contact person or company found
  // for the number. Its callback keeps State current and redraws the notification and the call
  // screen when the state changes.
  class OngoingCall
  {
    public OngoingCall(
      PhoneService service,
      Call call,
      string text1,
      string text2,
      string text3,
      int? cntColor,
      int? cmpColor,
      string number,
      bool supportsHac,
      int? companyId,
      int? cntPersonId,
      int? employeeId
    )
    {
      Service = service ?? throw new ArgumentNullException(nameof(service));
      Call = call ?? throw new ArgumentNullException(nameof(call));
      Text1 = text1;
      Text2 = text2;
      Text3 = text3;
      CntColor = cntColor;
      CmpColor = cmpColor;
      Number = number;
      SupportsHac = supportsHac;
      CompanyId = companyId;
      CntPersonId = cntPersonId;
      EmployeeId = employeeId;
      StrTime = DateTime.Now;
      State = GetCallState(call);
      Callback = new StateCallback(this);
    }

    public PhoneService Service { get; }
    public Call Call { get; }
    public string Text1 { get; }
    public string Text2 { get; }
    public string Text3 { get; }
    // Colours are ARGB values: CntColor for the caller, CmpColor for the caller's company.
    public int? CntColor { get; }
    public int? CmpColor { get; }
    // Null or empty for a call without a handle, such as a conference call.
    public string Number { get; }
    // A Bluetooth headset was connected when the call came.
    public bool SupportsHac { get; }
    public int? CompanyId { get; }
    public int? CntPersonId { get; }
    public int? EmployeeId { get; }
    // When the call was added; a call without a number takes the earliest one of the listed calls.
    public DateTime StrTime { get; set; }
    public CallState? State { get; private set; }
    public Call.Callback Callback { get; }

    // From API level 31 the state is read from the call details, before that from the call.
    public static CallState? GetCallState(Call call)
    {
      if (call == null)
        return null;
      if ((int)Settings.AndroidVersion >= 31)
        return call.GetDetails()?.State;
      return call.State;
    }

    class StateCallback : Call.Callback
    {
      readonly OngoingCall ongoingCall;

      public StateCallback(OngoingCall ongoingCall)
      {
        this.ongoingCall = ongoingCall;
      }

      // A disconnected call is left to PhoneService.OnCallRemoved, which removes it and closes or
      // redraws the screen; any other change of the current call redraws the notification.
      public override void OnStateChanged(Call call, CallState state)
      {
        try
        {
          base.OnStateChanged(call, state);
          ongoingCall.State = state;
          if (state != CallState.Disconnected && PhoneService.OngoingCall == ongoingCall)
            PhoneService.SetupNotification(state);
          PhoneService.activity?.ShowCall();
        }
        catch (Exception ex)
        {
          Library.Messaging.ShowError(ex);
        }
      }
    }
  }
}
