using System.Reflection;
using Android;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Optimum.Tests;

/// <summary>
/// A fresh phone for each test class: the app's data folder (HOME) is a new temporary folder, the
/// stand-in host is reset, and the app's static caches in Settings are dropped.
/// </summary>
public abstract class Phone : IDisposable
{
    protected readonly string Home = Path.Combine(Path.GetTempPath(), "optimum-tests", Guid.NewGuid().ToString("N"));

    protected Phone()
    {
        Environment.SetEnvironmentVariable("HOME", Home);
        Host.App = typeof(Startup).Assembly;
        Host.Reset(Home);
        foreach (var f in typeof(Settings).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            if (f.Name.StartsWith("_") && !f.IsInitOnly && f.FieldType != typeof(Library.Server))
            {
                if (f.GetValue(null) is IDisposable d) d.Dispose();
                f.SetValue(null, null);
            }
    }

    public void Dispose()
    {
        Settings.Sqlite.Close();
        typeof(Settings).GetField("_sqlite", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    }
}
