/*
 * Handles a file attached to a database record, keyed by module, object, record and name. Each
 * operation works on a file in DbaSettings storage, under a folder built from the database name
 * and the three ids, and on a matching Attachments row. Upload checks the name, size and
 * duplicates, stores the file and then inserts the row with the stored size. Delete removes the
 * file, then the row. Download may first check task procedure permissions. Size and dimension
 * limits come from the DbObjects entry for ObjectId.
 */
using System;
using System.Linq;
using Optimum.Dba;
using System.Text.RegularExpressions;
using System.IO;

namespace Optimum.Library {
	public class Attachment
	{

		/// <summary>
		/// Only letters (including the listed Lithuanian ones), digits, space and the listed
		/// punctuation, from start to end. The IgnoreCase option admits lower case as well.
		/// </summary>
		private const string NamePattern = @"\A[0-9A-ZĄČĘĖĮŠŲŪŽ _.,&@()+\-\[\]]+\Z";

		public Attachment(string moduleId, string objectId, string recordId, string name)
		{
			// Anything that Tools.ToStr turns into null is rejected here, so all four keys are set
			// once constructed.
			ModuleId = Tools.ToStr(moduleId) ?? throw new ArgumentNullException(nameof(moduleId));
			ObjectId = Tools.ToStr(objectId) ?? throw new ArgumentNullException(nameof(objectId));
			RecordId = Tools.ToStr(recordId) ?? throw new ArgumentNullException(nameof(recordId));
			Name = Tools.ToStr(name) ?? throw new ArgumentNullException(nameof(name));
		}

		/// <summary>
		/// The row must have ModuleId, ObjectId, RecordId and Name columns.
		/// </summary>
		public Attachment(System.Data.DataRow row) : this(
			row["ModuleId"].ToString(),
			row["ObjectId"].ToString(),
			row["RecordId"].ToString(),
			row["Name"].ToString()) { }

		public void Upload(FileInfo fileInfo)
		{
			Upload(fileInfo, null);
		}

		/// <summary>
		/// Checks run before any storage write, so a bad name, an oversized file or a duplicate
		/// leaves nothing behind.
		/// </summary>
		public void Upload(FileInfo fileInfo, int? maxDimension)
		{
			if (fileInfo == null) throw new ArgumentNullException(nameof(fileInfo));

			ValidateName(Name);
			ValidateSize(fileInfo, maxDimension);

			if (Exists) throw new Exception(Resx.Optimum.Library.Attachment.xAttachment_0_already_exists.Args(Name));

			long size;
			// A null maxDimension falls back to the object's own dimension limit, which may also
			// be null.
			if (maxDimension != null) size = DbaSettings.UploadFile(Folder, Name, fileInfo, maxDimension);
			else size = DbaSettings.UploadFile(Folder, Name, fileInfo, MaxAttachmentDimension);

			Tools.Execute(@"
				insert into Attachments (ModuleId, ObjectId, RecordId, Name, Size)
				values ({0}, {1}, {2}, {3}, {4})
			".Args(ModuleId.ToSql(), ObjectId.ToSql(), RecordId.ToSql(), Name.ToSql(), size.ToSql()), Server);
		}

		public void Download(FileInfo fileInfo)
		{
			if (fileInfo == null) throw new ArgumentNullException(nameof(fileInfo));
			if (!Exists) throw new Exception(Resx.Optimum.Library.Attachment.xAttachment_0_does_not_exist.Args(Name));

			// Only tasks of the Wrk module are checked, and only when
			// SqlViewableAttachmentProcedureIds is set. A task whose procedure lookup gives null
			// passes.
			if (ModuleId == "Wrk" && ObjectId == "Tasks" && RecordId.HasValue()
				&& Optimum.Wrk.Module.SqlViewableAttachmentProcedureIds != null)
			{
				int? procedureId = Tools.GetDataCell(@"
						select T2.ProcedureId
						from Tasks T1
							join PrcTasks T2 on T2.Id = T1.PrcTaskId
						where T1.Id = {0}
					".Args(RecordId.ToSql()), Server).ToInt();
				if (procedureId != null && !Optimum.Wrk.Module.ViewableAttachmentProcedureIds.Contains(procedureId.Value))
					throw new Exception(Resx.Optimum.Library.Attachment.xYou_have_no_permission_to_view_attachment_0.Args(Name));
			}

			DbaSettings.DownloadFile(File, fileInfo);
		}

		public void Delete()
		{
			if (!Exists) throw new Exception(Resx.Optimum.Library.Attachment.xAttachment_0_does_not_exist.Args(Name));

			// The stored file is removed before the row.
			DbaSettings.DeleteFile(File);

			Tools.Execute(@"
				delete Attachments
				where ModuleId = {0}
					and ObjectId = {1}
					and RecordId = {2}
					and Name = {3}
			".Args(ModuleId.ToSql(), ObjectId.ToSql(), RecordId.ToSql(), Name.ToSql()), Server);
		}

		public void ValidateSize(FileInfo fileInfo, int? maxDimension)
		{
			if (fileInfo == null) throw new ArgumentNullException(nameof(fileInfo));

			// Image files skip the byte limit whenever the caller or the object supplies a
			// dimension limit.
			if (Optimum.Dba.Settings.ImageExtensions.Contains(fileInfo.Extension.ToLower())
				&& (maxDimension != null || MaxAttachmentDimension != null))

				return;

			// The message shows kilobytes. For example, a 2,621,440-byte file against a 2,097,152
			// limit reports 2560 and 2048.
			if (MaxAttachmentSize != null && fileInfo.Length > MaxAttachmentSize)
				throw new Exception(Resx.Optimum.Library.Attachment.xFile_0_size_1_exceeds_2_limit.Args(
					fileInfo.Name, (decimal)fileInfo.Length / 1024, (decimal?)MaxAttachmentSize / 1024));
		}

		public string ModuleId { get; }
		public string ObjectId { get; }
		public string RecordId { get; }
		public string Name { get; }

		public static void ValidateName(string name)
		{
			// Throws on a bad name. ValidName applies the same length and pattern test but returns
			// false instead, though it still throws on an empty name.
			if (!name.HasValue()) throw new ArgumentNullException(nameof(name));

			if (name.Length > MaxLength) 
				throw new Exception(Resx.Optimum.Library.Attachment.xAttachment_name_too_long);

			if (!Regex.IsMatch(name, NamePattern, RegexOptions.IgnoreCase))
				throw new Exception(Resx.Optimum.Library.Attachment.xAttachment_name_contains_illegal_characters);
		}

		public static bool ValidName(string name)
		{
			if (!name.HasValue()) throw new ArgumentNullException(nameof(name));

			return name.Length <= MaxLength && Regex.IsMatch(name, NamePattern, RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// True only when exactly one matching row exists.
		/// </summary>
		public bool Exists => Tools.GetDataCell(@"
						select count(*)
						from Attachments
						where ModuleId = {0}
							and ObjectId = {1}
							and RecordId = {2}
							and Name = {3}
					".Args(ModuleId.ToSql(), ObjectId.ToSql(), RecordId.ToSql(), Name.ToSql()), Server).ToInt() == 1;

		/// <summary>
		/// For example, "Db1/Wrk/Tasks/42". File appends "/" and the name to this path.
		/// </summary>
		private string Folder => @"{0}/{1}/{2}/{3}".Args(Server.DatabaseName, ModuleId, ObjectId, RecordId);
		private string File => @"{0}/{1}".Args(Folder, Name);

		private static Server Server => Settings.Server;
		private static Optimum.Dba.Settings DbaSettings => Settings.DbaSettings;
		private static int MaxLength => Settings.DbTypes["dtAtcName"].MaxLength;
		/// <summary>
		/// Per-object limits, looked up by ObjectId on every access.
		/// </summary>
		private int? MaxAttachmentSize => Settings.DbObjects[ObjectId].GetMaxAttachmentSize();
		private int? MaxAttachmentDimension => Settings.DbObjects[ObjectId].GetMaxAttachmentDimension();

	}

}
