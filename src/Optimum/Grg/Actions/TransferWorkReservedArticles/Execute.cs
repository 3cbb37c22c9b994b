/*
 * Picks a job and starts moving its reserved articles to it. Parameters reads a job barcode from a
 * hardware scanner's key events or from the device camera, and turns it into the id of a job whose
 * process is in progress. It then loads that job's reserved product articles and opens Execute
 * with them. Execute is a collecting screen built on CollectDocumentArticles.Execute. Show hands
 * it its inputs through static fields, so Show must run before the activity starts. When saving,
 * Execute sums the user's scanned quantities per article into a temp table and passes them to
 * spTrnWrkArticles for the job.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Optimum.Library;
using CollectDocumentArticles = Optimum.Trd.Actions.CollectDocumentArticles;

namespace Optimum.Grg.Actions.TransferWorkReservedArticles {
  [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation|ConfigChanges.KeyboardHidden|ConfigChanges.ScreenSize)]
  internal class Execute: CollectDocumentArticles.Execute {
    /// <summary>
    /// Set only by Show. It is static because Android creates the activity from the Intent, so Show
    /// cannot pass values to the instance directly.
    /// </summary>
    protected static Action<Execute> _validateHandler;

    /// <summary>
    /// Job id handed from Show to ProcessSave. Each call to Show overwrites it, so only the most
    /// recently shown job is saved.
    /// </summary>
    static int _workId;

    protected override void ProcessSave() {
      base.ProcessSave();

      // Creates #TrnWrkArticles, or empties it if it already exists, so no rows are left from an
      // earlier save. It fills the table with the current login's positive BarCodes quantities,
      // summed per article through ArtBarCodes. For example, two barcodes of one article with
      // quantities 2 and 3 give a single row with 5. The grouping keeps ArticleId unique. Any SQL
      // error is passed to spErrHandler.
      Tools.Execute(Tools.Arguments(
        @"
				begin try
					if object_id('tempdb..#TrnWrkArticles') is null
						create table #TrnWrkArticles
						(
							ArticleId dtArticleId not null,
							Quantity dtQuantity not null,
							unique (ArticleId)
						)
					else
						delete #TrnWrkArticles

					insert into #TrnWrkArticles (ArticleId, Quantity)
					select T2.ArticleId, sum(T1.Quantity)
					from BarCodes T1
						join ArtBarCodes T2 on T2.BarCode = T1.BarCode
					where T1.UserId = suser_sname()
						and T1.Quantity > 0
					group by T2.ArticleId

					execute spTrnWrkArticles {0}, null, 0
				end try
				begin catch
					execute spErrHandler
				end catch
			", _workId.ToSql()), Settings.Server);
    }

    protected override void ProcessLongSaveSuccess() {
      // Runs the save handler first, then shows the success toast and closes this screen.
      saveHandler?.Invoke();
      Messaging.ShowToast(R.mReserved_articles_transferred_to_work_successfully);
      Finish();
    }

    public static void Show(Context context, string title, int workId, List<Execute.DocumentArticle> items,
      Action<Execute> validateHandler, Action saveHandler, Action cancelHandler) {
      // An empty item list is rejected with the same ArgumentNullException as a null one.
      if (context == null) throw new ArgumentNullException("context");
      if (!title.HasValue()) throw new ArgumentNullException("title");
      if (items == null || !items.Any()) throw new ArgumentNullException("items");

      _title = title;
      _workId = workId;
      _items = items;
      _validateHandler = validateHandler;
      _saveHandler = saveHandler;
      _cancelHandler = cancelHandler;

      // The new activity reads the static fields assigned above, which is why they are set before
      // it starts.
      context.StartActivity(new Intent(context, typeof(Execute)));
    }
  }

  [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation|ConfigChanges.KeyboardHidden|ConfigChanges.ScreenSize)]
  [Permission("Mbl.TrnWrkRsrArticles")]
  internal class Parameters: PageActivity, ISave {
    Scanner _scanner;
    Android.Media.MediaPlayer _player;

    protected General general = new General();
    protected string barCode = string.Empty;

    public Parameters(): base(false) {}
		
    /// <summary>
    /// A hardware scanner types the barcode as key events. Barcode characters build up in barCode,
    /// and the suffix character hands the buffer to FillFields. The finally block empties the
    /// buffer even when FillFields fails, so the next scan starts clean. Every key still reaches
    /// the base handler.
    /// </summary>
    public override bool OnKeyUp(Keycode keyCode, KeyEvent e) {
      try {
        if (Settings.IsBarCodeCharacter((char)e.UnicodeChar))
          barCode += e.DisplayLabel;
        else if (Settings.IsBarCodeSuffix((char)e.UnicodeChar)) {
          try {
            FillFields(barCode);
          }
          catch (Exception error) {
            Messaging.ShowError(error);
          }
          finally {
            barCode = string.Empty;
          }
        }
      } catch (Exception error) {
        Messaging.ShowError(error);
        return base.OnKeyUp(keyCode, e);
      }

      return base.OnKeyUp(keyCode, e);
    }

    protected override List<Page> CreatePages() {
      return new List<Page>{
        general
      };
    }

    protected override List<XAction> CreateActions() {
      // The camera scan action is listed ahead of the inherited actions.
      var result = new List<XAction>() { new XAction(R.scanWithDeviceCamera, Resource.Drawable.src_Optimum_Grg_CommonDataSources_Actions_TransferWorkReservedArticles_barcode, ScanWithDeviceCamera, true) };
      result.AddRange(base.CreateActions());
      return result;
    }

    /// <summary>
    /// Also passed to Execute.Show as the save handler, so the job field is cleared after a
    /// successful transfer.
    /// </summary>
    protected override void SetData() {
      general.workId.ClearValue();
    }

    protected override void ProcessSave() {
      base.ProcessSave();

      // Runs after the base save, so the job entered by hand goes through the same ShowExecute
      // path as a scanned one.
      ShowExecute();
    }

    /// <summary>
    /// This method is async void, so errors are caught here; they cannot reach a caller. The sound
    /// plays only for a non-empty result.
    /// </summary>
    async void ScanWithDeviceCamera() {
      try {
        var args = new ZXing.Mobile.MobileBarcodeScanningOptions() {PureBarcode = true};
        var result = await Scanner.Scan(args);
        if ((result != null) && result.Text.HasValue()) {
          Player.Start();          
          FillFields(result.Text);
        }
      }
      catch (Exception error) {
        Messaging.ShowError(error);
      }
    }

    void FillFields(string barcode) {
      try {
        // The expected format is "<type>-<number>". For "AB-1001", index is 2, "AB" must be in
        // Settings.GrgTrnTypes, and "1001" is looked up as the job No. A leading '-' gives index 0
        // and is rejected.
        int index = barcode.IndexOf('-');
        if ((index > 0) && Settings.GrgTrnTypes.Contains(barcode.Substring(0, index))) {
          // Returns an id only if the job's process status is InProgress. Otherwise value is null,
          // the field is cleared and an error is raised.
          int? value = Tools.GetDataCell(Tools.Arguments(
            @"
							select T1.Id
							from Works T1
								join Processes T2 on T2.Id = T1.ProcessId
							where T1.No = {0}
								and T2.Status = {1}
						", barcode.Substring(index + 1, barcode.Length - (index + 1)).ToSql(), ((int)Wrk.PrcStatus.Option.InProgress).ToSql()), Settings.Server).ToInt();

          if (value != null) {
            general.workId.Value = value;
            
            // The field is validated before the collecting screen opens. Errors from either call
            // are caught below and shown to the user, not rethrown.
            ValidateSave();

            ShowExecute();
          }
          else {
            general.workId.Clear();
            throw new Exception(R.xSpecified_job_number_does_not_exist);
          }
        }
        else {
          general.workId.Clear();
          throw new Exception(R.xBar_code_document_type_is_not_specified_or_is_invalid);
        }
      }
      catch (Exception error) {
        Messaging.ShowError(error);
      }
    }

    protected virtual void ShowExecute() {
      // Sums reserved quantity per article for the job, taking only product articles with a
      // positive reservation. Location comes from the stock level of the reserving store. The left
      // join keeps articles that have none, and max picks one location when several rows exist.
      string sqlSelect = Tools.Arguments(
            @"
					select T1.ArticleId, sum(T1.RsrQuantity) Quantity, max(T3.Location) Location
					from WrkArtProcesses T1
						join Articles T2 on T2.Id = T1.ArticleId
						left join StcLevels T3 on T3.ArticleId = T1.ArticleId and T3.StoreId = T1.StoreId
					where T1.RsrQuantity > 0
						and T1.WorkId = {0}
						and T2.Product = 1
					group by T1.ArticleId
				", general.workId.SqlValue);
      var items = Tools.GetDataTable(sqlSelect, Settings.Server).Rows.OfType<DataRow>().Select(x =>
        new CollectDocumentArticles.Execute.DocumentArticle(x["ArticleId"].ToInt().Value, x["Quantity"].ToDecimal().Value, x["Location"].ToString())).ToList();
      if ((items != null) && items.Any())
        Execute.Show(this, R.transferReservedArticles, general.workId.Value.Value, items, null, SetData, null);
      else {
        // The field is reset on the UI thread. Clearing focus and then requesting it puts the
        // cursor back in the job field. The exception then goes to the caller.
        RunOnUiThread(() => {
          general.workId.ClearValue();
          general.workId.View.ClearFocus();
          general.workId.View.RequestFocus();
        });
        throw new Exception(R.xSpecified_job_has_no_reserved_articles);
      }
    }

    Scanner Scanner {
      get {
        // Created on first use and reused for later scans.
        if (_scanner == null) _scanner = new Scanner(Application);
        return _scanner;
      }
    }

    Android.Media.MediaPlayer Player {
      get {
        // Created once and replayed for each camera scan.
        if (_player == null) _player = Android.Media.MediaPlayer.Create(this, Resource.Raw.src_Optimum_Grg_CommonDataSources_Actions_TransferWorkReservedArticles_zvuk3);
        return _player;
      }
    }

    protected class General: Page {
      public WorkId.Editor workId = new WorkId.Editor(R.workId);
      
      public General(): base(Texts.general) {}

      protected override void CreatePage() {
        AddFragment(new Entry(workId));
      }

      public override void OnResume() {
        try {
          base.OnResume();
          // Focuses the job field each time the page resumes.
          workId.View.RequestFocus();
        }
        catch (Exception error) {
          Messaging.ShowError(error);
        }
      }
    }
  }
}
