// Stand-in of the Android host: Android.App.Fragment and its FragmentManager. A committed
// transaction runs on the UI thread: the fragment's view is built and put in its container.
using Android.Content;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Fragment : Java.Lang.Object
    {
        public Fragment()
        {
        }

        public Activity Activity { get; internal set; }

        public Context Context => Activity;

        /// <summary>
        /// With no activity this stub falls back to the system resources, whereas Android's
        /// Fragment throws IllegalStateException when it is not attached.
        /// </summary>
        public Resources Resources => Activity?.Resources ?? Resources.System;

        public View View { get; internal set; }

        public bool IsAdded => Activity != null;

        internal int ContainerId { get; set; }

        internal bool Resumed { get; set; }

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly Activity _activity;
        private readonly List<Fragment> _fragments = new List<Fragment>();

        internal FragmentManager(Activity activity)
        {
            _activity = activity;
        }

        internal List<Fragment> InContainer(int containerId) => _fragments.Where(f => f.ContainerId == containerId).ToList();

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal void Add(int containerId, Fragment fragment)
        {
            var container = _activity.FindViewById<ViewGroup>(containerId);
            fragment.Activity = _activity;
            fragment.ContainerId = containerId;
            _fragments.Add(fragment);
            fragment.OnCreate(null);
            // Only OnCreate, with null saved state, and OnCreateView run here before the view is
            // added; Android also calls OnAttach, OnActivityCreated and OnStart, which this stub
            // lacks.
            fragment.View = fragment.OnCreateView(_activity.LayoutInflater, container, null);
            if (fragment.View != null)
            {
                container?.AddView(fragment.View);
            }
            if (_activity.State == ActivityState.Resumed)
            {
                fragment.Resumed = true;
                fragment.OnResume();
            }
        }

        internal void Remove(Fragment fragment)
        {
            if (!_fragments.Remove(fragment))
            {
                return;
            }
            if (fragment.Resumed)
            {
                fragment.Resumed = false;
                fragment.OnPause();
            }
            (fragment.View?.Parent as ViewGroup)?.RemoveView(fragment.View);
            fragment.OnDestroyView();
            fragment.OnDestroy();
            fragment.View = null;
            fragment.Activity = null;
        }

        internal void DispatchResume()
        {
            foreach (var fragment in _fragments.Where(f => !f.Resumed).ToList())
            {
                fragment.Resumed = true;
                fragment.OnResume();
            }
        }

        internal void DispatchPause()
        {
            foreach (var fragment in _fragments.Where(f => f.Resumed).ToList())
            {
                fragment.Resumed = false;
                fragment.OnPause();
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private readonly List<Action> _operations = new List<Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            _operations.Add(() =>
            {
                foreach (var old in _manager.InContainer(containerViewId))
                {
                    _manager.Remove(old);
                }
                _manager.Add(containerViewId, fragment);
            });
            return this;
        }

        public int Commit()
        {
            // Commit returns 0 here, while Android returns a negative number when the transaction
            // was not added to the back stack.
            UiThread.Post(() => _operations.ForEach(o => o()));
            return 0;
        }
    }
}
