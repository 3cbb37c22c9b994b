/*
 * Runs the car inspection step of a work task, with a portrait activity page listing every active
 * inspection item beside the result from the last inspection of the same car. SqlSelectInpItems
 * fills a local SQLite table of Grg_Tasks_InspectCar_Row. The list, the dialogs and the Update
 * callbacks edit that table through the shared row field. On save, ValidateSave demands that every
 * item is rated and that the network is up. SqlSave then sends the ratings and notes in one server
 * batch, and ProcessSave uploads the new photos as task attachments named so that a later
 * inspection can map them back to items.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.Core.Widget;
using global::Optimum.Library;
using System.Data;
using _Texts = Optimum.Library.Texts;
using _Settings = Resx.Optimum.Settings;

namespace Optimum.Grg.Tasks.InspectCar
{
	[global::Android.App.Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	class Execute : Wrk.Tasks.Execute
	{
		/// <summary>
		/// The numeric values match the int decision stored in PrvCstDecision; the code uses 3
		/// there to mean no previous decision.
		/// </summary>
		public enum InpCstDecision
		{
			DoNotRepair = 0,
			RemindInFuture = 1,
			Repair = 2
		}

		/// <summary>
		/// The values match CrnRating and PrvRating; the code uses 3 for "not rated yet" or "no
		/// previous inspection", outside the enum.
		/// </summary>
		public enum InpItmRating
		{
			OK = 0,
			RepairableInFuture = 1,
			RepairableNow = 2
		}

		/// <summary>
		/// One inspection item as kept in the local SQLite table. Crn fields hold this inspection
		/// and Prv fields the latest earlier one. Photo fields are ';'-joined file paths, for
		/// example "a.jpg;b.jpg".
		/// </summary>
		public class Grg_Tasks_InspectCar_Row: ISqliteRow
		{
			[global::SQLite.PrimaryKey]
			public int Id { get; set; }
			public string Code { get; set; }
			public string Name { get; set; }
			public string Notes { get; set; }
			public int CrnRating { get; set; }
			public string InsNotes { get; set; }
			public int PrvRating { get; set; }
			public int PrvCstDecision { get; set; }
			public string PrvNotes { get; set; }
			public int PrvPhotosCount { get; set; }
			public string PrvPhotos { get; set; }
			public string CrnPhotos { get; set; }
			public string InsDtTime { get; set; }
			public int PrvTaskId { get; set; }

			/// <summary>
			/// Case-insensitive substring match on Code or Name; null or empty fields never match,
			/// and filterText must not be null.
			/// </summary>
			public bool MatchFilter(string filterText)
			{
				return
					(Tools.HasValue(Code) && Code.ToLower().Contains(filterText.ToLower())) ||
					(Tools.HasValue(Name) && Name.ToLower().Contains(filterText.ToLower()));
			}
		}

		Inspection inspection;
		Notes.Editor dialogNotes;
		ImageEditor dialogPhotos;
		/// <summary>
		/// Item being edited; DoItemClick, DoItemLongClick and PrvInspect_Click set it before
		/// opening a dialog whose callback writes through it.
		/// </summary>
		Grg_Tasks_InspectCar_Row row;
		/// <summary>
		/// Task id of the previous inspection, or null when there is none; set in
		/// InpItems.OnViewCreated and read by CachePrvPhotos and the list binding.
		/// </summary>
		int? previousTaskId;

		public Execute()
		{
			// Drops the local table so no items from an earlier run stay behind when the list
			// loads.
			Settings.Sqlite.DropTable<Grg_Tasks_InspectCar_Row>();
		}

		protected override List<Page> CreatePages()
		{
			List<Page> result = base.CreatePages();
			// Puts the inspection page first and keeps a reference so the Update callbacks can
			// refresh its list.
			result.Insert(0, inspection = new Inspection());
			return result;
		}

		protected override void ValidateSave()
		{
			base.ValidateSave();
			// Any row still at rating 3 blocks the save, and the message names the first one
			// found.
			Grg_Tasks_InspectCar_Row notDone =
				(from x in Settings.Sqlite.Table<Grg_Tasks_InspectCar_Row>().AsEnumerable()
				 where x.CrnRating == 3
				 select x).FirstOrDefault();
			if (notDone != null)
				throw new Exception(Tools.Arguments(R.xInspection_operation_0_1_is_not_done, notDone.Code, notDone.Name));
			if (!Settings.NetworkConnected)
				throw new Exception(_Settings.xNo_network_available);
		}

		/// <summary>
		/// Uploads each current photo as an attachment of this task named "{item id} ({n}).jpg".
		/// For example, item 42 with two photos gives "42 (1).jpg" and "42 (2).jpg". QPhotos and
		/// CachePrvPhotos later turn the part before "(" back into the item id.
		/// </summary>
		protected override void ProcessSave()
		{
			base.ProcessSave();
			List<Grg_Tasks_InspectCar_Row> rows = Settings.Sqlite.Table<Grg_Tasks_InspectCar_Row>().ToList();
			foreach (Grg_Tasks_InspectCar_Row inpItem in
				from x in rows
				where Tools.HasValue(x.CrnPhotos)
				select x)
			{
				string[] paths = inpItem.CrnPhotos.Split(';');
				foreach (string path in paths)
				{
					string name = Tools.Arguments("{0} ({1}).{2}", inpItem.Id, paths.ToList().IndexOf(path) + 1, "jpg");
					Library.Attachment attachment = new Library.Attachment("Wrk", "Tasks", id.Value.ToString(), name);
					attachment.Upload(new FileInfo(path));
				}
			}
		}

		protected override string SqlSave()
		{
			string s = "";
			List<Grg_Tasks_InspectCar_Row> rows = Settings.Sqlite.Table<Grg_Tasks_InspectCar_Row>().ToList();
			// Rows at rating 3 are left out; ValidateSave has already rejected a save while any
			// exist.
			foreach (Grg_Tasks_InspectCar_Row row in
				from x in rows
				where x.CrnRating != 3
				select x)
			{
				s += Tools.Arguments(@"
						insert into #ExcInspectCar (InpItemId, Rating, Notes)
						values ({0}, {1}, {2})
					", row.Id.ToSql(), row.CrnRating.ToSql(), row.InsNotes.ToSql());
			}
			// One T-SQL batch creates or clears the temp table, fills it with the inserts, then
			// runs spExcInspectCar for this task and the base save SQL in one transaction. Any
			// error goes to spErrHandler.
			string result = Tools.Arguments(@"
					begin try
						if object_id('tempdb..#ExcInspectCar') is null
							create table #ExcInspectCar
							(
								InpItemId dtInpItemId not null,
								Rating dtInpItmRating not null,
								Notes dtNotes
							)
						else
							delete #ExcInspectCar
										
						{0}
											
						begin transaction				
						
						execute spExcInspectCar {1}

						{2}

						commit transaction
					end try
					begin catch
						execute spErrHandler
					end catch
				", s, id.SqlValue, base.SqlSave());
			return result;
		}

		string SqlSelectInpItems()
		{
			// QPrevious1 finds tasks of other works on the same registration number whose task
			// type shares CstNamespace, that are not later than this task, and whose work has
			// inspection items; RowNo 1 is the one with the latest ExcDtTime. QPrevious2 takes
			// that work's item results. QPhotos parses the item ids out of that task's attachment
			// names. Every active item starts with CrnRating 3. A missing previous result yields
			// rating and decision 3 and PrvTaskId 0. PrvPhotosCount is only a 0 or 1 flag.
			string result = Tools.Arguments(@"
with QPrevious1 (WorkId, TaskId, RowNo, InsDtTime) as
(
	select T4.Id, T5.Id, row_number() over(order by T5.ExcDtTime desc), T5.InsDtTime
	from Works T1
		join Tasks T2 on T2.ProcessId = T1.ProcessId
		join PrcTasks T3 on T3.Id = T2.PrcTaskId
		join Works T4 on T4.RegistrationNo = T1.RegistrationNo
		join Tasks T5 on T5.ProcessId = T4.ProcessId
        join PrcTasks T6 on T6.Id = T5.PrcTaskId
             and T6.CstNamespace = T3.CstNamespace
	where T2.Id = {0}
		and T1.Id <> T4.Id
		and isnull(T5.ExcDtTime, T5.InsDtTime) <= isnull(T2.ExcDtTime, T2.InsDtTime)
		and exists (select * from WrkInpItems where WorkId = T4.Id)
),
QPrevious2 (InpItemId, Rating, CstDecision, Notes, InsDtTime, PrvTaskId) as
(
	select T1.InpItemId, T1.Rating, T1.CstDecision, T1.Notes, T2.InsDtTime, T2.TaskId
	from WrkInpItems T1
		join QPrevious1 T2 on T2.WorkId = T1.WorkId
	where T2.RowNo = 1
),
QPhotos (InpItemId) as
(
	select 
		case 
			when charindex('(', Name) = 0 then null
			else 
			case 
				when isnumeric(ltrim(rtrim(left(Name, charindex('(', Name) - 1)))) = 1 then ltrim(rtrim(left(Name, charindex('(', Name) - 1)))
				else null
			end
		end
	from Attachments
	where ObjectId = 'Tasks'
		and RecordId = (select TaskId from QPrevious1 where RowNo = 1)
)
select T1.Id, T1.Code Name, T1.Name Code, T1.Notes, 3 CrnRating, null InsNotes, isnull(T2.Rating, 3) PrvRating, isnull(T2.CstDecision, 3) PrvCstDecision, T2.Notes PrvNotes, 
	case
		when (select count(*) from QPhotos where InpItemId = T1.Id) = 0 then 0
		else 1
	end PrvPhotosCount, 
	null PrvPhotos, null CrnPhotos, T2.InsDtTime, isnull(T2.PrvTaskId, 0) PrvTaskId
from InpItems T1
	left join QPrevious2 T2 on T2.InpItemId = T1.Id
where T1.Active = 1
order by T1.Code
				", id.SqlValue);
			return result;
		}

		/// <summary>
		/// Runs on a background action started from OnViewCreated; downloads the previous task's
		/// attachment photos into temporary files and records their paths on the matching items.
		/// </summary>
		void CachePrvPhotos()
		{
			IEnumerable<DataRow> rows = Tools.GetDataTable(Tools.Arguments(@"
select T1.ModuleId, T1.ObjectId, T1.RecordId, T1.Name, 
	case 
		when charindex('(', Name) = 0 then null
		else 
		case 
			when isnumeric(ltrim(rtrim(left(Name, charindex('(', Name) - 1)))) = 1 then ltrim(rtrim(left(Name, charindex('(', Name) - 1)))
			else null
		end
	end InpItemId
from Attachments T1
where T1.ObjectId = 'Tasks'
	and T1.RecordId = {0}
order by T1.Name
				", previousTaskId.ToSql()), Settings.Server.GetClone()).Rows.OfType<DataRow>();
			if (rows != null)
				foreach (DataRow row in rows)
				{
					// Attachments whose name has no "(" or no numeric prefix before it belong to
					// no item and are skipped.
					if (!Tools.ToInt(row["InpItemId"]).HasValue)
						continue;
					Java.IO.File file = Settings.GetNewTemporaryFile(row["Name"].ToString());
					Library.Attachment attachment = new Library.Attachment(row);
					attachment.Download(new FileInfo(file.AbsolutePath));
					Grg_Tasks_InspectCar_Row inpItem = Settings.Sqlite.Get<Grg_Tasks_InspectCar_Row>(Tools.ToInt(row["InpItemId"]).Value);
					// The first path is stored alone and later ones are appended after ';', so an
					// item with two photos ends up as "p1;p2".
					if (!Tools.HasValue(inpItem.PrvPhotos))
						inpItem.PrvPhotos = file.AbsolutePath;
					else
						inpItem.PrvPhotos = inpItem.PrvPhotos + ";" + file.AbsolutePath;
					Settings.Sqlite.Update(inpItem);
				}
		}

		/// <summary>
		/// The order of the choices gives the values 0, 1 and 2 that the three callbacks store.
		/// </summary>
		void SelectItem0()
		{
			ChoiceDialog.Show(this, row.Code + " " + row.Name, null,
				new List<ChoiceDialog.IconItem> {
					new ChoiceDialog.IconItem(R.rating0, Resource.Drawable.ic_mood_24px, UpdateCrnRating0),
					new ChoiceDialog.IconItem(R.rating1, Resource.Drawable.ic_sentiment_dissatisfied_24px, UpdateCrnRating1),
					new ChoiceDialog.IconItem(R.rating2, Resource.Drawable.ic_error_outline_24px, UpdateCrnRating2)
				},
				row.CrnRating);
		}

		void SelectItem1()
		{
			// The editor is kept in a field because UpdateCrnNotes reads its value after the
			// dialog is saved.
			dialogNotes = new Notes.Editor(_Texts.notes) { Optional = true, Value = row.InsNotes };
			EntryDialog.Show(this, row.Code + " " + row.Name, null,
				new List<Entry> { new Entry(dialogNotes) },
				_Texts.save, UpdateCrnNotes);
		}

		void SelectItem2()
		{
			// An empty CrnPhotos gives an empty list rather than one empty path.
			dialogPhotos = new ImageEditor(R.photos)
			{ 
				Optional = true,
				Value = new List<string>(Tools.HasValue(row.CrnPhotos) ? row.CrnPhotos.Split(';').ToArray() : new string[0])
			};
			EntryDialog.Show(this, row.Code + " " + row.Name, null,
				new List<Entry> { new Entry(dialogPhotos) },
				_Texts.save, UpdateCrnPhotos);
		}

		/// <summary>
		/// Each rating callback saves the row to SQLite and then refreshes the list, so the rating
		/// icon redraws from the stored value.
		/// </summary>
		void UpdateCrnRating0()
		{
			row.CrnRating = 0;
			Settings.Sqlite.Update(row);
			inspection.inpItems.Refresh(false);
		}

		void UpdateCrnRating1()
		{
			row.CrnRating = 1;
			Settings.Sqlite.Update(row);
			inspection.inpItems.Refresh(false);
		}

		void UpdateCrnRating2()
		{
			row.CrnRating = 2;
			Settings.Sqlite.Update(row);
			inspection.inpItems.Refresh(false);
		}

		void UpdateCrnNotes()
		{
			row.InsNotes = dialogNotes.Value;
			Settings.Sqlite.Update(row);
			inspection.inpItems.Refresh(false);
		}

		void UpdateCrnPhotos()
		{
			// Stores the paths in the same ';'-joined form that ProcessSave and SelectItem2 split.
			row.CrnPhotos = string.Join(";", dialogPhotos.Value);
			Settings.Sqlite.Update(row);
			inspection.inpItems.Refresh(false);
		}

		/// <summary>
		/// Page holding the item list; inpItems is public so the activity's callbacks can refresh
		/// it.
		/// </summary>
		class Inspection: Optimum.Library.Page
		{
			public InpItems inpItems = new InpItems();

			public Inspection():
				base(R.inspection)
			{
			}

			protected override void CreatePage()
			{
				AddFragment(inpItems);
			}
		}

		class InpItems: SqliteListFragment<Grg_Tasks_InspectCar_Row>
		{
			public InpItems():
				base(true)
			{
			}

			/// <summary>
			/// Order matters here: the base setup and SetSql come first so the table holds items
			/// before PrvTaskId is read. Every row carries the same previous task id or 0, so Max
			/// yields that id, and 0 becomes null. Max throws on an empty table, which the catch
			/// reports.
			/// </summary>
			public override void OnViewCreated(View view, Bundle savedInstanceState)
			{
				try
				{
					base.OnViewCreated(view, savedInstanceState);
					Execute activity = (Execute)Activity;
					SetSql(() => activity.SqlSelectInpItems());
					activity.previousTaskId = Settings.Sqlite.Table<Grg_Tasks_InspectCar_Row>().AsEnumerable().Max(x => x.PrvTaskId);
					if (activity.previousTaskId == 0)
						activity.previousTaskId = null;
					// Photos are fetched off the UI thread, and the list is refreshed once they
					// are cached.
					Tools.RunLongAction(activity,
						activity.CachePrvPhotos,
						() =>
						{
							Refresh(false);
						});
				}
				catch (Exception e)
				{
					Messaging.ShowError(e);
				}
			}

			/// <summary>
			/// Builds a row view once and reuses it. Children are found by ids 2 to 12. On the left
			/// are the name, the code and notes, and a 2x2 grid of current icons: rating in row 0
			/// column 1, notes in row 1 column 0 and photos in row 1 column 1. On the right is a
			/// clickable 2x2 grid for the previous inspection.
			/// </summary>
			protected override View GetListItemView(int position, View view, ViewGroup parent)
			{
				LinearLayout itemView = (LinearLayout)view;
				if (itemView == null)
				{
					itemView = new LinearLayout(Activity);
					itemView.Orientation = Orientation.Horizontal;
					int padding = Tools.Dp2Px(Resources, 8);

					LinearLayout curView = new LinearLayout(Activity);
					curView.Orientation = Orientation.Horizontal;
					curView.LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent) { Weight = 1 };
					curView.SetPadding(padding, padding, 0, padding);

					TextView nameView = new TextView(Activity);
					nameView.Id = 2;
					TextViewCompat.SetTextAppearance(nameView, Android.Resource.Style.TextAppearanceMedium);
					nameView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) { RightMargin = padding };
					curView.AddView(nameView);

					LinearLayout textsView = new LinearLayout(Activity);
					textsView.Orientation = Orientation.Vertical;
					textsView.LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent) { Weight = 1 };

					TextView codeView = new TextView(Activity);
					codeView.Id = 3;
					TextViewCompat.SetTextAppearance(codeView, Android.Resource.Style.TextAppearanceMedium);
					textsView.AddView(codeView);

					TextView notesView = new TextView(Activity);
					notesView.Id = 4;
					TextViewCompat.SetTextAppearance(notesView, Android.Resource.Style.TextAppearanceSmall);
					textsView.AddView(notesView);

					curView.AddView(textsView);

					GridLayout ratingsView = new GridLayout(Activity);
					ratingsView.Orientation = GridOrientation.Horizontal;
					ratingsView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
					ratingsView.ColumnCount = 2;
					ratingsView.RowCount = 2;

					ImageView curIcon = new ImageView(Activity);
					curIcon.Id = 5;
					ratingsView.AddView(curIcon, new GridLayout.LayoutParams(GridLayout.InvokeSpec(0), GridLayout.InvokeSpec(1)));

					curIcon = new ImageView(Activity);
					curIcon.Id = 6;
					ratingsView.AddView(curIcon, new GridLayout.LayoutParams(GridLayout.InvokeSpec(1), GridLayout.InvokeSpec(0)));

					curIcon = new ImageView(Activity);
					curIcon.Id = 7;
					ratingsView.AddView(curIcon, new GridLayout.LayoutParams(GridLayout.InvokeSpec(1), GridLayout.InvokeSpec(1)));

					curView.AddView(ratingsView);

					itemView.AddView(curView);

					GridLayout prevView = new GridLayout(Activity);
					prevView.Id = 8;
					prevView.Orientation = GridOrientation.Horizontal;
					prevView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent) { LeftMargin = padding };
					prevView.ColumnCount = 2;
					prevView.RowCount = 2;
					StateListDrawable states = new StateListDrawable();
					states.AddState(new int[] { Android.Resource.Attribute.StatePressed }, ResourcesCompat.GetDrawable(Resources, Resource.Color.accent, null));
					states.AddState(new int[0], new ColorDrawable(Colors.BoxBackgroundOptional.ToAndroid()));
					prevView.Background = states;
					prevView.SetPadding(padding, padding, padding, padding);
					prevView.Clickable = true;
					// The previous-inspection box keeps the position of the row it shows, and the
					// click handler reads it back from Tag.
					prevView.Tag = position;
					prevView.Click += PrvInspect_Click;
					ImageView prevIcon = new ImageView(Activity);
					prevIcon.Id = 9;
					prevView.AddView(prevIcon, new GridLayout.LayoutParams(GridLayout.InvokeSpec(0), GridLayout.InvokeSpec(0)));

					prevIcon = new ImageView(Activity);
					prevIcon.Id = 10;
					prevView.AddView(prevIcon, new GridLayout.LayoutParams(GridLayout.InvokeSpec(0), GridLayout.InvokeSpec(1)));

					prevIcon = new ImageView(Activity);
					prevIcon.Id = 11;
					prevView.AddView(prevIcon, new GridLayout.LayoutParams(GridLayout.InvokeSpec(1), GridLayout.InvokeSpec(0)));

					prevIcon = new ImageView(Activity);
					prevIcon.Id = 12;
					prevView.AddView(prevIcon, new GridLayout.LayoutParams(GridLayout.InvokeSpec(1), GridLayout.InvokeSpec(1)));

					itemView.AddView(prevView);
				}
				Grg_Tasks_InspectCar_Row inpItem = this[position];
				// A reused view keeps the tag from the position it was built for, so the tag is
				// set again on every bind.
				itemView.FindViewById<GridLayout>(8).Tag = position;
				// Cur name, code and notes
				TextView textView = itemView.FindViewById<TextView>(2);
				textView.Text = inpItem.Name;
				textView = itemView.FindViewById<TextView>(3);
				textView.Text = inpItem.Code;
				textView = itemView.FindViewById<TextView>(4);
				// Visibility is reset first because a reused view may have been hidden for an item
				// without notes.
				textView.Visibility = ViewStates.Visible;
				if (inpItem.Notes.HasValue())
					textView.Text = inpItem.Notes;
				else
					textView.Visibility = ViewStates.Gone;
				// Cur rating
				ImageView iconView = itemView.FindViewById<ImageView>(5);
				if (inpItem != null && inpItem.CrnRating != 3)
				{
					if (inpItem.CrnRating == Tools.ToInt(InpItmRating.OK))
						iconView.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_mood_24px, null));
					else if (inpItem.CrnRating == Tools.ToInt(InpItmRating.RepairableInFuture))
						iconView.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_sentiment_dissatisfied_24px, null));
					else if (inpItem.CrnRating == Tools.ToInt(InpItmRating.RepairableNow))
						iconView.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_error_outline_24px, null));
				}
				else
					iconView.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_add_24px, null));
				// Cur notes and photos
				iconView = itemView.FindViewById<ImageView>(6);
				if (inpItem != null && inpItem.InsNotes.HasValue())
					iconView.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_notes_24px, null));
				else
					iconView.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_add_24px, null));
				iconView = itemView.FindViewById<ImageView>(7);
				if (inpItem != null && inpItem.CrnPhotos.HasValue() && inpItem.CrnPhotos.Split(';').Count() > 0)
					iconView.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_add_a_photo_24px, null));
				else
					iconView.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_add_24px, null));
				// Prv rating
				if (view == null || ((Execute)Activity).previousTaskId.HasValue)
				{
					ImageView prvIcon = itemView.FindViewById<ImageView>(9);
					if (inpItem.PrvRating != 3)
					{
						if (inpItem.PrvRating == Tools.ToInt(InpItmRating.OK))
							prvIcon.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_mood_24px, null));
						else if (inpItem.PrvRating == Tools.ToInt(InpItmRating.RepairableInFuture))
							prvIcon.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_sentiment_dissatisfied_24px, null));
						else if (inpItem.PrvRating == Tools.ToInt(InpItmRating.RepairableNow))
							prvIcon.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_error_outline_24px, null));
					}
					else
						prvIcon.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_add_24px, null));
					// Prv decision, notes and photos
					iconView = itemView.FindViewById<ImageView>(10);
					// A decision icon appears only when a previous result exists and was not OK.
					// For example, rating 2 with decision 1 shows the schedule icon, while rating
					// 0 shows the add icon whatever the decision is.
					if (inpItem.PrvCstDecision != 3 && inpItem.PrvRating != 3 && inpItem.PrvRating != (int)InpItmRating.OK)
					{
						if (inpItem.PrvCstDecision == Tools.ToInt(InpCstDecision.DoNotRepair))
							iconView.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_close_24px, null));
						else if (inpItem.PrvCstDecision == Tools.ToInt(InpCstDecision.RemindInFuture))
							iconView.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_schedule_24px, null));
						else if (inpItem.PrvCstDecision == Tools.ToInt(InpCstDecision.Repair))
							iconView.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_build_24px, null));
					}
					else
						iconView.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_add_24px, null));
					// Previous notes and photos show no icon at all when absent, unlike the add
					// icon used for the current ones.
					iconView = itemView.FindViewById<ImageView>(11);
					if (inpItem != null && inpItem.PrvNotes.HasValue())
						iconView.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_notes_24px, null));
					else
						iconView.SetImageDrawable(null);
					iconView = itemView.FindViewById<ImageView>(12);
					if (inpItem != null && inpItem.PrvPhotosCount != 0)
						iconView.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_add_a_photo_24px, null));
					else
						iconView.SetImageDrawable(null);
					GridLayout prvView = itemView.FindViewById<GridLayout>(8);
					// Without a previous inspection the box is emptied and loses its padding.
					if (!((Execute)Activity).previousTaskId.HasValue)
					{
						prvView.RemoveAllViews();
						prvView.SetPadding(0, 0, 0, 0);
					}
				}
				return itemView;
			}

			/// <summary>
			/// A tap goes straight to the rating choice; the row is stored first because the
			/// callbacks update Execute.row.
			/// </summary>
			protected override void DoItemClick(int position)
			{
				Grg_Tasks_InspectCar_Row row = this[position];
				((Execute)Activity).row = row;
				ChoiceDialog.Show(Activity, row.Code + " " + row.Name, null,
					new List<ChoiceDialog.IconItem> {
						new ChoiceDialog.IconItem(R.rating0, Resource.Drawable.ic_mood_24px, ((Execute)Activity).UpdateCrnRating0),
						new ChoiceDialog.IconItem(R.rating1, Resource.Drawable.ic_sentiment_dissatisfied_24px, ((Execute)Activity).UpdateCrnRating1),
						new ChoiceDialog.IconItem(R.rating2, Resource.Drawable.ic_error_outline_24px, ((Execute)Activity).UpdateCrnRating2)
					},
					row.CrnRating);
			}

			/// <summary>
			/// A long press offers rating, notes and photos, each opening its own dialog for the
			/// stored row.
			/// </summary>
			protected override void DoItemLongClick(int position)
			{
				Grg_Tasks_InspectCar_Row row = this[position];
				((Execute)Activity).row = row;
				ChoiceDialog.Show(Activity, row.Code + " " + row.Name, null,
					new List<ChoiceDialog.IconItem> {
						new ChoiceDialog.IconItem(R.rating, Resource.Drawable.ic_error_outline_24px, ((Execute)Activity).SelectItem0),
						new ChoiceDialog.IconItem(Texts.notes, Resource.Drawable.ic_notes_24px, ((Execute)Activity).SelectItem1),
						new ChoiceDialog.IconItem(R.photos, Resource.Drawable.ic_add_a_photo_24px, ((Execute)Activity).SelectItem2)
					});
			}

			/// <summary>
			/// Shows the previous inspection's notes and photos for the tapped box. Nothing happens
			/// for items with previous rating 3, and the Close action does nothing further.
			/// </summary>
			void PrvInspect_Click(object sender, EventArgs e)
			{
				try
				{
					int position = (int)((GridLayout)sender).Tag;
					Grg_Tasks_InspectCar_Row inpItem = this[position];
					if (inpItem.PrvRating != 3)
					{
						((Execute)Activity).row = inpItem;
						((Execute)Activity).dialogNotes = new Notes.Editor(Texts.notes, true) { Optional = true, Value = inpItem.PrvNotes };
						((Execute)Activity).dialogPhotos = new ImageEditor(R.photos, null, true)
						{
							Optional = true,
							Value = new List<string>(Tools.HasValue(inpItem.PrvPhotos) ? inpItem.PrvPhotos.Split(';').ToArray() : new string[0])
						};
						// The title adds the previous inspection's date in the current UI
						// culture's short date pattern; a rating other than 3 means QPrevious2
						// matched, so InsDtTime comes from that previous task.
						EntryDialog.Show(Activity, inpItem.Code + " " + inpItem.Name + " (" + Tools.ToDateTime(inpItem.InsDtTime).Value.ToString(System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern) + ")", null,
							new List<Entry> { new Entry(((Execute)Activity).dialogNotes), new Entry(((Execute)Activity).dialogPhotos) },
							R.close, () => { });
					}
				}
				catch (Exception error)
				{
					Messaging.ShowError(error);
				}
			}
		}
	}
}
