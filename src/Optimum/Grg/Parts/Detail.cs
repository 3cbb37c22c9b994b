/*
 * Detail screen of one part, with a general page, an attachments page and an activity log page.
 * The general page loads the part by id and shows its code, name, article (id with full name) and
 * active flag. It throws RecordNotFoundException when no part has that id.
 */
using System.Collections.Generic;
using System.Data;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Optimum.Library;
using Optimum.Trd;

namespace Optimum.Grg.Parts {
  [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation|ConfigChanges.KeyboardHidden|ConfigChanges.ScreenSize)]
  internal class Detail: DetailActivity {
    protected override List<DetailPage> CreateDetailPages() {
      return new List<DetailPage> {
        new General(),
        new AttachmentsDetailPage(),
        new ActLogDetailPage()
      };
    }

    protected class General: DetailPage {
      PrtCode.Reader code = new PrtCode.Reader(Texts.code);
      PrtName.Reader name = new PrtName.Reader(Texts.name);
      Trd.ArticleId.Reader articleId = new Trd.ArticleId.Reader(R.articleId);      
      Bool.Reader active = new Bool.Reader(Texts.active);

      public General(): base(Texts.general) {}

      protected override void CreatePage() {
        AddFragment(new Entry(code));
        AddFragment(new Entry(name));
        AddFragment(new Entry(articleId));
        AddFragment(new GroupSeparator());

        AddFragment(new Entry(active));
      }

      protected override void SetData(string sqlId) {      
        string sqlSelect = Tools.Arguments(
          @"
						select T1.Code PrtCode, T1.Name PrtName, T1.ArticleId, T2.FllName ArtFllName, T1.Active
					    from Parts T1
                            join Articles T2 on T2.Id = T1.ArticleId
						where T1.Id = {0}
					", sqlId);
      
        // Null means no part with this id, which is reported as a missing record.
        DataRow data = Settings.Server.GetDataRow(sqlSelect);
        if (data != null) {
          code.Value = data["PrtCode"].ToString();
          name.Value = data["PrtName"].ToString();
          // Keeps the article id together with its full name for display.
          articleId.Value = Tools.GetIdValue(data, "ArticleId", "ArtFllName");
          active.Value = data["Active"].ToBool();
        }
        else
          throw new RecordNotFoundException();
      }
    }
  }
}
