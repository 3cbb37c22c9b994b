// Stand-in for AndroidX.Fragment (and AndroidX.Activity's ComponentActivity): fragments are created
// and attached when a transaction commits, and follow their activity's lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace AndroidX.Activity
{
    public partial class ComponentActivity : Android.App.Activity
    {
    }
}

namespace AndroidX.Fragment.App
{
    public partial class FragmentActivity : AndroidX.Activity.ComponentActivity
    {
        FragmentManager fragments;
        public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager(this, null);

        internal override void PerformResume()
        {
            SupportFragmentManager.ExecutePendingTransactions();
            base.PerformResume();
            foreach (var f in SupportFragmentManager.AllAttached().ToList()) f.PerformResume();
        }

        internal override void DispatchOptionsMenu(Menu menu)
        {
            foreach (var f in SupportFragmentManager.AllAttached().Where(f => f.HasOptionsMenu).ToList()) f.OnCreateOptionsMenu(menu, MenuInflater);
        }

        internal override void PerformPause()
        {
            foreach (var f in SupportFragmentManager.AllAttached().ToList()) f.PerformPause();
            base.PerformPause();
        }

        internal override void PerformDestroy()
        {
            foreach (var f in SupportFragmentManager.AllAttached().ToList()) f.PerformDestroy();
            base.PerformDestroy();
        }
    }

    public partial class Fragment : Java.Lang.Object
    {
        internal FragmentManager manager;
        internal FragmentManager children;
        internal bool created, resumed;
        internal Action<Result, Intent> pendingResult;

        public Fragment() { }

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Bundle Arguments { get; set; }
        public string Tag { get; internal set; }
        public int Id { get; internal set; }
        public View View { get; internal set; }
        public bool IsAdded => Activity != null && !IsRemoving;
        public bool IsRemoving { get; internal set; }
        public bool IsDetached { get; internal set; }
        public bool IsHidden { get; internal set; }
        public bool IsVisible => IsAdded && !IsHidden && View != null;
        public bool IsResumed => resumed;
        public bool UserVisibleHint { get; set; } = true;
        public bool RetainInstance { get; set; }
        public Fragment ParentFragment => manager?.parent;
        public FragmentManager FragmentManager => manager;
        public FragmentManager ParentFragmentManager => manager;
        public FragmentManager ChildFragmentManager => children ??= new FragmentManager(Activity, this);
        public Android.Content.Res.Resources Resources => Activity?.Resources ?? Android.Content.Res.Resources.System;
        public LayoutInflater LayoutInflater => new LayoutInflater(Activity);
        public FragmentActivity RequireActivity() => Activity ?? throw new InvalidOperationException("Fragment " + this + " not attached to an activity.");
        public Context RequireContext() => RequireActivity();
        public View RequireView() => View ?? throw new InvalidOperationException("Fragment " + this + " has no view.");
        public string GetString(int resId) => Resources.GetString(resId);
        public void SetHasOptionsMenu(bool value) => HasOptionsMenu = value;
        public bool HasOptionsMenu { get; set; }

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnHiddenChanged(bool hidden) { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
        public void StartActivityForResult(Intent intent, int requestCode) =>
            Android.Host.StartActivity(Activity, intent, (r, d) => OnActivityResult(requestCode, (int)r, d));

        internal void Attach(FragmentActivity activity, FragmentManager manager, ViewGroup container)
        {
            Activity = activity;
            this.manager = manager;
            IsRemoving = false;
            OnAttach(activity);
            if (!created) { created = true; OnCreate(null); }
            View = OnCreateView(new LayoutInflater(activity), container, null);
            if (View != null && container != null && View.Parent == null) container.AddView(View);
            if (View != null) OnViewCreated(View, null);
            OnActivityCreated(null);
            OnStart();
            if (activity.IsResumed) PerformResume();
        }

        internal void PerformResume()
        {
            if (resumed || Activity == null) return;
            resumed = true;
            OnResume();
            if (children != null) foreach (var c in children.AllAttached().ToList()) c.PerformResume();
        }

        internal void PerformPause()
        {
            if (!resumed) return;
            if (children != null) foreach (var c in children.AllAttached().ToList()) c.PerformPause();
            resumed = false;
            OnPause();
        }

        internal void PerformDestroy()
        {
            if (children != null) foreach (var c in children.AllAttached().ToList()) c.PerformDestroy();
            Detach(true);
        }

        internal void Detach(bool destroy)
        {
            if (Activity == null) return;
            PerformPause();
            OnStop();
            if (View?.Parent is ViewGroup g) g.RemoveView(View);
            OnDestroyView();
            View = null;
            if (destroy) { OnDestroy(); created = false; }
            OnDetach();
            Activity = null;
        }
    }

    public partial class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentActivity activity;
        internal readonly Fragment parent;
        readonly List<Fragment> fragments = new();

        internal FragmentManager(FragmentActivity activity, Fragment parent) { this.activity = activity; this.parent = parent; }

        public IList<Fragment> Fragments => fragments.ToList();
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentById(int id) => fragments.LastOrDefault(f => f.Id == id);
        public Fragment FindFragmentByTag(string tag) => fragments.LastOrDefault(f => f.Tag == tag);
        readonly List<Action> pending = new();
        internal void Enqueue(List<Action> ops)
        {
            pending.AddRange(ops);
            Android.Host.Post(() => ExecutePendingTransactions());
        }

        /// <summary>Runs committed transactions now, as Android does on the next turn of the UI thread.</summary>
        public bool ExecutePendingTransactions()
        {
            if (pending.Count == 0) return false;
            // As Android's, it runs until nothing is pending: fragments committed by fragments coming up come up too.
            while (pending.Count > 0)
            {
                var ops = pending.ToList();
                pending.Clear();
                foreach (var op in ops) op();
            }
            foreach (var f in fragments.ToList()) f.children?.ExecutePendingTransactions();
            return true;
        }
        public void PopBackStack() { }
        public bool PopBackStackImmediate() => false;
        public int BackStackEntryCount => 0;
        internal IEnumerable<Fragment> AllAttached() => fragments.Where(f => f.Activity != null);

        ViewGroup Container(int id) =>
            id == 0 ? null : (parent?.View?.FindViewById(id) ?? activity.FindViewById(id)) as ViewGroup
                ?? throw new ArgumentException("No view found for id 0x" + id.ToString("x") + " for fragment");

        internal void Add(int containerId, Fragment f, string tag)
        {
            f.Id = containerId; f.Tag = tag ?? f.Tag;
            if (!fragments.Contains(f)) fragments.Add(f);
            f.Attach(parent?.Activity ?? activity, this, Container(containerId));
        }

        internal void Remove(Fragment f)
        {
            f.IsRemoving = true;
            f.PerformDestroy();
            fragments.Remove(f);
        }

        internal void Detach(Fragment f) { f.Detach(false); f.IsDetached = true; }
        internal void Attach(Fragment f) { if (f.IsDetached) { f.IsDetached = false; f.Attach(parent?.Activity ?? activity, this, Container(f.Id)); } }
    }

    public partial class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> ops = new();
        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) { ops.Add(() => manager.Add(containerViewId, fragment, tag)); return this; }
        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            ops.Add(() =>
            {
                foreach (var f in manager.Fragments.Where(f => f.Id == containerViewId && f != fragment)) manager.Remove(f);
                manager.Add(containerViewId, fragment, tag);
            });
            return this;
        }
        public FragmentTransaction Remove(Fragment fragment) { ops.Add(() => manager.Remove(fragment)); return this; }
        public FragmentTransaction Detach(Fragment fragment) { ops.Add(() => manager.Detach(fragment)); return this; }
        public FragmentTransaction Attach(Fragment fragment) { ops.Add(() => manager.Attach(fragment)); return this; }
        public FragmentTransaction Show(Fragment fragment) { ops.Add(() => { fragment.IsHidden = false; if (fragment.View != null) fragment.View.Visibility = ViewStates.Visible; fragment.OnHiddenChanged(false); }); return this; }
        public FragmentTransaction Hide(Fragment fragment) { ops.Add(() => { fragment.IsHidden = true; if (fragment.View != null) fragment.View.Visibility = ViewStates.Gone; fragment.OnHiddenChanged(true); }); return this; }
        public FragmentTransaction AddToBackStack(string name) => this;
        public FragmentTransaction SetTransition(int transit) => this;
        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;
        public FragmentTransaction SetReorderingAllowed(bool value) => this;
        public int Commit() { manager.Enqueue(ops.ToList()); ops.Clear(); return 0; }
        public int CommitAllowingStateLoss() => Commit();
        public void CommitNow() { foreach (var op in ops.ToList()) op(); ops.Clear(); }
        public void CommitNowAllowingStateLoss() => CommitNow();
    }
}

namespace AndroidX.AppCompat.App
{
    public partial class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
    }
}
