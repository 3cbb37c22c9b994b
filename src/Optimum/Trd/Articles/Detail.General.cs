/*
 * Read-only general page of the article detail, loading a single article row by id. The query
 * takes the smallest org code and the main bar code. It shows the measure name and the group full
 * code in place of their ids. The price with VAT is computed as SlsUntPrice * (1 + VatTariff), for
 * example 100 * (1 + 0.2) = 120.
 */
using Android.Widget;
using Optimum.Library;
using System;
using System.Data;

namespace Optimum.Trd.Articles;

partial class Detail
{
	new protected class General : DetailPage
	{
		ArtCode.Reader code = new(Texts.code);
		ArtCode.Reader orgCode = new(R.orgCode);
		ArtBarCode.Reader barCode = new(R.barCode);
		ArtName.Reader name = new(Texts.name);
		ArtType.Reader type = new(R.type);
		MeasureId.Reader measureId = new(R.measureId);
		Bool.Reader product = new(R.product);
		ArtGroupId.Reader artGroupId = new(R.artGroupId);
		Ldg.CurrencyId.Reader slsPrcCurrencyId = new(R.slsPrcCurrencyId);
		SlsUntPrice.Reader slsUntPrice = new(R.slsUntPrice);
		VatTariff.Reader vatTariff = new(R.vatTariff);
		Ldg.Amount.Reader slsExtUntPrice = new(R.slsExtUntPrice);
		Notes.Reader notes = new(Texts.notes);
		Bool.Reader active = new(Texts.active);

        public General() : base(Texts.general)
        {
		}

        /// <summary>
        /// Fragments appear in this order, and the separators split identity, pricing, notes and
        /// active state into groups.
        /// </summary>
        protected override void CreatePage()
        {
			AddFragment(new Entry(code));
			AddFragment(new Entry(orgCode));
			AddFragment(new Entry(barCode));
			AddFragment(new Entry(name));
			AddFragment(new Entry(type));
			AddFragment(new Entry(measureId));
			AddFragment(new Entry(product));
			AddFragment(new Entry(artGroupId));
			AddFragment(new GroupSeparator());
			AddFragment(new Entry(slsPrcCurrencyId));
			AddFragment(new Entry(slsUntPrice));
			AddFragment(new Entry(vatTariff));
			AddFragment(new Entry(slsExtUntPrice));
			AddFragment(new GroupSeparator());
			AddFragment(new Entry(notes));
			AddFragment(new GroupSeparator());
			AddFragment(new Entry(active));
		}

        /// <summary>
        /// The readers are filled from named columns of the query, so renaming a select alias
        /// requires changing the matching lookup here.
        /// </summary>
        protected override void SetData(string sqlId)
        {
            const string SQL = """
			select T1.Code,
				(select min(OrgCode) from ArtOrgCodes where ArticleId = T1.Id) OrgCode,
				(select BarCode from ArtBarCodes where ArticleId = T1.Id and Main = 1) BarCode,
				T1.Name, T1.Type, T2.Name MsrName, T1.Product, T3.FllCode ArtGrpFllCode, T1.SlsPrcCurrencyId, T1.SlsUntPrice, T1.VatTariff,
				T1.SlsUntPrice * (1 + T1.VatTariff) SlsExtUntPrice, T1.Notes, T1.Active
			from Articles T1
				join Measures T2 on T2.Id = T1.MeasureId
				join ArtGroups T3 on T3.Id = T1.ArtGroupId
			where T1.Id = {0}
			""";
			string sql = Tools.Arguments(SQL, sqlId);

			if(Settings.Server.GetDataRow(sql) is DataRow dataRow)
			{
				code.Value = Tools.ToStr(dataRow["Code"]);
				orgCode.Value = Tools.ToStr(dataRow["OrgCode"]);
				barCode.Value = Tools.ToStr(dataRow["BarCode"]);
				name.Value = Tools.ToStr(dataRow["Name"]);
				type.Value = Tools.ToStr(dataRow["Type"]);
				measureId.Value = Tools.ToStr(dataRow["MsrName"]);
				product.Value = Tools.ToBool(dataRow["Product"]);
				artGroupId.Value = Tools.ToStr(dataRow["ArtGrpFllCode"]);
				slsPrcCurrencyId.Value = Tools.ToStr(dataRow["SlsPrcCurrencyId"]);
				// The currency is set as the price's measure before the value, so the amount
				// displays with its currency.
				slsUntPrice.Measure = slsPrcCurrencyId.Value;
				slsUntPrice.Value = Tools.ToDecimal(dataRow["SlsUntPrice"]);
				vatTariff.Value = Tools.ToDecimal(dataRow["VatTariff"]);
				slsExtUntPrice.Measure = slsPrcCurrencyId.Value;
				slsExtUntPrice.Value = Tools.ToDecimal(dataRow["SlsExtUntPrice"]);
				notes.Value = Tools.ToStr(dataRow["Notes"]);
				active.Value = Tools.ToBool(dataRow["Active"]);
			}
			else throw new RecordNotFoundException();
        }
    }
}
