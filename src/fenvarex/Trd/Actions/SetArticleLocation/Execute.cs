/*
 * Assigns a scanned storage location to an article by rewriting the article's stock-level row for
 * one store chosen from the location's first character. FillFields routes each scan: while the
 * article field has focus, it resolves the barcode to an article on the server. Otherwise the raw
 * barcode becomes the location. ProcessSave sends one SQL batch with the article id, the location
 * and its first character. That batch replaces the StcLevels row for the chosen store and passes
 * every other article field back unchanged through spArticlesUpd. After the batch, the base
 * SetData runs.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Util;
using Android.Locations;
using Android.Speech.Tts;
using Optimum.Library.UI;
using Optimum.Library;
using Optimum.Library.Http;
using Microsoft.VisualBasic;
using Telephony = Android.Telephony;
using static Optimum.Library.UI.Controls;
using System.Linq;

namespace fenvarex.Trd.Actions.SetArticleLocation
{
	/// <summary>
	/// Portrait only, and keyboard changes do not restart the activity.
	/// </summary>
	[Activity(ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden, ScreenOrientation = ScreenOrientation.Portrait)]
	internal class Execute : Optimum.Trd.Actions.SetArticleLocation.Execute
	{
		/// <summary>
		/// These three letters are put into the SQL text as {3}, {4} and {5}. A location starting
		/// with Gatava maps to the GATAVA store, and one starting with Zaliavos or Komponentai maps
		/// to ŽALIAVOS.
		/// </summary>
		const string Gatava = "G";
		const string Zaliavos = "Z";
		const string Komponentai = "K";

		/// <summary>
		/// The temp tables are created when the session has none and emptied otherwise. Only
		/// #StcLevels gets rows; the other temp tables are left empty.
		/// </summary>
		protected override void ProcessSave()
		{
			// @StrLctFrsChar is declared as varchar with no length, so it holds one character. A
			// location of K12 therefore picks ŽALIAVOS, and any other first letter raises an
			// error. The existing row for the article and store is copied with Deleted 1, and a
			// new row is added with Inserted 1, the new location, and the old RdrLevel and
			// MaxLevel, or 1 for each when no row existed. The unique keys (StoreId, Deleted) and
			// (_StoreId, Inserted) allow this pair for one store. All Articles columns are read
			// back and passed to spArticlesUpd unchanged.
			Tools.Execute(Tools.Arguments(@"
		begin try
			declare @ArticleId dtArticleId = {0}, @StrLocation dtStrLocation = {1}, @StrLctFrsChar varchar = {2}

		    declare @Id dtArticleId, @Code dtArtCode, @Name dtArtName, @Type dtArtType, @MeasureId dtMeasureId, @ArtGroupId dtArtGroupId, @SlsPrcCurrencyId dtCurrencyId, @SlsUntPrice dtSlsUntPrice, 
				@VatTariff dtVatTariff, @Notes dtNotes, @Active dtBoolean, @SplCompanyId dtCompanyId, @PrcUntPrice dtPrcUntPrice, @PrcDiscount dtDiscount, @DlvTime dtDays, @PckQuantity dtQuantity, 
				@UseLots dtBoolean, @CstTrfTypeId dtCstTrfTypeId, @OrgCountryId dtCountryId, @AdtMsrQuantity dtQuantity, @IntName dtArtName, @IntType dtArtType, @Length dtDimension, @Width dtDimension, 
				@Height dtDimension, @Volume dtVolume, @NetWeight dtWeight, @StcRcnAccountId dtAccountId, @SlsIncAccountId dtAccountId, @SlsRtrAccountId dtAccountId, @SlsExpAccountId dtAccountId, @XFields xml,
				@StoreId dtStoreId, @RdrLevel dtQuantity, @MaxLevel dtQuantity

			if @StrLctFrsChar = '{3}'
				begin
					select @StoreId = Id
					from Stores
					where FllCode = 'GATAVA'

					if @StoreId is null
						raiserror ('Duomenų bazėje nėra sandėlio pilno kodo ""GATAVA"".', 16, 1)
				end
			else if @StrLctFrsChar = '{4}' or @StrLctFrsChar = '{5}'
				begin
					select @StoreId = Id
					from Stores
					where FllCode = 'ŽALIAVOS'

					if @StoreId is null
						raiserror ('Duomenų bazėje nėra sandėlio pilno kodo ""ŽALIAVOS"".', 16, 1)
				end
			else
				raiserror ('Vietos pirmas simbolis nėra nei ""{3}"", nei ""{4}"", nei ""{5}"".', 16, 1)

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
				", general.articleId.SqlValue, general.location.SqlValue, Optimum.Library.Tools.ToSql(Optimum.Library.Tools.Left(general.location.Value, 1)), Gatava, Zaliavos, Komponentai), Optimum.Settings.Server);

			// Runs after the server batch returns.
			SetData();
		}

		/// <summary>
		/// Which field receives the scan depends on focus. If the article field has focus, the scan
		/// is resolved to an article id. Any other focus stores the barcode text as the location.
		/// </summary>
		protected override void FillFields(string barcode)
		{
			if (general.articleId.View.HasFocus)
			{
				// Finds the article that owns the scanned barcode, but only if that article also
				// has a barcode with Main set to 1. An article with barcodes 111 (main) and 222
				// therefore resolves from either scan, while an article without a main barcode
				// yields null.
				var v = Tools.ToInt(Tools.GetDataCell(Tools.Arguments(@"
							select T1.ArticleId
							from ArtBarCodes T1
								join ArtBarCodes T2 on T2.ArticleId = T1.ArticleId
							where T1.Main = 1
								and T2.BarCode = {0}
						", Tools.ToSql(barcode)), Optimum.Settings.Server));
				barcode = null;
				general.articleId.Value = v;

				// Focus moves on only after a match, so the next scan lands in the location field.
				// With no match, the article field is left null and the exception reports the
				// unknown barcode.
				if (v != null)
					general.articleId.GoNext();
				else
					throw new Exception("Nurodyto prekės brūkšninio kodo duomenų bazėje nėra.");
			}
			else
				general.location.Value = barcode;
		}
	}
}
