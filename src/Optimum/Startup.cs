/*
 * Serves as the launcher activity and handles DIAL intents. A tel URI with a number places the
 * call and closes. Otherwise, a matching cached settings version leads to validation and then the
 * last-used menu activity. Any other case opens Settings, and failures show an error that leads to
 * Settings.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using AndroidX.Core.SplashScreen;
using Optimum.Library;
using Optimum.Mbl;

namespace Optimum;

[Activity(Theme = "@style/Startup", MainLauncher = true, LaunchMode = LaunchMode.SingleTask, TaskAffinity = "", ExcludeFromRecents = true)]
[IntentFilter(["android.intent.action.DIAL"], Categories = ["android.intent.category.DEFAULT"])]
[IntentFilter(["android.intent.action.DIAL"], Categories = ["android.intent.category.DEFAULT", "android.intent.category.BROWSABLE"], DataScheme = "tel")]
class Startup : Activity
{
    protected override void OnCreate(Android.OS.Bundle savedInstanceState)
    {
        try
        {
            base.OnCreate(savedInstanceState);

            SplashScreen.InstallSplashScreen(this);

            // Defaults must be set before the version comparison and menu lookup below read
            // Settings.
            Settings.SetDefaults();

            var uri = Intent.Data;

            if (uri != null && uri.Scheme == "tel" && Tools.HasValue(uri.SchemeSpecificPart))
            {
                PhoneService.Call(this, uri.SchemeSpecificPart);
                // Finishing keeps this launcher activity off the back stack after handing off.
                Finish();
            }
            else if (Settings.Version == Settings.CacheVersion)
            {
                Settings.Validate(this);
                // Falls back to the first menu item when the stored current item matches none with
                // an activity type.
                var menuItem = Settings.MenuItems.FirstOrDefault(x => x.ActivityType != null
                    && x.ActivityType.FullName == Settings.CurrentMenuItem) ?? Settings.MenuItems[0];
                StartActivity(menuItem.ActivityType);
                Finish();
            }
            else
                OpenSettings();
        }
        catch (Exception ex)
        {
            // Hands OpenSettings to the error display so the user can still reach Settings.
            Messaging.ShowError(ex, this, OpenSettings);
        }
    }

    void OpenSettings()
    {
        try
        {
            StartActivity(typeof(Settings));
            Finish();
        }
        catch (Exception ex)
        {
            // Shows the error without a follow-up action, so a failure here cannot loop back into
            // OpenSettings.
            Messaging.ShowError(ex);
        }
    }
}
