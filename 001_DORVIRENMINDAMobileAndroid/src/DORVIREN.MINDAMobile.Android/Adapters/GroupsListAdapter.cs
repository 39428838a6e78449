/*
 * Binds group rows in a sectioned RecyclerView list built on GenericGroupedListAdapter. It swaps
 * in GroupsItemViewHolder with the GroupRow layout and tints section headers mid-gray.
 * OnBindViewHolder catches group holders, stores the row model on them, and sets the icon, name,
 * animal count and which trailing control shows. Other holders, such as headers, fall through to
 * the base binding. Two constructor flags choose the row mode: switches, an expand arrow on every
 * group, or a default mode where interest and set type decide.
 */
using Android.App;
using Android.Views;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Android.Utils;
using System;
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class GroupsListAdapter : GenericGroupedListAdapter<GenericSectionModel<GroupModel>, GroupModel, GroupsItemViewHolder>
    {
        private readonly bool _showSwitches;
        private readonly bool _allowSelectingAny;

        public GroupsListAdapter(Activity context, List<GenericSectionModel<GroupModel>> sections,
            Action<GroupModel> onItemClicked, Func<string> getEmptySectionMessage = null, bool showSwitches = false, bool allowSelectingAny = false)
            : base(context, sections, onItemClicked, getEmptySectionMessage)
        {
            _showSwitches = showSwitches;
            _allowSelectingAny = allowSelectingAny;
        }

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder,
            int position)
        {
            if (holder is GroupsItemViewHolder groupHolder)
            {
                // GetChildItem maps the adapter position to its entry. The as cast gives null if
                // that entry is not a GenericListModel<GroupModel>.
                var item = GetChildItem(position) as GenericListModel<GroupModel>;
                groupHolder.RowModel = item;
                BindView(groupHolder, item);
                return;
            }

            base.OnBindViewHolder(holder, position);
        }

        protected override GenericListHeaderViewHolder CreateHeaderViewHolder()
        {
            var header =  base.CreateHeaderViewHolder();
            header.Header.SetTextColor(_context.Resources.GetColor(Resource.Color.midgray));
            return header;
        }

        protected override GenericListItemViewHolder<GroupModel> CreateItemViewHolder()
        {
            return new GroupsItemViewHolder(_context.LayoutInflater.Inflate(Resource.Layout.GroupRow, null));
        }

        private void BindView(GroupsItemViewHolder itemHolder, GenericListModel<GroupModel> item)
        {
            var group = item.Item;
            itemHolder.GroupIcon.SetImageResource(IconHelper.GetImageResource(group.Type));
            itemHolder.GroupName.Text = group.Name;
            // Pluralises the count: 1 gives "1 animal", while 0 and 3 give "0 animals" and "3
            // animals".
            itemHolder.AnimalCountLabel.Text = $"{group.AnimalCount} animal{ (group.AnimalCount == 1 ? "" : "s")}";
            // Every optional control is hidden first because holders are recycled. Without this, a
            // row could keep the switch, arrow or overlay of the group it showed before.
            itemHolder.Switch.Visibility = ViewStates.Gone;
            itemHolder.Expand.Visibility = ViewStates.Gone;
            itemHolder.DisableOverlay.Visibility = ViewStates.Gone;
            itemHolder.UploadInProgress.Visibility = ViewStates.Gone;
            itemHolder.Edit.Visibility = ViewStates.Gone;
            itemHolder.AnimalCountLabel.Enabled = false;
            itemHolder.ClickableArea.SetBackgroundResource(Resource.Drawable.rounded_edges_btn);

            // Modes are exclusive and checked in order, so showSwitches wins over
            // allowSelectingAny. Only when both flags are false do the group's Interested flag and
            // type decide. A group that is not interested gets the disable overlay and no control.
            if (_showSwitches)
            {
                itemHolder.Switch.Visibility = ViewStates.Visible;
                itemHolder.ClickableArea.SetBackgroundColor(global::Android.Graphics.Color.White);
            }
            else if (_allowSelectingAny)
            {
                itemHolder.Expand.Visibility = ViewStates.Visible;
            }
            else
            {
                if (group.Interested)
                {
                    if (group.Type == SetType.PickYourOwn)
                    {
                        itemHolder.Edit.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        itemHolder.Expand.Visibility = ViewStates.Visible;
                    }
                }
                else
                {
                    itemHolder.DisableOverlay.Visibility = ViewStates.Visible;
                    itemHolder.ClickableArea.SetBackgroundColor(global::Android.Graphics.Color.White);
                }
            }

            // Status is applied last, so it overrides the mode. An uploading group shows the
            // spinner in place of the expand or edit icon. A discrepancy enables the count label,
            // which was disabled above.
            switch (group.Status)
            {
                case GroupStatus.Uploading:
                    itemHolder.Expand.Visibility = ViewStates.Gone;
                    itemHolder.Edit.Visibility = ViewStates.Gone;
                    itemHolder.UploadInProgress.Visibility = ViewStates.Visible;
                    break;
                case GroupStatus.Discrepancy:
                    itemHolder.AnimalCountLabel.Enabled = true;
                    break;
            }
        }
    }
}
