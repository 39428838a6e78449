/*
 * Looks up, once per inflated group row, the child views that GroupsListAdapter sets when binding
 * a GroupModel. It keeps them as properties so binding does not search the view tree again. The
 * row layout must contain each listed id, because FindViewById returns null for any id that is
 * missing.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class GroupsItemViewHolder : GenericListItemViewHolder<GroupModel>
    {
        public TextView GroupName { get; }
        public TextView AnimalCountLabel { get; }
        public RelativeLayout ClickableArea { get; }
        public ProgressBar UploadInProgress { get; }
        public ImageView Expand { get; }
        public ImageView GroupIcon { get; }
        public View DisableOverlay { get; }
        /// <summary>
        /// Switch alone has a setter, so it can be replaced after construction; the other
        /// references are fixed.
        /// </summary>
        public Switch Switch { get; set; }
        public ImageView Edit { get; }


        public GroupsItemViewHolder(View itemView)
            : base(itemView)
        {
            GroupName = itemView.FindViewById<TextView>(Resource.Id.RowText);
            AnimalCountLabel = itemView.FindViewById<TextView>(Resource.Id.AnimalCountLabel);
            ClickableArea = itemView.FindViewById<RelativeLayout>(Resource.Id.ClickableArea);
            UploadInProgress = itemView.FindViewById<ProgressBar>(Resource.Id.UploadInProgressSpinner);
            Expand = itemView.FindViewById<ImageView>(Resource.Id.EditListRowIcon);
            GroupIcon = itemView.FindViewById<ImageView>(Resource.Id.GroupRowIcon);
            DisableOverlay = itemView.FindViewById(Resource.Id.DisableOverlay);
            Switch = itemView.FindViewById<Switch>(Resource.Id.Switch);
            Edit = itemView.FindViewById<ImageView>(Resource.Id.EditGroupButton);
        }

        /// <summary>
        /// Constructor the Xamarin.Android runtime uses to wrap an existing Java object from its
        /// JNI handle. It leaves every view property unset.
        /// </summary>
        protected GroupsItemViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
