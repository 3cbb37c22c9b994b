/*
 * Holds the data needed to offer a procedure for starting, with the module id taken from the first
 * task's namespace.
 */
using System;

namespace Optimum.Library {
	public class StartableProcedure
	{
		public StartableProcedure(int id, string name, string firstTaskName, string firstTaskCstNamespace,
			bool mnlPrcStart, bool mnlSbpStart)
		{
			Id = id;
			Name = name;
			FirstTaskName = firstTaskName;
			FirstTaskCstNamespace = firstTaskCstNamespace;
			MnlPrcStart = mnlPrcStart;
			MnlSbpStart = mnlSbpStart;

			// Takes the second dot-separated segment, so "Optimum.Wrk.Tasks" gives "Wrk". A value
			// without a dot throws, and an empty value leaves ModuleId null.
			if (FirstTaskCstNamespace.HasValue()) ModuleId = FirstTaskCstNamespace.Split('.')[1];
		}
		public int Id { get; }
		public string Name { get; }
		public string FirstTaskName { get; }
		public string FirstTaskCstNamespace { get; }
		public string ModuleId { get; }
		public bool MnlPrcStart { get; }
		public bool MnlSbpStart { get; }
	}

}
