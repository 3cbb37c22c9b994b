/*
 * Task screen whose constructor always throws, so this task can never be opened from this context.
 * Reasons is declared as a task parameter.
 */
using System;
using Android.App;
using Android.Content.PM;
using Optimum.Library;
using Optimum.Wrk;

namespace Optimum.Grg.Tasks.CallAdvisor {
  [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation|ConfigChanges.KeyboardHidden|ConfigChanges.ScreenSize)]
  internal class Execute : Wrk.Tasks.Execute {
    public Execute() {
      // Throws before the activity is set up, so no screen is shown.
      throw new Exception(R.xCan_not_execute_specified_task_from_this_context);
    }

    [TaskParameter]
    protected string Reasons { get; set; }
  }
}
