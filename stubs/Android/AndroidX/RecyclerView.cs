// Stand-in of the Android host: AndroidX.RecyclerView. A layout pass on the UI thread has the layout
// manager create and bind a view holder for each item it shows and keep the item views (no recycling).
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
            var layout = _layoutManager ?? new LinearLayoutManager(Context) { Owner = this };
            layout.OnLayoutChildren(new Recycler(this), new State(_adapter?.ItemCount ?? 0));
        }

        /// <summary>Asks the layout manager to bring the item at this position into view.</summary>
        public void ScrollToPosition(int position) => _layoutManager?.ScrollToPosition(position);

        internal void RequestLayout()
        {
            if (!_layoutPending)
            {
                _layoutPending = true;
                UiThread.Post(Layout);
            }
        }

        /// <summary>Makes the item views: a view holder created and bound for the item at a position.</summary>
        public class Recycler : Java.Lang.Object
        {
            private readonly RecyclerView _owner;

            internal Recycler(RecyclerView owner)
            {
                _owner = owner;
            }

            public View GetViewForPosition(int position)
            {
                var adapter = _owner._adapter;
                var holder = adapter.OnCreateViewHolder(_owner, adapter.GetItemViewType(position));
                holder.Position = position;
                adapter.OnBindViewHolder(holder, position);
                holder.ItemView.Holder = holder;
                return holder.ItemView;
            }
        }

        /// <summary>What a layout pass works on: the adapter's item count.</summary>
        public class State : Java.Lang.Object
        {
            internal State(int itemCount)
            {
                ItemCount = itemCount;
            }

            public int ItemCount { get; }
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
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

        /// <summary>
        /// Places the item views. The stand-in draws no pixels, so views measure 0 by 0 and
        /// placing or offsetting them changes nothing on the screen the device host prints.
        /// </summary>
        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView Owner { get; set; }

            public int ChildCount => Owner?.ChildCount ?? 0;

            public int ItemCount => Owner?._adapter?.ItemCount ?? 0;

            public int Width => 0;

            public int Height => 0;

            public int PaddingLeft => 0;

            public int PaddingTop => 0;

            public int PaddingRight => 0;

            public int PaddingBottom => 0;

            public View GetChildAt(int index) => Owner?.GetChildAt(index);

            public int GetPosition(View view) => view?.Holder?.Position ?? -1;

            public abstract LayoutParams GenerateDefaultLayoutParams();

            public virtual bool CanScrollVertically() => false;

            /// <summary>Adds the item views; the recycler view has removed the old ones before a layout pass.</summary>
            public virtual void OnLayoutChildren(Recycler recycler, State state)
            {
            }

            public virtual int ScrollVerticallyBy(int dy, Recycler recycler, State state) => 0;

            public virtual void ScrollToPosition(int position)
            {
            }

            public void RequestLayout() => Owner?.RequestLayout();

            public void AddView(View child) => Owner?.AddView(child);

            public void DetachAndScrapAttachedViews(Recycler recycler) => Owner?.RemoveAllViews();

            public void MeasureChildWithMargins(View child, int widthUsed, int heightUsed)
            {
            }

            public int GetDecoratedMeasuredWidth(View child) => 0;

            public int GetDecoratedMeasuredHeight(View child) => 0;

            public void LayoutDecorated(View child, int left, int top, int right, int bottom)
            {
            }

            public void OffsetChildrenVertical(int dy)
            {
            }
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

    /// <summary>Lays every item out in order, one under the other.</summary>
    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }

        public override RecyclerView.LayoutParams GenerateDefaultLayoutParams()
        {
            return new RecyclerView.LayoutParams(RecyclerView.LayoutParams.MatchParent, RecyclerView.LayoutParams.WrapContent);
        }

        public override bool CanScrollVertically() => true;

        public override void OnLayoutChildren(RecyclerView.Recycler recycler, RecyclerView.State state)
        {
            for (var i = 0; i < state.ItemCount; i++)
            {
                AddView(recycler.GetViewForPosition(i));
            }
        }

        /// <summary>Every item is laid out and the device host prints them all: there is nothing to scroll.</summary>
        public void ScrollToPositionWithOffset(int position, int offset)
        {
        }

        public override void ScrollToPosition(int position)
        {
        }
    }
}
