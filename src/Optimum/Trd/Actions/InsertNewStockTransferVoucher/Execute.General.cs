/*
 * Header page of the voucher with source store, destination store and optional notes. Execute
 * fills both stores with the default store and reads their SQL values when saving.
 */
using L = Optimum.Library;
using Optimum.Library;

namespace Optimum.Trd.Actions.InsertNewStockTransferVoucher
{
	partial class Execute
    {
        class General : Page
        {
            public StoreId.Editor srcStoreId = new StoreId.Editor(R.srcStore);
            public StoreId.Editor dstStoreId = new StoreId.Editor(R.dstStore);
            public Notes.Editor notes = new Notes.Editor(L.Texts.notes) { Optional = true };

            public General() : base(L.Texts.general) { }

            protected override void CreatePage()
            {
                AddFragment(new L.Entry(srcStoreId));
                AddFragment(new L.Entry(dstStoreId));
                AddFragment(new L.Entry(notes));
            }
        }
    }
}
