using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The liveweights recorded in the current batch: animal and weight, with a remove button on the rows that
    /// can still be edited.
    /// </summary>
    public class LiveweightBatchAdapter : MindaListAdapter<LiveweightViewModel>
    {
        public ICommand RemoveCommand = new Command("Remove");

        public LiveweightBatchAdapter(Activity context, Func<IEnumerable<LiveweightViewModel>> eventsSelector) : base(context, eventsSelector)
        {
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.BatchEventRow, null);
                view.FindViewById<ImageView>(Resource.Id.assignRemoveButton).Click += (sender, args) =>
                {
                    InvokeCommand(sender, RemoveCommand, this[(int)((View)sender).Tag]);
                };
            }

            var item = Cache[position];
            var editable = item.Status.IsEditable();

            view.FindViewById<TextView>(Resource.Id.nameTextView).Text = item.AnimalDisplay;
            view.FindViewById<TextView>(Resource.Id.valueTextView).Text = item.AnimalWeight;

            var removeButton = view.FindViewById<ImageView>(Resource.Id.assignRemoveButton);
            removeButton.Tag = position;
            removeButton.Visibility = editable ? ViewStates.Visible : ViewStates.Invisible;

            if (editable)
            {
                view.FindViewById<LinearLayout>(Resource.Id.EventListItemText).SetBackgroundResource(Resource.Drawable.editable_event_background);
            }
            else
            {
                view.FindViewById<LinearLayout>(Resource.Id.EventListItemText).SetBackgroundColor(Color.White);
            }

            var color = Activity.Resources.GetColor(editable ? Resource.Color.editable_text_color : Resource.Color.warning_text_color);
            view.FindViewById<TextView>(Resource.Id.nameTextView).SetTextColor(color);
            view.FindViewById<TextView>(Resource.Id.valueTextView).SetTextColor(color);

            return view;
        }
    }
}
