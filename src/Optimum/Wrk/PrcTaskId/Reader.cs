/*
 * Shows a PrcTasks reference and adds the task's Code and CstNamespace by querying PrcTasks when
 * they are first read. Both properties share one cache keyed by checkedId, so reading either fills
 * both, and a change of Value.Id makes the next read query again. Name comes from Value itself and
 * never touches the database.
 */
using System.Data;

namespace Optimum.Wrk.PrcTaskId
{
	class Reader : Library.IdReaderNoDetails
	{
		public Reader(string label)
			: base(label)
		{
		}

		/// <summary>
		/// Id whose Code and CstNamespace are currently cached; null means nothing is cached.
		/// </summary>
		private int? checkedId;
		private string checkedCode;
		private string checkedCstNamespace;

		public string Code
		{
			get
			{
				// Clearing on a null Value means that later reselecting the same Id queries again.
				if (this.Value == null)
				{
					checkedId = null;
					checkedCode = null;
					checkedCstNamespace = null;
				}
				else if (Value.Id != checkedId)
				{
					// Example: a first read with Value.Id 5 queries and caches 5; later reads
					// return the cache until Value.Id becomes, say, 7.
					DataRow dataRow = Library.Tools.GetDataRow(Library.Tools.Arguments(
						"select Code, CstNamespace from PrcTasks where Id = {0}",
						Library.Tools.ToSql(Value.Id)), Settings.Server);
					// checkedId is set only after both values are stored; a missing row throws
					// RecordNotFoundException and leaves the earlier cache as it was.
					if (dataRow != null)
					{
						checkedCode = dataRow["Code"].ToString();
						checkedCstNamespace = Library.Tools.ToStr(dataRow["CstNamespace"]);
						checkedId = Value.Id;
					}
					else
						throw new Library.RecordNotFoundException();
				}

				return checkedCode;
			}
		}

		public string Name
		{
			get
			{
				if (this.Value != null)
					return this.Value.Name;
				else
					return null;
			}
		}

		public string CstNamespace
		{
			get
			{
				// Same cache logic as Code, so the two getters must be kept in step.
				if (this.Value == null)
				{
					checkedId = null;
					checkedCode = null;
					checkedCstNamespace = null;
				}
				else if (Value.Id != checkedId)
				{
					DataRow dataRow = Library.Tools.GetDataRow(Library.Tools.Arguments(
						"select Code, CstNamespace from PrcTasks where Id = {0}",
						Library.Tools.ToSql(Value.Id)), Settings.Server);
					if (dataRow != null)
					{
						checkedCode = dataRow["Code"].ToString();
						checkedCstNamespace = Library.Tools.ToStr(dataRow["CstNamespace"]);
						checkedId = Value.Id;
					}
					else
						throw new Library.RecordNotFoundException();
				}

				return checkedCstNamespace;
			}
		}
	}
}
