using System;
using System.Text;

namespace _egarage
{
	/// <summary>
	/// Decodes the argument of the Settings deep link, which is encoded like the connection key of
	/// Optimum.Library.Crypto: the Base64 (URL-safe alphabet, so it fits one path segment) of the
	/// UTF-8 text of the ';'-separated arguments.
	/// </summary>
	internal static class Cryptography
	{
		/// <summary>
		/// Takes both Base64 alphabets, with or without padding; returns null when the text is not
		/// Base64 of UTF-8 text.
		/// </summary>
		public static string Decode(string text)
		{
			if (string.IsNullOrWhiteSpace(text))
				return null;

			string base64 = text.Trim().Replace('-', '+').Replace('_', '/');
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
}
