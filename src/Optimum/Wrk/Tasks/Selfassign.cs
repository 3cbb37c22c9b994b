/*
 * Runs the self-assign action on a task. Selfassign puts a notes-only page first, and SqlSave
 * passes the task id and those optional notes to spAsgTask.
 */
using System.Collections.Generic;
using Optimum.Library;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Resources2 = Optimum.Wrk.Tasks.R;


namespace Optimum.Wrk.Tasks
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden)]
	class Selfassign : ActionActivity
	{	
		SelfassignPage selfassignPage;

		public Selfassign() : base(false) {}

		protected override List<Page> CreatePages()
		{
			List<Page> pages = base.CreatePages();
			// Index 0 puts the notes page before the pages the base class supplies.
			pages.Insert(0, selfassignPage = new SelfassignPage());
			return pages;
		}

		protected override string SqlSave()
		{
			return Tools.Arguments("execute spAsgTask {0}, {1}", id.SqlValue, selfassignPage.notes.SqlValue);
		}

		class SelfassignPage : Page
		{
			public Notes.Editor notes = new Notes.Editor(Texts.notes) { Optional = true };

			public SelfassignPage()	: base(Resources2.selfassign) {}
		
			protected override void CreatePage()
			{
				AddFragment(new Entry(notes));
			}
		}
	}
}
