// Stand-in of the Android host: adapters and adapter views (ListView, GridView, Spinner).
// A layout pass on the UI thread asks the adapter for every row's view and keeps them as children;
// PerformItemClick raises ItemClick, a new selection raises ItemSelected on the next layout pass.
using Android.Content;
using Android.Host;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);

        /// <summary>
        /// Takes a plain callback, where Android's RegisterDataSetObserver takes a DataSetObserver.
        /// </summary>
        void RegisterDataSetObserver(Action changed);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        private event Action Changed;

        public abstract int Count { get; }

        public virtual int ViewTypeCount => 1;

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual int GetItemViewType(int position) => 0;

        public virtual void NotifyDataSetChanged() => Changed?.Invoke();

        public void RegisterDataSetObserver(Action changed) => Changed += changed;
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => null;
    }

    /// <summary>Shows each item's ToString() in the text view of the row layout it was given.</summary>
    public class ArrayAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly int _resource;
        private readonly IList<object> _items;

        public ArrayAdapter(Context context, int resource, System.Collections.IEnumerable items)
        {
            _context = context;
            _resource = resource;
            _items = items.Cast<object>().ToList();
        }

        public override int Count => _items.Count;

        internal object ItemAt(int position) => _items[position];

        public override Java.Lang.Object GetItem(int position) => new Java.Lang.String(_items[position]?.ToString());

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(_context).Inflate(_resource, parent, false);
            // When the root of the row layout is not a TextView, this stub looks for the Text1 id
            // and then for the first TextView in the tree. Android's ArrayAdapter, when built with
            // only a resource id, needs the whole row to be a TextView and throws
            // IllegalStateException otherwise.
            var text = view as TextView ?? (view as ViewGroup)?.FindViewById<TextView>(Android.Resource.Id.Text1) ?? FirstText(view);
            if (text != null)
            {
                text.Text = _items[position]?.ToString();
            }
            return view;
        }

        private static TextView FirstText(View view)
        {
            if (view is TextView text)
            {
                return text;
            }
            var group = view as ViewGroup;
            for (var i = 0; group != null && i < group.ChildCount; i++)
            {
                var found = FirstText(group.GetChildAt(i));
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource, IList<T> items) : base(context, resource, items)
        {
        }

        public ArrayAdapter(Context context, int resource, T[] items) : base(context, resource, items)
        {
        }

        public new T GetItem(int position) => (T)ItemAt(position);
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2
    }

    public enum ScrollState
    {
        Idle = 0,
        TouchScroll = 1
    }

    public abstract class AdapterView : ViewGroup
    {
        private int _selectedPosition = -1;
        private int _reportedPosition = -1;
        private bool _layoutPending;

        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal abstract IAdapter RawAdapter { get; }

        internal virtual IEnumerable<View> ExtraViews => Enumerable.Empty<View>();

        public int Count => RawAdapter?.Count ?? 0;

        public int SelectedItemPosition => _selectedPosition;

        public View SelectedView => _selectedPosition < 0 ? null : GetChildAt(_selectedPosition);

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public Java.Lang.Object GetItemAtPosition(int position) => RawAdapter?.GetItem(position);

        public virtual void SetSelection(int position)
        {
            _selectedPosition = position;
            RequestLayout();
        }

        /// <summary>A tap on row <paramref name="position"/>: raises ItemClick; true when a handler ran.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
            {
                return false;
            }
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        /// <summary>Rebuilds the rows from the adapter now (the device host calls it before reading rows).</summary>
        public void Layout()
        {
            _layoutPending = false;
            RemoveAllViews();
            var adapter = RawAdapter;
            for (var i = 0; adapter != null && i < adapter.Count; i++)
            {
                // Every row is built on each pass, and GetView always gets a null convertView.
                // Android builds only the rows on screen and hands recycled views back to GetView.
                // So ViewTypeCount and GetItemViewType are never read here.
                AddView(adapter.GetView(i, null, this));
            }
            foreach (var extra in ExtraViews)
            {
                AddView(extra);
            }
            if (_selectedPosition >= Count)
            {
                _selectedPosition = Count - 1;
            }
            if (_selectedPosition != _reportedPosition)
            {
                _reportedPosition = _selectedPosition;
                // When the selection drops to -1, this stub raises nothing, where Android reports
                // onNothingSelected to the selection listener.
                if (_selectedPosition >= 0)
                {
                    ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(_selectedPosition), _selectedPosition, adapter.GetItemId(_selectedPosition)));
                }
            }
        }

        internal void RequestLayout()
        {
            if (!_layoutPending)
            {
                _layoutPending = true;
                UiThread.Post(Layout);
            }
        }

        internal void AdapterChanged(IAdapter adapter)
        {
            adapter?.RegisterDataSetObserver(RequestLayout);
            RequestLayout();
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        private T _adapter;

        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual T Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                AdapterChanged(value);
            }
        }

        internal override IAdapter RawAdapter => _adapter;
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        private readonly HashSet<int> _checked = new HashSet<int>();

        protected AbsListView(Context context) : base(context)
        {
        }

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ChoiceMode ChoiceMode { get; set; }

        /// <summary>The host lays out every row, so the first row shown is always the first.</summary>
        public int FirstVisiblePosition => 0;

        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        public void SetItemChecked(int position, bool value)
        {
            if (ChoiceMode == ChoiceMode.None)
            {
                return;
            }
            if (ChoiceMode == ChoiceMode.Single && value)
            {
                _checked.Clear();
            }
            if (value)
            {
                _checked.Add(position);
            }
            else
            {
                _checked.Remove(position);
            }
        }

        public bool IsItemChecked(int position) => _checked.Contains(position);

        public void ClearChoices() => _checked.Clear();

        public void InvalidateViews() => RequestLayout();

        public virtual int GetPositionForView(View view)
        {
            while (view != null && view.Parent != this)
            {
                view = view.Parent as View;
            }
            for (var i = 0; view != null && i < ChildCount; i++)
            {
                if (GetChildAt(i) == view)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>A scroll by the user: raises ScrollStateChanged.</summary>
        public void Scroll(ScrollState state) => ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, state));

        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState)
            {
                View = view;
                ScrollState = scrollState;
            }

            public AbsListView View { get; }

            public ScrollState ScrollState { get; }
        }
    }

    public class ListView : AbsListView
    {
        private readonly List<View> _footers = new List<View>();

        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal override IEnumerable<View> ExtraViews => _footers;

        public void AddFooterView(View view)
        {
            _footers.Add(view);
            RequestLayout();
        }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context)
        {
        }

        public GridView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// The value is only stored, and the rows stay one sequence of children. Android's GridView
        /// lays its rows out in this many columns.
        /// </summary>
        public int NumColumns { get; set; } = 1;
    }

    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        public Spinner(Context context) : base(context)
        {
        }

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetSelection(int position, bool animate) => SetSelection(position);

        public override ISpinnerAdapter Adapter
        {
            get => base.Adapter;
            set
            {
                base.Adapter = value;
                SetSelection(value != null && value.Count > 0 ? 0 : -1);
            }
        }
    }
}
