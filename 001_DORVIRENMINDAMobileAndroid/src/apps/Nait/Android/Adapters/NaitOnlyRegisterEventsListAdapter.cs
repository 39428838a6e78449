/*
 * Binds recent register-event date groups into a grouped RecyclerView list on top of
 * GenericGroupedListAdapter, which receives the sections and the item-click callback.
 * OnBindViewHolder binds rows held by RecentRegisterItemViewHolder and gives every other holder to
 * the base class. Each bind resets icons, spinner and text colours. It then fills the count,
 * production type, birth date and location from RegisterGroup or, if that is null,
 * RegisterPendingGroup, and chooses the indicators from the group's status and the
 * EditUnsentEvents feature flag.
 */
using Android.Content;
using Android.Views;
using Android.OS;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Android.Fragments;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Android.Activities;
using DORVIREN.MINDAMobile.Core.Utilities;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Android.Views;
using Android.App;
using DORVIREN.MINDAMobile.Android.Utilities;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class NaitOnlyRegisterEventsListAdapter : GenericGroupedListAdapter<GenericSectionModel<RecentNaitOnlyRegisterDateGroupModel>, RecentNaitOnlyRegisterDateGroupModel, RecentRegisterItemViewHolder>
    {
        public NaitOnlyRegisterEventsListAdapter(Activity context, List<GenericSectionModel<RecentNaitOnlyRegisterDateGroupModel>> sections, System.Action<RecentNaitOnlyRegisterDateGroupModel> onItemClicked)
          : base(context, sections, onItemClicked)
        {
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Only holders of this row type are bound here; other view types keep the base
            // binding.
            if (holder is RecentRegisterItemViewHolder recentItemViewHolder)
            {
                // GetChildItem turns the flat adapter position into this row's model.
                var item = GetChildItem(position) as GenericListModel<RecentNaitOnlyRegisterDateGroupModel>;
                // The model is stored on the holder so it matches what the recycled holder now
                // displays.
                recentItemViewHolder.RowModel = item;
                BindView(recentItemViewHolder, item);
            }
            else
            {
                base.OnBindViewHolder(holder, position);
            }
        }

        protected override GenericListItemViewHolder<RecentNaitOnlyRegisterDateGroupModel> CreateItemViewHolder()
        {
            // Inflated with a null parent, so the root's layout parameters are ignored.
            return new RecentRegisterItemViewHolder(_context.LayoutInflater.Inflate(Resource.Layout.row_recent_event_group, null));
        }

        private void BindView(RecentRegisterItemViewHolder itemHolder, GenericListModel<RecentNaitOnlyRegisterDateGroupModel> item)
        {
            var dateRegisterGroup = item.Item;

            // A recycled holder still carries the previous row's icons and colours. Resetting them
            // here means a Pending row followed by an Uploaded one does not keep the edit icon or
            // the black text.
            itemHolder.Edit.Visibility = ViewStates.Gone;
            itemHolder.Warning.Visibility = ViewStates.Gone;
            itemHolder.Expander.Visibility = ViewStates.Visible;
            itemHolder.InProgress.Visibility = ViewStates.Invisible;

            itemHolder.ProductionType.SetTextColor(_context.Resources.GetColor(Resource.Color.black));
            itemHolder.BirthDate.SetTextColor(_context.Resources.GetColor(Resource.Color.black));
            itemHolder.Location.SetTextColor(_context.Resources.GetColor(Resource.Color.black));

            // RegisterGroup takes precedence over RegisterPendingGroup; if both are null only the
            // reset is applied.
            if (dateRegisterGroup.RegisterGroup != null)
            {
                itemHolder.AnimalCount.Text = dateRegisterGroup.RegisterGroup.AnimalSummary;
                itemHolder.ProductionType.Text = dateRegisterGroup.RegisterGroup.RegisterSummary;
                itemHolder.BirthDate.Text = dateRegisterGroup.RegisterGroup.BirthDateSummary;
                itemHolder.Location.Text = dateRegisterGroup.RegisterGroup.LocationSummary;

                // Any status not listed leaves the reset state unchanged.
                switch (dateRegisterGroup.RegisterGroup.Status)
                {
                    case EventStatus.Uploading:
                        // While uploading, the spinner replaces the expander, and Invisible keeps
                        // the expander's layout space.
                        itemHolder.Expander.Visibility = ViewStates.Invisible;
                        itemHolder.InProgress.Visibility = ViewStates.Visible;
                        break;
                    case EventStatus.Uploaded:
                        // Uploaded rows switch their three detail texts from black to ghost_white.
                        itemHolder.ProductionType.SetTextColor(_context.Resources.GetColor(Resource.Color.ghost_white));
                        itemHolder.BirthDate.SetTextColor(_context.Resources.GetColor(Resource.Color.ghost_white));
                        itemHolder.Location.SetTextColor(_context.Resources.GetColor(Resource.Color.ghost_white));
                        break;
                    case EventStatus.ReadyForUpload:
                    case EventStatus.Pending:

                        // The edit icon appears for unsent events only when EditUnsentEvents is
                        // enabled; otherwise these rows look like the default.
                        if(!FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents)) { break; }

                        itemHolder.Edit.Visibility = ViewStates.Visible;
                        itemHolder.Expander.Visibility = ViewStates.Gone;
                        itemHolder.InProgress.Visibility = ViewStates.Gone;

                        break;
                }
            }
            else if(dateRegisterGroup.RegisterPendingGroup != null)
            {
                itemHolder.AnimalCount.Text = dateRegisterGroup.RegisterPendingGroup.AnimalSummary;
                itemHolder.ProductionType.Text = dateRegisterGroup.RegisterPendingGroup.RegisterSummary;
                itemHolder.BirthDate.Text = dateRegisterGroup.RegisterPendingGroup.BirthDateSummary;
                itemHolder.Location.Text = dateRegisterGroup.RegisterPendingGroup.LocationSummary;

                // Pending groups always show the warning icon and hide the expander and spinner;
                // their status is not checked.
                itemHolder.Warning.Visibility = ViewStates.Visible;
                itemHolder.Expander.Visibility = ViewStates.Gone;
                itemHolder.InProgress.Visibility = ViewStates.Gone;
            }
        }
    }
}
