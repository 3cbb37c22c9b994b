using System;
using System.Text;

namespace Optimum.Library;

/// <summary>
/// Connection values are stored and passed encoded: the Base64 (URL-safe alphabet, no padding)
/// of their UTF-8 text. An encoded server name carries a marker prefix, so a plain name that the
/// user typed is told apart and handed back unchanged. The encoding hides the values from a
/// glance; it is not a secret.
/// </summary>
public static class Crypto
{
	/// <summary>
	/// No server name starts with this character, and it is neither a space nor a comma, which
	/// Server.ParseServerName refuses before it decodes.
	/// </summary>
	private const string ServerNamePrefix = "#";
	private const char ApiKeySeparator = ';';

	/// <summary>
	/// The licence is sealed with the vendor's key, which is not part of this program, so a
	/// licence can be neither written nor read here.
	/// </summary>
	public static string Encrypt(string plain)
	{
		throw new InvalidOperationException("The licence key is the vendor's and is not part of this program, so a licence cannot be encrypted.");
	}

	public static string Decrypt(string cipher)
	{
		throw new InvalidOperationException("The licence key is the vendor's and is not part of this program, so a licence cannot be decrypted.");
	}

	/// <summary>
	/// The key holds "server;database;username;password" encoded as a whole. The server part may
	/// be plain or encoded as EncryptServerName gives it; it comes out plain.
	/// </summary>
	public static void DecryptApiKey(string qrKey, out string serverName, out string databaseName, out string username, out string password)
	{
		string[] parts = (Decode(qrKey?.Trim()) ?? "").Split(ApiKeySeparator);
		if (parts.Length != 4 || Array.Exists(parts, x => !x.HasValue()))
			throw new Exception("Incorrect connection key.");

		serverName = DecryptServerName(parts[0].Trim());
		databaseName = parts[1].Trim();
		username = parts[2].Trim();
		password = parts[3];
	}

	/// <summary>
	/// A missing name and a name that is already encoded are returned as they are.
	/// </summary>
	public static string EncryptServerName(string serverName)
	{
		if (!serverName.HasValue() || DecryptServerName(serverName) != serverName)
			return serverName;

		return ServerNamePrefix + Encode(serverName.Trim());
	}

	/// <summary>
	/// Anything that is not an encoded name, a plain name or null among them, is returned
	/// unchanged.
	/// </summary>
	public static string DecryptServerName(string serverName)
	{
		if (serverName == null || !serverName.StartsWith(ServerNamePrefix))
			return serverName;

		return Decode(serverName.Substring(ServerNamePrefix.Length)) ?? serverName;
	}

	private static string Encode(string text) =>
		Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

	/// <summary>
	/// Takes both Base64 alphabets, with or without padding; returns null when the text is not
	/// Base64 of UTF-8 text.
	/// </summary>
	internal static string Decode(string text)
	{
		if (!text.HasValue())
			return null;

		string base64 = text.Replace('-', '+').Replace('_', '/');
		base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
		try
		{
			return new UTF8Encoding(false, true).GetString(Convert.FromBase64String(base64));
		}
		catch (FormatException)
		{
			return null;
		}
		catch (ArgumentException)
		{
			return null;
		}
	}
}
