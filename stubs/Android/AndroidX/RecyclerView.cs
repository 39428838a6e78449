// Stand-in of the Android host: AndroidX.RecyclerView. A layout pass on the UI thread creates and
// binds a view holder for every item and keeps the item views as children (no recycling).
using Android.Content;
using Android.Host;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        private Adapter _adapter;
        private LayoutManager _layoutManager;
        private OnScrollListener _scrollListener;
        private readonly RecycledViewPool _pool = new RecycledViewPool();
        private bool _layoutPending;

        public RecyclerView(Context context) : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetAdapter(Adapter adapter)
        {
            _adapter = adapter;
            adapter?.Observe(RequestLayout);
            RequestLayout();
        }

        public LayoutManager GetLayoutManager() => _layoutManager;

        public void SetLayoutManager(LayoutManager layout)
        {
            _layoutManager = layout;
            layout.Owner = this;
            RequestLayout();
        }

        public RecycledViewPool GetRecycledViewPool() => _pool;

        public void SetOnScrollListener(OnScrollListener listener) => _scrollListener = listener;

        /// <summary>A scroll by the user: tells the scroll listener the new state (0 idle, 1 dragging).</summary>
        public void Scroll(int newState) => _scrollListener?.OnScrollStateChanged(this, newState);

        /// <summary>Rebuilds the item views from the adapter now (the device host calls it before reading rows).</summary>
        public void Layout()
        {
            _layoutPending = false;
            RemoveAllViews();
            for (var i = 0; _adapter != null && i < _adapter.ItemCount; i++)
            {
                var holder = _adapter.OnCreateViewHolder(this, _adapter.GetItemViewType(i));
                holder.Position = i;
                _adapter.OnBindViewHolder(holder, i);
                holder.ItemView.Holder = holder;
                AddView(holder.ItemView);
            }
        }

        /// <summary>Every item is laid out and the device host prints them all: there is nothing to scroll.</summary>
        public void ScrollToPosition(int position)
        {
        }

        private void RequestLayout()
        {
            if (!_layoutPending)
            {
                _layoutPending = true;
                UiThread.Post(Layout);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            private event Action Changed;

            protected Adapter()
            {
            }

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position) => 0;

            public virtual long GetItemId(int position) => -1;

            public void NotifyDataSetChanged() => Changed?.Invoke();

            public void NotifyItemChanged(int position) => Changed?.Invoke();

            internal void Observe(Action changed) => Changed += changed;
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            protected ViewHolder(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
            {
            }

            public View ItemView { get; }

            internal int Position { get; set; } = -1;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView Owner { get; set; }

            public int ChildCount => Owner?.ChildCount ?? 0;

            public View GetChildAt(int index) => Owner?.GetChildAt(index);

            public int GetPosition(View view) => view?.Holder?.Position ?? -1;
        }

        public class RecycledViewPool : Java.Lang.Object
        {
            public void SetMaxRecycledViews(int viewType, int max)
            {
            }
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
            }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }

        /// <summary>There is no scrolling on the stand-in: every item is laid out.</summary>
        public void ScrollToPositionWithOffset(int position, int offset)
        {
        }
    }
}
