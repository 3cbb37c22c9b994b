namespace Optimum.Org.Employees
{
	/// <summary>
	///   Represents a class containing resource strings.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	class R
	{
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal R()
		{
		}
		
		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Optimum.Org.Employees.R", typeof(R).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Employees.
		/// </summary>
		internal static string _Browse
		{
			get
			{
				return ResourceManager.GetString("_Browse", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Communication.
		/// </summary>
		internal static string _Communication
		{
			get
			{
				return ResourceManager.GetString("_Communication", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Employee.
		/// </summary>
		internal static string _Detail
		{
			get
			{
				return ResourceManager.GetString("_Detail", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Employees.
		/// </summary>
		internal static string _SqliteBrowse
		{
			get
			{
				return ResourceManager.GetString("_SqliteBrowse", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Department.
		/// </summary>
		internal static string departmentId
		{
			get
			{
				return ResourceManager.GetString("departmentId", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to E-mail.
		/// </summary>
		internal static string eMail
		{
			get
			{
				return ResourceManager.GetString("eMail", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Fax.
		/// </summary>
		internal static string fax
		{
			get
			{
				return ResourceManager.GetString("fax", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Name.
		/// </summary>
		internal static string fllName
		{
			get
			{
				return ResourceManager.GetString("fllName", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Function.
		/// </summary>
		internal static string functionId
		{
			get
			{
				return ResourceManager.GetString("functionId", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Office phone.
		/// </summary>
		internal static string intPhone
		{
			get
			{
				return ResourceManager.GetString("intPhone", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Mobile.
		/// </summary>
		internal static string mobile
		{
			get
			{
				return ResourceManager.GetString("mobile", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Phone.
		/// </summary>
		internal static string phone
		{
			get
			{
				return ResourceManager.GetString("phone", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Project.
		/// </summary>
		internal static string projectId
		{
			get
			{
				return ResourceManager.GetString("projectId", resourceCulture);
			}
		}
	}
}
