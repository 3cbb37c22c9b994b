using Android;

namespace Optimum.Tests;

public class StartTests : Phone
{
    [Fact]
    public void FirstStartOpensSettingsWithItsPreferences()
    {
        Host.Launch();

        Assert.IsType<Settings>(Host.Top);
        var screen = Host.Screen();
        Assert.Contains("Server name: Not set", screen);
        Assert.Contains("Autorefresh interval: 1 day", screen);
    }
}
