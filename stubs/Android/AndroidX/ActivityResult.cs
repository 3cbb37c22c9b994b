// Stand-in for AndroidX.Activity.Result: RegisterForActivityResult on activities and fragments;
// the launcher starts the contract's intent through the host and hands the answer to the callback.
using System;
using Android.App;
using Android.Content;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;

namespace AndroidX.Activity.Result
{
    public interface IActivityResultCallback
    {
        void OnActivityResult(Java.Lang.Object result);
    }

    public partial class ActivityResult : Java.Lang.Object
    {
        public ActivityResult(int resultCode, Intent data) { ResultCode = resultCode; Data = data; }
        public int ResultCode { get; }
        public Intent Data { get; }
        public override string ToString() => "ActivityResult{resultCode=" + (Android.App.Result)ResultCode + ", data=" + Data + "}";
    }

    public partial class ActivityResultLauncher : Java.Lang.Object
    {
        readonly Func<Context> context;
        readonly IActivityResultCallback callback;

        internal ActivityResultLauncher(Func<Context> context, ActivityResultContract contract, IActivityResultCallback callback)
        {
            this.context = context; Contract = contract; this.callback = callback;
        }

        public ActivityResultContract Contract { get; }

        public virtual void Launch(Java.Lang.Object input)
        {
            var from = context();
            Android.Host.StartActivity(from, Contract.CreateIntent(from, input),
                (result, data) => callback.OnActivityResult(Contract.ParseResult((int)result, data)));
        }

        /// <summary>
        /// Unregister does nothing in this stub, so the launcher keeps working; in AndroidX the
        /// launcher is freed and a later Launch throws.
        /// </summary>
        public virtual void Unregister() { }
    }
}

namespace AndroidX.Activity.Result.Contract
{
    public abstract partial class ActivityResultContract : Java.Lang.Object
    {
        public abstract Intent CreateIntent(Context context, Java.Lang.Object input);
        public abstract Java.Lang.Object ParseResult(int resultCode, Intent intent);
    }

    public static partial class ActivityResultContracts
    {
        public partial class StartActivityForResult : ActivityResultContract
        {
            public override Intent CreateIntent(Context context, Java.Lang.Object input) => (Intent)input;
            public override Java.Lang.Object ParseResult(int resultCode, Intent intent) => new ActivityResult(resultCode, intent);
        }
    }
}

namespace AndroidX.Activity
{
    public partial class ComponentActivity
    {
        public ActivityResultLauncher RegisterForActivityResult(ActivityResultContract contract, IActivityResultCallback callback) =>
            new ActivityResultLauncher(() => this, contract, callback);
    }
}

namespace AndroidX.Fragment.App
{
    public partial class Fragment
    {
        public ActivityResultLauncher RegisterForActivityResult(ActivityResultContract contract, IActivityResultCallback callback) =>
            new ActivityResultLauncher(RequireActivity, contract, callback);
    }
}
