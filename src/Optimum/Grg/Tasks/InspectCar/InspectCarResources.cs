#pragma warning disable 1591

namespace Optimum.Grg.Tasks.InspectCar {
	
	
	/// <summary>
	///  A class containing all application resources 
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal class R {
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		internal R() {
		}
		
		/// <summary>
		///  Returns the cached ResourceManager instance used by this class. 
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				// The manager is created on first access and reused by every later lookup.
				if (object.ReferenceEquals(resourceMan, null)) {
					// The base name must match the embedded resource name in the assembly, or
					// lookups cannot find the strings.
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Optimum.Grg.Tasks.InspectCar.R", typeof(R).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		/// <summary>
		///  Overrides the current thread's CurrentUICulture property for all resource lookups using this strongly typed resource class. 
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				// The value set here is used by every later string lookup through this class,
				// until it is set again.
				resourceCulture = value;
			}
		}
		
		/// <summary>
		/// Each property passes its own name as the resource key, so renaming a key without
		/// regenerating makes the lookup return null instead of failing at compile time.
		/// </summary>
		internal static string _Execute {
			get {
				return ResourceManager.GetString("_Execute", resourceCulture);
			}
		}
		
		internal static string close {
			get {
				return ResourceManager.GetString("close", resourceCulture);
			}
		}
		
		internal static string inspection {
			get {
				return ResourceManager.GetString("inspection", resourceCulture);
			}
		}
		
		internal static string photos {
			get {
				return ResourceManager.GetString("photos", resourceCulture);
			}
		}
		
		internal static string rating {
			get {
				return ResourceManager.GetString("rating", resourceCulture);
			}
		}
		
		internal static string rating0 {
			get {
				return ResourceManager.GetString("rating0", resourceCulture);
			}
		}
		
		internal static string rating1 {
			get {
				return ResourceManager.GetString("rating1", resourceCulture);
			}
		}
		
		internal static string rating2 {
			get {
				return ResourceManager.GetString("rating2", resourceCulture);
			}
		}
		
		internal static string refresh {
			get {
				return ResourceManager.GetString("refresh", resourceCulture);
			}
		}
		
		internal static string xInspection_operation_0_1_is_not_done {
			get {
				// The text comes back as stored, so any placeholder values in it must be filled in
				// by the caller.
				return ResourceManager.GetString("xInspection_operation_0_1_is_not_done", resourceCulture);
			}
		}
	}
}
#pragma warning restore 1591
