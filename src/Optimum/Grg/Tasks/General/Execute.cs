/*
 * Extends the general task execution activity so that saving a task can also send an SMS to the
 * work's contact. ProcessSave runs the base save first, so the message is built and sent only
 * after that save returns without throwing. The SMS is built in three steps: a query finds the
 * contact phone for the current process, a second query fills the template placeholders, and then
 * the message is sent. An exception raised while building the SMS leaves ProcessSave after the
 * base save has already finished.
 */
using System;
using System.Data;
using System.ServiceModel;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Optimum.Library;
using Optimum.Scr;
using Optimum.Wrk;

namespace Optimum.Grg.Tasks.General {
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	internal class Execute : Optimum.Wrk.Tasks.Execute {
		public Execute() {
		}

		protected override void ProcessSave() {
			base.ProcessSave();

			// An empty or unset template parameter skips the SMS step entirely.
			if (Tools.HasValue(SmsMessageTemplate))
				SendSmsMessage();
		}

		protected virtual void SendSmsMessage() {
			GetSmsMessage().Send();
		}

		protected virtual SmsMessage GetSmsMessage() {
			// Reads CntPhone from the Works row of the current process; with no phone found, a
			// localized exception is thrown and no message is sent.
			String cntPhone = Tools.ToStr(Tools.GetDataCell(Tools.Arguments(@"
					select CntPhone
					from Works
					where ProcessId = {0}
				", Tools.ToSql(processId.Value.Id)), Settings.Server));
			if (!Tools.HasValue(cntPhone))
				throw new Exception(R.xContact_phone_is_not_specified);

			return new SmsMessage(cntPhone, ReplaceTemplate(SmsMessageTemplate));
		}

		protected virtual String ReplaceTemplate(String template) {
			// The server picks the department's address and city when the process has a
			// department, otherwise the company's address and city from OrgSettings. A missing
			// address or city raises a localized error. The result column Address joins the two,
			// for example "Main St 5" and "Riga" give "Main St 5, Riga".
			DataRow row = Tools.GetDataRow(Tools.Arguments(@"
					begin try
						declare @ProcessId dtProcessId = {0}

						declare @RegistrationNo dtCarRegistrationNo, @DepartmentId dtDepartmentId, @Address dtAddress, @CtName dtCtName

						select @RegistrationNo = T1.RegistrationNo, @DepartmentId = T2.DepartmentId
						from Works T1
							join Processes T2 on T2.Id = T1.ProcessId
						where T1.ProcessId = @ProcessId

						if @DepartmentId is not null
							select @Address = T1.Address, @CtName = T2.Name
							from Departments T1
								left join Cities T2 on T2.Id = T1.CityId
							where T1.Id = @DepartmentId
						else
							select @Address = T1.CmpAddress, @CtName = T2.Name
							from OrgSettings T1
								left join Cities T2 on T2.Id = T1.CmpCityId

						if @Address is null
							raiserror ({1}, 16, 1)

						if @CtName is null
							raiserror ({2}, 16, 1)

						select @RegistrationNo RegistrationNo, @Address + ', ' + @CtName Address
					end try
					begin catch
						execute spErrHandler
					end catch
				", Tools.ToSql(processId.Value.Id),
				Tools.ToSql(R.xOrganization_module_company_or_department_address_is_not_specified),
				Tools.ToSql(R.xOrganization_module_company_or_department_city_is_not_specified)), Settings.Server);

			// Each listed name swaps "{Name}" for that column's value, so "Car {RegistrationNo}"
			// with AB123 gives "Car AB123"; other braces stay untouched.
			foreach (String replacement in TemplateReplacements)
				template = template.Replace("{" + replacement + "}", row[replacement].ToString());

			return template;
		}
		/// <summary>
		/// Each entry must match a column name returned by the query in ReplaceTemplate, or the row
		/// lookup fails.
		/// </summary>
		protected static String[] TemplateReplacements = new String[] { "RegistrationNo", "Address" };

		[TaskParameter]
		protected String SmsMessageTemplate {
			get;
			set;
		}
	}

}
