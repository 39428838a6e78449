// Stand-in of the Android host: LayoutInflater (builds views from the app's layout XML through
// Android.Host.Layouts), the soft keyboard service and view animations (which do nothing here).
using Android.Content;
using Android.Host;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        internal LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Layouts.Inflate(Context, resource, root, attachToRoot);
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Next = 5,
        Done = 6
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        NotAlways = 2
    }

    [Flags]
    public enum ShowFlags
    {
        Implicit = 1
    }

    /// <summary>The soft keyboard: only whether it is up is kept.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsShowing { get; private set; }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            IsShowing = true;
            return true;
        }

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            IsShowing = false;
            return true;
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
    }

    public class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees, float pivotX, float pivotY)
        {
        }

        public IInterpolator Interpolator { get; set; }

        public long Duration { get; set; }

        public int RepeatCount { get; set; }
    }

    public interface IInterpolator
    {
    }

    public class LinearInterpolator : Java.Lang.Object, IInterpolator
    {
    }

    public static class AnimationUtils
    {
        /// <summary>
        /// The id is ignored and an empty Animation is returned. Android's
        /// AnimationUtils.loadAnimation throws Resources.NotFoundException for an id that is not an
        /// animation resource.
        /// </summary>
        public static Animation LoadAnimation(Android.Content.Context context, int id) => new Animation();
    }
}
