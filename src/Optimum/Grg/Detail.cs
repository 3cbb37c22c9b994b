using Android.App;
using Android.Content.PM;

namespace Optimum.Grg
{
	/// <summary>
	/// A clocking row's detail: the detail of the row's work, found by the cached row's id.
	/// </summary>
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	class Detail: Works.Detail
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			Intent.PutExtra(IdExtra, Settings.Sqlite.Get<Clocking.Grg_Clockings_Row>(Id).WorkId);
			base.OnCreate(savedInstanceState);
		}
	}
}
