/*
 * Page that loads its data once for the owning DetailActivity's Id. It loads either when the page
 * with PageId 1 resumes or when any page is selected, whichever happens first.
 */
using System;
using Android.Views;
using AndroidX.Fragment.App;

namespace Optimum.Library
{
    internal abstract class DetailPage : Page
    {
        #region data

        /// <summary>
        /// Starts true and is cleared after the first SetData, so later resumes and selections do
        /// not reload.
        /// </summary>
        private bool dirty;

        #endregion

        #region constructors

        public DetailPage(string title) :
            base(title)
        {
            dirty = true;
        }

        #endregion

        #region methods

        protected abstract void SetData(string sqlId);

        public override void OnResume()
        {
            try
            {
                base.OnResume();

                // On resume, only the page with PageId 1 loads; other pages wait for
                // OnPageSelected.
                if (PageId == 1 && dirty)
                {
                    // The cast requires the host to be a DetailActivity; the Id is handed over
                    // already converted by ToSql.
                    SetData(((DetailActivity)Activity).Id.ToSql());
                    dirty = false;
                }
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        public override void OnPageSelected()
        {
            base.OnPageSelected();

            if (dirty)
            {
                SetData(((DetailActivity)Activity).Id.ToSql());
                dirty = false;
            }
        }

        #endregion
    }
}
