/*
 * Lists calving events that carry a temporary tag. Each row shows the dam's ID and either the
 * calf's sex and fate or a no-data message. The temporary tag ID is drawn on a background in the
 * tag's colour, with text in a contrasting colour. Tapping a row or its remove button passes that
 * row's event to a callback given to the constructor. The adapter keeps the caller's list and has
 * no SetData, so rows follow whatever that list holds when the view next asks.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class ResolveTempTagListAdapter : BaseAdapter<RecentCalvingModel>
    {
        private readonly Activity _context;
        /// <summary>
        /// This is the caller's list itself, so Count and the rows read its current contents.
        /// </summary>
        private readonly List<RecentCalvingModel> _calvingEvents;
        private readonly Action<RecentCalvingModel> _itemClick;
        private readonly Action<RecentCalvingModel> _removeTempTag_ButtonClick;

        public ResolveTempTagListAdapter(Activity context, List<RecentCalvingModel> calvingEvents, Action<RecentCalvingModel> itemClick, Action<RecentCalvingModel> removeTempTag_ButtonClick)
        {
            _calvingEvents = calvingEvents;
            _context = context;
            _itemClick = itemClick;
            _removeTempTag_ButtonClick = removeTempTag_ButtonClick;
        }

        public override RecentCalvingModel this[int position] => _calvingEvents[position];

        public override int Count => _calvingEvents.Count;

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;

            if (view == null)
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.vw_resolvetemptag, null);
            }

            var calvingEvent = _calvingEvents[position];
            view.FindViewById<TextView>(Resource.Id.uxAnimalId).Text = calvingEvent.DamID;
            // Both branches set the visibility and text of all three views, so a recycled row
            // never shows the other branch's leftovers.
            if (calvingEvent.CalvingDataRecorded)
            {
                view.FindViewById(Resource.Id.uxCalfSex).Visibility = ViewStates.Visible;
                view.FindViewById(Resource.Id.uxCalfFate).Visibility = ViewStates.Visible;
                view.FindViewById(Resource.Id.uxEmptyCalvingData).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.uxCalfSex).Text = calvingEvent.CalfSex;
                view.FindViewById<TextView>(Resource.Id.uxCalfFate).Text = calvingEvent.CalfFate;
                view.FindViewById<TextView>(Resource.Id.uxEmptyCalvingData).Text = string.Empty;
            }
            else
            {
                view.FindViewById(Resource.Id.uxCalfSex).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.uxCalfFate).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.uxEmptyCalvingData).Visibility = ViewStates.Visible;
                // Clears both calf fields at once by chained assignment.
                view.FindViewById<TextView>(Resource.Id.uxCalfSex).Text = view.FindViewById<TextView>(Resource.Id.uxCalfFate).Text = string.Empty;
                view.FindViewById<TextView>(Resource.Id.uxEmptyCalvingData).Text = calvingEvent.NoCalvingDataRecordedMessage;
            }

            var tempTagIdTextView = view.FindViewById<TextView>(Resource.Id.uxTempTagID);
            tempTagIdTextView.Text = calvingEvent.TempTagId;

            // The event's tag colour is looked up, and a text colour for that background is
            // derived from it. Both are parsed from their hex strings; Color.ParseColor throws if
            // a string is not a valid colour format.
            var tempTagColour = EnumUtil.GetColour(calvingEvent.TempTagColour);
            var contrastColour = ColourUtil.ContrastTextColour(tempTagColour);
            tempTagIdTextView.SetBackgroundColor(Color.ParseColor(tempTagColour.hex));
            tempTagIdTextView.SetTextColor(Color.ParseColor(contrastColour.hex));


            // The lambda captures this position's event; a null callback does nothing because of
            // ?.Invoke.
            view.Click += (s, e) => _itemClick?.Invoke(calvingEvent);

            var removeTempTagButton = view.FindViewById<ImageView>(Resource.Id.uxRemoveTempTagButton);
            // The remove button passes the same event to its own callback, kept apart from the row
            // tap.
            removeTempTagButton.Click += (s, e) => _removeTempTag_ButtonClick?.Invoke(calvingEvent);

            return view;
        }
    }
}
