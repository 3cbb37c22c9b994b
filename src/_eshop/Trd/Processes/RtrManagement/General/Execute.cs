/*
 * Base for return-management tasks. It shows the original order-management process on the
 * execution page and loads it from RtrManagements. After saving, it optionally sends the customer
 * of that original order an SMS and/or e-mail. Contact data and placeholder values are reached by
 * joining RtrManagements to OrdManagements through OrdMngProcessId. ReplaceTemplate fills
 * {OrderNo}, {InvoiceNo} and {ReturningNo} from one query per template.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Mail;
using Android.App;
using Android.Content.PM;
using Optimum.Library;
using Optimum.Scr;
using Optimum.Trd;
using Optimum.Wrk.Tasks;
using static Optimum.Settings;
using static Optimum.Library.Tools;

#endregion

namespace _eshop.Trd.Processes.RtrManagement.General
{
	#region Attributes

	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]

	#endregion

	internal class Execute : Optimum.Wrk.Tasks.Execute
	{
		#region Private

		protected override List<Page> CreatePages()
		{
			List<Page> Result = base.CreatePages();

			// Index 0 puts the order-process entry first. Subclasses such as the return check
			// insert after it.
			executionPage.InsertFragment(0, new Entry(ordMngProcessId));

			return Result;
		}

		protected override void SetData()
		{
			base.SetData();

			DataRow Row = Tools.GetDataRow(
				Tools.Arguments(
					@"
					select T1.OrdMngProcessId, T2.Description PrcDescription
					from RtrManagements T1
						join Processes T2 on T2.Id = T1.ProcessId
					where T1.ProcessId = {0}
				",
					Tools.ToSql(processId.Value.Id)
				),
				Optimum.Settings.Server
			);

			// A missing return row leaves the field unset instead of throwing, unlike the message
			// builders. The id is paired with the process description for display.
			if (Row != null)
				ordMngProcessId.Value = Tools.GetIdValue(Row, "OrdMngProcessId", "PrcDescription");
		}

		protected override void ProcessSave()
		{
			base.ProcessSave();

			// An exception while sending the SMS also prevents the e-mail.
			if (Tools.HasValue(SmsMessageTemplate))
				SendSmsMessage();

			if (Tools.HasValue(EMailMessageTemplate))
				SendEMailMessage();
		}

		#endregion

		#region Protected

		protected virtual void SendSmsMessage() => GetSmsMessage().Send();

		protected virtual void SendEMailMessage() => SmtpSend(GetEMailMessage());

		/// <summary>
		/// The phone comes from the order linked to this return, not from the return itself.
		/// </summary>
		protected virtual SmsMessage GetSmsMessage()
		{
			DataRow Row = Tools.GetDataRow(
				Tools.Arguments(
					@"
					select T2.CstPhone
					from RtrManagements T1
						join OrdManagements T2 on T2.ProcessId = T1.OrdMngProcessId
					where T1.ProcessId = {0}
				",
					Tools.ToSql(processId.Value.Id)
				),
				Optimum.Settings.Server
			);

			if (Row == null)
				throw new RecordNotFoundException();
			else
				return new SmsMessage(Row["CstPhone"].ToString(), ReplaceTemplate(SmsMessageTemplate));
		}

		protected virtual MailMessage GetEMailMessage()
		{
			// Checked before querying because the company address becomes the From address.
			if (!Tools.HasValue(CacheCmpEMail))
				throw new Exception(R.xOrganization_module_settings_company_email_is_not_specified);

			DataRow Row = Tools.GetDataRow(
				Tools.Arguments(
					@"
					select T2.CstFrsName, T2.CstLstName, T2.CstEMail, (select LogEMail from TrdSettings) LogEMail
					from RtrManagements T1
						join OrdManagements T2 on T2.ProcessId = T1.OrdMngProcessId
					where T1.ProcessId = {0}
				",
					Tools.ToSql(processId.Value.Id)
				),
				Optimum.Settings.Server
			);

			if (Row == null)
				throw new RecordNotFoundException();

			MailMessage Result = new MailMessage();

			Result.From = new MailAddress(CacheCmpEMail, CacheCmpName, System.Text.Encoding.UTF8);
			Result.To.Add(new MailAddress(Row["CstEMail"].ToString(), Tools.Arguments("{0} {1}", Row["CstFrsName"], Row["CstLstName"]), System.Text.Encoding.UTF8));

			// A null LogEMail in TrdSettings means no Bcc copy.
			if (Row["LogEMail"] != DBNull.Value)
				Result.Bcc.Add(new MailAddress(Row["LogEMail"].ToString()));

			Result.Subject = ReplaceTemplate(EMailSubjectTemplate);
			Result.Body = ReplaceTemplate(EMailMessageTemplate);

			return Result;
		}

		protected string ReplaceTemplate(string template)
		{
			// The inner join on Invoices means that when the linked order has no invoice, no row
			// is returned and RecordNotFoundException is thrown. ReturningNo is empty when no
			// Returnings row is linked.
			DataRow Row = Tools.GetDataRow(
				Tools.Arguments(
					@"
					select T2.OrderNo, T3.No InvoiceNo, isnull(T4.No, '') ReturningNo
					from RtrManagements T1
						join OrdManagements T2 on T2.ProcessId = T1.OrdMngProcessId
						join Invoices T3 on T3.Id = T2.InvoiceId
						left join Returnings T4 on T4.Id = T1.ReturningId
					where T1.ProcessId = {0}
				",
					Tools.ToSql(processId.Value.Id)
				),
				Optimum.Settings.Server
			);

			if (Row == null)
				throw new RecordNotFoundException();

			// For example, "Return {ReturningNo} for order {OrderNo}" with R7 and 1005 gives
			// "Return R7 for order 1005".
			foreach (string TemplateReplacement in TemplateReplacements)
				template = template.Replace("{" + TemplateReplacement + "}", Row[TemplateReplacement].ToString());

			return template;
		}

		#endregion

		#region Parameters

		/// <summary>
		/// Each name must match a column alias of the ReplaceTemplate query.
		/// </summary>
		protected static string[] TemplateReplacements = new string[] { "OrderNo", "InvoiceNo", "ReturningNo" };

		[TaskParameter]
		protected string SmsMessageTemplate { get; set; }
		[TaskParameter]
		protected string EMailSubjectTemplate { get; set; }
		[TaskParameter]
		protected string EMailMessageTemplate { get; set; }
		[TaskParameter("")]
		protected string SmsMessageTemplateInternational { get; set; }
		[TaskParameter("")]
		protected string EMailSubjectTemplateInternational { get; set; }
		[TaskParameter("")]
		protected string EMailMessageTemplateInternational { get; set; }

		#endregion

		#region Controls

		protected Optimum.Wrk.ProcessId.Reader ordMngProcessId = new Optimum.Wrk.ProcessId.Reader(R.ordMngProcessId);

		#endregion
	}
}
