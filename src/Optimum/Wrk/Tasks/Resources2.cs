#pragma warning disable 1591

namespace Optimum.Wrk.Tasks {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class R {
		
		/// <summary>
		/// Stays null until ResourceManager is first read; after that the same manager is reused
		/// for all later reads.
		/// </summary>
		private static global::System.Resources.ResourceManager resourceMan;
		
		/// <summary>
		/// Culture passed to every lookup. While it stays null, GetString uses the current UI
		/// culture of the calling thread, so strings follow the device language unless a caller
		/// sets Culture.
		/// </summary>
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		/// <summary>
		/// The explicit internal constructor keeps instantiation inside the assembly; no member
		/// uses instance state.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal R() {
		}
		
		/// <summary>
		/// Builds the manager on first use from base name Optimum.Wrk.Tasks.R in this assembly, so
		/// embedded resources under that name must exist. A mismatch surfaces only when a string is
		/// first read, as a MissingManifestResourceException.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Optimum.Wrk.Tasks.R", typeof(R).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		/// <summary>
		/// Overrides the lookup culture for every property at once, and assigning null returns to
		/// the thread's current UI culture. The value is static, so it affects every screen that
		/// reads these strings.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}
		
		/// <summary>
		/// Each property below is a thin lookup keyed by its own exact name. GetString returns null
		/// rather than throwing when a key is absent, so a renamed resource entry shows up as a
		/// null string at the call site.
		/// </summary>
		internal static string _AddAttachments {
			get {
				return ResourceManager.GetString("_AddAttachments", resourceCulture);
			}
		}
		
		internal static string _AddNotes {
			get {
				return ResourceManager.GetString("_AddNotes", resourceCulture);
			}
		}
		
		internal static string _Detail {
			get {
				return ResourceManager.GetString("_Detail", resourceCulture);
			}
		}
		
		internal static string _Execute {
			get {
				return ResourceManager.GetString("_Execute", resourceCulture);
			}
		}
		
		internal static string _Schedule {
			get {
				return ResourceManager.GetString("_Schedule", resourceCulture);
			}
		}
		
		internal static string _Selfassign {
			get {
				return ResourceManager.GetString("_Selfassign", resourceCulture);
			}
		}
		
		internal static string _SqliteBrowse {
			get {
				return ResourceManager.GetString("_SqliteBrowse", resourceCulture);
			}
		}
		
		internal static string _Transfer {
			get {
				return ResourceManager.GetString("_Transfer", resourceCulture);
			}
		}
		
		/// <summary>
		/// Keys without a leading underscore, such as addNotes, are separate entries from
		/// underscored ones like _AddNotes and can hold different text.
		/// </summary>
		internal static string actions {
			get {
				return ResourceManager.GetString("actions", resourceCulture);
			}
		}
		
		internal static string addAttachments {
			get {
				return ResourceManager.GetString("addAttachments", resourceCulture);
			}
		}
		
		internal static string addNotes {
			get {
				return ResourceManager.GetString("addNotes", resourceCulture);
			}
		}
		
		internal static string allTasks {
			get {
				return ResourceManager.GetString("allTasks", resourceCulture);
			}
		}
		
		internal static string assignment {
			get {
				return ResourceManager.GetString("assignment", resourceCulture);
			}
		}
		
		internal static string attachments {
			get {
				return ResourceManager.GetString("attachments", resourceCulture);
			}
		}
		
		/// <summary>
		/// Supplies the label of the dlnDtTime reader on Schedule's page.
		/// </summary>
		internal static string dlnDtTime {
			get {
				return ResourceManager.GetString("dlnDtTime", resourceCulture);
			}
		}
		
		/// <summary>
		/// Supplies the label of the schDuration editor on Schedule's page.
		/// </summary>
		internal static string duration {
			get {
				return ResourceManager.GetString("duration", resourceCulture);
			}
		}
		
		internal static string employeeId {
			get {
				return ResourceManager.GetString("employeeId", resourceCulture);
			}
		}
		
		internal static string execute {
			get {
				return ResourceManager.GetString("execute", resourceCulture);
			}
		}
		
		internal static string execution {
			get {
				return ResourceManager.GetString("execution", resourceCulture);
			}
		}
		
		internal static string later {
			get {
				return ResourceManager.GetString("later", resourceCulture);
			}
		}
		
		internal static string mAttachments_were_cached_They_will_be_uploaded_as_soon_as_network_becomes_available {
			get {
				// The key is split across two literals, which join into one constant equal to the
				// property name.
				return ResourceManager.GetString("mAttachments_were_cached_They_will_be_uploaded_as_soon_as_network_becomes_avail" +
						"able", resourceCulture);
			}
		}
		
		/// <summary>
		/// Returns the stored text unchanged; any placeholders in it are left for the caller to
		/// fill.
		/// </summary>
		internal static string mNew_tasks_0 {
			get {
				return ResourceManager.GetString("mNew_tasks_0", resourceCulture);
			}
		}
		
		internal static string mTap_to_browse {
			get {
				return ResourceManager.GetString("mTap_to_browse", resourceCulture);
			}
		}
		
		internal static string newTasks {
			get {
				return ResourceManager.GetString("newTasks", resourceCulture);
			}
		}
		
		internal static string okButton {
			get {
				return ResourceManager.GetString("okButton", resourceCulture);
			}
		}
		
		internal static string procedureId {
			get {
				return ResourceManager.GetString("procedureId", resourceCulture);
			}
		}
		
		internal static string processId {
			get {
				return ResourceManager.GetString("processId", resourceCulture);
			}
		}
		
		internal static string route {
			get {
				return ResourceManager.GetString("route", resourceCulture);
			}
		}
		
		internal static string scanDocument {
			get {
				return ResourceManager.GetString("scanDocument", resourceCulture);
			}
		}
		
		/// <summary>
		/// Used by Schedule both as the page title and as the group separator above the scheduling
		/// fields.
		/// </summary>
		internal static string schedule {
			get {
				return ResourceManager.GetString("schedule", resourceCulture);
			}
		}
		
		/// <summary>
		/// Used as the title of the Selfassign page.
		/// </summary>
		internal static string selfassign {
			get {
				return ResourceManager.GetString("selfassign", resourceCulture);
			}
		}
		
		internal static string signature {
			get {
				return ResourceManager.GetString("signature", resourceCulture);
			}
		}
		
		internal static string sourceId {
			get {
				return ResourceManager.GetString("sourceId", resourceCulture);
			}
		}
		
		internal static string task {
			get {
				return ResourceManager.GetString("task", resourceCulture);
			}
		}
		
		internal static string thisWeek {
			get {
				return ResourceManager.GetString("thisWeek", resourceCulture);
			}
		}
		
		internal static string today {
			get {
				return ResourceManager.GetString("today", resourceCulture);
			}
		}
		
		internal static string transfer {
			get {
				return ResourceManager.GetString("transfer", resourceCulture);
			}
		}
		
		internal static string xAutomation_parameter_Www_Name_is_not_specified_thogh_other_Www_parameters_are_specified {
			get {
				// The key must match the property name letter for letter, spelling included;
				// otherwise the lookup returns null.
				return ResourceManager.GetString("xAutomation_parameter_Www_Name_is_not_specified_thogh_other_Www_parameters_are_s" +
						"pecified", resourceCulture);
			}
		}
		
		internal static string xBar_code_document_type_is_not_specified {
			get {
				return ResourceManager.GetString("xBar_code_document_type_is_not_specified", resourceCulture);
			}
		}
		
		internal static string xCustom_parameter_0_is_not_specified {
			get {
				return ResourceManager.GetString("xCustom_parameter_0_is_not_specified", resourceCulture);
			}
		}
		
		internal static string xCustom_parameter_0_is_specified_but_not_defined {
			get {
				return ResourceManager.GetString("xCustom_parameter_0_is_specified_but_not_defined", resourceCulture);
			}
		}
		
		internal static string xCustom_parameters_contain_empty_keys {
			get {
				return ResourceManager.GetString("xCustom_parameters_contain_empty_keys", resourceCulture);
			}
		}
		
		internal static string xCustom_parameters_contain_empty_values {
			get {
				return ResourceManager.GetString("xCustom_parameters_contain_empty_values", resourceCulture);
			}
		}
		
		internal static string xCustom_parameters_contain_malformated_key_value_pairs {
			get {
				return ResourceManager.GetString("xCustom_parameters_contain_malformated_key_value_pairs", resourceCulture);
			}
		}
		
		internal static string xError_in_route_0_data_Read_error_details_below_1 {
			get {
				return ResourceManager.GetString("xError_in_route_0_data_Read_error_details_below_1", resourceCulture);
			}
		}
		
		internal static string xError_processing_custom_parameter_0 {
			get {
				return ResourceManager.GetString("xError_processing_custom_parameter_0", resourceCulture);
			}
		}
		
		internal static string xFieldHasNoValue {
			get {
				return ResourceManager.GetString("xFieldHasNoValue", resourceCulture);
			}
		}
		
		internal static string xFollowing_task_is_done {
			get {
				return ResourceManager.GetString("xFollowing_task_is_done", resourceCulture);
			}
		}
		
		internal static string xNo_selected_routes {
			get {
				return ResourceManager.GetString("xNo_selected_routes", resourceCulture);
			}
		}
		
		internal static string xRelated_tasks_attachment_count_0_Are_you_sure_you_want_to_delete {
			get {
				return ResourceManager.GetString("xRelated_tasks_attachment_count_0_Are_you_sure_you_want_to_delete", resourceCulture);
			}
		}
		
		internal static string xRoute_0_does_not_exist {
			get {
				return ResourceManager.GetString("xRoute_0_does_not_exist", resourceCulture);
			}
		}
		
		internal static string xScheduled_duration_is_longer_than_default_duration_Are_you_sure_you_want_to_save {
			get {
				// Shown by Schedule.Save as a question when the entered duration exceeds the
				// loaded default duration.
				return ResourceManager.GetString("xScheduled_duration_is_longer_than_default_duration_Are_you_sure_you_want_to_sav" +
						"e", resourceCulture);
			}
		}
		
		internal static string xScheduled_time_is_later_than_deadline_Are_you_sure_you_want_to_save {
			get {
				// Shown by Schedule.Save as a question when the combined scheduled date and time
				// fall after dlnDtTime.
				return ResourceManager.GetString("xScheduled_time_is_later_than_deadline_Are_you_sure_you_want_to_save", resourceCulture);
			}
		}
		
		internal static string xTask_has_no_room_for_attachments {
			get {
				return ResourceManager.GetString("xTask_has_no_room_for_attachments", resourceCulture);
			}
		}
		
		internal static string xTask_is_done {
			get {
				return ResourceManager.GetString("xTask_is_done", resourceCulture);
			}
		}
		
		internal static string xTask_is_not_done {
			get {
				return ResourceManager.GetString("xTask_is_not_done", resourceCulture);
			}
		}
		
		internal static string xType_0_is_not_supported {
			get {
				return ResourceManager.GetString("xType_0_is_not_supported", resourceCulture);
			}
		}
	}
}
#pragma warning restore 1591
