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
		/// Null when the text is not Base64 of UTF-8 text.
		/// </summary>
		public static string Decode(string text) => Optimum.Library.Crypto.Decode(text?.Trim());
	}
}
