/*
 * Turns a sequence of DataRowModel objects into detail rows, choosing a layout from each model's
 * runtime type. SetData copies the selector's output into an array that the indexer and Count
 * read, so the shown rows change only when SetData runs again. GetView inflates a new view on
 * every call and never uses convertView, so each builder attaches handlers to a fresh view. Those
 * handlers pass the item to RemoveCommand or EditCommand, or open ViewAnimalActivity for labelled
 * animal rows.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Utils;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
	public class DataRowAdapter : MindaBaseAdapter<DataRowModel>
    {
	    /// <summary>
	    /// Stays null when no selector was given, so a selector is required before Count or the
	    /// indexer are read.
	    /// </summary>
	    private DataRowModel[] _items;
	    private readonly Func<System.Collections.Generic.IEnumerable<DataRowModel>> _itemSelector;

	    public readonly ICommand RemoveCommand = new Command("Remove");
	    public readonly ICommand EditCommand = new Command("Edit");

	    public DataRowAdapter(
			Activity context,
			Func<System.Collections.Generic.IEnumerable<DataRowModel>> itemSelector)
			: base(context)
		{
			_itemSelector = itemSelector;
			// SetData is sealed, so this call from the constructor always runs the implementation
			// below.
			SetData();
		}

	    public sealed override void SetData()
	    {
		    // The null-conditional covers the whole chain: with a null selector, ToArray is
		    // skipped and _items becomes null. ToArray takes a copy, so later changes to the
		    // source stay hidden until SetData is called again.
		    _items = _itemSelector?.Invoke()
		                           .ToArray();
	    }

	    public override DataRowModel this[int position] => _items[position];

	    public override int Count => _items.Length;

	    public override long GetItemId(int position)
	    {
		    // Ids are the positions themselves; the third row reports 2.
		    return position;
	    }

	    public override View GetView(int position, View convertView, ViewGroup parent)
	    {
	        // Cases are tested in order and the first type that matches wins, so a model deriving
	        // from a type listed earlier gets the earlier layout. Models of any unlisted type get
	        // the plain value row.
	        switch (this[position])
            {
                case TwoColumnHeaderRowModel header:
                    return GetTwoColumnHeaderRowView(header);
                case TwoColumnDataRowModel twoColumn:
                    return GetTwoColumnDataRowView(twoColumn);
                case LabelledDataRowModel labelledView:
	                return GetLabelledDataRowView(labelledView);
				case SeparatorDataRowModel separator:
                    return GetSeparatorDataRowView(separator);
                case RightColumnTitleDataRowModel rightColumnTitleView:
                    return GetRightTitleDataRowView(rightColumnTitleView);
				case GroupDataRowModel group:
                    return GetGroupDataRowView(group);
				case SubsectionHeaderModel subSectionHeader:
					return GetSubSectionHeaderView(subSectionHeader);
				case NotesDataRowModel notes:
					return GetNotesDataRowView(notes);
                default:
                    return GetDataRowView(this[position]);
            }
        }

		private View GetSubSectionHeaderView(SubsectionHeaderModel item)
		{
			var view = Activity.LayoutInflater.Inflate(Resource.Layout.sub_section_header_layout, null);
			view.FindViewById<TextView>(Resource.Id.sub_section_header).Text = item.Value;
			return view;
		}

        private View GetRightTitleDataRowView(RightColumnTitleDataRowModel item)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.data_row_title, null);
            view.FindViewById<TextView>(Resource.Id.rowTitleLabel).Text = item.Value;
            return view;
        }

        private View GetGroupDataRowView(GroupDataRowModel item)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.data_row_group, null);
            var setTypeIcon = view.FindViewById<ImageView>(Resource.Id.group_icon);
            setTypeIcon.SetImageResource(IconHelper.GetImageResource(item.Type));
            view.FindViewById<TextView>(Resource.Id.groupNameTextView).Text = item.Value;
            view.FindViewById(Resource.Id.details_arrow).Visibility = ViewStates.Gone;
            var removeButton = view.FindViewById(Resource.Id.remove_row);
            // Only PickYourOwn groups show the remove button.
            removeButton.Visibility = item.Type == SetType.PickYourOwn ? ViewStates.Visible : ViewStates.Gone;
            // Passes the group model itself, with the adapter as the sender.
            removeButton.Click += (sender, e) => InvokeCommand(this, RemoveCommand, item);
            return view;
        }

        private View GetDataRowView(DataRowModel item)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.data_row_control, null);
            view.FindViewById<TextView>(Resource.Id.rowValueLabel).Text = item.Value;
			// Deemphasised values are drawn in the green color resource; other values keep the
			// layout's color.
			if (item.Deemphasised)
			{
				view.FindViewById<TextView>(Resource.Id.rowValueLabel).SetTextColor(Activity.Resources.GetColor(Resource.Color.green));
			}
			return view;
        }

        private View GetLabelledDataRowView(LabelledDataRowModel item)
        {
			// Extra-data rows use the postscript layout, which holds rowPostscriptValueLabel. The
			// same null check guards filling that label below.
			var extraDataItem = item as LabelledExtraDataRowModel;
			var view = extraDataItem is not null
				? Activity.LayoutInflater.Inflate(Resource.Layout.data_row_control_labelled_with_postscript, null)
                : Activity.LayoutInflater.Inflate(Resource.Layout.data_row_control_labelled, null);

			view.FindViewById<TextView>(Resource.Id.rowTitleLabel).Text = item.Label;
            view.FindViewById<TextView>(Resource.Id.rowValueLabel).Text = item.Value;
            
			if (extraDataItem is not null)
			{
				view.FindViewById<TextView>(Resource.Id.rowPostscriptValueLabel).Text = extraDataItem.Extra;
			}
			
			if (item.Deemphasised)
			{
				view.FindViewById<TextView>(Resource.Id.rowValueLabel).SetTextColor(Activity.Resources.GetColor(Resource.Color.green));
			}
			
			// Only animal rows that carry an AnimalKey become tappable. The key is passed to
			// ViewAnimalActivity as a string extra under ANIMAL_KEY.
			if (item is LabelledAnimalDataRowModel animalDataRowModel
				&& animalDataRowModel.AnimalKey.HasValue)
			{
				view.Click += (sender, e) =>
				{
					var i = new global::Android.Content.Intent(Activity, typeof(ViewAnimalActivity));
					i.PutExtra(MobileAppConstants.ANIMAL_KEY, animalDataRowModel.AnimalKey.Value.ToString());
					// A lookup event is recorded before the details screen opens with request code
					// 1.
					TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, "View details");
					Activity.StartActivityForResult(i, 1);
				};
			}
			
			return view;
        }
        private View GetSeparatorDataRowView(SeparatorDataRowModel item)
        {
            return Activity.LayoutInflater.Inflate(Resource.Layout.data_row_control_separator, null);
        }
        
        private View GetTwoColumnHeaderRowView(TwoColumnHeaderRowModel item)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.data_row_control_2columns_Header, null);
            // Null labels are shown as empty text.
            view.FindViewById<TextView>(Resource.Id.rowTextHeaderLeft).Text = item.LeftColumnLabel ?? string.Empty;
            view.FindViewById<TextView>(Resource.Id.rowTextHeaderRight).Text = item.RightColumnLabel ?? string.Empty;

            if (item.HighlightLeftHeader)
            {
                view.FindViewById<TextView>(Resource.Id.rowTextHeaderLeft).SetTextColor(Activity.Resources.GetColor(Resource.Color.primaryNamesFgColor));
            }
            if (item.HighlightRightHeader)
            {
                view.FindViewById<TextView>(Resource.Id.rowTextHeaderRight).SetTextColor(Activity.Resources.GetColor(Resource.Color.primaryNamesFgColor));
            }
            
            return view;
        }
        private View GetTwoColumnDataRowView(TwoColumnDataRowModel item)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.data_row_control_2columns, null);

            view.FindViewById<TextView>(Resource.Id.rowTwoColumnsLabel).Text = item.Label ?? string.Empty;
            view.FindViewById<TextView>(Resource.Id.rowTwoColumnsValue).Text = item.Value ?? string.Empty;
            view.FindViewById<TextView>(Resource.Id.rowTwoColumnsValue2).Text = item.Value2 ?? string.Empty;
            // Each value column has its own derived marker, shown only when the matching Derived
            // or Derived2 flag is set.
            view.FindViewById<TextView>(Resource.Id.rowTwoColumnsDerivedMarker).Visibility = item.Derived ? ViewStates.Visible : ViewStates.Gone;
			view.FindViewById<TextView>(Resource.Id.rowTwoColumns2DerivedMarker).Visibility = item.Derived2 ? ViewStates.Visible : ViewStates.Gone;
			
            // Faded rows use the disabled label color and the calculated-value color. Other rows
            // use the table header color and light burgundy. Both value columns share one color.
            var derivedColor = item is FadedTwoColumnDataRowModel ? Activity.Resources.GetColor(Resource.Color.disabledFormLabelFgColor)
                : Activity.Resources.GetColor(Resource.Color.tableHeaderText);

            var calcValueColor = item is FadedTwoColumnDataRowModel ? Activity.Resources.GetColor(Resource.Color.tableCalculatedValue)
                : Activity.Resources.GetColor(Resource.Color.burgandyLight);
            view.FindViewById<TextView>(Resource.Id.rowTwoColumnsLabel).SetTextColor(derivedColor);
            view.FindViewById<TextView>(Resource.Id.rowTwoColumnsValue).SetTextColor(calcValueColor);
            view.FindViewById<TextView>(Resource.Id.rowTwoColumnsValue2).SetTextColor(calcValueColor);
            return view;
        }

	    private View GetNotesDataRowView(NotesDataRowModel item)
	    {
		    var view = Activity.LayoutInflater.Inflate(Resource.Layout.data_row_control_notes, null);
		    var lastModifiedDate = view.FindViewById<TextView>(Resource.Id.rowDateStamp);
		    var category = view.FindViewById<TextView>(Resource.Id.rowCategoryLabel);
		    var note = view.FindViewById<TextView>(Resource.Id.rowNoteValue);
			var clickableRow = view.FindViewById(Resource.Id.data_row_control_notes_clickable);
			var delete = view.FindViewById(Resource.Id.remove_row);
		    // A LastModifiedDate of X with a category shows "X :" ahead of the category. With a
		    // null or empty category, only X is shown.
		    lastModifiedDate.Text = item.LastModifiedDate + (!string.IsNullOrEmpty(item.CategoryLabel) ? " :" : string.Empty);
		    category.Text = item.CategoryLabel ?? string.Empty;
		    note.Text = item.Note ?? string.Empty;
		    // Without herd record permission, the delete control is hidden and never gets a
		    // handler below.
		    delete.Visibility = item.HasHerdRecordPermission ? ViewStates.Visible : ViewStates.Gone;
		    // Notes not yet sent to the server show their note and category text disabled.
		    note.Enabled = item.SentToServer;
		    category.Enabled = item.SentToServer;
		    // This pattern only checks that item is not null.
		    if (item is { } model)
		    {
			    var id = model.Id;
			    // Unread notes show the icon and mark the row Selected. Read notes hide the icon
			    // but keep its space.
			    view.FindViewById(Resource.Id.unread_icon).Visibility = item.IsUnread ? ViewStates.Visible : ViewStates.Invisible;
			    view.Selected = item.IsUnread;
			    clickableRow.Click += (sender, e) =>
				    InvokeCommand(this, EditCommand, item);
				if (item.HasHerdRecordPermission)
				{
					delete.Click += (sender, e) =>
					{
						// The item is flagged Deleted before RemoveCommand runs, so the command
						// receives a model that is already marked.
						item.Deleted = true;
						InvokeCommand(this, RemoveCommand, item);
					};
				}
		    }

		    return view;
	    }
    }
}
