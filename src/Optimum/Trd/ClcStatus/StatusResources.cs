using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Optimum.Trd.ClcStatus
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    class StatusResources
    {
        static ResourceManager resourceManager;
        static CultureInfo culture;

        internal StatusResources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                    resourceManager = new ResourceManager("Optimum.Trd.ClcStatus.R", typeof(StatusResources).Assembly);
                return resourceManager;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return culture; }
            set { culture = value; }
        }

        internal static string mStatus_0
        {
            get { return ResourceManager.GetString("mStatus_0", culture); }
        }

        internal static string option0
        {
            get { return ResourceManager.GetString("option0", culture); }
        }

        internal static string option1
        {
            get { return ResourceManager.GetString("option1", culture); }
        }

        internal static string option2
        {
            get { return ResourceManager.GetString("option2", culture); }
        }

        internal static string option3
        {
            get { return ResourceManager.GetString("option3", culture); }
        }
    }
}
