/*
 * Shows the stored herd audits in a recycler list through the generic adapter, a text row each
 * with a visible Delete button. The item and delete actions are handed to the base, and Delete
 * calls the bound model's OnDeleteClick.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The herd audits on the phone: name, description and animals scanned, with a delete button.</summary>
    public class HerdAuditsListAdapter : GenericRecyclerViewAdapter<HerdAuditModel>
    {
        public HerdAuditsListAdapter(Activity context, List<HerdAuditModel> items, Action<HerdAuditModel> onItemClicked, Action<HerdAuditModel> onDeleteItemClicked)
            : base(context, items, onItemClicked, onDeleteItemClicked)
        {
        }

        protected override GenericListItemViewHolder<HerdAuditModel> CreateItemViewHolder()
        {
            var row = new TextRowViewHolder<HerdAuditModel>(_context.LayoutInflater.Inflate(Resource.Layout.text_row, null));
            row.Action.Text = "Delete";
            row.Action.Visibility = ViewStates.Visible;
            // Reads RowModel when the button is clicked, not when the holder is created, so a
            // reused holder acts on the audit it currently shows. Nothing happens if OnDeleteClick
            // is null.
            row.Action.Click += (s, e) => row.RowModel.OnDeleteClick?.Invoke();
            return row;
        }

        protected override void BindView(GenericListItemViewHolder<HerdAuditModel> itemHolder, GenericListModel<HerdAuditModel> item)
        {
            var audit = item.Item;
            // With 12 animals and the description "Spring", the detail is "Spring" and "12 animals
            // scanned" on two lines; without a description it is only the count line.
            var animals = $"{audit.AnimalCount} animal{(audit.AnimalCount == 1 ? string.Empty : "s")} scanned";

            ((TextRowViewHolder<HerdAuditModel>)itemHolder).Bind(audit.Name, string.IsNullOrEmpty(audit.Description) ? animals : $"{audit.Description}\n{animals}");
        }
    }
}
