/*
 * A portrait-locked contacts activity that runs the base data setup, then sets the employee ID of
 * every route to null.
 */
using Android.App;
using Android.Content.PM;
using Application = Android.App.Application;

namespace brirorix.Trd.Processes.Contacts.Do;

[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
class Execute : Optimum.Trd.Processes.Contacts.Do.Execute
{
    protected override void SetData()
    {
        base.SetData();
        foreach (var route in routes)
            route.EmployeeId.Value = null;
    }
}
