/*
 * Landscape test screen that shows several editors on one page and reports their events as toasts.
 * CreatePage adds the article, voice, signature, image, date, time and option editors. Every one
 * of them except the voice and image editors is wired to the shared change and modify handlers.
 * Both handlers number each event from one counter. The activity also adds one extra action that
 * shows an error dialog.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Optimum.Library;

namespace Optimum.Test
{
	[Activity(ScreenOrientation = ScreenOrientation.Landscape, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.ScreenSize)]
	internal class TestEditors: PageActivity, ISave
    {
		#region General
		private General general = new General();
		private class General: Page
		{
			public Trd.ArticleId.Editor articleId = new Trd.ArticleId.Editor("Prekė");
			public Notes.Editor notes = new Notes.Editor(Texts.notes, false);
			public VoiceRecorder voiceEditor = new VoiceRecorder("VoiceEditor");
			public ImageEditor signatureEditor = new ImageEditor("SignatureEditor", 2, false, ImageEditorStyle.Signature);
            public ImageEditor imageEditor = new ImageEditor("ImageEditor", null, false, ImageEditorStyle.Photo);
            public Org.ProjectId.Editor projectId = new Org.ProjectId.Editor(@"Projects (SQL)");
			public DocumentNo.Editor textBox = new DocumentNo.Editor("TextBox");
			public Org.EmployeeId.Editor employeeId = new Org.EmployeeId.Editor("Darbuotojas");
			public Trd.CompanyId.Editor companyId = new Trd.CompanyId.Editor("Klientas") { SqlWhere = "Companies.CstGroupId is not null" };
			public NumericBox numericBox = new NumericBox("NumericBox", 2, 1, false) { Value = 10.1m };
            public DateBox dateBox = new DateBox("DateBox", false);
			public TimeBox timeBox = new TimeBox("TimeEditor", false);
			public Bool.Editor boolEditor = new Bool.Editor("BoolEditor");
			public OptionEditor optionEditor = new OptionEditor("OptionEditor", false, new string[] { "TextEditor", "NumberEditor", "DateEditor", "TimeEditor", "BoolEditor", "OptionEditor" });

			public General(): base(Texts.general) { }

			protected override void CreatePage()
			{
				this.AddFragment(new Entry(articleId));
				articleId.ValueModified += editor_ValueModified;
				articleId.ValueChanged += editor_ValueChanged;

				this.AddFragment(new Entry(voiceEditor));

				this.AddFragment(new Entry(signatureEditor));

				this.AddFragment(new Entry(imageEditor));

				this.AddFragment(new Entry(dateBox));
				// The date editor's minimum is set to the current day at the moment the page is
				// created.
				dateBox.ValidMinValue = DateTime.Today;
				dateBox.ValueChanged += editor_ValueChanged;
				dateBox.ValueModified += editor_ValueModified;

				this.AddFragment(new Entry(timeBox));
				timeBox.ValueChanged += editor_ValueChanged;
				timeBox.ValueModified += editor_ValueModified;
				
				this.AddFragment(new Entry(optionEditor));
				optionEditor.ValueChanged += editor_ValueChanged;
				optionEditor.ValueModified += editor_ValueModified;
			}

			/// <summary>
			/// Both handlers share this counter, so the number keeps rising across change and
			/// modify events from all editors.
			/// </summary>
			int i = 0;

			private void editor_ValueChanged(object sender, EventArgs e)
			{
				EditorFragment editor = (EditorFragment)sender;
				// The change toast names the editor by its label. The modify toast has no label
				// and starts with a space.
				Messaging.ShowToast(editor.Label + Tools.Arguments(" changed {0}", i++));
			}

			private void editor_ValueModified(object sender, EventArgs e)
			{
				Messaging.ShowToast(Tools.Arguments(" modified {0}", i++));
			}
		}
		#endregion

		public TestEditors(): base(false) { }

		/// <summary>
		/// The page object is created with the activity, and this list returns that same instance.
		/// </summary>
		protected override List<Page> CreatePages()
		{
			return new List<Page>() { general };
		}

		protected override List<XAction> CreateActions()
		{
			// Starts from the base actions, so the new action is appended after them.
			List<XAction> actions = base.CreateActions();
			actions.Add(new XAction("Gauti SIM", Resource.Drawable.ActionBar_InspectionSiteCertificate, Test2));
			return actions;
		}

		private void Test2()
		{
			// Shows an error dialog for a fixed exception, with an empty callback.
			Messaging.ShowError(new Exception("Labas rytas"), this, () => { });
		}

		protected override void SetData()
		{
		}
	}
}
