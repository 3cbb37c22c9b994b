using Optimum.Cnt.Trips;

namespace Optimum;

public static partial class SyncedPhone
{
    /// <summary>The driver's undone trips: one today, one left from yesterday, one planned for tomorrow.</summary>
    static partial void AddTrips(SQLite.SQLiteConnection db)
    {
        var yellow = System.Drawing.Color.FromArgb(255, 255, 192).ToArgb().ToString();
        var red = System.Drawing.Color.FromArgb(255, 192, 192).ToArgb().ToString();
        var white = System.Drawing.Color.White.ToArgb().ToString();
        db.CreateTable<SqliteBrowse.Cnt_Trips_Row>();
        db.Insert(new SqliteBrowse.Cnt_Trips_Row { Id = 41, Name = "1000002", StrDtTime = DateTime.Today.AddHours(8).ToString(), EndDtTime = DateTime.Today.AddHours(10).ToString(), CarRegistrationNo = "LKA 123", Run = "84", RflQuantity = "20", Purpose = "Visit to Baltic Parts", Color = yellow });
        db.Insert(new SqliteBrowse.Cnt_Trips_Row { Id = 40, Name = "1000001", StrDtTime = DateTime.Today.AddDays(-1).AddHours(13).ToString(), EndDtTime = DateTime.Today.AddDays(-1).AddHours(15).ToString(), CarRegistrationNo = "MBN 456", Run = "32", Purpose = "Delivery to Nordic Tools", Color = red });
        db.Insert(new SqliteBrowse.Cnt_Trips_Row { Id = 42, Name = "1000003", StrDtTime = DateTime.Today.AddDays(1).AddHours(9).ToString(), CarRegistrationNo = "LKA 123", Purpose = "Trade fair", Color = white });
    }
}
