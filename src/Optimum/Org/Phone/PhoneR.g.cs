namespace Optimum.Org.Phone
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
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Optimum.Org.Phone.R", typeof(R).Assembly);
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
		
		internal static string call
		{
			get
			{
				return ResourceManager.GetString("call", resourceCulture);
			}
		}
		
		internal static string sendSms
		{
			get
			{
				return ResourceManager.GetString("sendSms", resourceCulture);
			}
		}
		
		internal static string x0_can_be_used_only_at_the_beginning_of_phone_number
		{
			get
			{
				return ResourceManager.GetString("x0_can_be_used_only_at_the_beginning_of_phone_number", resourceCulture);
			}
		}
		
		internal static string xPhone_can_not_be_0_or_1
		{
			get
			{
				return ResourceManager.GetString("xPhone_can_not_be_0_or_1", resourceCulture);
			}
		}
		
		internal static string xPhone_number_contains_illeagal_characters
		{
			get
			{
				return ResourceManager.GetString("xPhone_number_contains_illeagal_characters", resourceCulture);
			}
		}
		
		internal static string xPhone_number_contains_too_few_numbers
		{
			get
			{
				return ResourceManager.GetString("xPhone_number_contains_too_few_numbers", resourceCulture);
			}
		}
		
		internal static string xPhone_number_contains_too_many_numbers
		{
			get
			{
				return ResourceManager.GetString("xPhone_number_contains_too_many_numbers", resourceCulture);
			}
		}
		
		internal static string xPhone_number_does_not_start_with_0_nor_1_nor_2_nor_3
		{
			get
			{
				return ResourceManager.GetString("xPhone_number_does_not_start_with_0_nor_1_nor_2_nor_3", resourceCulture);
			}
		}
	}
}
