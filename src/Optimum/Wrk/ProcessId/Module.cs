/*
 * Numeric entry box for process ids, shown zero-padded to eight digits, plus a reader that opens
 * the detail activity of the process it holds.
 */
namespace Optimum.Wrk.ProcessId;

class NativeReader : Library.NumericBox
{
	public NativeReader(string label) : base(label, 8, 0, true)
	{
		DisplayFormat = "00000000";
	}
}

class Reader(string label) : Library.IdReader<Processes.Detail>(label)
{
    public override void Detail()
    {
        if (HasValue)
        {
            // With a process held, reads the CstNamespace of its procedure and hands it, with the
            // process id, to the detail activity; without a value nothing happens.
            var cstNamespace = Library.Tools.ToStr(Library.Tools.GetDataCell(Library.Tools.Arguments(@"
						select T2.CstNamespace
						from Processes T1
							join Procedures T2 on T2.Id = T1.ProcedureId
						where T1.Id = {0}
					", Library.Tools.ToSql(Value!.Id)), Settings.Server));
            Module.StartCustomActionActivity<Processes.Detail>(Activity!, Value.Id, cstNamespace);
        }
    }
}
