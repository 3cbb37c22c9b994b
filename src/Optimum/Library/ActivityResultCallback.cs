/*
 * Adapts a .NET delegate to the AndroidX activity-result callback, casting each result to
 * ActivityResult and showing any exception from the delegate as an error message instead of
 * letting it escape.
 */
using System;

namespace Optimum.Library;

public class ActivityResultCallback : Java.Lang.Object, AndroidX.Activity.Result.IActivityResultCallback
{
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private System.Action<AndroidX.Activity.Result.ActivityResult> callback;

	public ActivityResultCallback(Action<AndroidX.Activity.Result.ActivityResult> callback)
	{
		this.callback = callback;
	}

	public void OnActivityResult(Java.Lang.Object result)
	{
		try
		{
			callback((AndroidX.Activity.Result.ActivityResult)result);
		}
		catch (Exception ex)
		{
			Messaging.ShowError(ex);
		}
	}
}
