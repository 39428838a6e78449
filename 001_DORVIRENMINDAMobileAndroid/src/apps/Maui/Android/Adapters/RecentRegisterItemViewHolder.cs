/*
 * Looks up the controls of one register-event row once, when the row is created: count, production
 * type, location, birth date, expander, edit and warning icons and a progress bar.
 * NaitOnlyRegisterEventsListAdapter inflates row_recent_event_group for it and sets these controls
 * on every bind. The layout must contain each id, because FindViewById returns null for a missing
 * one and binding would then fail.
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
    public class RecentRegisterItemViewHolder : GenericListItemViewHolder<RecentNaitOnlyRegisterDateGroupModel>
    {
        public TextView AnimalCount { get; }
        public RelativeLayout ClickableArea { get; }
        public TextView ProductionType { get; }
        public TextView Location { get; }
        public TextView BirthDate { get; }
        public ImageView Expander { get; }
        public ImageView Edit { get; }
        public ImageView Warning { get; }
        public ProgressBar InProgress { get; }

        public RecentRegisterItemViewHolder(View itemView) : base(itemView)
        {
            AnimalCount = itemView.FindViewById<TextView>(Resource.Id.animalCount);
            ClickableArea = itemView.FindViewById<RelativeLayout>(Resource.Id.clickable_area);
            ProductionType = itemView.FindViewById<TextView>(Resource.Id.production_type);
            Location = itemView.FindViewById<TextView>(Resource.Id.location);
            BirthDate = itemView.FindViewById<TextView>(Resource.Id.birth_date);
            Expander = itemView.FindViewById<ImageView>(Resource.Id.expander);
            Edit = itemView.FindViewById<ImageView>(Resource.Id.Edit);
            Warning = itemView.FindViewById<ImageView>(Resource.Id.Warning);
            InProgress = itemView.FindViewById<ProgressBar>(Resource.Id.InProgress);
        }

        /// <summary>
        /// Runtime constructor for wrapping an existing Java object, with JniHandleOwnership saying
        /// who owns the handle. It performs no lookups, so every control property stays null on
        /// holders built this way.
        /// </summary>
        protected RecentRegisterItemViewHolder(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
