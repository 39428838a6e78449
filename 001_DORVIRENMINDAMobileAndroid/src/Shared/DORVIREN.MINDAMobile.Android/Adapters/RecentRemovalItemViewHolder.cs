/*
 * Looks up the controls of one removal-event row by resource id once, when the row is created, so
 * that binding in NaitOnlyRemovalEventsListAdapter can set the count, removal type, expander, edit
 * and warning icons and progress bar without further lookups. The inflated layout must contain
 * each id; FindViewById returns null for any that is missing.
 */
using DORVIREN.MINDAMobile.Android.Views;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Android.Widget;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class RecentRemovalItemViewHolder : GenericListItemViewHolder<RecentNaitOnlyRemovalDateGroupModel>
    {
        public TextView AnimalCount { get; }
        public RelativeLayout ClickableArea { get; }
        public TextView RemovalType { get; }
        public ImageView Expander { get; }
        public ImageView Edit { get; }
        public ImageView Warning { get; }
        public ProgressBar InProgress { get; }

        public RecentRemovalItemViewHolder(View itemView) : base(itemView)
        {
            AnimalCount = itemView.FindViewById<TextView>(Resource.Id.animalCount);
            ClickableArea = itemView.FindViewById<RelativeLayout>(Resource.Id.clickable_area);
            RemovalType = itemView.FindViewById<TextView>(Resource.Id.removal_type);
            Expander = itemView.FindViewById<ImageView>(Resource.Id.expander);
            Edit = itemView.FindViewById<ImageView>(Resource.Id.Edit);
            Warning = itemView.FindViewById<ImageView>(Resource.Id.Warning);
            InProgress = itemView.FindViewById<ProgressBar>(Resource.Id.InProgress);
        }

        /// <summary>
        /// Runtime constructor used when Android wraps an existing Java object; JniHandleOwnership
        /// says who owns the handle. No lookups happen here, so every view property stays null.
        /// </summary>
        protected RecentRemovalItemViewHolder(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
