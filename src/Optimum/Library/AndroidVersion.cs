/*
 * Gives short names to Android build version codes, so version checks elsewhere can compare
 * against them.
 */
using Android.OS;

namespace Optimum.Library
{
	/// <summary>
	/// Android versions the code compares Settings.AndroidVersion with.
	/// </summary>
	static class AndroidVersion
	{
		public const BuildVersionCodes M = BuildVersionCodes.M;
		public const BuildVersionCodes Oreo = BuildVersionCodes.O;
	}

	/// <summary>
	/// Same kind of named codes, kept apart from AndroidVersion.
	/// </summary>
	static class Sdk
	{
		public const BuildVersionCodes Jb2 = BuildVersionCodes.JellyBeanMr2;
		public const BuildVersionCodes Kitkat = BuildVersionCodes.Kitkat;
		public const BuildVersionCodes N = BuildVersionCodes.N;
	}
}
