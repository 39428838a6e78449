// Stand-in of the Android host: Android.Views.View and ViewGroup. Views keep their state and
// raise their events when something acts on them (PerformClick, RequestFocus, DispatchKey...).
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public interface IViewParent
    {
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        protected View(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public Context Context { get; }

        public int Id { get; set; } = NoId;

        /// <summary>The @+id/NAME the view had in its layout (for the device host).</summary>
        public string IdName { get; internal set; }

        public object Tag { get; set; }

        public ViewStates Visibility { get; set; }

        /// <summary>A disabled view ignores taps: the device host checks it before PerformClick.</summary>
        public bool Enabled { get; set; } = true;

        public bool Selected { get; set; }

        /// <summary>
        /// Focusable and Clickable start true here for every view. On Android a plain View starts
        /// neither focusable nor clickable; widgets such as buttons turn these on.
        /// </summary>
        public bool Focusable { get; set; } = true;

        public bool Clickable { get; set; } = true;

        public bool LongClickable { get; set; }

        public bool FocusableInTouchMode { get; set; }

        public int NextFocusForwardId { get; set; } = NoId;

        /// <summary>
        /// Starts with MatchParent width and WrapContent height. Android's getLayoutParams gives
        /// null until the view is added to a parent or given parameters.
        /// </summary>
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

        /// <summary>Views are not measured on the stand-in: positions are 0.</summary>
        public int Top => 0;

        /// <summary>The scrolled position of the view's content (ScrollTo sets it).</summary>
        public int ScrollX { get; private set; }

        public int ScrollY { get; private set; }

        public void ScrollTo(int x, int y)
        {
            ScrollX = x;
            ScrollY = y;
        }

        public bool IsFocused { get; private set; }

        public bool HasFocus => FindFocus() != null;

        /// <summary>
        /// True even for a view that was never shown. Android gives true only while the view's
        /// window has focus.
        /// </summary>
        public bool HasWindowFocus => true;

        public IViewParent Parent { get; internal set; }

        public Drawable Background { get; set; }

        public Color? BackgroundColor { get; private set; }

        /// <summary>
        /// Always null here. On Android an attached view returns its window's token.
        /// </summary>
        public IBinder WindowToken => null;

        internal AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder Holder { get; set; }

        public Resources Resources => Context?.Resources ?? Resources.System;

        public event EventHandler Click;

        public bool HasOnClickListeners => Click != null;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public event EventHandler<KeyEventArgs> KeyPress;

        /// <summary>A tap: raises Click; true when a handler ran.</summary>
        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public bool PerformLongClick()
        {
            var args = new LongClickEventArgs(false);
            LongClick?.Invoke(this, args);
            return args.Handled;
        }

        /// <summary>Raises Touch (and returns whether it was handled).</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            var args = new TouchEventArgs(true, e);
            if (Touch == null)
            {
                return OnTouchEvent(e);
            }
            Touch(this, args);
            return args.Handled;
        }

        /// <summary>
        /// Always false here, so a touch with no Touch handler never raises Click. Android's base
        /// onTouchEvent makes a clickable, enabled view run PerformClick on the up event and
        /// returns true.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>A key press: raises KeyPress; true when a handler handled it.</summary>
        public bool DispatchKeyEvent(KeyEvent e)
        {
            var args = new KeyEventArgs(true, e.KeyCode, e);
            KeyPress?.Invoke(this, args);
            return KeyPress != null && args.Handled;
        }

        /// <summary>
        /// Checks only Focusable and the view's own Visibility. Android in touch mode also refuses
        /// a view that is not FocusableInTouchMode, which this stub ignores.
        /// </summary>
        public bool RequestFocus()
        {
            if (!Focusable || Visibility != ViewStates.Visible)
            {
                return false;
            }
            if (IsFocused)
            {
                return true;
            }
            Root.FindFocus()?.SetFocused(false);
            SetFocused(true);
            return true;
        }

        public void ClearFocus() => SetFocused(false);

        public virtual View FindFocus() => IsFocused ? this : null;

        public virtual View FindViewById(int id) => id == Id && id != NoId ? this : null;

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void SetBackgroundColor(Color color) => BackgroundColor = color;

        public void SetBackgroundResource(int resid) => Background = Resources.GetDrawable(resid);

        /// <summary>Views are not measured: the rect stays empty.</summary>
        public bool GetGlobalVisibleRect(Rect r) => Visibility == ViewStates.Visible;

        public void BringToFront()
        {
        }

        public void ClearAnimation()
        {
        }

        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
        }

        public void Invalidate()
        {
        }

        internal View Root
        {
            get
            {
                View view = this;
                while (view.Parent is View parent)
                {
                    view = parent;
                }
                return view;
            }
        }

        private void SetFocused(bool focused)
        {
            if (IsFocused == focused)
            {
                return;
            }
            IsFocused = focused;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(focused));
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
            {
                Handled = handled;
                KeyCode = keyCode;
                Event = e;
            }

            public bool Handled { get; set; }

            public Keycode KeyCode { get; }

            public KeyEvent Event { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ViewGroup(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public int ChildCount => _children.Count;

        public event EventHandler<ChildViewRemovedEventArgs> ChildViewRemoved;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child) => AddView(child, -1);

        /// <summary>
        /// A child that already has a parent is detached from it, and an out-of-range index
        /// appends. Android throws IllegalStateException for a child that has a parent and
        /// IndexOutOfBoundsException for an index past the end.
        /// </summary>
        public void AddView(View child, int index)
        {
            (child.Parent as ViewGroup)?.RemoveView(child);
            child.Parent = this;
            if (index < 0 || index > _children.Count)
            {
                _children.Add(child);
            }
            else
            {
                _children.Insert(index, child);
            }
        }

        public void RemoveView(View child)
        {
            if (_children.Remove(child))
            {
                child.Parent = null;
                ChildViewRemoved?.Invoke(this, new ChildViewRemovedEventArgs(this, child));
            }
        }

        /// <summary>
        /// An out-of-range start or count removes only what lies in range. Android throws
        /// IndexOutOfBoundsException instead.
        /// </summary>
        public void RemoveViews(int start, int count)
        {
            foreach (var child in _children.Skip(start).Take(count).ToList())
            {
                RemoveView(child);
            }
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children.ToList())
            {
                RemoveView(child);
            }
        }

        public override View FindViewById(int id)
        {
            var found = base.FindViewById(id);
            for (var i = 0; found == null && i < _children.Count; i++)
            {
                found = _children[i].FindViewById(id);
            }
            return found;
        }

        public override View FindFocus()
        {
            return base.FindFocus() ?? _children.Select(c => c.FindFocus()).FirstOrDefault(f => f != null);
        }

        public class ChildViewRemovedEventArgs : EventArgs
        {
            public ChildViewRemovedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }

            public View Child { get; }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }

    /// <summary>The window of an activity or dialog: it holds the content view.</summary>
    public class Window : Java.Lang.Object
    {
        internal Window()
        {
        }

        public View Content { get; internal set; }

        public SoftInput SoftInputMode { get; private set; }

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }

    [Flags]
    public enum SoftInput
    {
        StateVisible = 4,
        StateAlwaysHidden = 3,
        StateAlwaysVisible = 5,
        AdjustResize = 0x10,
        AdjustPan = 0x20,
        AdjustNothing = 0x30
    }

    [Flags]
    public enum GravityFlags
    {
        Left = 3
    }

    public enum LayoutDirection
    {
        Ltr = 0
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float x = 0, float y = 0)
        {
            Action = action;
            RawX = x;
            RawY = y;
        }

        public MotionEventActions Action { get; }

        public float RawX { get; }

        public float RawY { get; }
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public enum Keycode
    {
        Del = 67
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }
}
