/*
 * Binds recent removal-event date groups into a grouped RecyclerView list, with sections and the
 * item-click callback handled by GenericGroupedListAdapter. Rows using RecentRemovalItemViewHolder
 * are bound here, and any other holder goes to the base. On each bind the icons, spinner and
 * removal-type colour are reset. The count and removal type then come from RemovalGroup or, if
 * that is null, RemovalPendingGroup, and the indicators follow the group's EventStatus and the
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
    public class NaitOnlyRemovalEventsListAdapter : GenericGroupedListAdapter<GenericSectionModel<RecentNaitOnlyRemovalDateGroupModel>, RecentNaitOnlyRemovalDateGroupModel, RecentRemovalItemViewHolder>
    {
        public NaitOnlyRemovalEventsListAdapter(Activity context, List<GenericSectionModel<RecentNaitOnlyRemovalDateGroupModel>> sections, System.Action<RecentNaitOnlyRemovalDateGroupModel> onItemClicked)
          : base(context, sections, onItemClicked)
        {
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holder type selects between this row binding and the base class's binding.
            if (holder is RecentRemovalItemViewHolder recentItemViewHolder)
            {
                // GetChildItem maps the flat position to this row's date-group model.
                var item = GetChildItem(position) as GenericListModel<RecentNaitOnlyRemovalDateGroupModel>;
                // The holder is given the model it now shows, since the same holder is reused for
                // different rows.
                recentItemViewHolder.RowModel = item;
                BindView(recentItemViewHolder, item);
            }
            else
            {
                base.OnBindViewHolder(holder, position);
            }
        }

        protected override GenericListItemViewHolder<RecentNaitOnlyRemovalDateGroupModel> CreateItemViewHolder()
        {
            // Removal rows use their own layout, with a removal-type text instead of the register
            // fields; a null parent leaves the root's layout parameters unapplied.
            return new RecentRemovalItemViewHolder(_context.LayoutInflater.Inflate(Resource.Layout.row_recent_event_group_removal, null));
        }

        private void BindView(RecentRemovalItemViewHolder itemHolder, GenericListModel<RecentNaitOnlyRemovalDateGroupModel> item)
        {
            var dateRemovalGroup = item.Item;

            // Reset first because holders are recycled. For example, a row last bound while
            // Uploading would otherwise keep its spinner when reused for an Uploaded group.
            itemHolder.Edit.Visibility = ViewStates.Gone;
            itemHolder.Warning.Visibility = ViewStates.Gone;
            itemHolder.Expander.Visibility = ViewStates.Visible;
            itemHolder.InProgress.Visibility = ViewStates.Invisible;

            // Only the removal type changes colour, so it is the only text reset to black.
            itemHolder.RemovalType.SetTextColor(_context.Resources.GetColor(Resource.Color.black));

            // RemovalGroup wins when both groups are set; with neither, the row keeps only the
            // reset state.
            if (dateRemovalGroup.RemovalGroup != null)
            {
                itemHolder.AnimalCount.Text = dateRemovalGroup.RemovalGroup.AnimalSummary;
                itemHolder.RemovalType.Text = dateRemovalGroup.RemovalGroup.RemovalTypeSummary;

                // Statuses not listed fall through with the defaults.
                switch (dateRemovalGroup.RemovalGroup.Status)
                {
                    case EventStatus.Uploading:
                        // The spinner stands in for the expander, which stays Invisible so its
                        // space is kept.
                        itemHolder.Expander.Visibility = ViewStates.Invisible;
                        itemHolder.InProgress.Visibility = ViewStates.Visible;
                        break;
                    case EventStatus.Uploaded:
                        // An uploaded group's removal type is drawn in ghost_white.
                        itemHolder.RemovalType.SetTextColor(_context.Resources.GetColor(Resource.Color.ghost_white));
                        break;
                    case EventStatus.ReadyForUpload:
                    case EventStatus.Pending:

                        // The edit icon for unsent groups depends on the EditUnsentEvents feature;
                        // when it is off these rows keep the expander.
                        if(!FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents)) { break; }

                        itemHolder.Edit.Visibility = ViewStates.Visible;
                        itemHolder.Expander.Visibility = ViewStates.Gone;
                        itemHolder.InProgress.Visibility = ViewStates.Gone;

                        break;
                }
            }
            else if(dateRemovalGroup.RemovalPendingGroup != null)
            {
                itemHolder.AnimalCount.Text = dateRemovalGroup.RemovalPendingGroup.AnimalSummary;
                itemHolder.RemovalType.Text = dateRemovalGroup.RemovalPendingGroup.RemovalTypeSummary;

                // Pending groups show the warning icon and no expander or spinner, regardless of
                // status.
                itemHolder.Warning.Visibility = ViewStates.Visible;
                itemHolder.Expander.Visibility = ViewStates.Gone;
                itemHolder.InProgress.Visibility = ViewStates.Gone;
            }
        }
    }
}
