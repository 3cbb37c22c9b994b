/*
 * Lists the attachments of the current record and lets the user open them, take a photo or pick
 * files to add. Both result launchers are registered in the constructor; AddPhoto and
 * AddAttachment launch them, and their callbacks open name dialogs that upload the file and then
 * call SetData to reload the list. SqlAttachments builds the list query, and DoItemClick downloads
 * a chosen file to a temporary path and opens it in a viewer chosen by extension. Module and
 * object ids come from the constructor or from segments of the host activity's type name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;

namespace Optimum.Library;

/// <summary>Detail activity page that contains a list of attachments for this module/object</summary>
/// <param name='moduleId'>Optional. Default is the second part of detail activity's class fullname.</param> 
/// <param name='objectId'>Optional. Default is the third part of detail activity's class fullname.</param> 
internal class AttachmentsDetailPage : DetailPage
{
	public AttachmentsDetailPage(string moduleId = null, string objectId = null) : base(Resx.Optimum.Library.AttachmentsDetailPage._Attachments)
	{
		addPhotoResultLauncher = RegisterForActivityResult(
			new ActivityResultContracts.StartActivityForResult(),
			new ActivityResultCallback(result =>
			{
				try
				{
					// The camera returns no file data; the image was written to pictureFile, which
					// AddPhoto set before launching, so only its name is passed on.
					if (result.ResultCode == Tools.ToInt(Android.App.Result.Ok))
					{
						ShowPhotoNameDialog(pictureFile.Name);
					}
				}
				catch (Exception ex)
				{
					Messaging.ShowError(ex);
				}
			}));

		addAttachmentResultLauncher = RegisterForActivityResult(
			new ActivityResultContracts.StartActivityForResult(),
			new ActivityResultCallback(result =>
			{
				try
				{
					if (result.ResultCode == Tools.ToInt(Android.App.Result.Ok))
					{
						List<string> pathList = [];
						Android.Content.Intent data = result.Data;

						// With multiple selection the picked files arrive in ClipData; with a
						// single pick the Uri is in Data.
						if (data.ClipData != null) // multiple files
						{
							for (int i = 0; i < data.ClipData.ItemCount; i++)
							{
								// GetPathFromUri throws when a file cannot be found, which ends
								// the whole batch before any name dialog is shown.
								pathList.Add(GetPathFromUri(data.ClipData.GetItemAt(i).Uri));
							}
						}
						else // one file
						{
							pathList.Add(GetPathFromUri(data.Data));
						}
						// Each path gets its own name dialog, shown one after another.
						RenameAttachments(pathList);
					}
				}
				catch (Exception ex)
				{
					Messaging.ShowError(ex);
				}
			}));

		this.moduleId = moduleId;
		this.objectId = objectId;
	}

	//sql
	public static string SqlAttachments(string moduleId, string objectId, string recordId)
	{
		// Defaults the ordering to the attachment name.
		return SqlAttachments(moduleId, objectId, recordId, "T1.Name");
	}

	/// <summary>
	/// Q1 takes, per attachment id (module/object/record/name), the latest insert entry (Action 0)
	/// in ActLog and the count of such entries; Q2 takes the time and user of that latest entry.
	/// The left join keeps files with no log entry, and cDtTime gets the yellow color only when a
	/// file was inserted more than once, e.g. a file uploaded three times shows the last upload's
	/// time and user, highlighted. orderBy is inserted as raw SQL text, not quoted.
	/// </summary>
	public static string SqlAttachments(string moduleId, string objectId, string recordId, string orderBy)
	{
		// [X] is a placeholder in the URL template; the query replaces it per row with the
		// lowercased file name.
		string url = Settings.DbaSettings.GetFileUrl(Settings.Server.DatabaseName, moduleId, objectId, recordId, "[X]");

		//special viewable attachments procedures preparations
		if (moduleId == "Wrk" && objectId == "Tasks" && Tools.HasValue(recordId) && Optimum.Wrk.Module.SqlViewableAttachmentProcedureIds != null)
		{
			// For Wrk tasks, looks up the procedure of the task; when that procedure is not among
			// the viewable ids, url becomes null, so replace yields a null Url for every row.
			int? procedureId = Tools.ToInt(Tools.GetDataCell(Tools.Arguments(@"
						select T2.ProcedureId
						from Tasks T1
							join PrcTasks T2 on T2.Id = T1.PrcTaskId
						where T1.Id = {0}
					", Tools.ToSql(recordId)), Settings.Server));
			// A task with no procedure keeps the URL unchanged.
			if (procedureId != null)
			{
				if (!Optimum.Wrk.Module.ViewableAttachmentProcedureIds.Contains(procedureId.Value))
					url = null;
			}
		}

		//Yellow color for attachments with several updates
		return Tools.Arguments(@"
					with Q1 (RecordId, MaxDtTime, InsCount) as
					(
						select RecordId, max(DtTime), count(*)
						from ActLog
						where ObjectId = 'Attachments'
							and Action = 0
							and RecordId like {0} + '/' + {1} + '/' + {2} + '/%'
						group by RecordId
					),
					Q2 (RecordId, DtTime, UserId, InsCount) as
					(
						select T1.RecordId, max(T1.DtTime), max(T1.UserId), max(Q1.InsCount)
						from ActLog T1
							join Q1 on Q1.RecordId = T1.RecordId and Q1.MaxDtTime = T1.DtTime
						where T1.ObjectId = 'Attachments'
							and T1.Action = 0
						group by T1.RecordId -- šis grupavimas reikalingas, nes tą pačią min. gali būti keli įrašai, o DtTime tikslumas yra viena minutė
					)
					select T1.ModuleId, T1.ObjectId, T1.RecordId, T1.Name, T1.SizeKb, replace({3}, {4}, lower(T1.Name)) Url, T2.DtTime, T2.UserId,
						T1.ModuleId + '/' + T1.ObjectId + '/' + T1.RecordId + '/' + T1.Name AttachmentId,
						case
							when T2.InsCount > 1 then {5}
							else null
						end cDtTime
					from Attachments T1
						left join Q2 T2 on T2.RecordId = T1.ModuleId + '/' + T1.ObjectId + '/' + T1.RecordId + '/' + T1.Name
					where T1.ObjectId = {1}
						and T1.RecordId = {2}
					order by {6}
				", Tools.ToSql(moduleId), Tools.ToSql(objectId), Tools.ToSql(recordId), Tools.ToSql(url), Tools.ToSql("[X]"), Tools.ToSql(Colors.YellowBackground), orderBy);
	}

	//main controls
	class MySqlListFragment : SqlListFragment
	{
		protected override Android.Views.View GetListItemView(int position, Android.Views.View view, Android.Views.ViewGroup parent)
		{
			//inflate
			if (view == null)
				view = Activity.LayoutInflater.Inflate(Resource.Layout.sqllist_attachments_detailpage_item, null);

			//set data
			var r = this[position];
			view.FindViewById<Android.Widget.TextView>(Resource.Id.FileNameTextView).Text = Tools.ToStr(r["Name"]);
			view.FindViewById<Android.Widget.TextView>(Resource.Id.SizeLabel).Text = Tools.Arguments("{0} ({1})", r["SizeKb"], Resx.Optimum.Library.AttachmentsDetailPage.kb);
			// DtTime comes from a left join and is null for a file with no log entry; the date and
			// time are then left blank.
			view.FindViewById<Android.Widget.TextView>(Resource.Id.DateTextView).Text = Tools.ToDateTime(r["DtTime"])?.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern);
			view.FindViewById<Android.Widget.TextView>(Resource.Id.TimeTextView).Text = Tools.ToDateTime(r["DtTime"])?.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortTimePattern);
			view.FindViewById<Android.Widget.TextView>(Resource.Id.UserIdTextView).Text = Tools.ToStr(r["UserId"]);

			//return
			return view;
		}

		protected override void DoItemClick(int position)
		{
			string moduleId = Tools.ToStr(this[position]["ModuleId"]);
			string objectId = Tools.ToStr(this[position]["ObjectId"]);
			string recordId = Tools.ToStr(this[position]["RecordId"]);
			string name = Tools.ToStr(this[position]["Name"]);

			Attachment attachment = new Attachment(moduleId, objectId, recordId, name);

			// The temporary file is named after the attachment.
			var tempFilePath = Settings.GetNewTemporaryFile(name);

			// Downloads into the temporary file, then builds a view intent for it.
			Tools.RunLongAction(Activity,
			   () =>
			   {
				   attachment.Download(new FileInfo(tempFilePath.AbsolutePath));
			   },
			   () =>
			   {
				   Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
				   intent.SetFlags(Android.Content.ActivityFlags.ClearTop);
				   intent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission);

				   Android.Net.Uri uri;
				   if (Settings.AndroidVersion >= Sdk.N)
					   uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, Settings.FileProviderAuthority, tempFilePath);
				   else
					   uri = Android.Net.Uri.FromFile(tempFilePath);

				   if (name.ToLower().Contains(".doc") || name.ToLower().Contains(".docx"))
					   intent.SetDataAndType(uri, "application/msword");
				   else if (name.ToLower().Contains(".xls") || name.ToLower().Contains(".xlsx"))
					   intent.SetDataAndType(uri, "application/vnd.ms-excel");
				   else if (name.ToLower().Contains(".ppt") || name.ToLower().Contains(".pptx"))
					   intent.SetDataAndType(uri, "application/vnd.ms-powerpoint");
				   else if (name.ToLower().Contains(".pdf"))
					   intent.SetDataAndType(uri, "application/pdf");
				   else if (name.ToLower().Contains(".txt"))
					   intent.SetDataAndType(uri, "text/plain");
				   else if (name.ToLower().Contains(".jpg") || name.ToLower().Contains(".jpeg") || name.ToLower().Contains(".png") || name.ToLower().Contains(".gif") || name.ToLower().Contains(".tiff"))
					   intent.SetDataAndType(uri, "image/*");
				   else if (name.ToLower().Contains(".rtf"))
					   intent.SetDataAndType(uri, "application/rtf");
				   else
					   intent.SetDataAndType(uri, "*/*");

				   StartActivity(intent);
			   });
		}
	}

	// controls
	ActivityResultLauncher addPhotoResultLauncher;
	ActivityResultLauncher addAttachmentResultLauncher;
	string moduleId;
	string objectId;

	/// <summary>
	/// Set by AddPhoto and read again when the camera returns and when the photo is uploaded.
	/// </summary>
	Java.IO.File pictureFile;
	MySqlListFragment list = new MySqlListFragment();


	// page
	protected override void CreatePage()
	{
		AddFragment(list);
	}

	/// <summary>
	/// Ids missing from the constructor are taken from segments 1 and 2 of the type name; the query
	/// is set only when the user's object rights allow viewing attachments, otherwise the list gets
	/// no query.
	/// </summary>
	protected override void SetData(string sqlId)
	{
		//get moduleId
		//get objectId
		if (!Tools.HasValue(moduleId) || !Tools.HasValue(objectId))
		{
			string[] info = Activity.GetType().FullName.Split('.');
			moduleId = info[1];
			objectId = info[2];
		}

		//set sql
		if (Settings.UsrObjects.Any(x => x.ObjectId == objectId && x.VwAttachments))
			list.SetSql(SqlAttachments(moduleId, objectId, sqlId));
	}

	public override List<XAction> CreateActions()
	{
		List<XAction> actions = base.CreateActions();

		// create and compare fullname
		string[] info = Activity.GetType().FullName.Split('.');
		// The rights check uses segment 2 of the type name, not the objectId field.
		if (Settings.UsrObjects.Any(x => x.ObjectId == info[2] && x.InsAttachments))
		{
			// Both actions use the same text and differ only by icon.
			actions.Add(new XAction(Texts.insertNew, Resource.Drawable.photo, AddPhoto));
			actions.Add(new XAction(Texts.insertNew, Resource.Drawable.add_file, AddAttachment));
		}
		return actions;
	}

	private void AddPhoto()
	{
		Java.IO.File storageDir = Settings.TemporaryFolder;
		// The name is built from the local time, down to seconds, with a jpg extension.
		string name = Tools.Arguments("IMG_{0:yyyyMMdd_HHmmss}.jpg", DateTime.Now);
		pictureFile = new Java.IO.File(storageDir, name);

		Android.Content.Intent pictureIntent = new Android.Content.Intent(Android.Provider.MediaStore.ActionImageCapture);
		// Same FileProvider rule as when opening attachments: content URI from Android N on, file
		// URI before.
		if (Settings.AndroidVersion >= Sdk.N)
			pictureIntent.PutExtra(Android.Provider.MediaStore.ExtraOutput, AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, Settings.FileProviderAuthority, pictureFile));
		else
			pictureIntent.PutExtra(Android.Provider.MediaStore.ExtraOutput, Android.Net.Uri.FromFile(pictureFile));

		addPhotoResultLauncher.Launch(pictureIntent);
	}

	private void AddAttachment()
	{
		Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionGetContent);
		intent.AddCategory(Android.Content.Intent.CategoryOpenable);
		intent.SetType("*/*");
		intent.PutExtra(Android.Content.Intent.ExtraMimeTypes, new string[] { Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension("jpg"), Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension("mp3") });

		// Multiple selection is requested only from the Jb2 version on.
		if (Settings.AndroidVersion >= Sdk.Jb2)
			intent.PutExtra(Android.Content.Intent.ExtraAllowMultiple, true);
		addAttachmentResultLauncher.Launch(intent);
	}

	private string GetPathFromUri(Android.Net.Uri uri)
	{
		// Converts the content URI to a file path; a null or missing path makes File.Exists false
		// and raises the localized error.
		string filePath = ImageEditor.GetPathFromUri(Activity, uri);
		if (!File.Exists(filePath))
			throw new Exception(Resx.Optimum.Library.AttachmentsDetailPage.xFile_could_not_be_found);
		return filePath;
	}

	/// <summary>
	/// Awaiting each dialog's task keeps only one name dialog open at a time.
	/// </summary>
	private async void RenameAttachments(List<string> l)
	{
		foreach (string i in l)
			await ShowAttachmentNameDialog(i);
	}

	private void ShowPhotoNameDialog(string pictureName)
	{
		// The name is prefilled with the part before the first dot; e.g. IMG_x.jpg gives IMG_x,
		// and typing Roof uploads Roof.jpg, taking the extension from after the first dot.
		var nameController = new Optimum.Notes.Editor(Optimum.Library.Texts.name)
		{
			Optional = true,
			Multiline = false,
			Value = pictureName.Split('.')[0]
		};
		EntryDialog.Show(Activity, Resx.Optimum.Library.AttachmentsDetailPage.saveAttachment, Resource.Drawable.add, new List<Entry>() { new Entry(nameController) }, Optimum.Library.Texts.save,
				new Action(() =>
				{
					try
					{
						if (nameController.HasValue)
						{
							string sqlId = Tools.ToSql(((DetailActivity)Activity).Id);
							// Module and object come from segments 1 and 2 of the type name, not
							// from the fields.
							string[] info = Activity.GetType().FullName.Split('.');
							Attachment attachment = new Attachment(info[1], info[2], sqlId, nameController.Value + "." + pictureName.Split('.')[1]);
							// Once the upload is done, SetData reloads the list with the new file.
							Tools.RunLongAction(Activity,
								() => attachment.Upload(new FileInfo(pictureFile.AbsolutePath)),
								() =>
								{
									SetData(sqlId);
								});

						}
						else
						{
							Messaging.ShowToast(Resx.Optimum.Library.AttachmentsDetailPage.xName_is_not_specified);
							// An empty name shows a toast and reopens the same dialog.
							ShowPhotoNameDialog(pictureName);
						}
					}
					catch (Exception ex)
					{
						Messaging.ShowError(ex);
					}
				}));
	}

	/// <summary>
	/// The task ends true once a name is saved and the upload started, true after a retried dialog
	/// ends, or false after an exception, so the caller's loop moves on in every case.
	/// </summary>
	private Task ShowAttachmentNameDialog(string pictureName)
	{
		var tcs = new TaskCompletionSource<bool>();
		var nameController = new Optimum.Notes.Editor(Optimum.Library.Texts.name)
		{
			Optional = true,
			Multiline = false,
			Value = pictureName.Split('/').Last().Split('.')[0]
		};

		EntryDialog.Show(Activity, Resx.Optimum.Library.AttachmentsDetailPage.saveAttachment, Resource.Drawable.add, new List<Entry>() { new Entry(nameController) }, Optimum.Library.Texts.save,
		new Action(() =>
		{
			try
			{
				if (nameController.HasValue)
				{
					string sqlId = Tools.ToSql(((DetailActivity)Activity).Id);
					string[] info = Activity.GetType().FullName.Split('.');
					Attachment attachment = new Attachment(info[1], info[2], sqlId, nameController.Value + Path.GetExtension(pictureName));
					Tools.RunLongAction(Activity,
						() => attachment.Upload(new FileInfo(pictureName)),
						() =>
						{
							SetData(sqlId);
						});

					tcs.SetResult(true);
				}
				else
				{
					Messaging.ShowToast(Resx.Optimum.Library.AttachmentsDetailPage.xName_is_not_specified);
					// The retried dialog's task is chained into this one so the waiting loop does
					// not move on until the retry ends.
					ShowAttachmentNameDialog(pictureName).ContinueWith(t => tcs.TrySetResult(true));
				}
			}
			catch (Exception ex)
			{
				Messaging.ShowError(ex);
				// TrySetResult is used as the task may already have been completed before the
				// exception.
				tcs.TrySetResult(false);
			}
		}));
		return tcs.Task;
	}
}
