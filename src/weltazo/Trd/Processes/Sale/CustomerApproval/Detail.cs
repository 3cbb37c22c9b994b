/*
 * Registers the customer-approval step as its own portrait activity that reuses the
 * register-request detail screen unchanged.
 */
using Android.App;
using Android.Content.PM;

namespace weltazo.Trd.Processes.Sale.CustomerApproval
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Optimum.Library.Managements.LocalizationManager.LOCALIZATION_ACTIVITY_CYCLE)]
	internal class Detail : weltazo.Trd.Processes.Sale.RegisterRequest.Detail
	{
	}
}
