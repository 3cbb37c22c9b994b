/*
 * Runs a portrait activity for transferring a task: an optional employee picker and optional notes
 * go ahead of the base pages, and saving calls spTrnTask with the task id, notes and chosen
 * employee.
 */
using Android.Content.PM;
using Optimum.Library;

namespace Optimum.Wrk.Tasks
{
  [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
  class Transfer : ActionActivity
  {

    private TransferPage transferPage;

    public Transfer()
      : base(false)
    {
    }

    protected override List<Page> CreatePages()
    {
      List<Page> result = base.CreatePages();
      // Index 0 puts this page before the base pages; the field lets SqlSave read its editors.
      result.Insert(0, transferPage = new TransferPage());
      return result;
    }

    protected override string SqlSave()
    {
      return Tools.Arguments("execute spTrnTask {0}, {1}, {2}",
        id.SqlValue, transferPage.notes.SqlValue, transferPage.newEmployeeId.SqlValue);
    }

    private class TransferPage : Page
    {

      public Org.EmployeeId.Editor newEmployeeId = new Org.EmployeeId.Editor(R.employeeId) { Optional = true };
      public Notes.Editor notes = new Notes.Editor(Texts.notes) { Optional = true };

      public TransferPage()
        : base(R.transfer)
      {
      }

      protected override void CreatePage()
      {
        // Limits choices to employees that fPrcTskEmployees returns for this activity's prcTaskId.
        newEmployeeId.SqlWhere = Tools.Arguments("Employees.Id in (select EmployeeId from fPrcTskEmployees({0}, null))",
          Tools.ToSql(((Transfer)Activity).prcTaskId.Value.Id));
        AddFragment(new Entry(newEmployeeId));
        AddFragment(new Entry(notes));
      }

    }

  }
}
