/*
 * Assigns a storage location to an article in a store, taking input from a keyboard-wedge scanner,
 * the device camera or typing. Key events and camera scans both go to FillFields. When the article
 * editor has focus, FillFields looks up the article by barcode; otherwise it takes the scanned
 * text as the store full code and location joined by Separator. On save, ProcessSave sends one SQL
 * batch that splits that text, finds the store, replaces the article's stock-level row for that
 * store and calls spArticlesUpd. It then clears both fields.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using System.Collections.Generic;
using Android.Views;
using ZXing.Mobile;
using Optimum.Library;
using Optimum.Trd.ArticleId;

namespace Optimum.Trd.Actions.SetArticleLocation;

[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
[Permission("Mbl.SetArticleLocation")]
class Execute : PageActivity, ISave
{
	/// <summary>
	/// Joins the store full code to the location. FillFields requires it in a location scan, and
	/// the SQL batch splits the text at its first occurrence.
	/// </summary>
	private const string Separator = "-";

	private Scanner _scanner;
	private MediaPlayer _player;
	protected General general = new General();
	/// <summary>
	/// Collects key characters until a suffix character arrives. It is reset after every attempt,
	/// whether FillFields succeeded or failed, so a bad scan doesn't leak into the next one.
	/// </summary>
	protected string barCode = String.Empty;

	public Execute() : base(false) { }

	public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
	{
		try
		{
			// Barcode characters are appended using DisplayLabel. A suffix character hands the
			// whole buffer to FillFields. Any other key adds nothing, and the base handler runs in
			// every case.
			if (Settings.IsBarCodeCharacter((Char) e.UnicodeChar))
				barCode += e.DisplayLabel;
			else
				if(Settings.IsBarCodeSuffix((Char) e.UnicodeChar))
					try
					{
						FillFields(barCode);
					}
					catch(Exception x) { Messaging.ShowError(x); }
					finally														{ barCode = String.Empty; }
		}
		catch(Exception x)
		{
			Messaging.ShowError(x);

			return base.OnKeyUp(keyCode, e);
		}

		return base.OnKeyUp(keyCode, e);
	}

	protected override List<Page> CreatePages() => new List<Page>() { general };

	protected override List<XAction> CreateActions()
	{
		// The camera scan action is listed ahead of the actions from the base class.
		var actions = new List<XAction>() { new XAction(CollectDocumentArticles.R.scanWithDeviceCamera, Resource.Drawable.ic_scan, ScanWithDeviceCamera, true) };

		actions.AddRange(base.CreateActions());

		return actions;
	}

	/// <summary>
	/// Clears both editors. ProcessSave also calls this after the batch, so the next article can be
	/// scanned straight away.
	/// </summary>
	protected override void SetData()
	{
		general.articleId.ClearValue();
		general.location.ClearValue();
	}

	protected override void ProcessSave()
	{
		base.ProcessSave();

		// Example: for 'S01-A-3', charindex returns 4, left(…, 3) gives 'S01', and removing 'S01-'
		// leaves 'A-3'. With no separator, charindex is 0 and left(…, 0) is empty, so the store
		// lookup raises an error. The temp tables are created once per connection and emptied when
		// reused; only #StcLevels is filled. The existing row for this store is queued as Deleted,
		// and a new row is queued as Inserted with the new location. That row keeps the old
		// reorder and maximum levels, or uses 1 when none exist. The article's own columns are
		// read and passed back unchanged to spArticlesUpd. Any failure goes to spErrHandler.
		Tools.Execute(Tools.Arguments(@"
begin try
	declare @ArticleId dtArticleId = {0}, @StoreFullCodeAndLocation varchar (max) = {1}

    declare @Charindex int, @StrFllCode dtStrFllCode, @Id dtArticleId, @Code dtArtCode, @Name dtArtName, @Type dtArtType, @MeasureId dtMeasureId, @ArtGroupId dtArtGroupId, @SlsPrcCurrencyId dtCurrencyId,
		@SlsUntPrice dtSlsUntPrice, @VatTariff dtVatTariff, @Notes dtNotes, @Active dtBoolean, @SplCompanyId dtCompanyId, @PrcUntPrice dtPrcUntPrice, @PrcDiscount dtDiscount, @DlvTime dtDays,
		@PckQuantity dtQuantity, @UseLots dtBoolean, @CstTrfTypeId dtCstTrfTypeId, @OrgCountryId dtCountryId, @AdtMsrQuantity dtQuantity, @IntName dtArtName, @IntType dtArtType, @Length dtDimension,
		@Width dtDimension,	@Height dtDimension, @Volume dtVolume, @NetWeight dtWeight, @StcRcnAccountId dtAccountId, @SlsIncAccountId dtAccountId, @SlsRtrAccountId dtAccountId,
		@SlsExpAccountId dtAccountId, @XFields xml,	@StoreId dtStoreId, @RdrLevel dtQuantity, @MaxLevel dtQuantity, @StrLocation dtStrLocation
		
	select @Charindex = charindex({2}, @StoreFullCodeAndLocation)

	select @StrFllCode = left(@StoreFullCodeAndLocation, @Charindex - iif(@Charindex > 0, 1, 0))

	select @StrLocation = replace(@StoreFullCodeAndLocation, @StrFllCode + '-', '')

	select @StoreId = Id
	from Stores
	where FllCode = @StrFllCode

	if @StoreId is null
		raiserror ('Duomenų bazėje nėra sandėlio pilno kodo ""%s"".', 16, 1, @StrFllCode)

	if object_id('tempdb..#ArtOrgCodes') is null
	begin
		create table #ArtOrgCodes
		(
			OrgCode dtArtCode not null,
			_OrgCode dtArtCode not null,
			Inserted dtBoolean not null,
			Updated dtBoolean not null,
			Deleted dtBoolean not null,
			unique (OrgCode, Deleted),
			unique (_OrgCode, Inserted)
		)

		create table #ArtBarCodes
		(
			BarCode dtArtBarCode not null,
			Quantity dtQuantity not null,
			Main dtBoolean not null,
			_BarCode dtArtBarCode not null,	
			Inserted dtBoolean not null,
			Updated dtBoolean not null,
			Deleted dtBoolean not null,
			unique (BarCode, Deleted),
			unique (_BarCode, Inserted)
		)

		create table #StcLevels
		(
			StoreId dtStoreId not null,
			Location dtStrLocation,
			RdrLevel dtQuantity not null,
			MaxLevel dtQuantity not null,
			_StoreId dtStoreId not null,
			Inserted dtBoolean not null,
			Updated dtBoolean not null,
			Deleted dtBoolean not null,
			unique (StoreId, Deleted),
			unique (_StoreId, Inserted)
		)

		create table #PrdComponents
		(
			CmpArticleId dtArticleId not null,
			Quantity dtQuantity not null,
			_CmpArticleId dtArticleId not null,
			Inserted dtBoolean not null,
			Updated dtBoolean not null,
			Deleted dtBoolean not null,
			unique (CmpArticleId, Deleted),
			unique (_CmpArticleId, Inserted)
		)

		create table #ArtPackings
		(
			Packing dtPacking not null,
			PckTypeId dtPckTypeId not null,
			Weight dtWeight not null,
			_Packing dtPacking not null,
			_PckTypeId dtPckTypeId not null,
			Inserted dtBoolean not null,
			Updated dtBoolean not null,
			Deleted dtBoolean not null,
			unique (Packing, PckTypeId, Deleted),
			unique (_Packing, _PckTypeId, Inserted)
		)
	end
	else
	begin
		delete #ArtOrgCodes

		delete #ArtBarCodes

		delete #StcLevels

		delete #PrdComponents

		delete #ArtPackings
	end

	select @Id = Id, @Code = Code, @Name = Name, @Type = Type, @MeasureId = MeasureId, @ArtGroupId = ArtGroupId, @SlsPrcCurrencyId = SlsPrcCurrencyId, @SlsUntPrice = SlsUntPrice, @VatTariff = VatTariff,
		@Notes = Notes, @Active = Active, @SplCompanyId = SplCompanyId, @PrcUntPrice = PrcUntPrice, @PrcDiscount = PrcDiscount, @DlvTime = DlvTime, @PckQuantity = PckQuantity, @UseLots = UseLots,
		@CstTrfTypeId = CstTrfTypeId, @OrgCountryId = OrgCountryId, @AdtMsrQuantity = AdtMsrQuantity, @IntName = IntName, @IntType = IntType, @Length = Length, @Width = Width, @Height = Height,
		@Volume = Volume, @NetWeight = NetWeight, @StcRcnAccountId = StcRcnAccountId, @SlsIncAccountId = SlsIncAccountId, @SlsRtrAccountId = SlsRtrAccountId, @SlsExpAccountId = SlsExpAccountId,
		@XFields = XFields
	from Articles
	where Id = @ArticleId

	select @RdrLevel = RdrLevel, @MaxLevel = MaxLevel
	from StcLevels
    where ArticleId = @ArticleId
		and StoreId = @StoreId

	insert into #StcLevels (StoreId, Location, RdrLevel, MaxLevel, _StoreId, Inserted, Updated, Deleted)
    select StoreId, Location, RdrLevel, MaxLevel, StoreId, 0, 0, 1
    from StcLevels
    where ArticleId = @ArticleId
		and StoreId = @StoreId

    insert into #StcLevels (StoreId, Location, RdrLevel, MaxLevel, _StoreId, Inserted, Updated, Deleted)
    select @StoreId, @StrLocation, isnull(@RdrLevel, 1), isnull(@MaxLevel, 1), @StoreId, 1, 0, 0

	execute spArticlesUpd @Id, @Code, @Name, @Type, @MeasureId, @ArtGroupId, @SlsPrcCurrencyId, @SlsUntPrice, @VatTariff, @Notes, @Active, @SplCompanyId, @PrcUntPrice, @PrcDiscount, @DlvTime, 
		@PckQuantity, @UseLots, @CstTrfTypeId, @OrgCountryId, @AdtMsrQuantity, @IntName, @IntType, @Length, @Width, @Height, @Volume, @NetWeight, @StcRcnAccountId, @SlsIncAccountId, @SlsRtrAccountId, 
		@SlsExpAccountId, @XFields	
end try
begin catch
	execute spErrHandler
end catch
				", general.articleId.SqlValue, general.location.SqlValue, Tools.ToSql(Separator)), Settings.Server);

		// Runs only if Tools.Execute returned without throwing.
		SetData();
	}

	protected override void ProcessLongSaveSuccess()
	{
		base.ProcessLongSaveSuccess();

		// Confirms the save once the long-running save has finished.
		Messaging.ShowToast(R.mArticle_location_saved_successfully);
	}

	private async void ScanWithDeviceCamera()
	{
		try
		{
			// The await can't be observed by the caller because the method is async void, so the
			// try/catch here is the only place its errors are handled. A null result or empty text
			// is ignored. A valid scan beeps first and then goes through the same path as the
			// hardware scanner.
			var result = await Scanner.Scan(new MobileBarcodeScanningOptions() { PureBarcode = true });

			if (result != null && result.Text.HasValue())
			{
				Player.Start();

				FillFields(result.Text);
			}
		}
		catch(Exception x) { Messaging.ShowError(x); }
	}

	protected virtual void FillFields(string barcode)
	{
		// Focus decides which field the scan fills. The article editor wins only while it holds
		// focus; otherwise the scan is treated as a location.
		if (general.articleId.View.HasFocus)
		{
			// T2 matches the scanned code against any barcode of an article. The join to T1 with
			// Main = 1 means an article is found only if it also has a main barcode. Without one,
			// the result is null and the error is raised.
			var articleId = Tools.ToInt(Tools.GetDataCell(Tools.Arguments(@"
						select T1.ArticleId
						from ArtBarCodes T1
							join ArtBarCodes T2 on T2.ArticleId = T1.ArticleId
						where T1.Main = 1
							and T2.BarCode = {0}
					", Tools.ToSql(barcode)), Settings.Server));

			// This is assigned before the null check, so a failed lookup also clears the article
			// field before the exception is thrown.
			general.articleId.Value = articleId;

			if (articleId != null)
				general.articleId.GoNext();
			else
				throw new Exception(R.xSpecified_article_bar_code_does_not_exist);
		}
		else
			if (barcode.Contains(Separator))
				general.location.Value = barcode;
			else
			{
				// Clears the location before throwing, so a previous valid location isn't left in
				// place after a scan without a separator.
				general.location.ClearValue();

				throw new Exception(R.xBar_code_store_is_not_specified);
			}
	}

	protected class General : Page
	{
		public ArticleId.Editor articleId = new("Prekė");
		public StrLocationEditor location = new("Vieta");

		public General() : base(Texts.general) { }

		protected override void CreatePage()
		{
			AddFragment(new Entry(articleId));
			AddFragment(new Entry(location));
		}
	}

	public class StrLocationEditor : TextBox
	{
		/// <summary>
		/// The maximum length is the store full code length plus the location length, plus 1 for
		/// the separator. For example, 10 and 20 give 31.
		/// </summary>
		public StrLocationEditor(string label) : base(label, Settings.DbTypes["dtStrFllCode"].MaxLength + Settings.DbTypes["dtStrLocation"].MaxLength + 1, false) { }
	}

	private Scanner Scanner
	{
		get
		{
			// Created on first camera scan using the Application context, then reused.
			if(_scanner == null) _scanner = new Scanner(Application);

			return _scanner;
		}
	}

	private MediaPlayer Player
	{
		get
		{
			// The beep sound is loaded once on first use and reused for later scans.
			if (_player == null)
				_player = MediaPlayer.Create(this, Resource.Raw.beep);

			return _player;
		}
	}
}
