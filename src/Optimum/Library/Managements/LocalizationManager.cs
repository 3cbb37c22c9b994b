using Android.Content.PM;

namespace Optimum.Library.Managements
{
	static class LocalizationManager
	{
		/// <summary>
		/// Configuration changes an activity handles itself instead of being recreated, including a
		/// change of language or layout direction.
		/// </summary>
		public const ConfigChanges LOCALIZATION_ACTIVITY_CYCLE = ConfigChanges.Locale | ConfigChanges.LayoutDirection | ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden;
	}
}
