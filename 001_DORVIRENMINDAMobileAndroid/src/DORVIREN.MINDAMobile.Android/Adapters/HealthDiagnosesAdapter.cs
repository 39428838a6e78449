/*
 * Draws the flattened diagnosis sections using section headers and list rows. A DiagnosisType row
 * shows its description with a chevron. A CommonTreatment row shows its name with a close button.
 * Tapping that close button sends RemoveCommand through InvokeCommand with the entry taken from
 * the flattened cache.
 */
using Android.App;
using Android.Views;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using System.Collections.Generic;
using Android.Widget;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class HealthDiagnosesAdapter : GroupedListAdapter<object>
    {      
        /// <summary>
        /// Raised when a row's close button is tapped. Only CommonTreatment rows show the button
        /// and set its position tag.
        /// </summary>
        public ICommand RemoveCommand = new Command("Remove");

        public HealthDiagnosesAdapter(Activity context, Func<IEnumerable<SectionModel>> sectionSelector)
            : base(context, sectionSelector)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            var item = FlattenedCache[position];
            if (item == null)
                return null;

            if (item is SectionModel)
            {
                if (view == null || view.FindViewById<TextView>(Resource.Id.Header) == null)
                {
                    view = Activity.LayoutInflater.Inflate(Resource.Layout.SectionHeader, null);
                }

                view.FindViewById<TextView>(Resource.Id.Header).Text = (item as SectionModel).Header;
                
            }
            else
            {
                // The close button is the test for a reusable row view. The click handler is
                // attached only at inflation, so each view gets it once. It reads the row position
                // from the button's Tag at click time rather than capturing it, so a recycled view
                // acts on the row it now shows.
                if (view == null || view.FindViewById<ImageView>(Resource.Id.CloseButton) == null)
                {
                    view = Activity.LayoutInflater.Inflate(Resource.Layout.ListRow, null);
                    view.FindViewById<ImageView>(Resource.Id.CloseButton).Click += (s, e) =>
                    {
                        InvokeCommand(s, RemoveCommand, FlattenedCache[(int)((ImageView)s).Tag]);
                    };
                }

                // All three icons are hidden first so a recycled view drops the icons of the item
                // it showed before. The switch then turns on only what this item type needs.
                view.FindViewById<ImageView>(Resource.Id.CloseButton).Visibility = ViewStates.Gone;
                view.FindViewById<ImageView>(Resource.Id.ListRowChevron).Visibility = ViewStates.Gone;
                view.FindViewById<ImageView>(Resource.Id.ListRowIconLeft).Visibility = ViewStates.Gone;

                switch (item)
                {
                    case DiagnosisType diag:
                        view.FindViewById<TextView>(Resource.Id.ListRowTitle).Text = diag.Description;
                        view.FindViewById<ImageView>(Resource.Id.ListRowChevron).Visibility = ViewStates.Visible;
                        break;

                    case CommonTreatment treat:
                        view.FindViewById<TextView>(Resource.Id.ListRowTitle).Text = treat.Name;
                        view.FindViewById<ImageView>(Resource.Id.CloseButton).Visibility = ViewStates.Visible;
                        view.FindViewById<ImageView>(Resource.Id.CloseButton).Tag = position;
                        break;
                }
            }

            return view;
        }
    }
}
