// Stand-in for Mono.Android's Android.Views.InputMethods: editor actions and the input method
// manager, which records whether the soft keyboard is shown.
using System;
using System.Linq;
using Android.Widget;

namespace Android.Views.InputMethods
{
    public enum ImeAction { ImeNull = 0, Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7 }

    [Flags]
    public enum ShowFlags { None = 0, Implicit = 1, Forced = 2 }

    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    public partial class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }

        /// <summary>Whether the soft keyboard is up (what the app last asked for).</summary>
        public bool SoftInputShown { get; private set; }
        /// <summary>True while an edit box of the top screen has the focus.</summary>
        public bool IsActive => Host.Top?.ContentView?.SelfAndDescendants().Any(v => v.IsFocused && v is EditText) == true;

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) => SoftInputShown = !SoftInputShown;
    }
}
