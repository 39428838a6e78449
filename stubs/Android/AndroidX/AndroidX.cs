// Stand-in of the Android host: the other AndroidX pieces the app names (SlidingPaneLayout).
using Android.Content;
using Android.Util;
using Android.Views;

namespace AndroidX.SlidingPaneLayout.Widget
{
    public class SlidingPaneLayout : ViewGroup
    {
        public SlidingPaneLayout(Context context) : base(context)
        {
        }

        public SlidingPaneLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SlidingPaneLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        /// <summary>Whether the side pane is slid open.</summary>
        public bool IsOpen { get; private set; }

        public bool OpenPane() => IsOpen = true;

        public bool ClosePane()
        {
            IsOpen = false;
            return true;
        }

        /// <summary>
        /// Always false in this stub. In AndroidX, SlidingPaneLayout can intercept touches to start
        /// dragging its pane.
        /// </summary>
        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
    }
}
