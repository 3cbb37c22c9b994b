/*
 * Checks how a Licence gives seats per database, and that encrypting or decrypting one throws
 * here.
 */
using Optimum.Dba;

namespace Optimum.Tests;

public class LicenceTests
{
    /// <summary>
    /// Every test starts from one listed database, ERP with 5 users; only the pricing varies.
    /// </summary>
    static Licence Licence(Pricing pricing) => new() { Pricing = pricing, DbLicences = new() { new DbLicence { DbName = "ERP", Users = 5 } } };

    [Fact]
    public void SeatsComeFromTheListedDatabaseWhateverItsCase()
    {
        Assert.Equal(5, Licence(Pricing.Primary).GetLicenceUsers("erp"));
    }

    [Fact]
    public void UnlistedDatabaseGetsOneSeatOnlyUnderAlternatePricing()
    {
        Assert.Equal(1, Licence(Pricing.Alternate).GetLicenceUsers("Other"));
        // Under primary pricing, an unlisted database throws with the resource message.
        var e = Assert.Throws<Exception>(() => Licence(Pricing.Primary).GetLicenceUsers("Other"));
        Assert.Equal(Resx.Optimum.Dba.Licence.xDatabase_has_no_licence, e.Message);
    }

    [Fact]
    public void NoLicenceCanBeWrittenOrReadWithoutTheVendorsKey()
    {
        Assert.ThrowsAny<Exception>(() => Licence(Pricing.Primary).Encrypt());
        Assert.ThrowsAny<Exception>(() => Optimum.Dba.Licence.Decrypt("AAAA"));
    }
}
