/*
 * Shows one company in a portrait Android activity, split into pages that the base DetailActivity
 * receives from CreateDetailPages. Each page adds its fragments in CreatePage and fills them in
 * SetData from a company id string, which Tools.Arguments inserts into SQL text. The General,
 * Address and Debt pages keep readers as fields that both methods share, and throw
 * RecordNotFoundException when the company row is missing. The contact, employee and sales pages
 * hand their SQL to a SqlListFragment subclass that renders each row and starts other detail
 * activities. Address builds one reader in CreatePage, so its SetData must run after CreatePage.
 */
using Optimum.Library;
using System;
using System.Collections.Generic;


namespace Optimum.Trd.Companies;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Mbl;

using DataRow = System.Data.DataRow;
using DataRowView = System.Data.DataRowView;
using Color = System.Drawing.Color;
using Android.Content.PM;

/// <summary>
/// Keyboard and KeyboardHidden are listed as changes the activity handles itself, so Android does
/// not recreate it for them; orientation is fixed to portrait.
/// </summary>
[Activity(ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden, ScreenOrientation = ScreenOrientation.Portrait)]
internal class Detail : DetailActivity
{
  /// <summary>
  /// Pages are created in the order the base activity receives them; the last two are shared
  /// library pages rather than nested classes of this file.
  /// </summary>
  protected override List<DetailPage> CreateDetailPages()
  {
    return new List<DetailPage>
    {
      new General(),
      new Address(),
      new CntPersons(),
	    new CntEmployees(),
	    new Debt(),
      new SlsArticles(),
      new SlsArtGroups(),
      new AttachmentsDetailPage(),
      new ActLogDetailPage()
    };
  }


  /// <summary>
  /// Readers are fields because CreatePage wraps them in entries and SetData later sets their
  /// values on the same instances.
  /// </summary>
  protected class General : Optimum.Library.DetailPage
  {
    Org.CmpCode.Reader      code = new(Texts.code);
    Org.CmpCode.Reader      vatCode = new(R.vatCode);
    Org.CmpName.Reader      name = new(R.name);
    Trd.IndBranchId.Reader  indBranchId = new(R.indBranchId);
    Trd.CstGroupId.Reader   cstGroupId = new(R.cstGroupId);
    Trd.SplGroupId.Reader   splGroupId = new(R.splGroupId);
    Optimum.Notes.Reader    notes = new(Texts.notes);
    Optimum.Bool.Reader     active = new(Texts.active);


    public General() : base(Texts.general) {}


    /// <summary>
    /// GroupSeparator entries split the readers into three groups: identity, classification plus
    /// notes, and the active flag.
    /// </summary>
    protected override void CreatePage()
    {
      AddFragment(new Entry(code));
      AddFragment(new Entry(vatCode));
      AddFragment(new Entry(name));
      AddFragment(new GroupSeparator());
      AddFragment(new Entry(indBranchId));
      AddFragment(new Entry(cstGroupId));
      AddFragment(new Entry(splGroupId));
      AddFragment(new Entry(notes));
      AddFragment(new GroupSeparator());
      AddFragment(new Entry(active));
    }

    /// <summary>
    /// Left joins keep the company row when IndBranchId, CstGroupId or SplGroupId is null; the
    /// joined name columns are then null too.
    /// </summary>
    protected override void SetData(string sqlId)
    {
      var sql = Tools.Arguments
			(@"
						select T1.Code, T1.VatCode, T1.Name, T1.IndBranchId, T2.Name IndBrnName, T1.CstGroupId, T3.Name CstGrpName, T1.SplGroupId, T4.Name SplGrpName, T1.Color, T1.Notes, T1.Active
						from Companies T1
							left join IndBranches T2 on T2.Id = T1.IndBranchId
							left join CstGroups T3 on T3.Id = T1.CstGroupId
							left join SplGroups T4 on T4.Id = T1.SplGroupId
						where T1.Id = {0}
					", sqlId);
			// A null row is handled below by throwing, so a wrong or deleted id ends as
			// RecordNotFoundException rather than as empty fields.
			var row = Settings.Server.GetDataRow(sql);

      if (row != null)
      {
        code.Value = Tools.ToStr(row["Code"]);
        vatCode.Value = Tools.ToStr(row["VatCode"]);
        name.Value = Tools.ToStr(row["Name"]);
        // The company's Color column is applied as the background of the name entry, not of the
        // whole page.
        name.BackColor = Tools.ToColor(row["Color"]);
        // GetIdValue is given both the id column and its joined name column, so the reader
        // receives the pair from one row.
        indBranchId.Value = Tools.GetIdValue(row, "IndBranchId", "IndBrnName");
        cstGroupId.Value = Tools.GetIdValue(row, "CstGroupId", "CstGrpName");
        splGroupId.Value = Tools.GetIdValue(row, "SplGroupId", "SplGrpName");
        notes.Value = Tools.ToStr(row["Notes"]);
				active.Value = Tools.ToBool(row["Active"]);
			}
			else
				throw new RecordNotFoundException();
		}
	}


  /// <summary>
  /// Contact and address fields of the same Companies row shown on the General page.
  /// </summary>
  protected class Address : Optimum.Library.DetailPage
  {
    /// <summary>
    /// Left unassigned here because its constructor takes the pstCode and cityId readers, and C#
    /// field initializers cannot refer to other instance fields.
    /// </summary>
    Org.Address.Reader        address;
		Org.PstCode.Reader        pstCode = new(R.pstCode);
    Org.CityId.Reader         cityId = new(R.cityId);
    /// <summary>
    /// Phone and mobile are built with wnd: true and mobile also with sms: true, while fax uses
    /// NoActionReader; the readers are told apart only by these arguments.
    /// </summary>
    Org.Phone.Reader          phone = new(R.phone, wnd: true);
    Org.Phone.NoActionReader  fax = new(R.fax);
    Org.Phone.Reader          mobile = new(R.mobile, wnd: true, sms: true);
    Org.EMail.Reader          eMail = new(R.eMail);
    Org.WwwAddress.Reader     wwwAddress = new(R.wwwAddress);


    public Address() : base(R._Address) {}


    protected override void CreatePage()
    {
      // Must happen before SetData, which assigns address.Value and would otherwise dereference
      // null.
      address = new Org.Address.Reader(R.address, pstCode, cityId);

      AddFragment(new Entry(address));
      AddFragment(new Entry(pstCode));
      AddFragment(new Entry(cityId));
      // Separators carrying a title start the telephony and web groups.
      AddFragment(new GroupSeparator(R.telephony));
      AddFragment(new Entry(phone));
      AddFragment(new Entry(fax));
      AddFragment(new Entry(mobile));
      AddFragment(new GroupSeparator(R.web));
      AddFragment(new Entry(eMail));
      AddFragment(new Entry(wwwAddress));
    }

    /// <summary>
    /// The left join on Cities keeps the row when CityId is null, giving a null CtName.
    /// </summary>
    protected override void SetData(string sqlId)
    {
      var sql = Tools.Arguments
			(@"
						select T1.Address, T1.PstCode, T1.CityId, T2.Name CtName, T1.Phone, T1.Fax, T1.Mobile, T1.EMail, T1.WwwAddress
						from Companies T1
							left join Cities T2 on T2.Id = T1.CityId
						where T1.Id = {0}
					", sqlId);
			var row = Settings.Server.GetDataRow(sql);

      if (row != null)
      {
        address.Value = Tools.ToStr(row["Address"]);
        pstCode.Value = Tools.ToStr(row["PstCode"]);
        cityId.Value = Tools.GetIdValue(row, "CityId", "CtName");
        phone.Value = Tools.ToStr(row["Phone"]);
        fax.Value = Tools.ToStr(row["Fax"]);
        mobile.Value = Tools.ToStr(row["Mobile"]);
        eMail.Value = Tools.ToStr(row["EMail"]);
        wwwAddress.Value = Tools.ToStr(row["WwwAddress"]);
      }
			else
				throw new RecordNotFoundException();
		}
	}


  /// <summary>
  /// Lists the company's active contact persons; tapping a row opens that person's detail activity.
  /// </summary>
  protected class CntPersons : Optimum.Library.DetailPage
  {
		/// <summary>
		/// Created with the page so CreatePage adds the same instance that SetData later feeds with
		/// SQL.
		/// </summary>
		private MySqlListFragment list = new();

    public CntPersons() : base(R._CntPersons) {}
    

    protected override void CreatePage()
    {
      AddFragment(list);
    }

    /// <summary>
    /// Inactive persons are filtered out and rows come sorted by full name; the Companies join
    /// supplies CmpName and CmpColor used by each item.
    /// </summary>
    protected override void SetData(string sqlId)
    {
      var sql = Tools.Arguments
			(@"
						select T1.Id, T1.FllName, T1.Color, T2.Name CmpName, T2.Color CmpColor, T3.Name FncName, T1.Phone, T1.Mobile, T1.EMail
						from CntPersons T1
							left join Companies T2 on T2.Id = T1.CompanyId
							left join CntPrsFunctions T3 on T3.Id = T1.CntPrsFunctionId
						where T1.Active = 1
							and T1.CompanyId={0}
						order by T1.FllName
					", sqlId);
      list.SetSql(sql);
    }


    /// <summary>
    /// Renders contact rows and handles the per-row call button and the row click.
    /// </summary>
    private class MySqlListFragment : SqlListFragment
    {
      /// <summary>
      /// Android passes a recycled view when one exists; only a null view is inflated, and every
      /// field below is rebound so stale data from a previous row never shows.
      /// </summary>
      protected override View GetListItemView(int position, View view, ViewGroup parent)
      {
        var isNewView = view == null; // first time

        if (isNewView)
          view = Activity.LayoutInflater.Inflate(Resource.Layout.Cnt_Person, null);

        var row = this[position];
        var item = view.FindViewById<LinearLayout>(Resource.Id.item);
        // Background colour falls back in order: the person's Color, else the company's CmpColor,
        // else white. A row with a null Color and a set CmpColor takes the company colour.
        var color = Color.White;
        if (Tools.ToInt(row["Color"]).HasValue)
          color = Tools.ToColor(Tools.ToInt(row["Color"])).Value;
        else if (Tools.ToInt(row["CmpColor"]).HasValue)
          color = Tools.ToColor(Tools.ToInt(row["CmpColor"])).Value;
        // The pressed state is added before the empty state array, which matches every state; a
        // StateListDrawable uses the first match, so reversing the order would hide the pressed
        // highlight.
        var state = new Android.Graphics.Drawables.StateListDrawable();
        state.AddState(new int[] { Android.Resource.Attribute.StatePressed }, AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, Resource.Color.selector, null));
        state.AddState(new int[] { }, new Android.Graphics.Drawables.ColorDrawable(Tools.ToAndroid(color)));
        item.Background = state;

        view.FindViewById<TextView>(Resource.Id.fllName).Text = Tools.ToStr(row["FllName"]);
        var name = view.FindViewById<TextView>(Resource.Id.name);
        name.Text = Tools.ToStr(row["CmpName"]);
        // Empty company or function lines are set to Gone so no blank line is left in the item.
        name.Visibility = Tools.HasValue(Tools.ToStr(row["CmpName"])) ? ViewStates.Visible : ViewStates.Gone;
        var name2 = view.FindViewById<TextView>(Resource.Id.name2);
        name2.Text = Tools.ToStr(row["FncName"]);
        name2.Visibility = Tools.HasValue(Tools.ToStr(row["FncName"])) ? ViewStates.Visible : ViewStates.Gone;
        var call = view.FindViewById<ImageButton>(Resource.Id.call);
        // The call button appears when either number is present, matching call_Click, which needs
        // one of them.
        call.Visibility = Tools.HasValue(Tools.ToStr(row["Phone"])) || Tools.HasValue(Tools.ToStr(row["Mobile"])) ? ViewStates.Visible : ViewStates.Gone;
        // Position is rewritten on every bind because a recycled view may now show another row;
        // the click handler reads it back from this tag.
        call.SetTag(Resource.Id.call, position);
        // The handler is attached only to a newly inflated view, so a reused view never gets a
        // second handler and one tap never calls twice.
        if (isNewView)
          call.Click += call_Click;

        return view;
      }

      /// <summary>
      /// Looks up the row from the button's tag, optionally saves it as a phone contact, then dials
      /// the mobile number if it has a value, else the phone number; any exception is shown through
      /// Messaging.ShowError instead of escaping the event.
      /// </summary>
      void call_Click(object sender, EventArgs e)
      {
        try
        {
          var position = Tools.ToInt(((ImageButton)sender).GetTag(Resource.Id.call)).Value;
          var row = this[position];

          // Saving happens only when Settings.SaveContacts is set; the notes field records the
          // person as "CntPersonId=" followed by the row's Id.
          if (Settings.SaveContacts)
            PhoneService.SaveToPhoneContacts
            (
              displayName: Tools.ToStr(row["FllName"]),
              companyName: Tools.ToStr(row["CmpName"]),
              functionName: Tools.ToStr(row["FncName"]),
              phoneNo: Tools.ToStr(row["Phone"]), mobileNo: Tools.ToStr(row["Mobile"]),
              eMail: Tools.ToStr(row["EMail"]),
              notes: Tools.Arguments("CntPersonId={0}", Tools.ToStr(row["Id"]))
            );

          PhoneService.Call(Activity, Tools.HasValue(Tools.ToStr(row["Mobile"])) ? Tools.ToStr(row["Mobile"]) : Tools.ToStr(row["Phone"]));
        }
        catch (Exception ex)
        {
          Messaging.ShowError(ex);
        }
      }

      /// <summary>
      /// Opens the contact person's own detail activity; the cast unboxes the Id column, so it must
      /// hold an Int32 or an InvalidCastException follows.
      /// </summary>
      protected override void DoItemClick(int position)
      {
        var intent = new Intent(Activity, typeof(Optimum.Trd.CntPersons.Detail));
        intent.PutExtra("Id", (Int32)this[position]["Id"]);
        StartActivity(intent);
      }
    }
	}


  /// <summary>
  /// Lists the employees linked to the company through CmpCntEmployees, with the same call and open
  /// behaviour as the contact list.
  /// </summary>
  protected class CntEmployees : Optimum.Library.DetailPage
  {
		private MySqlListFragment list = new();

    public CntEmployees() : base(R._CntEmployees) {}


    protected override void CreatePage()
    {
      AddFragment(list);
    }

    /// <summary>
    /// Both joins are inner, so a link whose employee or employee function row is missing is left
    /// out; rows are sorted by employee code.
    /// </summary>
    protected override void SetData(string sqlId)
    {
      var sql = Tools.Arguments
      (@"
						select T1.EmployeeId, T2.Code EmpCode, T2.FllName, T3.Name FncName, T2.Phone, T2.Mobile, T2.EMail
						from CmpCntEmployees T1
							join Employees T2 on T2.Id = T1.EmployeeId
                            join Functions T3 on T3.Id = T2.FunctionId
						where T1.CompanyId = {0}
						order by T2.Code
					", sqlId);
      list.SetSql(sql);
    }


    /// <summary>
    /// Employee rows show only full name, function and a call button.
    /// </summary>
    private class MySqlListFragment : SqlListFragment
    {
      /// <summary>
      /// Follows the contact list pattern: inflate only when no view is recycled, rebind the fields
      /// and tag position on every call, and attach the click handler once.
      /// </summary>
      protected override View GetListItemView(int position, View view, ViewGroup parent)
      {
        var isNewView = view == null; // first time

        if (isNewView)
          view = Activity.LayoutInflater.Inflate(Resource.Layout.Org_Employee, null);

        var row = this[position];
        view.FindViewById<TextView>(Resource.Id.fllName).Text = Tools.ToStr(row["FllName"]);
        var name = view.FindViewById<TextView>(Resource.Id.name2).Text = Tools.ToStr(row["FncName"]);
        var call = view.FindViewById<ImageButton>(Resource.Id.call);
        call.Visibility = Tools.HasValue(Tools.ToStr(row["Phone"])) || Tools.HasValue(Tools.ToStr(row["Mobile"])) ? ViewStates.Visible : ViewStates.Gone;
        call.SetTag(Resource.Id.call, position);
        if (isNewView)
          call.Click += call_Click;

        return view;
      }

      /// <summary>
      /// Same flow as the contact call: companyName is passed as null, the notes record
      /// "EmployeeId=" plus the id, and the mobile number is preferred over the phone.
      /// </summary>
      void call_Click(object sender, EventArgs e)
      {
        try
        {
          var position = Tools.ToInt(((ImageButton)sender).GetTag(Resource.Id.call)).Value;
          var row = this[position];

          if (Settings.SaveContacts)
            PhoneService.SaveToPhoneContacts
            (
              displayName: Tools.ToStr(row["FllName"]),
              companyName: null,
              functionName: Tools.ToStr(row["FncName"]),
              phoneNo: Tools.ToStr(row["Phone"]), mobileNo: Tools.ToStr(row["Mobile"]),
              eMail: Tools.ToStr(row["EMail"]),
              notes: Tools.Arguments("EmployeeId={0}", Tools.ToStr(row["EmployeeId"]))
            );

          PhoneService.Call(Activity, Tools.HasValue(Tools.ToStr(row["Mobile"])) ? Tools.ToStr(row["Mobile"]) : Tools.ToStr(row["Phone"]));
        }
        catch (Exception ex)
        {
          Messaging.ShowError(ex);
        }
      }

      /// <summary>
      /// Opens the employee detail activity with EmployeeId, which must unbox as Int32.
      /// </summary>
      protected override void DoItemClick(int position)
      {
        var intent = new Intent(Activity, typeof(Org.Employees.Detail));
        intent.PutExtra("Id", (Int32)this[position]["EmployeeId"]);
        StartActivity(intent);
      }
    }
	}


  /// <summary>
  /// Shows the company's currency, debit and credit limits, debt and overdue totals, and bank
  /// accounts.
  /// </summary>
  protected class Debt : Optimum.Library.DetailPage
  {
    Ldg.CurrencyId.Reader   currencyId = new(R.currencyId);
    Ldg.Amount.Reader       dbtLimit = new(R.dbtLimit);
    Ldg.Amount.Reader       crdLimit = new(R.crdLimit);
    /// <summary>
    /// Only the total debt reader has Notable set; the parts beneath it do not.
    /// </summary>
    Ldg.AmountDC.Reader     debt = new(R.debt) { Notable = true };
    Ldg.AmountDC.Reader     cstDebt = new(R.cstDebt);
    Ldg.AmountDC.Reader     cstPrepayment = new(R.cstPrepayment);
    Ldg.AmountDC.Reader     splDebt = new(R.splDebt);
    Ldg.AmountDC.Reader     splPrepayment = new(R.splPrepayment);
    Ldg.AmountDC.Reader     cstOverdue = new(R.cstOverdue);
    Ldg.AmountDC.Reader     splOverdue = new(R.splOverdue);
    Mny.BankId.Reader       bnkCorrespondentId = new(R.bnkCorrespondentId);
    Mny.BnkAccountNo.Reader bnkCrsAccountNo = new(R.bnkCrsAccountNo);
    Mny.BankId.Reader       bankId = new(R.bankId);
    Mny.BnkAccountNo.Reader bnkAccountNo = new(R.bnkAccountNo);


    public Debt() : base(R._Debt) {}


    /// <summary>
    /// Separators group the amounts into limits, totals, customer side, supplier side and the two
    /// bank lines.
    /// </summary>
    protected override void CreatePage()
    {
      AddFragment(new Entry(currencyId));
      AddFragment(new Entry(dbtLimit));
      AddFragment(new Entry(crdLimit));
      AddFragment(new GroupSeparator());
      AddFragment(new Entry(debt));
      AddFragment(new Entry(cstOverdue));
      AddFragment(new Entry(splOverdue));
      AddFragment(new GroupSeparator(R.cstDebt));
      AddFragment(new Entry(cstDebt));
      AddFragment(new Entry(cstPrepayment));
      AddFragment(new GroupSeparator(R.splDebt));
      AddFragment(new Entry(splDebt));
      AddFragment(new Entry(splPrepayment));
      AddFragment(new GroupSeparator(R.bankId));
      AddFragment(new Entry(bnkCorrespondentId));
      AddFragment(new Entry(bnkCrsAccountNo));
      AddFragment(new GroupSeparator());
      AddFragment(new Entry(bankId));
      AddFragment(new Entry(bnkAccountNo));
    }


    /// <summary>
    /// Three reads feed the page: the Companies row, then the rows from spTrdDebt and spTrdOverdue,
    /// both called with the same company id and fixed remaining arguments.
    /// </summary>
    protected override void SetData(string sqlId)
    {
      var sql = Tools.Arguments
			(@"
						select T1.CurrencyId, T1.DbtLimit, T1.CrdLimit, T2.Name BnkCrsName, T1.BnkCrsAccountNo, T3.Name BnkName, T1.BnkAccountNo
						from Companies T1
							left join Banks T2 on T2.Id = T1.BnkCorrespondentId
							left join Banks T3 on T3.Id = T1.BankId
						where T1.Id = {0}
					", sqlId);
      var data = Settings.Server.GetDataRow(sql);

      // Both procedure calls run before the company row is checked, so they also run for an id
      // that then throws.
      var dataDebt = Settings.Server.GetDataRow(Tools.Arguments("spTrdDebt {0}, 1, null, null, null, null", sqlId));

      var dataOverdue = Settings.Server.GetDataRow(Tools.Arguments("spTrdOverdue {0}, 1, null, null", sqlId));

			// A missing company row throws, while a missing debt or overdue row only skips its
			// block and leaves those readers with their previous values.
			if (data != null)
      {
        currencyId.Value = Tools.ToStr(data["CurrencyId"]);
        // Every amount reader gets the company's CurrencyId as its Measure, so all figures appear
        // in that currency.
        dbtLimit.Measure = Tools.ToStr(data["CurrencyId"]);
        dbtLimit.Value = Tools.ToDecimal(data["DbtLimit"]);
        crdLimit.Measure = Tools.ToStr(data["CurrencyId"]);
        crdLimit.Value = Tools.ToDecimal(data["CrdLimit"]);

        if (dataDebt != null)
        {
          // These locals share names with the reader fields, which is why the assignments below go
          // through this. to reach the readers.
          var cstDebt = Tools.ToDecimal(dataDebt["CstDebt"]);
          var cstPrepayment = Tools.ToDecimal(dataDebt["CstPrepayment"]);
          var splDebt = Tools.ToDecimal(dataDebt["SplDebt"]);
          var splPrepayment = Tools.ToDecimal(dataDebt["SplPrepayment"]);
          this.debt.Measure = Tools.ToStr(data["CurrencyId"]);
          // Total debt is the plain sum of the four parts; for example 100 + (-30) + 0 + 0 gives
          // 70.
          this.debt.Value = cstDebt + cstPrepayment + splDebt + splPrepayment;
			    this.cstDebt.Measure = Tools.ToStr(data["CurrencyId"]);
				  this.cstDebt.Value = cstDebt;
					this.cstPrepayment.Measure = Tools.ToStr(data["CurrencyId"]);
				  this.cstPrepayment.Value = cstPrepayment;
					this.splDebt.Measure = Tools.ToStr(data["CurrencyId"]);
				  this.splDebt.Value = splDebt;
					this.splPrepayment.Measure = Tools.ToStr(data["CurrencyId"]);
				  this.splPrepayment.Value = splPrepayment;
        }

        if (dataOverdue != null)
        {
			    cstOverdue.Measure = Tools.ToStr(data["CurrencyId"]);
				  cstOverdue.Value = Tools.ToDecimal(dataOverdue["CstOverdue"]);
					splOverdue.Measure = Tools.ToStr(data["CurrencyId"]);
				  splOverdue.Value = Tools.ToDecimal(dataOverdue["SplOverdue"]);
        }

        // The bank readers receive the joined bank names, not the BankId values.
        bnkCorrespondentId.Value = Tools.ToStr(data["BnkCrsName"]);
        bnkCrsAccountNo.Value = Tools.ToStr(data["BnkCrsAccountNo"]);
        bankId.Value = Tools.ToStr(data["BnkName"]);
        bnkAccountNo.Value = Tools.ToStr(data["BnkAccountNo"]);
      }
			else
				throw new RecordNotFoundException();
		}
	}


  /// <summary>
  /// Lists the articles with company-specific sales price, discount and margin under a header row
  /// of column titles.
  /// </summary>
  protected class SlsArticles : Optimum.Library.DetailPage
  {
		private MySqlListFragment list = new();

    public SlsArticles() : base(R._SlsArticles) {}


    /// <summary>
    /// Builds the header row for the list. Zero widths with weights 7, 7, 5 and 4 share the width
    /// by weight out of 23, so the article code title takes 7/23 of the row.
    /// </summary>
    protected override void CreatePage()
    {
      var lay = new LinearLayout(Activity);
      lay.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
      lay.Orientation = Android.Widget.Orientation.Horizontal;

      var tv = new Android.Widget.TextView(Activity);
      tv.LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent, 7);
      AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(tv, Android.Resource.Style.TextAppearanceMedium);
      tv.SetAllCaps(true);
      tv.Text = R.artCode;
      tv.SetTextColor(AndroidX.Core.Content.Resources.ResourcesCompat.GetColorStateList(Resources, Resource.Color.textMedium, null));
      lay.AddView(tv);

      var tv1 = new Android.Widget.TextView(Activity);
      tv1.LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent, 7);
      AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(tv1, Android.Resource.Style.TextAppearanceMedium);
      tv1.SetAllCaps(true);
      tv1.Text = R.slsUntPrice;
      tv1.SetTextColor(AndroidX.Core.Content.Resources.ResourcesCompat.GetColorStateList(Resources, Resource.Color.textMedium, null));
      lay.AddView(tv1);

			var tv2 = new Android.Widget.TextView(Activity);
			tv2.LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent, 5);
			AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(tv2, Android.Resource.Style.TextAppearanceMedium);
      tv2.SetAllCaps(true);
      tv2.Text = R.discount;
      tv2.SetTextColor(AndroidX.Core.Content.Resources.ResourcesCompat.GetColorStateList(Resources, Resource.Color.textMedium, null));
			lay.AddView(tv2);

			var tv3 = new Android.Widget.TextView(Activity);
			tv3.LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent, 4);
			AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(tv3, Android.Resource.Style.TextAppearanceMedium);
      tv3.SetAllCaps(true);
      tv3.Text = R.margin;
      tv3.SetTextColor(AndroidX.Core.Content.Resources.ResourcesCompat.GetColorStateList(Resources, Resource.Color.textMedium, null));
			lay.AddView(tv3);

			// The header is passed to GroupSeparator, so it stays above the list rather than
			// becoming a list item.
			AddFragment(new GroupSeparator(lay));
			AddFragment(list);
    }

    protected override void SetData(string sqlId)
    {
      // The id first goes through Tools.ToSql; the inner joins drop rows whose article or company
      // is missing, and the company's CurrencyId is fetched for the price column.
      var sql = Tools.Arguments
			(@"
						select T1.ArticleId, T2.Code ArtCode, T2.FllName ArtFllName, T1.UntPrice, T1.Discount, T1.Margin, T3.CurrencyId
						from CmpSlsArticles T1
							join Articles T2 on T2.Id = T1.ArticleId
							join Companies T3 on T3.Id = T1.CompanyId
						where T1.CompanyId = {0}
						order by T2.Code, T2.FllName
					", Tools.ToSql(sqlId));
			list.SetSql(sql);
		}

		private class MySqlListFragment : SqlListFragment
		{
			/// <summary>
			/// Items have no click handlers, so a recycled view only needs rebinding, with no
			/// new-view flag.
			/// </summary>
			protected override View GetListItemView(int position, View view, ViewGroup parent)
			{
				if (view == null)
					view = Activity.LayoutInflater.Inflate(Resource.Layout.Trd_CmpSlsArticle, null);

        var row = this[position];

        // A DBNull code or name becomes an empty string through ToString.
        view.FindViewById<TextView>(Resource.Id.artCode).Text = row["ArtCode"].ToString();
        // A price shows as the formatted amount followed by the currency in brackets, for example
        // "<amount> (EUR)"; a DBNull price shows empty, without the currency.
        view.FindViewById<TextView>(Resource.Id.slsUntPrice).Text = row["UntPrice"] != DBNull.Value ? Tools.Arguments("{0} ({1})", Tools.Format<SlsUntPrice.Editor>(row["UntPrice"]), row["CurrencyId"]) : "";
        view.FindViewById<TextView>(Resource.Id.discount).Text = Tools.Format<Discount.Editor>(row["Discount"]);
        view.FindViewById<TextView>(Resource.Id.margin).Text = Tools.Format<Margin.Editor>(row["Margin"]);
        view.FindViewById<TextView>(Resource.Id.artFllName).Text = row["ArtFllName"].ToString();

        return view;
  		}
		}
	}


  /// <summary>
  /// Lists the article groups with a company-specific discount and margin.
  /// </summary>
  protected class SlsArtGroups : Optimum.Library.DetailPage
  {
		private MySqlListFragment list = new();

    public SlsArtGroups() : base(R._SlsArtGroups) {}


    /// <summary>
    /// The header uses weights 14, 5 and 4; 14 equals the 7 + 7 of the article list, so both
    /// headers total 23 and the group code takes the width of article code plus price.
    /// </summary>
    protected override void CreatePage()
    {
      var lay = new LinearLayout(Activity);
      lay.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
      lay.Orientation = Android.Widget.Orientation.Horizontal;

      var tv = new Android.Widget.TextView(Activity);
      tv.LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent, 14);
      AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(tv, Android.Resource.Style.TextAppearanceMedium);
      tv.SetAllCaps(true);
      tv.Text = R.artCode;
      tv.SetTextColor(AndroidX.Core.Content.Resources.ResourcesCompat.GetColorStateList(Resources, Resource.Color.textMedium, null));
      lay.AddView(tv);

      var tv2 = new Android.Widget.TextView(Activity);
      tv2.LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent, 5);
      AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(tv2, Android.Resource.Style.TextAppearanceMedium);
      tv2.SetAllCaps(true);
      tv2.Text = R.discount;
      tv2.SetTextColor(AndroidX.Core.Content.Resources.ResourcesCompat.GetColorStateList(Resources, Resource.Color.textMedium, null));
			lay.AddView(tv2);

			var tv3 = new Android.Widget.TextView(Activity);
			tv3.LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent, 4);
			AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(tv3, Android.Resource.Style.TextAppearanceMedium);
      tv3.SetAllCaps(true);
      tv3.Text = R.margin;
      tv3.SetTextColor(AndroidX.Core.Content.Resources.ResourcesCompat.GetColorStateList(Resources, Resource.Color.textMedium, null));
			lay.AddView(tv3);

			AddFragment(new GroupSeparator(lay));
			AddFragment(list);
    }

    protected override void SetData(string sqlId)
    {
      // Inner join on ArtGroups; rows are sorted by the group's FllCode.
      var sql = Tools.Arguments
			(@"
						select T1.ArtGroupId, T2.Name ArtGrpName, T2.FllCode ArtGrpFllCode, T1.Discount, T1.Margin
						from CmpSlsArtGroups T1
							join ArtGroups T2 on T2.Id = T1.ArtGroupId
						where T1.CompanyId = {0}
						order by T2.FllCode
					", Tools.ToSql(sqlId));
			list.SetSql(sql);
		}

		private class MySqlListFragment : SqlListFragment
		{
			/// <summary>
			/// Shows the group's full code and name with its discount and margin, formatted through
			/// the same editors as the article list.
			/// </summary>
			protected override View GetListItemView(int position, View view, ViewGroup parent)
			{
				if (view == null)
					view = Activity.LayoutInflater.Inflate(Resource.Layout.Trd_CmpSlsArtGroup, null);

        var row = this[position];

        view.FindViewById<TextView>(Resource.Id.artGrpFllCode).Text = row["ArtGrpFllCode"].ToString();
        view.FindViewById<TextView>(Resource.Id.discount).Text = Tools.Format<Discount.Editor>(row["Discount"]);
        view.FindViewById<TextView>(Resource.Id.margin).Text = Tools.Format<Margin.Editor>(row["Margin"]);
        view.FindViewById<TextView>(Resource.Id.artGrpName).Text = row["ArtGrpName"].ToString();

        return view;
  		}
		}
	}
}
