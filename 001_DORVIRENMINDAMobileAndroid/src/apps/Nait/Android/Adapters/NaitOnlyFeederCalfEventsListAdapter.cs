/*
 * Binds recent feeder-calf event date groups into a grouped RecyclerView list, passing the
 * sections and item-click callback to GenericGroupedListAdapter. Rows with a
 * RecentFeederCalfItemViewHolder are bound here, and any other holder goes to the base class.
 * BindView first resets icons, spinner and colours, then fills the texts from FeederCalfGroup or,
 * if that is null, FeederCalfPendingGroup, and sets the indicators from the group's EventStatus
 * and the EditUnsentEvents feature flag.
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
    public class NaitOnlyFeederCalfEventsListAdapter : GenericGroupedListAdapter<GenericSectionModel<RecentNaitOnlyFeederCalfDateGroupModel>, RecentNaitOnlyFeederCalfDateGroupModel, RecentFeederCalfItemViewHolder>
    {
        public NaitOnlyFeederCalfEventsListAdapter(Activity context, List<GenericSectionModel<RecentNaitOnlyFeederCalfDateGroupModel>> sections, System.Action<RecentNaitOnlyFeederCalfDateGroupModel> onItemClicked)
          : base(context, sections, onItemClicked)
        {
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The holder's type decides whether this adapter binds the row itself.
            if (holder is RecentFeederCalfItemViewHolder recentItemViewHolder)
            {
                var item = GetChildItem(position) as GenericListModel<RecentNaitOnlyFeederCalfDateGroupModel>;
                // The holder keeps the model it currently shows; it is replaced on each bind
                // because holders are recycled.
                recentItemViewHolder.RowModel = item;
                BindView(recentItemViewHolder, item);
            }
            else
            {
                base.OnBindViewHolder(holder, position);
            }
        }

        protected override GenericListItemViewHolder<RecentNaitOnlyFeederCalfDateGroupModel> CreateItemViewHolder()
        {
            // With a null parent, layout parameters on the row's root element are not applied.
            return new RecentFeederCalfItemViewHolder(_context.LayoutInflater.Inflate(Resource.Layout.row_recent_event_group, null));
        }

        private void BindView(RecentFeederCalfItemViewHolder itemHolder, GenericListModel<RecentNaitOnlyFeederCalfDateGroupModel> item)
        {
            var dateRecentNaitOnlyFeedearCalfDateGroupModel = item.Item;

            // Holders are reused for other rows, so each bind starts from the default look:
            // expander shown, edit and warning hidden, spinner Invisible. Without this reset,
            // icons left by an earlier row's status would stay visible.
            itemHolder.Edit.Visibility = ViewStates.Gone;
            itemHolder.Warning.Visibility = ViewStates.Gone;
            itemHolder.Expander.Visibility = ViewStates.Visible;
            itemHolder.InProgress.Visibility = ViewStates.Invisible;
            // The layout is shared with register rows, but this binding never fills production
            // type, so the view is hidden while still keeping its space.
            itemHolder.ProductionType.Visibility = ViewStates.Invisible;

            itemHolder.BirthDate.SetTextColor(_context.Resources.GetColor(Resource.Color.black));
            itemHolder.Location.SetTextColor(_context.Resources.GetColor(Resource.Color.black));

            // When both groups are set, FeederCalfGroup wins; when neither is, only the reset
            // above is applied.
            if (dateRecentNaitOnlyFeedearCalfDateGroupModel.FeederCalfGroup != null)
            {
                itemHolder.AnimalCount.Text = dateRecentNaitOnlyFeedearCalfDateGroupModel.FeederCalfGroup.AnimalSummary;
                itemHolder.BirthDate.Text = dateRecentNaitOnlyFeedearCalfDateGroupModel.FeederCalfGroup.BirthDateSummary;
                itemHolder.Location.Text = dateRecentNaitOnlyFeedearCalfDateGroupModel.FeederCalfGroup.LocationSummary;

                // Statuses not listed keep the defaults.
                switch (dateRecentNaitOnlyFeedearCalfDateGroupModel.FeederCalfGroup.Status)
                {
                    case EventStatus.Uploading:
                        // Invisible keeps the expander's space in the layout while the spinner
                        // shows.
                        itemHolder.Expander.Visibility = ViewStates.Invisible;
                        itemHolder.InProgress.Visibility = ViewStates.Visible;
                        break;
                    case EventStatus.Uploaded:
                        // Uploaded rows draw their texts in ghost_white instead of black.
                        itemHolder.ProductionType.SetTextColor(_context.Resources.GetColor(Resource.Color.ghost_white));
                        itemHolder.BirthDate.SetTextColor(_context.Resources.GetColor(Resource.Color.ghost_white));
                        itemHolder.Location.SetTextColor(_context.Resources.GetColor(Resource.Color.ghost_white));
                        break;
                    case EventStatus.ReadyForUpload:
                    case EventStatus.Pending:

                        // With EditUnsentEvents off, ReadyForUpload and Pending rows keep the
                        // default look. With it on, the edit icon replaces both the expander and
                        // the spinner.
                        if(!FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents)) { break; }

                        itemHolder.Edit.Visibility = ViewStates.Visible;
                        itemHolder.Expander.Visibility = ViewStates.Gone;
                        itemHolder.InProgress.Visibility = ViewStates.Gone;

                        break;
                }
            }
            else if(dateRecentNaitOnlyFeedearCalfDateGroupModel.FeederCalfPendingGroup != null)
            {
                itemHolder.AnimalCount.Text = dateRecentNaitOnlyFeedearCalfDateGroupModel.FeederCalfPendingGroup.AnimalSummary;
                itemHolder.BirthDate.Text = dateRecentNaitOnlyFeedearCalfDateGroupModel.FeederCalfPendingGroup.BirthDateSummary;
                itemHolder.Location.Text = dateRecentNaitOnlyFeedearCalfDateGroupModel.FeederCalfPendingGroup.LocationSummary;

                // A pending group gets the warning icon and no expander or spinner; its status is
                // not consulted.
                itemHolder.Warning.Visibility = ViewStates.Visible;
                itemHolder.Expander.Visibility = ViewStates.Gone;
                itemHolder.InProgress.Visibility = ViewStates.Gone;
            }
        }
    }
}
