/*
 * Screen for adding notes to a task that is not yet executed. It puts a notes editor page before
 * the General page and, on save, runs spNtTask with the task id and the typed notes.
 */
using Android.App;
using Android.Content.PM;
using Optimum.Library;
using System.Collections.Generic;

namespace Optimum.Wrk.Tasks
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	class AddNotes : ActionActivity
	{
		/// <summary>
		/// false means opening an executed task throws xTask_is_done.
		/// </summary>
		public AddNotes() : base(false) { }

		private AddNotesPage addNotesPage;

		protected override List<Page> CreatePages()
		{
			var pages = base.CreatePages();

			pages.Insert(0, addNotesPage = new AddNotesPage());

			return pages;
		}

		/// <summary>
		/// Both values are formatted through SqlValue before being placed in the procedure call.
		/// </summary>
		protected override string SqlSave() =>
			$"execute spNtTask {id.SqlValue}, {addNotesPage.notes.SqlValue}";

		#region AddNotes
		private class AddNotesPage : Page
		{
			public Notes.Editor notes = new Optimum.Notes.Editor(Texts.notes);

			public AddNotesPage() : base(R.addNotes) { }

			protected override void CreatePage()
			{
				AddFragment(new Entry(notes));
			}
		}
		#endregion
	}
}
