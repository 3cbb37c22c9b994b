/*
 * Fetches trade defaults from the database in Settings.Server: unit price, discount and VAT tariff
 * for an article through spTrdDflCnsPrice or spTrdDflSlsPrice, a server-computed extended price,
 * the client company and contact person, and the current user's default store. Each method builds
 * one SQL call with Tools.Arguments and Tools.ToSql and converts the returned columns with
 * Tools.ToDecimal or Tools.ToInt.
 */
using System;
using Optimum.Library;

namespace Optimum.Trd
{
	internal static class Module
	{
		#region Prices

		/// <summary>
		/// All three outputs come from the single row the procedure returns, so they always
		/// describe one lookup for this article and store.
		/// </summary>
		public static void DflCnsPrice(int? articleId, int? storeId, out decimal? untPrice, out decimal? discount, out decimal? vatTariff)
		{
			var dataRow = Tools.GetDataRow(
				Tools.Arguments("spTrdDflCnsPrice {0}, {1}, 1, null, null, null", Tools.ToSql(articleId), Tools.ToSql(storeId)),
				Settings.Server);

			untPrice = Tools.ToDecimal(dataRow["UntPrice"]);
			discount = Tools.ToDecimal(dataRow["Discount"]);
			vatTariff = Tools.ToDecimal(dataRow["VatTariff"]);
		}

		/// <summary>
		/// The sales default depends on date, company and quantity, and adds ExtPrice from the same
		/// row.
		/// </summary>
		public static void DflSlsPrice(DateTime? date, int? companyId, int? articleId, decimal? quantity,
			out decimal? untPrice, out decimal? discount, out decimal? vatTariff, out decimal? extPrice)
		{
			var dataRow = Tools.GetDataRow(
				Tools.Arguments("spTrdDflSlsPrice {0}, {1}, {2}, {3}, 1, null, null, null, null", Tools.ToSql(date), Tools.ToSql(companyId), Tools.ToSql(articleId), Tools.ToSql(quantity)),
				Settings.Server);

			untPrice = Tools.ToDecimal(dataRow["UntPrice"]);
			discount = Tools.ToDecimal(dataRow["Discount"]);
			vatTariff = Tools.ToDecimal(dataRow["VatTariff"]);
			extPrice = Tools.ToDecimal(dataRow["ExtPrice"]);
		}

		/// <summary>
		/// The extended-price arithmetic runs on the server, so the result matches whatever rule
		/// spTrdDflSlsExtPrice applies.
		/// </summary>
		public static decimal? DflSlsExtPrice(decimal? quantity, decimal? untPrice, decimal? discount, decimal? vatTariff)
		{
			return Tools.ToDecimal(Tools.GetDataCell(
				Tools.Arguments("spTrdDflSlsExtPrice {0}, {1}, {2}, {3}, 1, null", Tools.ToSql(quantity), Tools.ToSql(untPrice), Tools.ToSql(discount), Tools.ToSql(vatTariff)),
				Settings.Server));
		}

		#endregion

		#region General

		public static int? GetClnCompany()
		{
			// Returns null without querying when there is no connection, so callers must handle a
			// missing company.
			if (Settings.Server.Connected)
				return Tools.ToInt(Tools.GetDataCell("spGetClnCompany 1, null", Settings.Server));
			else
				return null;
		}

		public static int? GetClnCntPerson()
		{
			if (Settings.Server.Connected)
				return Tools.ToInt(Tools.GetDataCell("spGetClnCntPerson 1, null", Settings.Server));
			else
				return null;
		}

		/// <summary>
		/// Prefers the store whose FllCode the current login saved under the DefaultStore option
		/// and falls back to TrdSettings.DflStoreId; errors inside the batch go to spErrHandler.
		/// </summary>
		public static int? GetDefaultStoreId()
		{
			return Tools.ToInt(Tools.GetDataCell(
				Tools.Arguments(@"
					begin try
						declare @StoreId dtStoreId

						select @StoreId = T2.Id
						from UsrOptions T1
							join Stores T2 on T2.FllCode = T1.Value
						where T1.UserId = suser_sname()
							and T1.OptionId = {0}

						if @StoreId is null
							select @StoreId = DflStoreId
							from TrdSettings

						select @StoreId
					end try
					begin catch
						execute spErrHandler
					end catch
				", Tools.ToSql(OptionIds.DefaultStore)),
				Settings.Server));
		}

		#endregion

		/// <summary>
		/// Matched against UsrOptions.OptionId; the value is passed through Tools.ToSql before it
		/// enters the batch.
		/// </summary>
		private static class OptionIds
		{
			public const string DefaultStore = "DefaultStore";
		}
	}
}
