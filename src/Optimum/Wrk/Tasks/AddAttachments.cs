/*
 * Lets the user add files to a task. The slots come from local AddableAttachment rows for the task
 * id, and each is shown as a voice recorder for .mp3 or an image editor otherwise. On save, every
 * captured file name is queued locally as an UploadableAttachment row, and no server SQL is run.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Optimum.Library;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;

namespace Optimum.Wrk.Tasks
{
	/// <summary>
	/// Local SQLite row describing one attachment slot offered for a task; MaxDimension is kept as
	/// text.
	/// </summary>
	public class AddableAttachment
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int TaskId { get; set; }
		public string Name { get; set; }
		public string Extension { get; set; }
		public bool Single { get; set; }
		public string MaxDimension { get; set; }

		/// <summary>
		/// Parses MaxDimension, giving null when it is blank or not an integer: "1024" gives 1024,
		/// "" gives null.
		/// </summary>
		public int? GetMaxDimension()
		{
			if (int.TryParse(MaxDimension, out int maxDimension))
				return maxDimension;
			else
				return null;
		}
	}

	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	class AddAttachments : ActionActivity
	{
		public AddAttachments() : base(null) { }

		private Attachments attachmentsPage;
		private List<Execute.Attachment> attachments;

		protected override List<Page> CreatePages()
		{
			// The base call runs first so id is loaded before CreateAttachments filters on it.
			var pages = base.CreatePages();

			attachments = CreateAttachments();

			// The error is shown but the pages are still built, with an empty attachments page.
			if (!attachments.Any())
				Messaging.ShowError(new Exception(R.xTask_has_no_room_for_attachments));

			pages.Insert(0, attachmentsPage = new Attachments());

			return pages;
		}

		/// <summary>
		/// Required is forced to false, so every slot is optional here.
		/// </summary>
		private List<Execute.Attachment> CreateAttachments() =>
			Settings.Sqlite.Table<AddableAttachment>().AsEnumerable().Where(x => x.TaskId == id.Value).Select(x => new Execute.Attachment { Name = x.Name, Extension = x.Extension, Single = x.Single, Required = false, MaxDimension = x.GetMaxDimension() }).ToList();

		protected override void ValidateSave()
		{
			base.ValidateSave();

			// Each slot's files come from its Editor when one was created, otherwise from its
			// Recorder; every file name becomes one queued row.
			foreach (Execute.Attachment x in attachments)
				foreach (string y in x.Editor is not null ? x.Editor.Value : x.Recorder.Value)
					Settings.Sqlite.Insert(new UploadableAttachment { TaskId = (int)id.Value, Name = x.Name, FileName = y });
		}

		/// <summary>
		/// Null makes ProcessSave skip the server call; the queued SQLite rows are the whole save.
		/// </summary>
		protected override string SqlSave() => null;

		#region Attachments
		private class Attachments : Page
		{
			public Attachments() : base(R.attachments) { }

			protected override void CreatePage()
			{
				foreach (var x in ((AddAttachments)Activity).attachments)
				{
					// The extension is compared in lower case, so ".MP3" also gets a recorder.
					if (x.Extension.ToLower() == ".mp3")
					{
						// A single-file slot passes 1 as the count argument; other slots pass
						// null.
						if (x.Single)
							x.Recorder = new VoiceRecorder(x.Name, x.Extension.ToLower(), 1, false) { Optional = !x.Required };
						else
							x.Recorder = new VoiceRecorder(x.Name, x.Extension.ToLower(), null, false) { Optional = !x.Required };

						AddFragment(new Entry(x.Recorder));
					}
					else
					{
						// The signature style is chosen when the lowered slot name contains
						// R.signature.
						var style = (x.Name.ToLower().Contains(R.signature)) ? ImageEditorStyle.Signature : ImageEditorStyle.Image;

						if (x.Single)
							x.Editor = new ImageEditor(x.Name, x.Extension.ToLower(), 1, false, style) { Optional = !x.Required };
						else
							x.Editor = new ImageEditor(x.Name, x.Extension.ToLower(), null, false, style) { Optional = !x.Required };

						AddFragment(new Entry(x.Editor));
					}
				}
			}
		}
		#endregion
	}
}
