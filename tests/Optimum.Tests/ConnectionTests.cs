using System.Text;
using Android;
using Android.Content;
using Android.Graphics;
using ZXing.Mobile;

namespace Optimum.Tests;

/// <summary>How the Settings screen takes the connection values: typed, scanned from a QR key, or from a deep link.</summary>
public class ConnectionTests : Phone
{
    static string Encoded(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    [Fact]
    public void ScannedQrKeyFillsTheConnectionAndSignsIn()
    {
        Basics();
        Device.Roles.Add(Android.App.Roles.RoleManager.RoleDialer); // the phone app role, granted earlier
        Host.Launch();
        MobileBarcodeScanner.ShowToCamera(BarcodePicture(Encoded($"localhost:{Erp.Port};ERP;field;secret")));

        Host.Input("tap Scan with device camera");

        Assert.Equal(("localhost:" + Erp.Port, "ERP", "field", "secret"), (Settings.ServerName, Settings.DatabaseName, Settings.Username, Settings.Password));
        Assert.IsType<Wrk.Tasks.SqliteBrowse>(Assert.Single(Host.Activities));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void DeepLinkFillsTheConnectionAndTriesIt()
    {
        Device.Roles.Add(Android.App.Roles.RoleManager.RoleDialer); // the phone app role, granted earlier
        Host.Open(new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://vendor.example/" + Encoded("7;1433;ERP;field;secret;en"))));

        Assert.IsType<Settings>(Host.Top);
        Assert.Equal("d7.vendor.example:1433", Settings.ServerName);
        Assert.Equal("ERP", Settings.DatabaseName);
        Assert.Equal("field", Settings.Username);
        Assert.Equal("secret", Settings.Password);
        // The link's server has no address: the sign-in shows what the connection to it gave.
        Assert.Equal("A network-related or instance-specific error occurred while establishing a connection to SQL Server. The server was not found or was not accessible. "
            + "Verify that the instance name is correct and that SQL Server is configured to allow remote connections. (provider: TCP Provider, error: 35 - An internal exception was caught)",
            Assert.Single(Host.Toasts));
    }
}
