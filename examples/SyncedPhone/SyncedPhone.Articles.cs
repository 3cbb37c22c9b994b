using Optimum.Library;
using Optimum.Trd.Actions.CollectArticles;

namespace Optimum;

public static partial class SyncedPhone
{
    /// <summary>
    /// What the last full cache refresh left for the article screens: the document prefixes of the
    /// trade and garage transaction types (in the order of TrdSettings' columns), and the secondary
    /// bar codes of two articles with the main code each counts under.
    /// </summary>
    static partial void AddOther(SQLite.SQLiteConnection db)
    {
        string[] trdTrnTypes = { "ORD", "INV", "RTR", "PORD", "PINV", "PRTR", "SRV", "SEV", "STV" };
        for (int i = 0; i < trdTrnTypes.Length; i++) db.Insert(new TrdTrnType { Id = i, Name = trdTrnTypes[i] });
        db.Insert(new GrgTrnType { Id = 0, Name = "WRK" });
        db.CreateTable<Execute.Trd_Actions_CollectArticles_AlternativeArticles_Row>();
        db.InsertAll(new[]
        {
            new Execute.Trd_Actions_CollectArticles_AlternativeArticles_Row { BarCode = "14770000000011", MainBarCode = "4770000000014", FllName = "A100 - Mineral water 0.5 l", Quantity = 12, PckQuantity = 12 },
            new Execute.Trd_Actions_CollectArticles_AlternativeArticles_Row { BarCode = "24770000000021", MainBarCode = "4770000000021", FllName = "A200 - Apple juice 1 l", Quantity = 6, PckQuantity = 6 },
        });
    }
}
