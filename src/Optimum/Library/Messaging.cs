/*
 * Extension methods that report messages and errors to the user, either as long toasts or as
 * non-cancelable alert dialogs with an icon, a title and one or two buttons. Exceptions are shown
 * by the message of the innermost exception in their InnerException chain. Each dialog is themed
 * with AppTheme and picks a window type from the Android version and the overlay permission. It
 * toggles the soft input if an input method is active and is then shown. Handlers passed in run
 * only when their button is pressed.
 */
using System;
using Android.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Content;
using Android.Widget;

namespace Optimum.Library
{
    static class Messaging
    {
        /// <summary>
        /// Throws ArgumentNullException when the message has no value. The toast uses the
        /// application context, so it needs no activity.
        /// </summary>
        public static void ShowToast(this string message)
        {
            if (!message.HasValue())
                throw new ArgumentNullException("message");

            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long).Show();
        }

        /// <summary>
        /// Toast with a custom view: the Message layout is inflated through the application
        /// context, and its message TextView gets the innermost exception's text, so a wrapped
        /// error shows its root cause rather than the wrapper's message.
        /// </summary>
        public static void ShowError(this Exception exception)
        {
            if (exception == null)
                throw new ArgumentNullException("exception");

            LayoutInflater layout = (LayoutInflater)Application.Context.GetSystemService("layout_inflater");
            View view = layout.Inflate(Resource.Layout.Message, null);
            TextView message = view.FindViewById<TextView>(Resource.Id.message);
            message.Text = InnermostException(exception).Message;

            Toast toast = new Toast(Application.Context);
            toast.Duration = ToastLength.Long;
            toast.View = view;
            toast.Show();
        }

        /// <summary>
        /// Modal error dialog for the given context. SetCancelable(false) means back or an outside
        /// tap does not close it, so okHandler, when given, runs only when the user presses OK.
        /// </summary>
        public static void ShowError(this Exception exception, Context context, Action okHandler)
        {
            if (exception == null)
                throw new ArgumentNullException("exception");

            // The ContextThemeWrapper applies AppTheme whatever theme the passed context carries.
            AlertDialog dlg = new AlertDialog.Builder(new ContextThemeWrapper(context, Resource.Style.AppTheme)).Create();
            dlg.SetIcon(Resource.Drawable.mi_error);
            dlg.SetTitle(Resx.Optimum.Library.Messaging.error);
            dlg.SetMessage(InnermostException(exception).Message);

            // Window type by version: from Oreo on, ApplicationOverlay, but only with overlay
            // permission; from M up to Oreo, SystemAlert, only with that permission; below M,
            // SystemAlert without a check. Where the permission check fails, the window type is
            // left as created, so the dialog shows as an ordinary window of the context.
            if (Settings.AndroidVersion >= AndroidVersion.Oreo)
            {
                if (Android.Provider.Settings.CanDrawOverlays(context))
                    dlg.Window.SetType(WindowManagerTypes.ApplicationOverlay);
            }
            else if (Settings.AndroidVersion >= AndroidVersion.M)
            {
                if (Android.Provider.Settings.CanDrawOverlays(context))
                    dlg.Window.SetType(WindowManagerTypes.SystemAlert);
            }
            else
                dlg.Window.SetType(WindowManagerTypes.SystemAlert);


            // When okHandler is null, an empty handler still gives the dialog an OK button that
            // closes it.
            if (okHandler != null)
                dlg.SetButton(Resx.Optimum.Library.Messaging.ok, (o, e) => okHandler());
            else
                dlg.SetButton(Resx.Optimum.Library.Messaging.ok, (o, e) => { });

            dlg.SetCancelable(false);

            // While an input method is active, the soft input is toggled with the NotAlways hide
            // flag before the dialog appears.
            InputMethodManager inputMethodManager = (InputMethodManager)Application.Context.GetSystemService(Context.InputMethodService);
            if (inputMethodManager.IsActive)
                inputMethodManager.ToggleSoftInput(0, HideSoftInputFlags.NotAlways);

            dlg.Show();
        }

        /// <summary>
        /// Same dialog flow as the error form, but with the info icon and title and the plain
        /// message. okHandler is a required parameter yet may be null.
        /// </summary>
        public static void ShowInformation(this string message, Context context, Action okHandler)
        {
            if (!message.HasValue())
                throw new ArgumentNullException("message");

            AlertDialog dlg = new AlertDialog.Builder(new ContextThemeWrapper(context, Resource.Style.AppTheme)).Create();
            dlg.SetIcon(Resource.Drawable.info);
            dlg.SetTitle(Resx.Optimum.Library.Messaging.information);
            dlg.SetMessage(message);

            if (Settings.AndroidVersion >= AndroidVersion.Oreo)
            {
                if (Android.Provider.Settings.CanDrawOverlays(context))
                    dlg.Window.SetType(WindowManagerTypes.ApplicationOverlay);
            }
            else if (Settings.AndroidVersion >= AndroidVersion.M)
            {
                if (Android.Provider.Settings.CanDrawOverlays(context))
                    dlg.Window.SetType(WindowManagerTypes.SystemAlert);
            }
            else
                dlg.Window.SetType(WindowManagerTypes.SystemAlert);

            if (okHandler != null)
                dlg.SetButton(Resx.Optimum.Library.Messaging.ok, (o, e) => okHandler());
            else
                dlg.SetButton(Resx.Optimum.Library.Messaging.ok, (o, e) => { });

            dlg.SetCancelable(false);

            InputMethodManager inputMethodManager = (InputMethodManager)Application.Context.GetSystemService(Context.InputMethodService);
            if (inputMethodManager.IsActive)
                inputMethodManager.ToggleSoftInput(0, HideSoftInputFlags.NotAlways);

            dlg.Show();
        }

        /// <summary>
        /// Warning form of ShowInformation. okHandler defaults to null, which gives an OK button
        /// that only closes the dialog.
        /// </summary>
        public static void ShowWarningInformation(this string message, Context context, Action okHandler = null)
        {
            if (!message.HasValue())
                throw new ArgumentNullException("message");

            AlertDialog dlg = new AlertDialog.Builder(new ContextThemeWrapper(context, Resource.Style.AppTheme)).Create();
            dlg.SetIcon(Resource.Drawable.warning);
            dlg.SetTitle(Resx.Optimum.Library.Messaging.warning);
            dlg.SetMessage(message);

            if (Settings.AndroidVersion >= AndroidVersion.Oreo)
            {
                if (Android.Provider.Settings.CanDrawOverlays(context))
                    dlg.Window.SetType(WindowManagerTypes.ApplicationOverlay);
            }
            else if (Settings.AndroidVersion >= AndroidVersion.M)
            {
                if (Android.Provider.Settings.CanDrawOverlays(context))
                    dlg.Window.SetType(WindowManagerTypes.SystemAlert);
            }
            else
                dlg.Window.SetType(WindowManagerTypes.SystemAlert);

            if (okHandler != null)
                dlg.SetButton(Resx.Optimum.Library.Messaging.ok, (o, e) => okHandler());
            else
                dlg.SetButton(Resx.Optimum.Library.Messaging.ok, (o, e) => { });

            dlg.SetCancelable(false);

            InputMethodManager inputMethodManager = (InputMethodManager)Application.Context.GetSystemService(Context.InputMethodService);
            if (inputMethodManager.IsActive)
                inputMethodManager.ToggleSoftInput(0, HideSoftInputFlags.NotAlways);

            dlg.Show();
        }

        /// <summary>
        /// Yes/no dialog. yesHandler is mandatory and goes on the positive button. No goes on the
        /// second, negative button and runs noHandler if one is given. Because the dialog is
        /// non-cancelable, it ends only through one of the two buttons.
        /// </summary>
        public static void ShowQuestion(this string message, Context context, Action yesHandler, Action noHandler = null)
        {
            if (!message.HasValue())
                throw new ArgumentNullException("message");

            if (yesHandler == null)
                throw new ArgumentNullException("yesHandler");

            AlertDialog dlg = new AlertDialog.Builder(new ContextThemeWrapper(context, Resource.Style.AppTheme)).Create();
            dlg.SetIcon(Resource.Drawable.question);
            dlg.SetTitle(Resx.Optimum.Library.Messaging.question);
            dlg.SetMessage(message);

            if (Settings.AndroidVersion >= AndroidVersion.Oreo)
            {
                if (Android.Provider.Settings.CanDrawOverlays(context))
                    dlg.Window.SetType(WindowManagerTypes.ApplicationOverlay);
            }
            else if (Settings.AndroidVersion >= AndroidVersion.M)
            {
                if (Android.Provider.Settings.CanDrawOverlays(context))
                    dlg.Window.SetType(WindowManagerTypes.SystemAlert);
            }
            else
                dlg.Window.SetType(WindowManagerTypes.SystemAlert);

            if (noHandler != null)
                dlg.SetButton2(Resx.Optimum.Library.Messaging.no, (o, e) => noHandler());
            else
                dlg.SetButton2(Resx.Optimum.Library.Messaging.no, (o, e) => { });

            dlg.SetButton(Resx.Optimum.Library.Messaging.yes, (o, e) => yesHandler());

            dlg.SetCancelable(false);

            InputMethodManager inputMethodManager = (InputMethodManager)Application.Context.GetSystemService(Context.InputMethodService);
            if (inputMethodManager.IsActive)
                inputMethodManager.ToggleSoftInput(0, HideSoftInputFlags.NotAlways);

            dlg.Show();
        }

        /// <summary>
        /// Same flow as ShowQuestion, with the warning icon and title.
        /// </summary>
        public static void ShowWarningQuestion(this string message, Context context, Action yesHandler, Action noHandler = null)
        {
            if (!message.HasValue())
                throw new ArgumentNullException("message");

            if (yesHandler == null)
                throw new ArgumentNullException("yesHandler");

            AlertDialog dlg = new AlertDialog.Builder(new ContextThemeWrapper(context, Resource.Style.AppTheme)).Create();
            dlg.SetIcon(Resource.Drawable.warning);
            dlg.SetTitle(Resx.Optimum.Library.Messaging.warning);
            dlg.SetMessage(message);

            if (Settings.AndroidVersion >= AndroidVersion.Oreo)
            {
                if (Android.Provider.Settings.CanDrawOverlays(context))
                    dlg.Window.SetType(WindowManagerTypes.ApplicationOverlay);
            }
            else if (Settings.AndroidVersion >= AndroidVersion.M)
            {
                if (Android.Provider.Settings.CanDrawOverlays(context))
                    dlg.Window.SetType(WindowManagerTypes.SystemAlert);
            }
            else
                dlg.Window.SetType(WindowManagerTypes.SystemAlert);

            if (noHandler != null)
                dlg.SetButton2(Resx.Optimum.Library.Messaging.no, (o, e) => noHandler());
            else
                dlg.SetButton2(Resx.Optimum.Library.Messaging.no, (o, e) => { });

            dlg.SetButton(Resx.Optimum.Library.Messaging.yes, (o, e) => yesHandler());

            dlg.SetCancelable(false);

            InputMethodManager inputMethodManager = (InputMethodManager)Application.Context.GetSystemService(Context.InputMethodService);
            if (inputMethodManager.IsActive)
                inputMethodManager.ToggleSoftInput(0, HideSoftInputFlags.NotAlways);

            dlg.Show();
        }

        /// <summary>
        /// Walks the InnerException chain to its end. For A wrapping B wrapping C it returns C, and
        /// an exception with no inner one is returned as is.
        /// </summary>
        public static Exception InnermostException(this Exception exception)
        {
            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
                exception = inner;
            return exception;
        }
    }
}
