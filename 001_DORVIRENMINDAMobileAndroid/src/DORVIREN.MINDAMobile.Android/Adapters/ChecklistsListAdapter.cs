/*
 * Shows checklists grouped into sections through the generic grouped recycler adapter, with a
 * custom holder for checklist rows. Headers reuse the base holder recolored with the table header
 * color. CreateItemViewHolder inflates item rows and wires the remove button once per holder.
 * OnBindViewHolder handles checklist holders itself: it stores the row model on the holder, then
 * BindView resets every status-dependent widget before the checklist status adjusts it. Other
 * holder types go to the base class.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using DORVIREN.MINDAMobile.Android.Utils;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using AndroidWidget = Android.Widget;
using Color = Android.Graphics.Color;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
	public class ChecklistsListAdapter :
		GenericGroupedListAdapter<GenericSectionModel<ChecklistModel>, ChecklistModel, ChecklistsItemViewHolder>
	{
		/// <summary>
		/// Set by the owner to carry out removal. While it is null, taps on the remove button do
		/// nothing.
		/// </summary>
		public Action<GenericListModel<ChecklistModel>> DeleteAction;

		public ChecklistsListAdapter(
			Activity context, List<GenericSectionModel<ChecklistModel>> sections, Action<ChecklistModel> onItemClicked,
			Func<string> getEmptySectionMessage = null)
			: base(context, sections, onItemClicked, getEmptySectionMessage)
		{ }

		public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
		{
			if (holder is ChecklistsItemViewHolder item)
			{
				var rowModel = GetChildItem(position) as GenericListModel<ChecklistModel>;
				// The holder keeps the row model so that the remove handler, attached once at
				// creation, acts on whichever checklist the holder shows now.
				item.RowModel = rowModel;
				BindView(item, rowModel);
				return;
			}

			base.OnBindViewHolder(holder, position);
		}

		protected override GenericListHeaderViewHolder CreateHeaderViewHolder()
		{
			var view = base.CreateHeaderViewHolder();
			view.Header.SetTextColor(_context.Resources.GetColor(Resource.Color.tableHeaderText));
			return view;
		}

		protected override GenericListItemViewHolder<ChecklistModel> CreateItemViewHolder()
		{
			var view = new ChecklistsItemViewHolder(_context.LayoutInflater.Inflate(Resource.Layout.checklists_list_item, null));
			view.ChecklistIcon.SetColorFilter(_context.Resources.GetColor(Resource.Color.tableHeaderText));
			// view.RowModel is read at tap time, so the handler follows the holder through
			// recycling.
			view.RemoveButton.Click += (s, e) => DeleteAction?.Invoke(view.RowModel);
			return view;
		}

		private void BindView(ChecklistsItemViewHolder itemHolder, GenericListModel<ChecklistModel> item)
		{
			var checklist = item.Item;

			itemHolder.ChecklistIcon.SetImageResource(IconHelper.GetImageResource(checklist.Type));
			itemHolder.ChecklistName.Text = checklist.Name;
			itemHolder.ChecklistDescription.Text = checklist.Description;
			itemHolder.ChecklistDescription.Visibility = string.IsNullOrWhiteSpace(checklist.Description) ? ViewStates.Gone : ViewStates.Visible;
			// For example, 3 of 10 animals checked reads "Animals checked: 3 / 10".
			itemHolder.AnimalCountLabel.Text = $"Animals checked: {checklist.CheckedCount} / {checklist.AnimalCount}";
			// These defaults are set on every bind because a recycled holder may still show the
			// upload or enabled state of a previous checklist.
			itemHolder.Expand.Visibility = ViewStates.Visible;
			itemHolder.UploadInProgress.Visibility = ViewStates.Gone;
			itemHolder.ChecklistDescription.Enabled = false;
			itemHolder.AnimalCountLabel.Enabled = false;
			itemHolder.ClickableArea.SetBackgroundResource(Resource.Drawable.clickable_row_background_no_shadow);

			// Uploading swaps the expand icon for a progress bar. Uploaded enables the description
			// and count labels. Any other status keeps the defaults above.
			switch (checklist.Status)
			{
				case ChecklistStatus.Uploading:
					itemHolder.Expand.Visibility = ViewStates.Gone;
					itemHolder.UploadInProgress.Visibility = ViewStates.Visible;
					break;
				case ChecklistStatus.Uploaded:
					itemHolder.ChecklistDescription.Enabled = true;
					itemHolder.AnimalCountLabel.Enabled = true;
					break;
			}

		}
	}

	/// <summary>
	/// Looks up the child views of a checklists_list_item row once, so binding only sets their
	/// content.
	/// </summary>
	public class ChecklistsItemViewHolder : GenericListItemViewHolder<ChecklistModel>
	{
		public AndroidWidget.ImageView RemoveButton { get; }

		public AndroidWidget.TextView ChecklistName { get; }
		
		public AndroidWidget.TextView ChecklistDescription { get; }
		
		public AndroidWidget.TextView AnimalCountLabel { get; }
		
		public AndroidWidget.RelativeLayout ClickableArea { get; }
		
		public AndroidWidget.ProgressBar UploadInProgress { get; }
		
		public AndroidWidget.ImageView Expand { get; }
		
		public AndroidWidget.ImageView ChecklistIcon { get; }

		public ChecklistsItemViewHolder(View itemView)
			: base(itemView)
		{
			RemoveButton = itemView.FindViewById<AndroidWidget.ImageView>(Resource.Id.remove_row);
			ChecklistName = itemView.FindViewById<AndroidWidget.TextView>(Resource.Id.checklists_list_item_name);
			ChecklistDescription = itemView.FindViewById<AndroidWidget.TextView>(Resource.Id.checklists_list_item_description);
			AnimalCountLabel = itemView.FindViewById<AndroidWidget.TextView>(Resource.Id.animal_count_label);
			ClickableArea = itemView.FindViewById<AndroidWidget.RelativeLayout>(Resource.Id.checklist_currently_viewed_clickable_area);
			UploadInProgress = itemView.FindViewById<AndroidWidget.ProgressBar>(Resource.Id.upload_checklist);
			Expand = itemView.FindViewById<AndroidWidget.ImageView>(Resource.Id.checklists_list_item_expand);
			ChecklistIcon = itemView.FindViewById<AndroidWidget.ImageView>(Resource.Id.checklists_list_item_icon);
		}

		/// <summary>
		/// JNI constructor that the Android runtime uses to wrap an existing Java object.
		/// </summary>
		protected ChecklistsItemViewHolder(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}
	}
}
