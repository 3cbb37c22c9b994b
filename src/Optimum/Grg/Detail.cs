using Android.App;
using Android.Content.PM;

namespace Optimum.Grg
{
	/// <summary>
	/// A clocking row's detail: the detail of the row's work, found by the cached row's id, with
	/// the work's attachments and history.
	/// </summary>
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	class Detail: Works.Detail
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			Intent.PutExtra(IdExtra, Settings.Sqlite.Get<Clocking.Grg_Clockings_Row>(Id).WorkId);
			base.OnCreate(savedInstanceState);
		}

		protected override List<Library.DetailPage> CreateDetailPages()
		{
			return new List<Library.DetailPage>
			{
				new General(),
				new Library.AttachmentsDetailPage("Grg", "Works"),
				new Library.ActLogDetailPage("Works"),
			};
		}
	}
}
