/*
 * Portrait-only article detail activity that is not restarted on keyboard configuration changes.
 */
using Android.App;
using Android.Content.PM;
using Optimum.Library;
using System.Collections.Generic;

namespace Optimum.Trd.Articles;

[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
partial class Detail : DetailActivity
{
    /// <summary>
    /// Pages are shown in this order: general, stock levels, stock, attachments, then
    /// ActLogDetailPage.
    /// </summary>
    protected override List<DetailPage> CreateDetailPages()
    {
        return new List<DetailPage>
        {
			new General(),
			new StcLevels(),
			new Stock(),
			new AttachmentsDetailPage(null, null),
			new ActLogDetailPage(null)
        };
    }
}
