/*
 * Flattens a list of sections into one RecyclerView list of header rows, item rows and optional
 * empty-section message rows. SetData rebuilds the flat list and an item-to-position map, then
 * notifies the view. GetItemViewType maps each flat entry to a view type, OnCreateViewHolder
 * builds the matching holder, and OnBindViewHolder fills it from the entry at that position. Item
 * rows reach the constructor's click callback through their row model, and subclasses can swap in
 * their own holders by overriding the two create methods.
 */
using System.Collections.Generic;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Android.Views;
using DORVIREN.MINDAMobile.Core.ViewModels;
using AndroidView = Android.Views.View;
using System;
using System.Linq;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
	/// <summary>
	/// RecyclerViewAdapter for generic sections and section headings.
	/// </summary>
	public class GenericGroupedListAdapter<S, I, H> : RecyclerView.Adapter
		where S : GenericSectionModel<I>
        where I : class
        where H : GenericListItemViewHolder<I>
    {
        const int GROUP_HEADER_VIEW_TYPE = 0;
        const int GROUP_ITEM_VIEW_TYPE = 1;
        const int EMPTY_SECTION_MESSAGE_VIEW_TYPE = 2;

        public List<S> Sections;
        protected Activity _context;

        Action<I> _onItemClicked;
        Func<string> _getEmptySectionMessage;

        /// <summary>
        /// This is the flat list the RecyclerView reads: position n here is adapter position n.
        /// </summary>
        List<GenericListModelBase> _items = new List<GenericListModelBase>();

        /// <summary>
        /// Maps each item to its flat position, so GetItemPosition needs no search. SetData
        /// rebuilds it together with _items.
        /// </summary>
        Dictionary<I, int> _rowIndexCache = new Dictionary<I, int>();

        public GenericGroupedListAdapter(Activity context, List<S> sections, Action<I> onItemClicked, Func<string> getEmptySectionMessage = null)
        {
            _context = context;
            _onItemClicked = onItemClicked;
            _getEmptySectionMessage = getEmptySectionMessage;
            SetData(sections);
        }

        /// <summary>
        /// Returns null for an item that is not in any of the current sections.
        /// </summary>
        public int? GetItemPosition(I item)
        {
            if (!_rowIndexCache.ContainsKey(item))
            {
                return null;
            }
            return _rowIndexCache[item];
        }

        public void SetData(List<S> sections)
        {
            Sections = sections;
            _items.Clear();
            _rowIndexCache.Clear();

            // Example: section A has a shown header and items a1 and a2, and section B is empty
            // and has a message provider. The result is [header A, a1, a2, header B, message],
            // with a1 cached at 1 and a2 at 2.
            Sections.ForEach(group =>
            {
                if (!group.HideHeader)
                {
                    _items.Add(new GenericListModel<string>(group.Header, null, GenericListItemType.Header));
                }
                if (group.Items.Count == 0)
                {
                    // An empty section with no message provider adds no rows of its own, only its
                    // header if that is shown.
                    if(_getEmptySectionMessage != null)
                    {
                        var message = _getEmptySectionMessage();
                        _items.Add(new GenericListModel<string>(message, null, GenericListItemType.EmptySectionMessage));
                    }
                }
                else
                {
                    // Each item's click closure calls the current callback with that item. A null
                    // callback makes the click do nothing.
                    var items = group.Items.Select(x => new GenericListModel<I>(x, () => _onItemClicked?.Invoke(x), GenericListItemType.Item)).ToList();
                    var i = _items.Count;
                    _items.AddRange(items);
                    for(var j = 0; j < items.Count; j++)
                    {
                        // Dictionary.Add throws if the same item, compared by its Equals, appears
                        // twice across the sections.
                        _rowIndexCache.Add(items[j].Item, i + j);
                    }
                }
            });

            NotifyDataSetChanged();
        }

        public override int ItemCount
        {
            get { return _items.Count; }
        }

        protected GenericListModelBase GetChildItem(int childPosition)
        {
            return _items[childPosition];
        }

        public override int GetItemViewType(int position)
        {
            switch(_items[position].Type)
            {
                case GenericListItemType.Header:
                    return GROUP_HEADER_VIEW_TYPE;
                case GenericListItemType.EmptySectionMessage:
                    return EMPTY_SECTION_MESSAGE_VIEW_TYPE;
                default:
                    return GROUP_ITEM_VIEW_TYPE;
            }
        }

        /// <summary>
        /// Empty-message rows are bound through this header branch, because OnCreateViewHolder
        /// builds them as header holders.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var headerHolder = holder as GenericListHeaderViewHolder;
            if(headerHolder != null)
            {
                var headerModel = GetChildItem(position) as GenericListModel<string>;
                headerHolder.Header.Text = headerModel.Item;
                return;
            }
            var itemHolder = holder as GenericListItemViewHolder<I>;
            if(itemHolder != null)
            {
                var itemModel = GetChildItem(position) as GenericListModel<I>;
                itemHolder.RowModel = itemModel;
                return;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == GROUP_HEADER_VIEW_TYPE)
            {
                return CreateHeaderViewHolder();
            }
            if (viewType == GROUP_ITEM_VIEW_TYPE)
            {
                return CreateItemViewHolder();
            }
            // Any other view type is the empty-section message. Its layout must contain a text
            // view with the header's id, because the header holder looks that id up.
            return new GenericListHeaderViewHolder(_context.LayoutInflater.Inflate(Resource.Layout.GenericGroupedListEmptyMessageRow, null));
        }

        protected virtual GenericListHeaderViewHolder CreateHeaderViewHolder()
        {
            return new GenericListHeaderViewHolder(_context.LayoutInflater.Inflate(Resource.Layout.GenericGroupedListHeaderRow, null));
        }

        protected virtual GenericListItemViewHolder<I> CreateItemViewHolder()
        {
            return new GenericListItemViewHolder<I>(_context.LayoutInflater.Inflate(Resource.Layout.GenericGroupedListItemRow, null));
        }
    }

    public class GenericListHeaderViewHolder : RecyclerView.ViewHolder
    {
        public TextView Header { get; private set; }

        public GenericListHeaderViewHolder(View itemView)
            : base(itemView)
        {
            Header = itemView.FindViewById<TextView>(Resource.Id.GroupListItemHeaderTextView);
        }

        /// <summary>
        /// This constructor is used by the Xamarin runtime when it wraps an existing Java object.
        /// </summary>
        protected GenericListHeaderViewHolder(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public class GenericListItemViewHolder<I> : RecyclerView.ViewHolder
    {
        public GenericListModel<I> RowModel { get; set; }

        public GenericListItemViewHolder(View itemView)
            : base(itemView)
        {
            // The click reads RowModel when it happens, so a recycled holder calls the model it
            // was most recently bound to.
            itemView.Click += (s, e) => RowModel.OnClick();
        }

        protected GenericListItemViewHolder(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
