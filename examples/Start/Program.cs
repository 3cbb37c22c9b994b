// Start: does the Android launcher's part for the app (filled in once src/ builds).
System.Console.WriteLine("Optimum");
