using Android.Views;
using Android.Widget;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>A list row of a title, a line of detail, a check box and an action button (each shown when used).</summary>
    public class TextRowViewHolder<I> : GenericListItemViewHolder<I>
    {
        public TextView Title { get; }

        public TextView Detail { get; }

        public CheckBox Check { get; }

        public Button Action { get; }

        public TextRowViewHolder(View itemView) : base(itemView)
        {
            Title = itemView.FindViewById<TextView>(Resource.Id.text_row_title);
            Detail = itemView.FindViewById<TextView>(Resource.Id.text_row_detail);
            Check = itemView.FindViewById<CheckBox>(Resource.Id.text_row_check);
            Action = itemView.FindViewById<Button>(Resource.Id.text_row_action);

            // The check shows the item's state; a tap goes to the row
            Check.Clickable = false;
            Check.Focusable = false;
        }

        /// <summary>Shows the texts, hiding the detail when there is none.</summary>
        public void Bind(string title, string detail)
        {
            Title.Text = title;
            Detail.Text = detail;
            Detail.Visibility = string.IsNullOrEmpty(detail) ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
