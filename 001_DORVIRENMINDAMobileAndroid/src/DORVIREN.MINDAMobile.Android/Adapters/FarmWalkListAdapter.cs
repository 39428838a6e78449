/*
 * Binds the paddocks of a farm walk, taken from a PastureHomeViewModel, to rows showing the
 * paddock name, its pasture cover and a timeline marker. Paddocks holds the list being shown, and
 * NotifyDataSetChanged re-reads it from the view model before the list redraws, so a replaced list
 * is picked up. GetView picks the marker's shape from the row's place in the list, then sets the
 * text colours and the upload spinner from the paddock's cover status.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Android.Views;
using Android.Text.Style;
using Color = Android.Graphics.Color;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class FarmWalkListAdapter : BaseAdapter<FarmWalkPaddockViewModel>
    {
        public List<FarmWalkPaddockViewModel> Paddocks;

        private PastureHomeViewModel _viewModel;
        private Activity _context;

        public FarmWalkListAdapter(Activity context, PastureHomeViewModel viewModel)
        {
            Paddocks = viewModel.FarmWalk; 
            _context = context;
            _viewModel = viewModel;
        }

        /// <summary>
        /// Paddocks must be refreshed before the base call, because the base triggers the Count and
        /// GetView calls that read it.
        /// </summary>
        public override void NotifyDataSetChanged()
        {
            Paddocks = _viewModel.FarmWalk;
            base.NotifyDataSetChanged();
        }
        public override FarmWalkPaddockViewModel this[int position]
        {
            get { return Paddocks[position]; }
        }

        public override int Count
        {
            get { return Paddocks.Count; }
        }

        /// <summary>
        /// Row ids come from the paddock's ID, so they follow the paddock rather than its position.
        /// </summary>
        public override long GetItemId(int position) =>
            Paddocks[position].ID;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null)
            {
                view = LayoutInflater.From(_context).Inflate(Resource.Layout.FarmWalkPaddockTimelineRow, null);
            }

            var paddock = Paddocks[position];

            var paddockNameTextView = view.FindViewById<TextView>(Resource.Id.PaddockName);
            var paddockCoverTextView = view.FindViewById<TextView>(Resource.Id.PaddockCover);
            var progressMarker = view.FindViewById<FarmWalkProgressMarker>(Resource.Id.ProgressMarker);
            // A recycled row still carries the previous paddock's marker state, so the marker is
            // updated on every bind.
            progressMarker.OutOfRotation = !paddock.Paddock.InRotation;

            // The marker shape follows the row's place in the list. A single paddock alone is
            // Loner. With three paddocks, positions 0, 1 and 2 get Top, Normal and Bottom.
            if (Paddocks.Count == 1)
            {
                progressMarker.Position = FarmWalkProgressMarker.FarmWalkProgressType.Loner;
            }
            else if (position == 0)
            {
                progressMarker.Position = FarmWalkProgressMarker.FarmWalkProgressType.Top;
            }
            else if (position == Paddocks.Count - 1)
            {
                progressMarker.Position = FarmWalkProgressMarker.FarmWalkProgressType.Bottom;
            }
            else
            {
                progressMarker.Position = FarmWalkProgressMarker.FarmWalkProgressType.Normal;
            }
            // The marker is invalidated only when ValueIsSet actually changes, so an unchanged
            // marker is not redrawn on every bind.
            if (progressMarker.ValueIsSet != paddock.HasCoverValue)
            {
                progressMarker.ValueIsSet = paddock.HasCoverValue;
                progressMarker.Invalidate();
            }

            var rowView = view.FindViewById<RelativeLayout>(Resource.Id.FarmWalkPaddock);
            // The background is reset to white on every bind, so a recycled row does not keep an
            // earlier colour.
            rowView.SetBackgroundColor(_context.Resources.GetColor(Resource.Color.white));


            paddockNameTextView.Text = paddock.Name;
            // Uploaded paddocks are drawn in gray3, and every other status uses green1.
            if (paddock.Status == PastureCoverStatus.Uploaded)
            {
                paddockNameTextView.SetTextColor(_context.Resources.GetColor(Resource.Color.gray3));
                paddockCoverTextView.SetTextColor(_context.Resources.GetColor(Resource.Color.gray3));
            }
            else if (paddock.Status == PastureCoverStatus.Uploading)
            {
                paddockNameTextView.SetTextColor(_context.Resources.GetColor(Resource.Color.green1));
                paddockCoverTextView.SetTextColor(_context.Resources.GetColor(Resource.Color.green1));
            }
            else
            {
                paddockNameTextView.SetTextColor(_context.Resources.GetColor(Resource.Color.green1));
                paddockCoverTextView.SetTextColor(_context.Resources.GetColor(Resource.Color.green1));
            }

            // The spinner shows only while the paddock is uploading. Invisible rather than Gone
            // keeps its space, so the row layout does not shift.
            view.FindViewById<ProgressBar>(Resource.Id.InProgressProgress).Visibility = paddock.Status == PastureCoverStatus.Uploading ? ViewStates.Visible : ViewStates.Invisible;
            paddockCoverTextView.Text = paddock.PastureCover;
            return view;
        }
    }
}
