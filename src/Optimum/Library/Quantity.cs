using System;

namespace Optimum.Library {
	static class Quantity {
		static string quantityFormat;
		static string packingsFormat;
		static string packingsPlusQuantityFormat;

		public static string Format(decimal? quantity) {
			if (quantityFormat == null)
				SetFormats();

			if (quantity != null)
				return quantityFormat.Arguments(quantity);
			else
				return null;
		}

		/// <summary>
		/// Splits a quantity into whole packings and remainder; with packing 12, 30 gives "[2]+6"
		/// and 24 gives "[2]". Returns null for zero quantity, a packing of 0 or 1 (or none) or
		/// fewer than one packing.
		/// </summary>
		public static string Format(decimal? pckQuantity, decimal? quantity) {
			decimal pq = pckQuantity ?? 1.0m;

			if (quantityFormat == null)
				SetFormats();

			if (quantity != null && pq != 0) {
				decimal fpq = Math.Floor((decimal)quantity / pq);
				decimal mpq = (decimal)quantity % pq;

				if (quantity == 0 || pq == 1 || fpq == 0)
					return null;
				else if (mpq == 0)
					return packingsFormat.Arguments(fpq);
				else
					return packingsPlusQuantityFormat.Arguments(fpq, mpq);
			} else
				return null;
		}

		static void SetFormats() {
			int decimalDigits = Settings.DbTypes["dtQuantity"].FractionDigits;
			// Optional decimal places up to the dtQuantity fraction digits; with 3 digits the
			// quantity format is "#,##0.###".
			string decimals = new string('#', decimalDigits);

			quantityFormat = $"{{0:#,##0.{decimals}}}";
			packingsFormat = "[{0:#,##0}]";
			packingsPlusQuantityFormat = $"[{{0:#,##0}}]+{{1:#,##0.{decimals}}}";
		}
	}
}
