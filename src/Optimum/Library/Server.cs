/*
 * Holds one SQL Server connection and runs statements over it. Connect validates and normalises
 * the server and database names, opens an encrypted, unpooled TCP connection, reads the server's
 * view of the session into the properties and raises ConnectionChanged; Disconnect clears them
 * again. Execute and the GetDataSet family share that connection, reopen it once if it has
 * dropped, and pass every SqlException to RethrowSqlException, which throws a plain Exception with
 * a localized prefix. Connect, Execute and GetDataSet first check Settings.ServerCorrect, which
 * RethrowSqlException clears on error numbers 18456 and 4060, so those calls then fail at once
 * until it is set again elsewhere.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Optimum.Library;

public class Server
{
	/// <summary>
	/// ParseServerName replaces a server name of "(local)", in any letter case, with the loopback
	/// address below.
	/// </summary>
	private const string DbaServerName = "(local)";
	private const string DbaServerAddress = "127.0.0.1";
	public const string DbaDatabaseName = "dba";
	public const string DbaUsername = "sa";
	private const string DefaultPort = "1433";
	private const string PortSeparator = ":";
	/// <summary>
	/// Seconds each statement may run: 10800 is three hours.
	/// </summary>
	private const int CommandTimeout = 10800;
	/// <summary>
	/// Seconds allowed for opening the connection.
	/// </summary>
	private const int ConnectionTimeout = 10;
	private const int RestartTimeout = 60;
	public static readonly List<string> WebServerIps = new() { "203.0.113.10", "203.0.113.11" };
	public static readonly List<string> WebServerNames = new() { "W1" };

	/// <summary>
	/// Created once and reused; Connect only swaps its connection string, after Disconnect has
	/// closed it.
	/// </summary>
	private SqlConnection connection;

	public event EventHandler ConnectionChanged;

	public Server()
	{
		connection = new SqlConnection();
	}

	public void Connect(string serverName, string databaseName, string username, string password)
	{
		// Stays true except while ConnectionChanged handlers run, so a SqlException thrown by a
		// handler leaves the new connection open instead of disconnecting it.
		bool changed = true;
		try
		{
			// Closes any earlier connection and clears its properties before validation, so a
			// failed attempt leaves the object disconnected.
			Disconnect();

			// The validation errors here are plain Exceptions, not SqlExceptions, so they pass by
			// the catch below unchanged.
			if (!Settings.ServerCorrect)
				throw new Exception(Resx.Optimum.Library.Server.x18456);

			if (!serverName.HasValue())
				throw new Exception(Resx.Optimum.Library.Server.xServerNameIsNotSpecified);

			if (!databaseName.HasValue())
				throw new Exception(Resx.Optimum.Library.Server.xDatabaseNameIsNotSpecified);

			if (!username.HasValue())
				throw new Exception(Resx.Optimum.Library.Server.xUsernameIsNotSpecified);

			if (!password.HasValue())
				throw new Exception(Resx.Optimum.Library.Server.xPasswordIsNotSpecified);

			string parsedServerName = ParseServerName(serverName);
			// Takes the parsed server name because the dba check compares its start with the
			// loopback address.
			string parsedDatabaseName = ParseDatabaseName(parsedServerName, databaseName, username);

			var csb = new SqlConnectionStringBuilder();
			csb.DataSource = $@"tcp:{parsedServerName}";
			csb.InitialCatalog = parsedDatabaseName;
			csb.UserID = username;
			csb.Password = password;
			// With pooling off, every Server instance, clones included, holds its own physical
			// connection.
			csb.Pooling = false;
			csb.ConnectTimeout = ConnectionTimeout;
			// With Encrypt on and the certificate not trusted blindly, opening fails unless the
			// server's certificate validates.
			csb.TrustServerCertificate = false;
			csb["Encrypt"] = "true";
			connection.ConnectionString = csb.ConnectionString;

			connection.Open();

			// DataFolder strips \master.mdf from master's first file path and BackupFolder swaps
			// Data\master.mdf for Backup: C:\Sql\Data\master.mdf gives C:\Sql\Data and
			// C:\Sql\Backup.
			string sql = @"
						select @@Servername ServerName,
							db_name() DatabaseName,
							suser_sname() Username,
							(select client_net_address from sys.dm_exec_connections where session_id = @@spid) UserIp,
							(select replace(physical_name, '\master.mdf', '') from master.sys.database_files where file_id = 1) DataFolder,
							(select replace(physical_name, 'Data\master.mdf', 'Backup') from master.sys.database_files where file_id = 1) BackupFolder
					";

			DataRow row = GetDataRow(sql);

			// ServerName, DatabaseName and Password keep the caller's inputs so GetClone can
			// reconnect with them; the other values come from the server.
			ServerName = serverName;
			ParsedServerName = parsedServerName;
			InternalServerName = row["ServerName"].ToString();
			DatabaseName = databaseName;
			ParsedDatabaseName = row["DatabaseName"].ToString();
			Username = row["Username"].ToString();
			Password = password;
			UserIp = row["UserIp"].ToStr();
			DataFolder = row["DataFolder"].ToString();
			BackupFolder = row["BackupFolder"].ToString();

			if (ConnectionChanged != null)
			{
				changed = false;
				ConnectionChanged(null, new EventArgs());
				changed = true;
			}
		}
		catch (SqlException x)
		{
			// Disconnects only for failures outside the handlers; RethrowSqlException then always
			// throws.
			if (changed)
				Disconnect();
			RethrowSqlException(x);
		}
	}

	/// <summary>
	/// Splits a connection string into its Data Source, Initial Catalog, User ID and Password
	/// values, so the same validation and name parsing apply.
	/// </summary>
	public void Connect(string connectionString)
	{
		var dcs = new DbConnectionStringBuilder();
		dcs.ConnectionString = connectionString;
		Connect(dcs["Data Source"].ToString(), dcs["Initial Catalog"].ToString(), dcs["User ID"].ToString(), dcs["Password"].ToString());
	}

	/// <summary>
	/// Clears the properties that Connect filled, then closes the shared connection; the
	/// SqlConnection object is kept for the next Connect.
	/// </summary>
	public void Disconnect()
	{
		ServerName = null;
		ParsedServerName = null;
		InternalServerName = null;
		DatabaseName = null;
		ParsedDatabaseName = null;
		Username = null;
		Password = null;
		DataFolder = null;
		BackupFolder = null;
		connection.Close();
	}

	/// <summary>
	/// Opens a second, independent connection from the stored inputs; on a disconnected instance
	/// these are null and Connect throws.
	/// </summary>
	public Server GetClone()
	{
		var server = new Server();
		server.Connect(ServerName, DatabaseName, Username, Password);
		return server;
	}

	public void Execute(string sql)
	{
		Execute(new List<string> { sql });
	}

	/// <summary>
	/// Runs the statements in order on one command; if one fails while the connection is not open,
	/// it reopens and retries that statement once, otherwise it rethrows and the rest of the batch
	/// is skipped.
	/// </summary>
	public void Execute(List<string> sqlBatch)
	{
		try
		{
			if (!Settings.ServerCorrect)
				throw new Exception(Resx.Optimum.Library.Server.x18456);

			var command = new SqlCommand();
			command.Connection = connection;
			command.CommandTimeout = CommandTimeout;

			foreach (string sql in sqlBatch)
			{
				command.CommandText = sql;
				try
				{
					command.ExecuteNonQuery();
				}
				catch
				{
					if (connection.State != ConnectionState.Open)
					{
						connection.Open();
						command.ExecuteNonQuery();
					}
					else
						throw;
				}
			}
		}
		catch (SqlException x)
		{
			RethrowSqlException(x);
		}
	}

	/// <summary>
	/// Every statement but the last runs as a non-query, for setup such as temp tables on the same
	/// connection; only the last fills the DataSet, with the same single reopen and retry. An empty
	/// list returns an empty DataSet.
	/// </summary>
	public DataSet GetDataSet(List<string> sqlBatch)
	{
		var dataset = new DataSet();

		try
		{
			if (!Settings.ServerCorrect)
				throw new Exception(Resx.Optimum.Library.Server.x18456);

			var command = new SqlCommand();
			command.Connection = connection;
			command.CommandTimeout = CommandTimeout;

			SqlDataAdapter adapter;

			for (int i = 0; i < sqlBatch.Count; i++)
			{
				command.CommandText = sqlBatch[i];
				if (i < sqlBatch.Count - 1)
				{
					try
					{
						command.ExecuteNonQuery();
					}
					catch
					{
						if (connection.State != ConnectionState.Open)
						{
							connection.Open();
							command.ExecuteNonQuery();
						}
						else
							throw;
					}
				}
				else
				{
					adapter = new(command);
					try
					{
						adapter.Fill(dataset);
					}
					catch
					{
						if (connection.State != ConnectionState.Open)
						{
							connection.Open();
							adapter.Fill(dataset);
						}
						else
							throw;
					}
				}
			}
		}
		catch (SqlException x)
		{
			RethrowSqlException(x);
		}

		// Reached only without a SqlException, since RethrowSqlException always throws.
		return dataset;
	}

	public DataSet GetDataSet(string sql)
	{
		return GetDataSet(new List<string> { sql });
	}

	/// <summary>
	/// Returns the first result table, or null when the last statement produced none.
	/// </summary>
	public DataTable GetDataTable(List<string> sqlBatch)
	{
		var dataset = GetDataSet(sqlBatch);
		return dataset.Tables.Count != 0 ? dataset.Tables[0] : null;
	}

	public DataTable GetDataTable(string sql)
	{
		return GetDataTable(new List<string> { sql });
	}

	/// <summary>
	/// First row of that table, or null when there is no table or it is empty.
	/// </summary>
	public DataRow GetDataRow(List<string> sqlBatch)
	{
		var dt = GetDataTable(sqlBatch);
		return dt != null && dt.Rows.Count != 0 ? dt.Rows[0] : null;
	}

	public DataRow GetDataRow(string sql)
	{
		return GetDataRow(new List<string> { sql });
	}

	/// <summary>
	/// First column of the first row, or null when there is no row; a SQL NULL comes back as
	/// DBNull.Value, not null.
	/// </summary>
	public object GetDataCell(List<string> sqlBatch)
	{
		var dr = GetDataRow(sqlBatch);
		return dr != null ? dr[0] : null;
	}

	public object GetDataCell(string sql)
	{
		return GetDataCell(new List<string> { sql });
	}

	/// <summary>
	/// Turns "host" into "host,1433" and "host:1500" into "host,1500"; spaces and commas are
	/// rejected before Crypto.DecryptServerName runs, and only the first colon splits, so
	/// everything after it must parse as an int.
	/// </summary>
	private static string ParseServerName(string serverName)
	{
		if (!serverName.HasValue())
			throw new Exception(Resx.Optimum.Library.Server.xServerNameIsNotSpecified);

		if (serverName.Contains(" ") || serverName.Contains(","))
			throw new Exception(Resx.Optimum.Library.Server.xServerNameContainsInvalidCharacters);

		serverName = Crypto.DecryptServerName(serverName);

		int index = serverName.IndexOf(PortSeparator);

		string address;
		string port;
		if (index == -1)
		{
			address = serverName;
			port = DefaultPort;
		}
		else
		{
			address = serverName.Substring(0, index);
			port = serverName.Substring(index + 1);
		}

		if (address.ToLower() == DbaServerName)
			address = DbaServerAddress;

		if (!address.HasValue() || !port.HasValue())
			throw new Exception(Resx.Optimum.Library.Server.xServerNameIsInvalid);

		if (!int.TryParse(port, out _))
			throw new Exception(Resx.Optimum.Library.Server.xServerNamePortNoIsNotNumber);

		return $"{address},{port}";
	}

	/// <summary>
	/// Accepts dba, in any case, only with a parsed server starting with the loopback address and
	/// the user sa, and then returns master; any other name passes unchanged.
	/// </summary>
	private static string ParseDatabaseName(string parsedServerName, string databaseName, string username)
	{
		if (databaseName.ToLower() == DbaDatabaseName)
		{
			if (!parsedServerName.StartsWith(DbaServerAddress))
				throw new Exception(Resx.Optimum.Library.Server.xIncorrectDbaConnectionServerName);

			if (username.ToLower() != DbaUsername)
				throw new Exception(Resx.Optimum.Library.Server.xIncorrectDbaConnectionUsername);

			return "master";
		}
		else
			return databaseName;
	}

	/// <summary>
	/// Always throws. Error numbers are checked first, then English message fragments in the order
	/// shown; the first match picks the localized prefix, which is joined to the server message by
	/// a blank line.
	/// </summary>
	private static void RethrowSqlException(SqlException x)
	{
		string message = x.Message;

		if (x.Number == 18456 || x.Number == 4060)
			Settings.ServerCorrect = false;

		// Collapses runs of underscores: a____b becomes a_b.
		while (message.Contains("__"))
			message = message.Replace("__", "_");

		if (x.Number == -1 || x.Number == 2 || x.Number == 10060)
			throw new Exception(Resx.Optimum.Library.Server.x10060 + "\n\n" + message);
		if (x.Number == 4060)
			throw new Exception(Resx.Optimum.Library.Server.x4060 + "\n\n" + message);
		if (x.Number == 18456)
			throw new Exception(Resx.Optimum.Library.Server.x18456 + "\n\n" + message);
		if (x.Number == 6102)
			throw new Exception(Resx.Optimum.Library.Server.x6102 + "\n\n" + message);
		if (x.Number == 6104)
			throw new Exception(Resx.Optimum.Library.Server.x6104 + "\n\n" + message);
		if (message.Contains("Violation of PRIMARY KEY constraint") || message.Contains("Violation of UNIQUE KEY constraint"))
			throw new Exception(Resx.Optimum.Library.Server.xPrimaryKeyMessage + "\n\n" + message);
		if (message.Contains("The DELETE statement conflicted with the REFERENCE constraint") || message.Contains("The DELETE statement conflicted with the SAME TABLE REFERENCE constraint"))
			throw new Exception(Resx.Optimum.Library.Server.xForeignKeyOnDeleteMessage + "\n\n" + message);
		if (message.Contains("The INSERT statement conflicted with the FOREIGN KEY constraint") || message.Contains("The UPDATE statement conflicted with the FOREIGN KEY constraint"))
			throw new Exception(Resx.Optimum.Library.Server.xForeignKeyOnInsertMessage + "\n\n" + message);
		if (message.Contains("The SELECT permission was denied on the object"))
			throw new Exception(Resx.Optimum.Library.Server.xSelectPermissionMessage + "\n\n" + message);
		if (message.Contains("The INSERT permission was denied on the object"))
			throw new Exception(Resx.Optimum.Library.Server.xInsertPermissionMessage + "\n\n" + message);
		if (message.Contains("The UPDATE permission was denied on the object"))
			throw new Exception(Resx.Optimum.Library.Server.xUpdatePermissionMessage + "\n\n" + message);
		if (message.Contains("The DELETE permission was denied on the object"))
			throw new Exception(Resx.Optimum.Library.Server.xDeletePermissionMessage + "\n\n" + message);
		if (message.Contains("The EXECUTE permission was denied on the object"))
			throw new Exception(Resx.Optimum.Library.Server.xExecutePermissionMessage + "\n\n" + message);

		throw new Exception(message);
	}

	public string ServerName { get; private set; }
	public string ParsedServerName { get; private set; }
	public string InternalServerName { get; private set; }
	public string DatabaseName { get; private set; }
	public string ParsedDatabaseName { get; private set; }
	public string Username { get; private set; }
	public string Password { get; private set; }
	public string UserIp { get; private set; }
	public string DataFolder { get; private set; }
	public string BackupFolder { get; private set; }
	/// <summary>
	/// True only if the connection is open and a probe query on ScrSettings succeeds, so each read
	/// costs a round trip; any exception makes it false.
	/// </summary>
	public bool Connected
	{
		get
		{
			bool connected = connection.State == System.Data.ConnectionState.Open;
			if (connected)
			{
				try
				{
					Tools.Execute("select ModuleId from ScrSettings", this);
				}
				catch
				{
					connected = false;
				}
			}
			return connected;
		}
	}

	/// <summary>
	/// Compares the name reported by suser_sname() with sa in lower case; Username is null after
	/// Disconnect, so this needs a live connection.
	/// </summary>
	public bool DbaUser
	{
		get
		{
			return Username.ToLower() == DbaUsername;
		}
	}
}
