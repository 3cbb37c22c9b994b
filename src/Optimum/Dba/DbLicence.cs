/*
 * Pairs a database name with its licensed user count, matched by Licence.GetLicenceUsers.
 */
namespace Optimum.Dba;

public class DbLicence
{
    public string DbName;
    public int Users;
}
