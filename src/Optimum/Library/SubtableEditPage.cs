/*
 * Lists the rows of a SQLite table of type Row and opens activity A to insert, copy or edit one.
 * Add, Copy and Edit first set CurrentRow and CurrentMode and then launch A, so CurrentRow,
 * CurrentMode and CurrentTitle describe the pending edit while A runs. When A returns an Ok
 * result, the list reloads. The nested list fragment sends a tap to Edit and a long tap to a copy,
 * edit or delete menu. It asks the subclass for each row's view through GetListItemView.
 */
using Android.Content;
using Android.OS;
using Android.Views;

namespace Optimum.Library
{
	internal abstract class SubtableEditPage<Row, A>: Page where Row: class, ISqliteRow, new() where A: PageActivity
	{
		private AndroidX.Activity.Result.ActivityResultLauncher resultLauncher;
		private SubtableList list;

		private string insertTitle;
		private string copyTitle;
		private string editTitle;

		public SubtableEditPage(string title, string insertTitle, string copyTitle, string editTitle): base(title)
		{
			// Registration happens in the constructor because AndroidX requires a fragment to
			// register for activity results before it is created; registering later would throw.
			resultLauncher = RegisterForActivityResult(
				new AndroidX.Activity.Result.Contract.ActivityResultContracts.StartActivityForResult(),
				new ActivityResultCallback(result =>
				{
					try
					{
						// Only an Ok result reloads the list, so a cancelled insert or edit leaves
						// the displayed rows untouched.
						if (result.ResultCode == Tools.ToInt(Android.App.Result.Ok))
							list.Refresh(false);
					}
					catch (Exception ex) { Messaging.ShowError(ex); }
				})
			);

			// The Row table is dropped and recreated on every construction, so each new page
			// starts with an empty table and discards rows left by an earlier instance.
			Settings.Sqlite.DropTable<Row>();
			Settings.Sqlite.CreateTable<Row>();

			this.insertTitle = insertTitle;
			this.copyTitle = copyTitle;
			this.editTitle = editTitle;
		}

		protected override void CreatePage()
		{
			list = new SubtableList(this);
			// The list field is assigned here, so the indexer, Count, Refresh and ScrollToPosition
			// need CreatePage to have run first.
			AddFragment(list);
		}

		public override List<XAction> CreateActions()
		{
			List<XAction> actions = base.CreateActions();

			actions.Add(new XAction(Texts.insertNew, Resource.Drawable.plus, new Action(Add), true));

			return actions;
		}

		protected void Add()
		{
			// A null CurrentRow together with InsertNew tells the launched activity there is no
			// source row.
			CurrentRow = null;
			CurrentMode = EditFormMode.InsertNew;

			resultLauncher.Launch(new Intent(Activity, typeof(A)));
		}

		private void Copy(Row row)
		{
			CurrentRow = row;
			CurrentMode = EditFormMode.InsertCopy;

			resultLauncher.Launch(new Intent(Activity, typeof(A)));
		}

		private void Edit(Row row)
		{
			CurrentRow = row;
			CurrentMode = EditFormMode.Edit;

			resultLauncher.Launch(new Intent(Activity, typeof(A)));
		}

		private void Delete(Row row)
		{
			// Deletion runs directly by Id without launching A, so the list is reloaded here
			// rather than in the result callback.
			Settings.Sqlite.Delete<Row>(row.Id);

			list.Refresh(false);
		}

		protected abstract View GetListItemView(int position, View view, ViewGroup parent);

		public Row this[int position] => list[position];

		public Row CurrentRow { get; private set; }

		public EditFormMode CurrentMode { get; private set; }

		/// <summary>
		/// Any mode other than the two insert modes, Edit included, falls through to editTitle.
		/// </summary>
		public string CurrentTitle
		{
			get
			{
				if (CurrentMode == EditFormMode.InsertNew)
					return insertTitle;
				else if (CurrentMode == EditFormMode.InsertCopy)
					return copyTitle;
				else
					return editTitle;
			}
		}

		public void Refresh(bool refreshCache)
		{
			list.Refresh(refreshCache);
		}

		public void ScrollToPosition(int position)
		{
			list.ScrollToPosition(position);
		}

		public int Count => list.Count;

		class SubtableList: SqliteListFragment<Row>
		{
			private SubtableEditPage<Row, A> parentPage;

			public SubtableList(SubtableEditPage<Row, A> parentPage): base(true)
			{
				this.parentPage = parentPage;
			}
			
			public override void OnViewCreated(View view, Bundle savedInstanceState)
			{
				try
				{
					base.OnViewCreated(view, savedInstanceState);

					// The where clause is always false, so this query returns no rows.
					SetSql(() => "select 1 where 1 = 2");
				}
				catch (Exception ex) { Messaging.ShowError(ex); }
			}

			protected override View GetListItemView(int position, View view, ViewGroup parent)
			{
				try
				{
					return parentPage.GetListItemView(position, view, parent);
				}
				catch (Exception ex) { Messaging.ShowError(ex); return new View(Android.App.Application.Context); }
			}

			protected override void DoItemClick(int position)
			{
				parentPage.Edit(this[position]);
			}

			protected override void DoItemLongClick(int position)
			{
				// Each menu action reads this[position] only when it is chosen, not when the
				// dialog opens.
				ChoiceDialog.Show(Activity, Resx.Optimum.Library.SubtableEditPage.actions, default(int?), new List<ChoiceDialog.IconItem>
				{
					new ChoiceDialog.IconItem(Texts.copy, Resource.Drawable.files, () => parentPage.Copy(this[position])),
					new ChoiceDialog.IconItem(Texts.edit, Resource.Drawable.pencil, () => parentPage.Edit(this[position])),
					new ChoiceDialog.IconItem(Texts.delete, Resource.Drawable.remove, () => parentPage.Delete(this[position]))
				});
			}
		}
	}
}
