/*
 * Numeric entry box for task ids, shown zero-padded to eight digits, plus a reader built on that
 * box that opens a task's detail activity.
 */
namespace Optimum.Wrk.TaskId;

class NativeReader : Library.NumericBox
{
	public NativeReader(string label) : base(label, 8, 0, true)
	{
		DisplayFormat = "00000000";
	}
}

class Reader(string label) : NativeReader(label), Library.IDetail
{
    public void Detail()
    {
		if (HasValue)
		{
			// Reads CstNamespace from the PrcTasks row joined to the entered task.
			var cstNamespace = Library.Tools.ToStr(Library.Tools.GetDataCell(Library.Tools.Arguments(@"
					select T2.CstNamespace
					from Tasks T1
						join PrcTasks T2 on T2.Id = T1.PrcTaskId
					where T1.Id = {0}
				", SqlValue), Settings.Server));
            // The entered value is cast to int to serve as the task id.
            Module.StartCustomActionActivity<Tasks.Detail>(Activity!, (int)Value!.Value, cstNamespace);
		}
    }
}
