/*
 * Holds a licence: the web user name, year, pricing mode and per-database user limits. It travels
 * as encrypted JSON through Encrypt and Decrypt. IsLicenceUsersSufficient combines GetLicenceUsers
 * and GetConnectedUsers to decide whether a session may open, and whether it is read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Optimum.Library;

namespace Optimum.Dba;

public class Licence
{
    public const string MobileHostName = "localhost";

    public string WebUsername;
    public int Year;
    public Pricing Pricing;
    public List<DbLicence> DbLicences;

    public string Encrypt()
    {
        return Crypto.Encrypt(Tools.Object2Json(this));
    }

    public static Licence Decrypt(string cipherText)
    {
        // Empty or missing cipher text yields null rather than an attempt to decrypt.
        if (Tools.HasValue(cipherText))
            return Tools.Json2Object<Licence>(Crypto.Decrypt(cipherText));
        else
            return null;
    }

    public bool IsLicenceUsersSufficient(Server server, out bool readOnly, out int? licenceUsers, out int? connectedUsers)
    {
        licenceUsers = null;
        connectedUsers = null;

        // DBA users and sessions from a web server IP skip the licence check entirely, so both
        // counters stay null.
        if (server.DbaUser || Server.WebServerIps.Contains(server.UserIp))
        {
            readOnly = false;
            return true;
        }

        licenceUsers = GetLicenceUsers(server.ParsedDatabaseName);
        // A licence of zero users grants read-only access without counting connections.
        readOnly = licenceUsers == 0;
        if (readOnly)
            return true;

        connectedUsers = GetConnectedUsers(server);
        // With 5 licensed users, 5 connected passes, while 6 fails.
        return connectedUsers <= licenceUsers;
    }

    public int GetLicenceUsers(string databaseName)
    {
        databaseName = databaseName.ToStr() ?? throw new Exception(Resx.Optimum.Dba.Licence.xDatabase_name_is_not_specified);
        // Names are compared case-insensitively, so "Sales" matches an entry "SALES".
        var dbLicence = DbLicences.FirstOrDefault(x => x.DbName.ToLower() == databaseName.ToLower());

        if (dbLicence != null)
            return dbLicence.Users;

        else
        {
            // With Alternate pricing, an unlisted database gets one user; otherwise it is an
            // error.
            if (Pricing == Pricing.Alternate)
                return 1;
            else
                throw new Exception(Resx.Optimum.Dba.Licence.xDatabase_has_no_licence);
        }
    }

    public static int GetConnectedUsers(Server server)
    {
        var ips = string.Join(", ", Server.WebServerIps.Select(x => x.ToSql()));

        // Counts distinct host-plus-login pairs on the current database, so several sessions from
        // one machine under one login count once; sa, the mobile host name and web server
        // addresses are excluded.
        return Tools.GetDataCell($@"
                    select count(distinct hostname + ',' + loginame)
                    from master..sysprocesses T
                    where dbid = db_id()
                        and loginame <> {"sa".ToSql()}
                        and hostname <> {MobileHostName.ToSql()}
                        and (select min(client_net_address) from sys.dm_exec_connections where session_id = T.spid) not in ({ips})
                ", server).ToInt()!.Value;
    }
}
