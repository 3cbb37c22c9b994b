/*
 * Builds a portrait-locked task detail activity whose pages come from the list returned by
 * CreateDetailPages.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Android.Views;

using Optimum.Library;
using Optimum.Org;
using Optimum.DB;

namespace Optimum.Wrk.Tasks
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)] 
	partial class Detail : DetailActivity
	{
		protected override List<DetailPage> CreateDetailPages()
		{
			// The attachment and activity-log pages are shared types configured by string keys,
			// while General and Notes are nested classes of Detail.
			return new List<DetailPage>() {new General(), new Notes(),
					new AttachmentsDetailPage("Wrk","Tasks"), new ActLogDetailPage("Tasks")};
		}
    }
}
