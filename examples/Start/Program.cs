// Start: does the phone launcher's part for the app on the stand-in Android host. It starts the
// activity marked MainLauncher with HOME as the app's data folder (made if it is not there yet), shows the screen as text, then
// reads input lines (what the user, the scanner, other apps and the phone do: see Host.Input; quit
// ends) and shows the screen after each. It adds nothing to the app.
using System.Reflection;
using Android;

Host.App = Assembly.Load("Optimum");
Host.Reset(Environment.GetEnvironmentVariable("HOME"));
Host.Launch();
Console.WriteLine(Host.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line.Length == 0) continue;
    if (line == "quit") break;
    try
    {
        Host.Input(line);
    }
    catch (Exception e)
    {
        Console.WriteLine("! " + e.Message);
    }
    Console.WriteLine(Host.Screen());
}
