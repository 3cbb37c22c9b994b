// SyncedPhone: lays out HOME as the data folder of a phone that has synced with the ERP server,
// for examples/Start. Arguments: the customer namespaces the server's DbaSettings names, if any.
Optimum.SyncedPhone.Prepare(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), args);
Console.WriteLine("Prepared " + Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
