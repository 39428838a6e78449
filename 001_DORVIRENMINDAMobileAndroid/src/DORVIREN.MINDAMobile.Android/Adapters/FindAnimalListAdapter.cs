/*
 * Shows associated cows, supplied through a selector function given to MindaListAdapter. Each row
 * has the animal's display ID, any warning text and a remove button. A click on remove is passed
 * through InvokeCommand as RemoveCommand, together with the cow for that row.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using String = Java.Lang.String;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class FindAnimalListAdapter : MindaListAdapter<AssociatedCow>
    {
        public ICommand RemoveCommand = new Command("Remove");

        public FindAnimalListAdapter(Activity context, Func<IEnumerable<AssociatedCow>> cowsSelector) : base(context, cowsSelector)
        {
        }

        public override long GetItemId(int position) => 0;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.AssociatedCowListRow, null);

                // The handler is attached once, when the row is inflated. The cow is looked up
                // from the button's Tag at click time, so the handler stays correct after the row
                // is recycled.
                view.FindViewById<ImageView>(Resource.Id.RemoveCowButton).Click += (sender, args) =>
                {
                    var cow = this[(int)((ImageView)sender).Tag];
                    InvokeCommand(sender, RemoveCommand, cow);
                };
            }

            var cowId = Cache[position];
            view.FindViewById<TextView>(Resource.Id.RowCowID).Text = cowId.AnimalDisplayID;
            
            var removeCowButton = view.FindViewById<ImageView>(Resource.Id.RemoveCowButton);
            removeCowButton.Tag = position;

            // The warning line is hidden when there is no warning and shown again when there is
            // one, because a recycled row may carry a previous cow's state.
            if (string.IsNullOrEmpty(cowId.Warnings))
            {
                view.FindViewById<TextView>(Resource.Id.RowCowWarningResult).Visibility = ViewStates.Gone;
            }
            else
            {
                view.FindViewById<TextView>(Resource.Id.RowCowWarningResult).Text = cowId.Warnings;
                view.FindViewById<TextView>(Resource.Id.RowCowWarningResult).Visibility = ViewStates.Visible;
            }

            return view;
        }
    }
}
