/*
 * Sends the customer of an order-management process an SMS and/or an e-mail after the inherited
 * article-collecting save has run. Each message builder first reads contact data for the current
 * process id from OrdManagements. ReplaceTemplate then runs one SQL batch that gathers order,
 * invoice, carrier, tracking and pickup-store values, and substitutes them for {Name}
 * placeholders. The send methods are virtual, so subclasses can gate them. Sending starts only
 * after base.ProcessSave returns, so a save that throws sends nothing.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Mail;
using Optimum.Library;
using Optimum.Scr;
using Optimum.Wrk.Tasks;
using static Optimum.Settings;
using static Optimum.Library.Tools;

namespace _eshop.Trd.Processes.OrdManagement.General
{
    internal abstract class Execute : Optimum.Wrk.Tasks.CollectArticles.Execute
    {
        #region Private

        protected override void ProcessSave()
        {
            base.ProcessSave();

            // The two channels are checked independently, but an exception while building or
            // sending the SMS also prevents the e-mail.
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
        /// A missing order row throws RecordNotFoundException. A database null phone becomes an
        /// empty string through ToString.
        /// </summary>
        protected virtual SmsMessage GetSmsMessage()
        {
			DataRow Row = Tools.GetDataRow(
				Tools.Arguments(
					@"
					select CstPhone
					from OrdManagements
					where ProcessId = {0}
				",
					Tools.ToSql(processId.Value.Id)
				),
				Optimum.Settings.Server
			);

            if (Row == null)
                throw new RecordNotFoundException();

            return new SmsMessage(Row["CstPhone"].ToString(), ReplaceTemplate(SmsMessageTemplate));
        }

        protected virtual MailMessage GetEMailMessage()
        {
            // The company address is checked before any query because it becomes the From address.
            if (!Tools.HasValue(CacheCmpEMail))
                throw new Exception(R.xOrganization_module_settings_company_email_is_not_specified);

			DataRow Row = Tools.GetDataRow(
				Tools.Arguments(
					@"
					select CstFrsName, CstLstName, CstEMail, (select LogEMail from TrdSettings) LogEMail
					from OrdManagements
					where ProcessId = {0}
				",
					Tools.ToSql(processId.Value.Id)
				),
				Optimum.Settings.Server
			);

            if (Row == null)
                throw new RecordNotFoundException();

            MailMessage Result = new MailMessage();

            Result.From = new MailAddress(CacheCmpEMail, CacheCmpName, System.Text.Encoding.UTF8);
            // The display name is first and last name joined by a space. MailAddress throws if
            // CstEMail is empty or malformed.
            Result.To.Add(new MailAddress(Row["CstEMail"].ToString(), Tools.Arguments("{0} {1}", Row["CstFrsName"], Row["CstLstName"]), System.Text.Encoding.UTF8));

            // LogEMail comes from a scalar subquery on TrdSettings. When it is null, no Bcc copy
            // is added.
            if (Row["LogEMail"] != DBNull.Value)
                Result.Bcc.Add(new MailAddress(Row["LogEMail"].ToString()));

            // Subject and body each call ReplaceTemplate, so the placeholder batch runs once per
            // template, plus once more for the SMS.
            Result.Subject = ReplaceTemplate(EMailSubjectTemplate);
            Result.Body = ReplaceTemplate(EMailMessageTemplate);

            return Result;
        }

		/// <summary>
		/// The batch walks OrdMngParcels in TrackingNo order and joins the numbers with ", ". When
		/// the carrier has a PrcTrackingUrl, it builds a parallel URL list with {TrackingNo}
		/// replaced. For example, parcels A1 and B2 with url track?n={TrackingNo} give "A1, B2" and
		/// "track?n=A1, track?n=B2". With no parcels, both values stay null and are substituted as
		/// empty strings.
		/// </summary>
		protected string ReplaceTemplate(string template)
		{
			// Only the exact text {0} is replaced, so the literal {TrackingNo} inside the SQL is
			// left intact for the server-side replace.
			string Sql =
				@"
begin try
	declare @ProcessId dtProcessId = {0}

	declare @TrackingNos dtNotes, @TrackingUrls dtNotes, @PrcTrackingUrl dtWsAddress

	declare @CTrackingNo dtTrackingNo

	select @PrcTrackingUrl = T2.PrcTrackingUrl
	from OrdManagements T1
		left join Companies T2 on T2.Id = T1.CrrCompanyId
	where T1.ProcessId = @ProcessId

	declare C cursor local static for
	select TrackingNo
	from OrdMngParcels
	where ProcessId = @ProcessId
	order by TrackingNo

	open C

	fetch C
	into @CTrackingNo

	while @@fetch_status = 0
	begin
		if @TrackingNos is null
		begin
			select @TrackingNos = @CTrackingNo

			if @PrcTrackingUrl is not null
				select @TrackingUrls = replace(@PrcTrackingUrl, '{TrackingNo}', @CTrackingNo)
		end
		else
		begin
			select @TrackingNos = @TrackingNos + ', ' + @CTrackingNo

			if @PrcTrackingUrl is not null
				select @TrackingUrls =  @TrackingUrls + ', ' + replace(@PrcTrackingUrl, '{TrackingNo}', @CTrackingNo)
		end

		fetch C
		into @CTrackingNo
	end

	close C

	deallocate C

	select T1.OrderNo, isnull(T3.No, '') InvoiceNo, T1.CrrCode, T2.WwwAddress CrrWwwAddress, @TrackingNos TrackingNos, @TrackingUrls TrackingUrls, T4.Address + ', ' + T5.Name PckUpAddress
	from OrdManagements T1
		left join Companies T2 on T2.Id = T1.CrrCompanyId
		left join Invoices T3 on T3.Id = T1.InvoiceId
		left join Stores T4 on T4.Id = T1.PckUpStoreId
		left join Cities T5 on T5.Id = T4.CityId
	where T1.ProcessId = @ProcessId
end try
begin catch
	execute spErrHandler
end catch
				".Replace("{0}", Tools.ToSql(processId.Value.Id));

			DataRow Row = Optimum.Settings.Server.GetDataRow(Sql);

			if (Row == null)
				throw new RecordNotFoundException();

			// Each listed name must match a column alias of the result row. Unknown placeholders
			// are left as typed. For example, "Order {OrderNo}: {TrackingNos}" with 1005 and "A1,
			// B2" gives "Order 1005: A1, B2".
			foreach (string TemplateReplacement in TemplateReplacements)
				template = template.Replace("{" + TemplateReplacement + "}", Row[TemplateReplacement].ToString());

			return template;
		}

		#endregion

		#region Parameters

		/// <summary>
		/// These names double as placeholder names and as column aliases of the ReplaceTemplate
		/// query.
		/// </summary>
		protected static string[] TemplateReplacements = new string[] { "OrderNo", "InvoiceNo", "CrrCode", "CrrWwwAddress", "TrackingNos", "TrackingUrls", "PckUpAddress" };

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
    }
}
