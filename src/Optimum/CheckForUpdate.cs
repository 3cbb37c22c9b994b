/*
 * Builds a portrait page that checks whether a newer app package exists and reports the result.
 * The activity's only content is a fragment whose view is built in code: an image above a large
 * centred message. With no network it shows a no-network notice. Otherwise it fetches the latest
 * version, stores it in settings, and then either starts the download and install or shows the
 * installed version. An exception is reported as an error, and whatever layout exists at that
 * point is still returned.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Fragment = AndroidX.Fragment.App.Fragment;
using Texts = Resx.Optimum.CheckForUpdate;

namespace Optimum
{
    /// <summary>
    /// Keyboard changes are declared here, so Android does not recreate the activity for them.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
    class CheckForUpdate : Library.BaseActivity
    {
        protected override Fragment CreateContent()
        {
            return new CheckForUpdateFragment();
        }

        class CheckForUpdateFragment : Fragment
        {
            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                // Declared outside the try so the catch path can still return it; it is null if
                // construction itself failed.
                LinearLayout layout = null;

                try
                {
                    layout = new LinearLayout(Activity);
                    layout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                    layout.SetGravity(GravityFlags.CenterHorizontal | GravityFlags.CenterVertical);
                    // The 16 dp horizontal margins are converted to pixels for the current screen
                    // density.
                    layout.SetPadding(Library.Tools.Dp2Px(Resources, 16), 0, Library.Tools.Dp2Px(Resources, 16), 0);
                    layout.Orientation = Orientation.Vertical;
                    layout.SetBackgroundColor(Library.Tools.ToAndroid(Library.Colors.PageBackgroundCompact));

                    var image = new ImageView(Activity);
                    image.SetPadding(0, 0, 0, 96);
                    layout.AddView(image);

                    var message = new TextView(Activity);
                    message.Gravity = GravityFlags.CenterHorizontal;
                    AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(message, Android.Resource.Style.TextAppearanceLarge);
                    layout.AddView(message);

                    if (!Optimum.Settings.NetworkConnected)
                    {
                        image.SetImageDrawable(AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, Resource.Drawable.file_removed, null));
                        message.Text = Texts.xNo_network_available;
                    }
                    else
                    {
                        // The fetched value is stored in settings before the comparison, so other
                        // readers of it see the same version this page acted on.
                        Optimum.Settings.LatestApkVersion = Optimum.Settings.GetLatestApkVersion();

                        // The comparison is strict, so an installed version equal to the latest
                        // one goes to the up-to-date branch.
                        if (Optimum.Settings.InstalledApkVersion < Optimum.Settings.LatestApkVersion)
                        {
                            image.SetImageDrawable(AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, Resource.Drawable.file_download, null));
                            message.Text = Texts.mApp_update_will_start_shortly;
                            Optimum.Settings.DownloadAndInstallApk(Activity);
                        }
                        else
                        {
                            image.SetImageDrawable(AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, Resource.Drawable.file_upload, null));
                            // The message template is filled with the installed version number.
                            message.Text = Library.Tools.Arguments(Texts.mYou_have_the_latest_app_version_0, Optimum.Settings.InstalledApkVersion);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Library.Messaging.ShowError(ex);
                }

                return layout;
            }
        }
    }
}
