/*
 * Shows one work across three pages: a general page, its attachments and its activity log. The
 * general page holds entries for the work's process description and its customer company, and
 * fills them from a single query keyed by the work id.
 */
using Android.App;
using Android.Content.PM;
using Optimum.Grg.Works;
using System.Collections.Generic;
using static Optimum.Library.Tools;

namespace Optimum.Grg.Works
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
    class Detail : Library.DetailActivity
    {
        protected override List<Library.DetailPage> CreateDetailPages()
        {
            return new List<Library.DetailPage>
            {
                new General(),
                new Library.AttachmentsDetailPage("Grg", "Works"),
                new Library.ActLogDetailPage("Works"),
            };
        }

        protected class General : Library.DetailPage
        {
            public General() : base(Library.Texts.general)
            {
            }

            /// <summary>
            /// Both readers are created with the page, so CreatePage and SetData work on the same
            /// instances.
            /// </summary>
            Grg.WorkId.Reader workId = new Optimum.Grg.WorkId.Reader(Library.Texts.description);
            Trd.CompanyId.Reader companyId = new Optimum.Trd.CompanyId.Reader(R.cstCompanyId);

            protected override void CreatePage()
            {
                AddFragment(new Library.Entry(workId));
                AddFragment(new Library.Entry(companyId));
            }

            protected override void SetData(string sqlId)
            {
                // Looks up the work by the given id and joins its process and customer company to
                // get the description and the company id, name and colour.
                var sql = Library.Tools.Arguments
                (
                    @"
						select T1.CstCompanyId CompanyId, T3.Name CmpName, T3.Color CmpColor, T2.Description PrcDescription
						from Works T1
							join Processes T2 on T2.Id = T1.ProcessId
							join Companies T3 on T3.Id = T1.CstCompanyId
						where T1.Id = {0}
					",
                    sqlId
                );
                var row = Settings.Server.GetDataRow(sql);
                // When no work has that id the page throws RecordNotFoundException instead of
                // leaving the entries unfilled.
                if (row != null)
                {
                    workId.Value = row["PrcDescription"].ToString();
                    companyId.Value = Library.Tools.GetIdValue(row, "CompanyId", "CmpName", "CmpColor");
                }
                else throw new Library.RecordNotFoundException();
            }
        }
    }
}
