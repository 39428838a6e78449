/*
 * Lists the animals recorded in a herd audit. Each row shows the animal's identifiers, a status
 * badge, and a bin button that raises RemoveCommand with the animal at that row. The badge comes
 * from HerdAuditAnimalState: matched, mismatched and not-in-group each have their own badge. Any
 * other state falls through to the "ID not found" badge.
 */
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using System.Collections.Generic;
using Android.Widget;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class HerdAuditDeletableAnimalsListAdapter : MindaListAdapter<HerdAuditAnimalModel>
    {
        private Activity _context;

        public ICommand RemoveCommand = new Command("Remove");

        public HerdAuditDeletableAnimalsListAdapter(Activity context,
            Func<IEnumerable<HerdAuditAnimalModel>> cowsSelector)
            : base(context, cowsSelector)
        {
            _context = context;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = Cache[position];

            var view = convertView;
            if (view == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.HerdAuditListRow, null);
                // The handler is attached once per inflated view. It reads the position from the
                // bin button's Tag at click time, and that Tag is refreshed below on every bind.
                view.FindViewById(Resource.Id.BinButton).Click += (sender, args) => InvokeCommand(sender, RemoveCommand, this[(int)((ImageView)sender).Tag]);
            }

            // Falls back to the ID typed during the audit when the animal has no resolved
            // identifiers. This happens for both null and empty identifiers.
            view.FindViewById<TextView>(Resource.Id.AnimalIdLabel).Text = string.IsNullOrEmpty(item.AnimalIdentifiers)
                    ? item.HerdAuditEnteredId
                    : item.AnimalIdentifiers;

            view.FindViewById(Resource.Id.BinButton).Tag = position;

            var statusLayout = view.FindViewById(Resource.Id.AnimalStatusLayout);

            var matchLayout = statusLayout.FindViewById(Resource.Id.AnimalStatusMatchingLayout);
            var mismatchLayout = statusLayout.FindViewById(Resource.Id.AnimalStatusNotMatchingLayout);
            var notFoundLayout = statusLayout.FindViewById(Resource.Id.AnimalStatusNotFoundLayout);
            var notInGroupLayout = statusLayout.FindViewById(Resource.Id.AnimalStatusNotInGroupLayout);

            var matchLabel = statusLayout.FindViewById<TextView>(Resource.Id.AnimalStatusMatchingText);
            var mismatchLabel = statusLayout.FindViewById<TextView>(Resource.Id.AnimalStatusNotMatchingText);
            var notFoundLabel = statusLayout.FindViewById<TextView>(Resource.Id.AnimalStatusNotFoundText);
            var notInGroupLabel = statusLayout.FindViewById<TextView>(Resource.Id.AnimalStatusNotInGroupText);

            // Hides all four badges first, since recycled rows keep the badge of their previous
            // animal. The switch below then turns exactly one back on.
            matchLayout.Visibility = ViewStates.Gone;
            mismatchLayout.Visibility = ViewStates.Gone;
            notFoundLayout.Visibility = ViewStates.Gone;
            notInGroupLayout.Visibility = ViewStates.Gone;

            // The default case covers any state not listed here, so an added enum value would show
            // as "ID not found".
            switch (item.HerdAuditAnimalState)
            {
                case HerdAuditAnimalState.Matched:
                    matchLabel.Text = "Match";
                    matchLayout.Visibility = ViewStates.Visible;
                    break;

                case HerdAuditAnimalState.Mismatched:
                    mismatchLabel.Text = "Mismatch";
                    mismatchLayout.Visibility = ViewStates.Visible;
                    break;

                case HerdAuditAnimalState.NotInGroup:
                    notInGroupLabel.Text = "Not in group";
                    notInGroupLayout.Visibility = ViewStates.Visible;
                    break;

                default:
                    notFoundLabel.Text = "ID not found";
                    notFoundLayout.Visibility = ViewStates.Visible;
                    break;
            }

            return view;
        }
    }
}
