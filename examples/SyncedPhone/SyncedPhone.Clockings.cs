using Optimum.Grg;

namespace Optimum;

public static partial class SyncedPhone
{
    /// <summary>The employee's garage-job schedules: a planned operation and a started clocking today, and one planned in three days.</summary>
    static partial void AddClockings(SQLite.SQLiteConnection db)
    {
        var white = System.Drawing.Color.White.ToArgb().ToString();
        var green = System.Drawing.Color.FromArgb(192, 255, 192).ToArgb().ToString();
        var blue = System.Drawing.Color.FromArgb(160, 208, 255).ToArgb().ToString();
        db.CreateTable<Clocking.Grg_Clockings_Row>();
        db.Insert(new Clocking.Grg_Clockings_Row { Id = 1, Name = "1", WorkId = 3101, SequenceNo = "1", EmployeeId = 12, PrcDescription = "VW Golf LKA 123 service", StrDtTime = DateTime.Today.AddHours(9).ToString(), Duration = "1.5", OprName = "Oil change", OprColor = blue, BtnArColor = white, CanStart = 1, ClnProcedureId = "7" });
        db.Insert(new Clocking.Grg_Clockings_Row { Id = 2, Name = "2", WrkOprClockingId = "501", WorkId = 3102, SequenceNo = "2", EmployeeId = 12, PrcDescription = "Audi A4 MBN 456 repair", StrDtTime = DateTime.Today.AddHours(11.5).ToString(), Duration = "2", OprName = "Brake pads", OprColor = blue, BtnArColor = green, CanPauseOrStop = 1, CanCall = 1, ClnProcedureId = "7" });
        db.Insert(new Clocking.Grg_Clockings_Row { Id = 3, Name = "3", WorkId = 3103, SequenceNo = "1", EmployeeId = 12, PrcDescription = "Ford Focus HGT 789 inspection", StrDtTime = DateTime.Today.AddDays(3).AddHours(14).ToString(), Duration = "0.75", OprName = "Tyre change", OprColor = blue, BtnArColor = white, CanStart = 1, ClnProcedureId = "7" });
    }
}
