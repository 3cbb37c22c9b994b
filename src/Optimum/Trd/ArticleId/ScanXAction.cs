/*
 * Camera barcode scanning action for an article editor. The scanned text is split into a bar code
 * and an optional quantity, the article is looked up by bar code, and the article and quantity
 * editors are filled. Focus then moves on and ValueModified is raised.
 */
using Optimum.Library;
using System;
using ZXing.Mobile;

namespace Optimum.Trd.ArticleId;

class ScanXAction : XAction
{
	Editor articleId;
	Quantity.Editor quantity;

	public ScanXAction(Editor articleId, Quantity.Editor quantity, bool showInActionBar) :
		base(R.scanWithDeviceCamera, Resource.Drawable.zxing_ic_action_detail, () => { }, showInActionBar)
	{
		this.articleId = articleId;
		this.quantity = quantity;
		// An instance method cannot be referenced in the base call, so the real action is assigned
		// here.
		Action = ScanWithDeviceCamera;
	}

	async void ScanWithDeviceCamera()
	{
		try
		{
			var cts = new System.Threading.CancellationTokenSource();
			// The continuation runs on the current synchronization context so that editor values
			// and focus change on the UI thread.
			await Scanner.Scan(new MobileBarcodeScanningOptions { PureBarcode = true }).
				ContinueWith(t => {
					// An exception here faults the continuation task, so the await rethrows it to
					// the outer catch, which shows it as an error.
					try
					{
						if(t.Result is not null && Tools.HasValue(t.Result.Text))
						{
							Settings.ParseQuantityBarCode(t.Result.Text, out string barCode, out decimal? quantity);
							int? articleId = Tools.GetDataCell("select ArticleId from ArtBarCodes where BarCode = {0}".Arguments(barCode.ToSql()), Settings.Server).ToInt();

							// Quantity is set before the article check, so it is applied even when
							// the bar code matches no article.
							if(this.quantity is not null && quantity.HasValue)
								this.quantity.Value = quantity;

							if(articleId.HasValue)
							{
								this.articleId.Value = articleId;
								this.articleId.GoNext();
								this.articleId.ValueModified?.Invoke(this.articleId.Activity, new System.EventArgs());
							}
							else throw new Exception(R.xSpecified_article_bar_code_does_not_exist);
						}
					}
					catch(Exception)
					{
						cts.Cancel();
						throw;
					}
				}, cts.Token, System.Threading.Tasks.TaskContinuationOptions.None, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
		}
		catch(Exception ex)
		{
			Messaging.ShowError(ex);
		}
	}

	Scanner _scanner;
	Scanner Scanner
	{
		get
		{
			// Created once on first use and then reused for later scans.
			_scanner ??= new Scanner(articleId.Activity.Application);
			return _scanner;
		}
	}
}
