// What the phone keeps across the app's restarts, as the stand-in host keeps it: the roles the app holds,
// the accounts with their sync settings, and the phone's provider tables (call log, contacts, media). They
// are written to DataDir/phone.json after each turn of the UI thread and read again when a phone starts
// on that data folder (Host.Reset, Host.Restart).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Accounts;

namespace Android
{
    public static partial class Device
    {
        sealed record KeptPeriodic(string Name, string Type, string Authority, long PeriodSeconds);
        sealed record KeptTable(string Uri, List<string> Columns, List<Dictionary<string, JsonElement>> Rows);
        sealed record KeptState(List<string> Roles, List<string[]> Accounts, bool MasterSync, List<string> AutomaticSync,
            List<KeptPeriodic> PeriodicSyncs, List<KeptTable> Tables);

        static string KeptFile => Path.Combine(Host.DataDir, "phone.json");

        internal static void Keep()
        {
            if (!Directory.Exists(Host.DataDir)) return;
            var state = new
            {
                Roles, Accounts = Accounts.Select(a => new[] { a.Name, a.Type }), MasterSync = Sync.MasterAutomatically, AutomaticSync = Sync.Automatic,
                PeriodicSyncs = Sync.Periodic.Select(p => new KeptPeriodic(p.Account.Name, p.Account.Type, p.Authority, p.PeriodSeconds)),
                Tables = Providers.Tables.Select(t => new { t.Uri, t.Columns, t.Rows })
            };
            File.WriteAllText(KeptFile, JsonSerializer.Serialize(state));
        }

        /// <summary>Reads what the phone kept in the data folder (after Host.Reset_ has dropped what was in memory).</summary>
        internal static void LoadKept()
        {
            if (!File.Exists(KeptFile)) return;
            var state = JsonSerializer.Deserialize<KeptState>(File.ReadAllText(KeptFile));
            Roles.UnionWith(state.Roles);
            Accounts.AddRange(state.Accounts.Select(a => new Account(a[0], a[1])));
            Sync.MasterAutomatically = state.MasterSync;
            Sync.Automatic.UnionWith(state.AutomaticSync);
            Sync.Periodic.AddRange(state.PeriodicSyncs.Select(p => new Sync.PeriodicSync(new Account(p.Name, p.Type), p.Authority, new OS.Bundle(), p.PeriodSeconds)));
            foreach (var t in state.Tables)
                Providers.Table(t.Uri, t.Columns.ToArray()).Load(t.Rows.Select(r => r.ToDictionary(x => x.Key, x => Value(x.Value))));
        }

        static object Value(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.String => e.GetString(),
            JsonValueKind.Number => e.TryGetInt64(out var n) ? n : e.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => null
        };

        public sealed partial class Table
        {
            internal void Load(IEnumerable<Dictionary<string, object>> rows)
            {
                foreach (var r in rows) Rows.Add(new Dictionary<string, object>(r, System.StringComparer.OrdinalIgnoreCase));
                next = Rows.Select(r => System.Convert.ToInt64(r["_id"]) + 1).DefaultIfEmpty(1).Max();
            }
        }
    }
}
