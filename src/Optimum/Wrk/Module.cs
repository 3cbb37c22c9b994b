using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Optimum.Library;
using Optimum.Wrk.Tasks;

namespace Optimum.Wrk;

/// <summary>
/// Workflow helpers: opening a task's or process's screen in the customization its custom
/// namespace names, the user's workflow options, and sending the attachments queued offline.
/// </summary>
static class Module
{
	/// <summary>
	/// The first non-abstract subclass of T whose namespace is cstNamespace, else T itself. Only an
	/// Execute screen must exist in a given namespace, because a task without one cannot be executed.
	/// </summary>
	public static Type CustomActionType<T>(string cstNamespace)
	{
		Type type = null;
		if (Tools.HasValue(cstNamespace))
		{
			type = Assembly.GetExecutingAssembly().GetTypes().FirstOrDefault(x => x.Namespace == cstNamespace && x.IsSubclassOf(typeof(T)) && !x.IsAbstract);
			if (type == null && typeof(T) == typeof(Execute))
				throw new Exception(Tools.Arguments(Resx.Optimum.Wrk.Module.xCustom_type_0_does_not_exist, cstNamespace));
		}
		return type ?? typeof(T);
	}

	/// <summary>
	/// Opens the CustomActionType of T with the task or process id in the "Id" extra.
	/// </summary>
	public static void StartCustomActionActivity<T>(Activity activity, int id, string cstNamespace)
	{
		if (activity == null)
			throw new ArgumentNullException(nameof(activity));

		activity.StartActivity(new Intent(activity, CustomActionType<T>(cstNamespace)).PutExtra("Id", id));
	}

	public static void StartCustomExecuteActivity(Activity activity, int id, string cstNamespace)
	{
		StartCustomActionActivity<Execute>(activity, id, cstNamespace);
	}

	/// <summary>
	/// Today at the user's default work start time, the UsrOptions value "HH:mm"; null when the
	/// user has none.
	/// </summary>
	public static DateTime? GetDflWrkStrTime()
	{
		if (TimeSpan.TryParse(GetUsrOption(OptionIds.DflWrkStrTime), CultureInfo.InvariantCulture, out TimeSpan time))
			return DateTime.Today.Add(time);
		else
			return null;
	}

	/// <summary>
	/// The user's UsrOptions value listing, comma-separated, the procedures whose task attachments
	/// the user may view, as it goes into an SQL "in (...)" list. Null when the user has no such
	/// list, and then every task attachment may be viewed.
	/// </summary>
	public static string SqlViewableAttachmentProcedureIds => GetUsrOption(OptionIds.ViewableAttachmentProcedureIds);

	/// <summary>
	/// The ids of SqlViewableAttachmentProcedureIds; entries that are not numbers are left out.
	/// </summary>
	public static ICollection<int> ViewableAttachmentProcedureIds =>
		(SqlViewableAttachmentProcedureIds ?? "")
			.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
			.Select(x => int.TryParse(x, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id) ? (int?)id : null)
			.Where(x => x.HasValue)
			.Select(x => x.Value)
			.ToList();

	/// <summary>
	/// Uploads the files that AddAttachments queued, oldest first, each as an attachment of its
	/// task named like Execute names them: "Name.ext" for a single-file slot, otherwise "Name
	/// (n).ext" with the first free n. A row is deleted once its file is stored, so a failure
	/// leaves it and the ones after it for the next refresh.
	/// </summary>
	public static void UploadAttachments()
	{
		foreach (var row in Settings.Sqlite.Table<UploadableAttachment>().AsEnumerable().OrderBy(x => x.Id).ToList())
		{
			var fileInfo = new FileInfo(row.FileName);
			var slot = Settings.Sqlite.Table<AddableAttachment>().AsEnumerable().FirstOrDefault(x => x.TaskId == row.TaskId && x.Name == row.Name);

			var attachment = new Library.Attachment("Wrk", "Tasks", row.TaskId.ToString(), Tools.Arguments("{0}{1}", row.Name, fileInfo.Extension));
			if (slot?.Single != true || attachment.Exists)
			{
				var j = 1;
				do attachment = new Library.Attachment("Wrk", "Tasks", row.TaskId.ToString(), Tools.Arguments("{0} ({1}){2}", row.Name, j++, fileInfo.Extension));
				while (attachment.Exists);
			}

			attachment.Upload(fileInfo, slot?.GetMaxDimension());
			Settings.Sqlite.Delete(row);
		}
	}

	private static string GetUsrOption(string optionId) =>
		Tools.ToStr(Tools.GetDataCell(Tools.Arguments(@"
				declare @OptionId nvarchar(128) = {0}

				select Value
				from UsrOptions
				where UserId = suser_sname()
					and OptionId = @OptionId
			", Tools.ToSql(optionId)), Settings.Server));

	/// <summary>
	/// Option keys as stored in UsrOptions.OptionId.
	/// </summary>
	private static class OptionIds
	{
		public const string DflWrkStrTime = "DflWrkStrTime";
		public const string ViewableAttachmentProcedureIds = "ViewableAttachmentProcedureIds";
	}
}
