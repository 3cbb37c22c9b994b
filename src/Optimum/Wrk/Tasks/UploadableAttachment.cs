using SQLite;

namespace Optimum.Wrk.Tasks
{
	/// <summary>
	/// A file queued by AddAttachments for the attachment slot Name of a task; Module.UploadAttachments
	/// sends it and deletes the row.
	/// </summary>
	public class UploadableAttachment
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int TaskId { get; set; }
		public string Name { get; set; }
		public string FileName { get; set; }
	}
}
