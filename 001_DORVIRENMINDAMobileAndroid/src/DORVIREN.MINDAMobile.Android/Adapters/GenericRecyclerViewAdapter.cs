/*
 * Base for flat RecyclerView lists with a single row type. SetData wraps each item in a
 * GenericListModel that carries its click and delete callbacks. Binding hands that model to the
 * row holder before the subclass's BindView fills in the row. Subclasses supply the holder and the
 * row binding.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Android.Views;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using AndroidView = Android.Views.View;
using System.Linq;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
	/// <summary>
	/// RecyclerViewAdapter for a generic flat list of items.
	/// </summary>
	public abstract class GenericRecyclerViewAdapter<I> : RecyclerView.Adapter
        where I : class
    {
        const int GROUP_ITEM_VIEW_TYPE = 0;

        public List<GenericListModel<I>> Items;
        protected Activity _context;

        Action<I> _onItemClicked;
        Action<I> _onDeleteItemClicked;

        public GenericRecyclerViewAdapter(Activity context, List<I> items, Action<I> onItemClicked = null, Action<I> onDeleteItemClicked = null)
        {
            _context = context;
            _onItemClicked = onItemClicked;
            _onDeleteItemClicked = onDeleteItemClicked;
            SetData(items);
        }

        public void SetData(List<I> items)
        {
            // Null callbacks are allowed, because each closure invokes them with ?. and captures
            // its own item.
            Items = items.Select(x => new GenericListModel<I>(x, () => _onItemClicked?.Invoke(x), () => _onDeleteItemClicked?.Invoke(x), GenericListItemType.Item)).ToList();
            NotifyDataSetChanged();
        }

        public override int ItemCount
        {
            get { return Items.Count; }
        }

        public override int GetItemViewType(int position)
        {
            // Every row uses the same view type, so any holder can be recycled for any position.
            return GROUP_ITEM_VIEW_TYPE;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return CreateItemViewHolder();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var itemModel = Items[position];
            // The cast requires CreateItemViewHolder to return a GenericListItemViewHolder<I>.
            // RowModel is set before BindView, so the holder's click handler uses this row's
            // model.
            var itemHolder = (GenericListItemViewHolder<I>)holder;
            itemHolder.RowModel = itemModel;
            BindView(itemHolder, itemModel);
        }

        protected abstract GenericListItemViewHolder<I> CreateItemViewHolder();
        protected abstract void BindView(GenericListItemViewHolder<I> itemHolder, GenericListModel<I> item);
    }
}
