/*
 * Compares database version strings with the entry assembly's version. The version is read once
 * when the class is first used. Each check parses "major.minor[.build]" and returns false on any
 * parse failure.
 */
using System.Reflection;

namespace Optimum.Library
{

	public static class UiVersion
	{
		private static readonly System.Version version;

		static UiVersion()
		{
			version = Assembly.GetEntryAssembly().GetName().Version;
		}

		public static int Major => version.Major;
		public static int Minor => version.Minor;
		public static int Build => version.Build;
		/// <summary>
		/// The revision number is used as the release year.
		/// </summary>
		public static int ReleaseYear => version.Revision;

		public static string DbVersion => @"{0}.{1}.{2}".Args(Major, Minor, Build);

		public static bool IsDbVersionCurrent(string dbVersion)
		{
			try
			{
				ParseDbVersion(dbVersion, out int major, out int minor, out _);
				// Current means major and minor match; build is ignored.
				return major == Major && minor == Minor;
			}
			catch
			{
				return false;
			}
		}

		public static bool IsDbVersionCopyable(string dbVersion)
		{
			try
			{
				ParseDbVersion(dbVersion, out int major, out _, out _);
				return major == Major;
			}
			catch
			{
				return false;
			}
		}

		public static bool IsDbVersionUpgradable(string dbVersion)
		{
			try
			{
				ParseDbVersion(dbVersion, out int major, out _, out _);
				// True only one major version behind, e.g. app 5.x with "4.9".
				return major == Major - 1;
			}
			catch
			{
				return false;
			}
		}

		public static bool IsDbLicenceYearCurrent(int? dbLicenceYear)
		{
			return dbLicenceYear.HasValue && dbLicenceYear.Value >= ReleaseYear;

		}

		/// <summary>
		/// True when the given version is newer than the app. With app 5.2.10, "5.2.11" gives true,
		/// while "5.2" and "5.2.10" give false.
		/// </summary>
		public static bool IsMsiVersionUpgradable(string dbVersion)
		{
			try
			{
				ParseDbVersion(dbVersion, out int major, out int minor, out int? build);
				if (major > Major) return true;
				if (major < Major) return false;
				if (minor > Minor) return true;
				if (minor < Minor) return false;
				if (build != null && build.Value > Build) return true;
				return false;
			}
			catch
			{
				return false;
			}
		}

		private static void ParseDbVersion(string dbVersion, out int major, out int minor, out int? build)
		{
			// Fewer than two parts, or a part that Tools.ToInt yields null for, throws here;
			// callers turn that into false.
			var parts = dbVersion.Split('.');
			major = Tools.ToInt(parts[0]).Value;
			minor = Tools.ToInt(parts[1]).Value;
			if (parts.Length > 2) build = Tools.ToInt(parts[2]).Value;
			else build = null;
		}
	}

}
