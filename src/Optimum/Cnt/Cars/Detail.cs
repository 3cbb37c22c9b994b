/*
 * Shows one car across four pages: general fields, norms per type pair, attachments and the action
 * log. Each page builds its widgets in CreatePage and fills them in SetData from the record id.
 * General reads a single row into its readers, while Norms hands a query to its list fragment.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Optimum.Cnt.Cars
{
    /// <summary>
    /// Listing the keyboard changes here lets the activity handle them itself instead of being
    /// recreated.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
    class Detail : Library.DetailActivity
    {
        protected class General : Library.DetailPage
        {
            /// <summary>
            /// The readers are kept as fields so that SetData fills the same instances that
            /// CreatePage wrapped in Entry fragments.
            /// </summary>
            private CarRegistrationNo.Reader registrationNo = new CarRegistrationNo.Reader(R.registrationNo);
            private CarMark.Reader mark = new CarMark.Reader(R.mark);
            private FlCnsTypeId.Reader dflFlCnsTypeId = new FlCnsTypeId.Reader(R.dflFlCnsTypeId);
            private FlTypeId.Reader dflFlTypeId = new FlTypeId.Reader(R.dflFlTypeId);
            private Optimum.Active.Reader active = new Optimum.Active.Reader(Library.Texts.active);

            public General() : base(Library.Texts.general)
            {
            }

            protected override void CreatePage()
            {
                AddFragment(new Library.Entry(registrationNo));
                AddFragment(new Library.Entry(mark));
                AddFragment(new Library.Entry(dflFlCnsTypeId));
                AddFragment(new Library.Entry(dflFlTypeId));
                // The separator sets the Active flag apart from the car's descriptive fields.
                AddFragment(new Library.GroupSeparator());
                AddFragment(new Library.Entry(active));
            }

            /// <summary>
            /// The id is inserted into the query text at {0}. If no row comes back,
            /// RecordNotFoundException is thrown rather than leaving the fields blank.
            /// </summary>
            protected override void SetData(string sqlId)
            {
                string sql = Library.Tools.Arguments(@"
						select T1.Id, T1.RegistrationNo, T1.Mark, T1.DflFlCnsTypeId, T2.Name DflFlCnsTpName, T1.DflFlTypeId, T3.Name DflFlTpName, T1.Active
						from Cars T1
							join FlCnsTypes T2 on T2.Id = T1.DflFlCnsTypeId
							join FlTypes T3 on T3.Id = T1.DflFlTypeId
						where T1.Id = {0}
					", sqlId);

                DataRow row = Settings.Server.GetDataRow(sql);

                if (row != null)
                {
                    registrationNo.Value = row["RegistrationNo"].ToString();
                    mark.Value = row["Mark"].ToString();
                    // GetIdValue pairs each id column with the name column selected beside it, so
                    // both aliases must stay in the query above.
                    dflFlCnsTypeId.Value = Library.Tools.GetIdValue(row, "DflFlCnsTypeId", "DflFlCnsTpName");
                    dflFlTypeId.Value = Library.Tools.GetIdValue(row, "DflFlTypeId", "DflFlTpName");
                    active.Value = Library.Tools.ToBool(row["Active"]);
                }
                else
                    throw new Library.RecordNotFoundException();
            }
        }

        protected class Norms : Library.DetailPage
        {
            private class MySqlListFragment : Library.SqlListFragment
            {
                protected override View GetListItemView(int position, View view, ViewGroup parent)
                {
                    // The row view is reused when one is passed back, and inflated from
                    // grg_cars_norm_row only when it is null.
                    view ??= Activity.LayoutInflater.Inflate(Resource.Layout.grg_cars_norm_row, null);

                    DataRowView row = this[position];

                    view.FindViewById<TextView>(Resource.Id.flCnsTypeName).Text = Library.Tools.ToStr(row["FlCnsTpName"]);
                    view.FindViewById<TextView>(Resource.Id.flTypeName).Text = Library.Tools.ToStr(row["FlTpName"]);
                    // The norm is printed with the unit text after it, so a Norm of 12 shows as
                    // 12, a space, then R.norm_Measure.
                    view.FindViewById<TextView>(Resource.Id.norm).Text = Library.Tools.Arguments("{0} {1}", row["Norm"], R.norm_Measure);

                    return view;
                }
            }

            private MySqlListFragment list = new MySqlListFragment();

            public Norms() : base(R._Norms)
            {
            }

            protected override void CreatePage()
            {
                AddFragment(list);
            }

            protected override void SetData(string sqlId)
            {
                // Rows are sorted by the two type names, so the list order stays the same between
                // loads.
                string sql = Library.Tools.Arguments(@"
						select T1.FlCnsTypeId, T2.Name FlCnsTpName, T1.FlTypeId, T3.Name FlTpName, T1.Norm
						from CarFlCnsNorms T1
							join FlCnsTypes T2 on T2.Id = T1.FlCnsTypeId
							join FlTypes T3 on T3.Id = T1.FlTypeId
						where T1.CarId = {0}
						order by T2.Name, T3.Name
				", sqlId);

                // Only the SQL is passed to the fragment here; no rows are read in this method.
                list.SetSql(sql);
            }
        }

        protected override List<Library.DetailPage> CreateDetailPages()
        {
            return new List<Library.DetailPage>
            {
                new General(),
                new Norms(),
                new Library.AttachmentsDetailPage(null, null),
                new Library.ActLogDetailPage(null)
            };
        }
    }
}
