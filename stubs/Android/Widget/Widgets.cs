// Stand-in of the Android host: layouts, images, progress, pickers, tabs and toasts.
// Pickers keep their date/time and raise their change events when set.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
    /// <summary>
    /// Imitates Android layouts, images, progress bars, pickers, tabs and toasts for tests. Layouts
    /// add nothing to ViewGroup. Pickers store their value and notify their event or listener only
    /// when the value changes. TabHost shows only the current tab's content view. Toast.Show
    /// appends to the shared Popups.Toasts list under a lock and displays nothing.
    /// </summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Drawable Drawable { get; private set; }

        public Color? ColorFilter { get; private set; }

        public void SetImageResource(int resId) => Drawable = Resources.GetDrawable(resId);

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;

        public void SetColorFilter(Color color) => ColorFilter = color;

        /// <summary>
        /// The blending mode is ignored in this stub, whereas Android applies the color with the
        /// given PorterDuff mode.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;

        /// <summary>
        /// Does nothing in this stub, whereas Android rescales the drawn image.
        /// </summary>
        public void SetScaleType(ScaleType scaleType)
        {
        }

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType FitCenter = new ScaleType();

            private ScaleType()
            {
            }
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool Indeterminate { get; set; }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class DatePicker : FrameLayout
    {
        private System.DateTime _date = System.DateTime.Today;
        private CalendarView _calendar;
        private IOnDateChangedListener _listener;

        public DatePicker(Context context) : base(context)
        {
        }

        public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>The picked date; a change raises DateChanged (month 0-based, as on Android).</summary>
        public System.DateTime DateTime
        {
            get => _date;
            set
            {
                if (_date == value.Date)
                {
                    return;
                }
                _date = value.Date;
                if (_calendar != null)
                {
                    _calendar.Date = new DateTimeOffset(_date).ToUnixTimeMilliseconds();
                }
                DateChanged?.Invoke(this, new DateChangedEventArgs(_date.Year, _date.Month - 1, _date.Day));
                _listener?.OnDateChanged(this, _date.Year, _date.Month - 1, _date.Day);
            }
        }

        /// <summary>
        /// MinDate and MaxDate are only stored in this stub, whereas Android clamps the picked date
        /// into this range.
        /// </summary>
        public long MinDate { get; set; }

        public long MaxDate { get; set; }

        public CalendarView CalendarView => _calendar ??= new CalendarView(Context) { Date = new DateTimeOffset(_date).ToUnixTimeMilliseconds() };

        public event EventHandler<DateChangedEventArgs> DateChanged;

        public void Init(int year, int monthOfYear, int dayOfMonth, IOnDateChangedListener onDateChangedListener)
        {
            _date = new System.DateTime(year, monthOfYear + 1, dayOfMonth);
            _listener = onDateChangedListener;
        }

        public interface IOnDateChangedListener
        {
            void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth);
        }

        public class DateChangedEventArgs : EventArgs
        {
            public DateChangedEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                Year = year;
                MonthOfYear = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public int Year { get; }

            public int MonthOfYear { get; }

            public int DayOfMonth { get; }
        }
    }

    public class TimePicker : FrameLayout
    {
        private int _hour;
        private int _minute;
        private IOnTimeChangedListener _listener;

        public TimePicker(Context context) : base(context)
        {
        }

        public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Integer CurrentHour
        {
            get => Integer.ValueOf(_hour);
            set => SetTime(value, _minute);
        }

        public Integer CurrentMinute
        {
            get => Integer.ValueOf(_minute);
            set => SetTime(_hour, value);
        }

        public bool Is24HourView { get; private set; }

        public void SetIs24HourView(Java.Lang.Boolean is24HourView) => Is24HourView = is24HourView;

        public void SetOnTimeChangedListener(IOnTimeChangedListener listener) => _listener = listener;

        /// <summary>Sets the time as the user would; tells the listener when it changes.</summary>
        public void SetTime(int hourOfDay, int minute)
        {
            if (_hour == hourOfDay && _minute == minute)
            {
                return;
            }
            _hour = hourOfDay;
            _minute = minute;
            _listener?.OnTimeChanged(this, hourOfDay, minute);
        }

        public interface IOnTimeChangedListener
        {
            void OnTimeChanged(TimePicker view, int hourOfDay, int minute);
        }
    }

    public class CalendarView : FrameLayout
    {
        private long _date = new DateTimeOffset(System.DateTime.Today).ToUnixTimeMilliseconds();

        public CalendarView(Context context) : base(context)
        {
        }

        public CalendarView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>The picked date in milliseconds since 1970; a change raises DateChange.</summary>
        public long Date
        {
            get => _date;
            set
            {
                if (_date == value)
                {
                    return;
                }
                _date = value;
                var date = DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime;
                DateChange?.Invoke(this, new DateChangeEventArgs(this, date.Year, date.Month - 1, date.Day));
            }
        }

        public long MinDate { get; set; }

        public long MaxDate { get; set; }

        public event EventHandler<DateChangeEventArgs> DateChange;

        public class DateChangeEventArgs : EventArgs
        {
            public DateChangeEventArgs(CalendarView view, int year, int month, int dayOfMonth)
            {
                View = view;
                Year = year;
                Month = month;
                DayOfMonth = dayOfMonth;
            }

            public CalendarView View { get; }

            public int Year { get; }

            public int Month { get; }

            public int DayOfMonth { get; }
        }
    }

    public class TabWidget : LinearLayout
    {
        public TabWidget(Context context) : base(context)
        {
        }

        public TabWidget(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int TabCount => ChildCount;
    }

    /// <summary>Tabs: tapping a tab's indicator (or setting CurrentTab) shows its content view and raises TabChanged.</summary>
    public class TabHost : FrameLayout
    {
        private readonly List<TabSpec> _tabs = new List<TabSpec>();
        private int _currentTab = -1;

        public TabHost(Context context) : base(context)
        {
        }

        public TabHost(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TabWidget TabWidget { get; private set; }

        public int CurrentTab
        {
            get => _currentTab;
            set
            {
                if (value < 0 || value >= _tabs.Count || value == _currentTab)
                {
                    return;
                }
                _currentTab = value;
                for (var i = 0; i < _tabs.Count; i++)
                {
                    var content = FindViewById(_tabs[i].ContentId);
                    if (content != null)
                    {
                        content.Visibility = i == value ? ViewStates.Visible : ViewStates.Gone;
                    }
                    if (_tabs[i].Indicator != null)
                    {
                        _tabs[i].Indicator.Selected = i == value;
                    }
                }
                TabChanged?.Invoke(this, new TabChangeEventArgs(_tabs[value].Tag));
            }
        }

        public event EventHandler<TabChangeEventArgs> TabChanged;

        public void Setup()
        {
            // This stub takes the first TabWidget found anywhere below the host and creates one
            // when none exists, whereas Android looks up the child with id android.R.id.tabs and
            // throws when it is missing.
            TabWidget = Find<TabWidget>(this);
            if (TabWidget == null)
            {
                TabWidget = new TabWidget(Context);
                AddView(TabWidget, 0);
            }
        }

        public TabSpec NewTabSpec(string tag) => new TabSpec(tag);

        public void AddTab(TabSpec spec)
        {
            var index = _tabs.Count;
            _tabs.Add(spec);
            if (spec.Indicator != null)
            {
                spec.Indicator.Click += (s, e) =>
                {
                    if (TabWidget.Enabled)
                    {
                        CurrentTab = index;
                    }
                };
                TabWidget.AddView(spec.Indicator);
            }
            var content = FindViewById(spec.ContentId);
            if (content != null && index != Math.Max(_currentTab, 0))
            {
                content.Visibility = ViewStates.Gone;
            }
            if (_currentTab < 0)
            {
                CurrentTab = 0;
            }
        }

        private static T Find<T>(ViewGroup group) where T : View
        {
            for (var i = 0; i < group.ChildCount; i++)
            {
                var child = group.GetChildAt(i);
                var found = child as T ?? (child is ViewGroup inner ? Find<T>(inner) : null);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public class TabSpec : Java.Lang.Object
        {
            internal TabSpec(string tag)
            {
                Tag = tag;
            }

            public string Tag { get; }

            internal View Indicator { get; private set; }

            internal int ContentId { get; private set; } = NoId;

            public TabSpec SetIndicator(View view)
            {
                Indicator = view;
                return this;
            }

            public TabSpec SetContent(int viewId)
            {
                ContentId = viewId;
                return this;
            }
        }

        public class TabChangeEventArgs : EventArgs
        {
            public TabChangeEventArgs(string tabId)
            {
                TabId = tabId;
            }

            public string TabId { get; }
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>A toast: Show records it in Android.Host.Popups.Toasts.</summary>
    public class Toast : Java.Lang.Object
    {
        private Toast(string text, ToastLength duration)
        {
            Text = text;
            Duration = duration;
        }

        public string Text { get; }

        public ToastLength Duration { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);

        public void Show()
        {
            lock (Popups.Toasts)
            {
                Popups.Toasts.Add(this);
            }
        }
    }
}
