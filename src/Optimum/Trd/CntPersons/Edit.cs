/*
 * Inserts or edits a contact person across two pages, General and Communication, whose public
 * editor fields the activity reads and writes directly. CreatePages must run before SetData,
 * because SetData writes into the general and communication fields that CreatePages assigns.
 * SqlInsert and SqlUpdate build SQL from the same editors' SqlValue in one fixed column order.
 * OnResume sets the title from Mode.
 */
using Android.App;
using Android.Content.PM;

using System;
using System.Collections.Generic;
using System.Data;

using Optimum.Library;

namespace Optimum.Trd.CntPersons
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	class Edit : EditActivity, ISave
	{
		/// <summary>
		/// The members are cast from EditModes, so their integer values match Insert and Update
		/// there.
		/// </summary>
		public enum EditModeEnum { Insert = (int)EditModes.Insert, Update = (int)EditModes.Update }

		General general;
		Communication communication;

		protected override void OnResume()
		{
			try
			{
				// base.OnResume runs first; any failure in it or in setting the title is shown as
				// an error, not thrown.
				base.OnResume();

				if (Mode == EditFormMode.InsertNew)
					CustomTitle(R.insertNewContactPerson);
				else
					CustomTitle(R.editContactPerson);

			}
			catch (Exception ex)
			{
				Messaging.ShowError(ex);
			}
		}

		protected override List<Page> CreatePages()
		{
			// The pages are also stored in fields so SetData, SqlInsert and SqlUpdate can reach
			// their editors.
			general = new General();
			communication = new Communication();
			return new List<Page>() { general, communication };
		}

		protected override void SetData(int id)
		{
			// The id is converted with Tools.ToSql. First and last names are loaded separately,
			// whereas the list and detail views show the combined FllName.
			DataRow row = Tools.GetDataRow(Tools.Arguments(@"
					select FrsName, LstName, Addressee, CompanyId, CntPrsFunctionId, CntPrsGroupId, Notes, Active, Phone, Fax, Mobile, EMail
					from CntPersons
					where Id = {0}
				", Tools.ToSql(id)), Settings.Server);

			if (row != null)
			{
				general.frsName.Value = Tools.ToStr(row["FrsName"]);
				general.lstName.Value = Tools.ToStr(row["LstName"]);
				general.addressee.Value = Tools.ToStr(row["Addressee"]);
				// ToInt gives a nullable value, so a null foreign key leaves the optional picker
				// empty.
				general.companyId.Value = Tools.ToInt(row["CompanyId"]);
				general.cntPrsFunctionId.Value = Tools.ToInt(row["CntPrsFunctionId"]);
				general.cntPrsGroupId.Value = Tools.ToInt(row["CntPrsGroupId"]);
				general.notes.Value = Tools.ToStr(row["Notes"]);
				general.active.Value = Tools.ToBool(row["Active"]);
				communication.phone.Value = Tools.ToStr(row["Phone"]);
				communication.fax.Value = Tools.ToStr(row["Fax"]);
				communication.mobile.Value = Tools.ToStr(row["Mobile"]);
				communication.eMail.Value = Tools.ToStr(row["EMail"]);
			}
			else
				throw new RecordNotFoundException();
		}

		protected override string SqlInsert()
		{
			// Placeholders {0} to {11} must stay aligned with the argument list. Adding a column
			// means changing the column list, the values list and the arguments together, and
			// doing the same in SqlUpdate and SetData.
			return Tools.Arguments(@"
					insert into CntPersons (FrsName, LstName, Addressee, CompanyId, CntPrsFunctionId, CntPrsGroupId, Notes, Active, Phone, Fax, Mobile, EMail)
					values ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11})
				",
				general.frsName.SqlValue, general.lstName.SqlValue, general.addressee.SqlValue, general.companyId.SqlValue, general.cntPrsFunctionId.SqlValue, general.cntPrsGroupId.SqlValue, general.notes.SqlValue, general.active.SqlValue,
				communication.phone.SqlValue, communication.fax.SqlValue, communication.mobile.SqlValue, communication.eMail.SqlValue);
		}

		protected override string SqlUpdate()
		{
			// {12} is the record's own Id, converted with Tools.ToSql like the id in SetData.
			return Tools.Arguments(@"
					update CntPersons
					set FrsName = {0}, LstName = {1}, Addressee = {2}, CompanyId = {3}, CntPrsFunctionId = {4}, CntPrsGroupId = {5}, Notes = {6}, Active = {7}, Phone = {8}, Fax = {9}, Mobile = {10}, EMail = {11}
					where Id = {12}
				",
				general.frsName.SqlValue, general.lstName.SqlValue, general.addressee.SqlValue, general.companyId.SqlValue, general.cntPrsFunctionId.SqlValue, general.cntPrsGroupId.SqlValue, general.notes.SqlValue, general.active.SqlValue,
				communication.phone.SqlValue, communication.fax.SqlValue, communication.mobile.SqlValue, communication.eMail.SqlValue,
				Tools.ToSql(Id));
		}

		protected class General : Page
		{
			#region Parameters

			/// <summary>
			/// The editors are public so the outer Edit class can fill them and read their
			/// SqlValue.
			/// </summary>
			public Optimum.FrsName.Editor frsName = new Optimum.FrsName.Editor(R.frsName);
			public Optimum.LstName.Editor lstName = new Optimum.LstName.Editor(R.lstName);
			/// <summary>
			/// Optional = true marks a field as not required. First name, last name, group and
			/// active are not marked optional.
			/// </summary>
			public Optimum.Trd.Addressee.Editor addressee = new Optimum.Trd.Addressee.Editor(R.addressee) { Optional = true };
			public Optimum.Trd.CompanyId.Editor companyId = new Optimum.Trd.CompanyId.Editor(R.companyId) { Optional = true };
			public Optimum.Trd.CntPrsFunctionId.Editor cntPrsFunctionId = new Optimum.Trd.CntPrsFunctionId.Editor(R.cntPrsFunctionId) { Optional = true };
			public Optimum.Trd.CntPrsGroupId.Editor cntPrsGroupId = new Optimum.Trd.CntPrsGroupId.Editor(R.cntPrsGroupId);
			public Optimum.Notes.Editor notes = new Optimum.Notes.Editor(Texts.notes) { Optional = true };
			public Optimum.Active.Editor active = new Optimum.Active.Editor(Texts.active, false);

			#endregion

			public General() : base(Texts.general) { }

			protected override void CreatePage()
			{
				AddFragment(new Entry(frsName));
				AddFragment(new Entry(lstName));
				AddFragment(new Entry(addressee));
				AddFragment(new Entry(companyId));
				AddFragment(new Entry(cntPrsFunctionId));
				AddFragment(new Entry(cntPrsGroupId));
				AddFragment(new Entry(notes));
				AddFragment(new GroupSeparator());
				AddFragment(new Entry(active));
			}
		}

		protected class Communication : Page
		{
			#region Parameters

			/// <summary>
			/// All four communication editors are optional.
			/// </summary>
			public Optimum.Org.Phone.Editor phone = new Optimum.Org.Phone.Editor(R.phone, true, false, false) { Optional = true };
			public Optimum.Org.Phone.Editor fax = new Optimum.Org.Phone.Editor(R.fax, true, false, false) { Optional = true };
			public Optimum.Org.Phone.Editor mobile = new Optimum.Org.Phone.Editor(R.mobile, true, false, false) { Optional = true };
			public Optimum.Org.EMail.Editor eMail = new Optimum.Org.EMail.Editor(R.eMail, false) { Optional = true };

			#endregion

			public Communication() : base(R._Communication) { }

			protected override void CreatePage()
			{
				AddFragment(new Entry(phone));
				AddFragment(new Entry(fax));
				AddFragment(new Entry(mobile));
				AddFragment(new Entry(eMail));
			}
		}
	}
}
