/*
 * Activity that lists contact persons from a local SQLite cache, which RefreshCache fills from the
 * server using SqlSelect. Each row gets a background colour taken from the person or the company,
 * plus a call button when a number exists. Long press offers edit or delete, and a delete runs
 * directly on the server. The static RefreshCntPersons reloads the cache and redraws the list if
 * an instance is on screen. Instance is set in OnResume and cleared in OnPause, so only a visible
 * activity is redrawn.
 */
using Android.Widget;
using Android.Views;
using Optimum.Library;
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using System.Drawing;
using AndroidX.Core.Content.Resources;
using Android.Content;
using Android.App;
using Optimum.Mbl;
using Android.Content.PM;
using Android.Graphics.Drawables;

namespace Optimum.Trd.CntPersons
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
    [Permission("Mbl.CntPersons")]
    class SqliteBrowse : SqliteBrowseActivity<SqliteBrowse.Trd_CntPersons_Row>, IDetail, IItemLongClick
    {
        /// <summary>
        /// A single request code serves both insert and edit. OnActivityResult refreshes on Ok
        /// without checking which one it was.
        /// </summary>
        const int ResultCode = 1;
        /// <summary>
        /// Set only while the activity is resumed, so RefreshCntPersons can redraw the visible
        /// list.
        /// </summary>
        static SqliteBrowse Instance;

        /// <summary>
        /// The query is passed as a lambda, so SqlSelect is rebuilt on every use with the current
        /// sync time.
        /// </summary>
        public SqliteBrowse() : base(() => SqlSelect, true) { }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                Refresh(false);
                // Set after the refresh. If Refresh throws, the catch runs and Instance stays
                // unset.
                Instance = this;
            }
            catch (Exception e)
            {
                Messaging.ShowError(e);
            }
        }

        protected override void OnPause()
        {
            try
            {
                base.OnPause();
                Instance = null;
            }
            catch (Exception e)
            {
                Messaging.ShowError(e);
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // A cancelled insert or edit leaves the list as it is.
                if (resultCode == Result.Ok)
                    Refresh();
            }
            catch (Exception e)
            {
                Messaging.ShowError(e);
            }
        }

        protected override View GetListItemView(int position, View view, ViewGroup parent)
        {
            // Remembered so the click handler is attached only to newly inflated views. A recycled
            // view already has the handler, and adding it again would fire the call twice.
            var newView = (view == null);
            if (newView) view = LayoutInflater.Inflate(Resource.Layout.CntPersonsBrowseListItem, null);

            var r = this[position];
            var layLabels = view.FindViewById<LinearLayout>(Resource.Id.layLabels);
            var color = Color.White;
            // The person's own colour wins, then the company's colour, then white. A colour string
            // that cannot be parsed as an int counts as absent.
            if (r.GetColor() != null) color = r.GetColor().Value.ToColor().Value;
            else if (r.GetCmpColor() != null) color = r.GetCmpColor().Value.ToColor().Value;
            // The pressed state is added first because the first matching state wins. The empty
            // state set matches every other state.
            var states = new StateListDrawable();
            states.AddState(new int[] { Android.Resource.Attribute.StatePressed }, ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ColorDrwPressed, null));
            states.AddState(new int[] { }, new ColorDrawable(color.ToAndroid()));
            layLabels.Background = states;

            var txtFllName = view.FindViewById<TextView>(Resource.Id.txtFllName);
            txtFllName.Text = r.FllName;

            var txtCmpName = view.FindViewById<TextView>(Resource.Id.txtCmpName);
            txtCmpName.Text = r.CmpName;
            // Empty company or function lines are hidden instead of left blank.
            txtCmpName.Visibility = r.CmpName.HasValue() ? ViewStates.Visible : ViewStates.Gone;

            var txtFncName = view.FindViewById<TextView>(Resource.Id.txtFncName);
            txtFncName.Text = r.FncName;
            txtFncName.Visibility = r.FncName.HasValue() ? ViewStates.Visible : ViewStates.Gone;

            var btnCall = view.FindViewById<ImageButton>(Resource.Id.btnCall);
            btnCall.Visibility = r.Phone.HasValue() || r.Mobile.HasValue() ? ViewStates.Visible : ViewStates.Gone;
            // The row id is stored on the button so the shared handler can find which person to
            // call.
            btnCall.SetTag(Resource.Id.btnCall, r.Id);
            if (newView)
                btnCall.Click += call_Click;

            return view;
        }

        protected override List<XAction> CreateActions()
        {
            var result = base.CreateActions();
            // Opens Edit in insert mode. Returning with Ok refreshes the list through
            // OnActivityResult.
            result.Add(new XAction(Texts.insertNew, Resource.Drawable.ImgSmallAdd, () =>
            {
                var i = new Intent(this, typeof(Edit));
                i.PutExtra("EditMode", (int)Edit.EditModeEnum.Insert);
                StartActivityForResult(i, ResultCode);
            }));
            return result;
        }

        /// <summary>
        /// Shows a choice of edit or delete for the row under the finger.
        /// </summary>
        public void DoItemLongClick(int position)
        {
            var r = this[position];

            var l = new List<ChoiceDialog.IconItem>();
            l.Add(new ChoiceDialog.IconItem(Texts.edit, Resource.Drawable.ImgSmallUpdate,
                () =>
                {
                    var i = new Intent(this, typeof(Edit));
                    i.PutExtra("Id", r.Id);
                    i.PutExtra("EditMode", (int)Edit.EditModeEnum.Update);
                    StartActivityForResult(i, ResultCode);
                }));
            l.Add(new ChoiceDialog.IconItem(Texts.delete, Resource.Drawable.ImgSmallDelete,
                () =>
                {
                    // Deletion needs confirmation. It then runs the delete on the server as a long
                    // action and refreshes when it finishes.
                    Messaging.ShowWarningQuestion(Texts.xAreYouSureYouWantToDelete, this, () =>
                    {
                        this.RunLongAction(() => Tools.Execute(
                            Tools.Arguments("delete CntPersons where Id = {0}", r.Id.ToSql()),
                            Settings.Server),
                        Refresh);
                    });
                }));

            ChoiceDialog.Show(this, R.actions, null, l);
        }

        void call_Click(object sender, EventArgs e)
        {
            try
            {
                // Reads the row fresh from the SQLite table by the tagged id. First throws if the
                // row is gone, and the catch below shows that error.
                int id = ((View)sender).GetTag(Resource.Id.btnCall).ToInt().Value;
                var trdCntPersons = Settings.Sqlite.Table<Trd_CntPersons_Row>().AsEnumerable().First(x => x.Id == id);
                // With SaveContacts on, the person is saved to the phone's contacts first, with
                // CntPersonId=<id> attached.
                if (Settings.SaveContacts)
                    PhoneService.SaveToPhoneContacts(trdCntPersons.FllName, trdCntPersons.CmpName, trdCntPersons.FncName, trdCntPersons.Phone, trdCntPersons.Mobile, trdCntPersons.EMail,
                        Tools.Arguments("CntPersonId={0}", trdCntPersons.Id));
                // Dials the mobile number when present, otherwise the phone number.
                PhoneService.Call(this,
                    trdCntPersons.Mobile.HasValue() ? trdCntPersons.Mobile : trdCntPersons.Phone);
            }
            catch (Exception x)
            {
                Messaging.ShowError(x);
            }
        }

        /// <summary>
        /// Cached row in the local SQLite table, filled from the columns of SqlSelect. CompanyId
        /// comes through isnull(..., 0), so 0 means no company.
        /// </summary>
        public class Trd_CntPersons_Row : ISqliteRow
        {
            [PrimaryKey]
            public int Id { get; set; }
            public string Name { get; set; }
            public string FllName { get; set; }
            public int CompanyId { get; set; }
            public string CmpName { get; set; }
            public string FncName { get; set; }
            public string Phone { get; set; }
            public string Mobile { get; set; }
            public string EMail { get; set; }
            public string Color { get; set; }
            public string CmpColor { get; set; }

            /// <summary>
            /// Case-insensitive substring match on full name, function or company, and empty fields
            /// are skipped. For example, "ann" matches "Joanna". Since &amp;&amp; binds tighter
            /// than ||, each pair is tested on its own.
            /// </summary>
            public bool MatchFilter(string filterText)
            {
                return
                    FllName.HasValue() && FllName.ToLower().Contains(filterText.ToLower()) ||
                    FncName.HasValue() && FncName.ToLower().Contains(filterText.ToLower()) ||
                    CmpName.HasValue() && CmpName.ToLower().Contains(filterText.ToLower());
            }

            /// <summary>
            /// Colours are stored as text. A null or non-numeric value gives null.
            /// </summary>
            public int? GetColor()
            {
                if (int.TryParse(Color, out int value))
                    return value;
                else
                    return null;
            }

            public int? GetCmpColor()
            {
                if (int.TryParse(CmpColor, out int value))
                    return value;
                else
                    return null;
            }
        }

        static string SqlSelect
        {
            get
            {
                string prc = "";
                string from = "";
                // Once the sync time differs from MinDateTime, only changed rows are fetched.
                // These are persons logged in ActLog since then, plus every person whose company
                // was logged, with Q3 joining both groups.
                if (Settings.CntPersonsSyncDateTime != Settings.MinDateTime)
                {
                    prc += Tools.Arguments(@"
						with Q1 (CntPersonId) as
						(
							select distinct convert(int, RecordId)
							from ActLog
							where DtTime >= {0}
								and ObjectId = 'CntPersons'
						),
						Q2 (CompanyId) as
						(
							select distinct convert(int, RecordId)
							from ActLog
							where DtTime >= {0}
								and ObjectId = 'Companies'
						),
						Q3 (CntPersonId) as
						(
							select CntPersonId
							from Q1
							union
							select T1.Id
							from CntPersons T1
								join Q2 on Q2.CompanyId = T1.CompanyId
						)
						", Settings.CntPersonsSyncDateTime.ToSql());
                    // An inner join on Q3, so persons outside the changed set drop out.
                    from += @"join Q3 on Q3.CntPersonId = T1.Id";
                }

                // With no sync time both parts are empty and every active person is returned.
                return Tools.Arguments(@"
						{0}
						select T1.Id, T1.FllName Name, T1.Color, T1.FllName, isnull(T1.CompanyId, 0) CompanyId, T2.Name CmpName, T2.Color CmpColor, T3.Name FncName, T1.Phone, T1.Mobile, T1.EMail
						from CntPersons T1
							left join Companies T2 on T2.Id = T1.CompanyId
							left join CntPrsFunctions T3 on T3.Id = T1.CntPrsFunctionId
							{1}
						where T1.Active = 1
						", prc, from);
            }
        }

        /// <summary>
        /// Refreshes the cache only when the user's Mbl.CntPersons object allows viewing data, then
        /// redraws the list if it is showing.
        /// </summary>
        public static void RefreshCntPersons()
        {
            var usrObject = Settings.UsrObjects.FirstOrDefault(x => x.ObjectId == "Mbl.CntPersons");
            if (usrObject != null && usrObject.VwData)
            {
                Settings.RefreshCache<Trd_CntPersons_Row>(SqlSelect);
                if (Instance != null)
                    Instance.Refresh(false);
            }
        }
    }
}
