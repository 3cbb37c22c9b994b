/*
 * Page host that passes true to the PageActivity constructor and builds its pages only from
 * DetailPage instances, which load data for the integer Id carried in the intent.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Optimum.Library
{
    internal abstract class DetailActivity : PageActivity
    {
        #region data

        public const string IdExtra = "Id";

        #endregion

        #region properties

        /// <summary>
        /// Reads the extra on every access and returns 0 when the intent has no Id.
        /// </summary>
        public int Id { get { return Intent.GetIntExtra(IdExtra, 0); } }

        #endregion

        #region construction

        public DetailActivity() : base(true) { }

        #endregion

        #region methods

        protected abstract List<DetailPage> CreateDetailPages();

        /// <summary>
        /// Sealed so that subclasses can supply only detail pages; the list is copied as a list of
        /// Page.
        /// </summary>
        protected sealed override List<Page> CreatePages()
        {
            return new List<Page>(CreateDetailPages());
        }

        /// <summary>
        /// Intentionally empty at this level; each DetailPage loads its own data.
        /// </summary>
        protected override void SetData() { }

        #endregion
    }
}
