/*
 * Draws the flattened treatment sections for the treatment entry screen. Section headers use the
 * SectionHeader layout, and items use the ListRow layout with one icon chosen by item type. A
 * TreatmentType shows its description with a chevron. A RecentTreatmentViewModel shows its
 * treatment description with the left icon. Any other type is logged as an error and shown as
 * "Unknown".
 */
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Views;
using DORVIREN.MINDAMobile.Android.Utils;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using System.Collections.Generic;
using DORVIREN.MINDASuite.Core.Utilities;
using Android.Widget;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class HealthTreatmentAdapter : GroupedListAdapter<object>
    {
        /// <summary>
        /// Takes an EnterTreatmentActivity rather than any Activity, so only that screen type can
        /// build this adapter.
        /// </summary>
        public HealthTreatmentAdapter(EnterTreatmentActivity context, Func<IEnumerable<SectionModel>> sectionSelector)
            : base(context, sectionSelector)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            var item = FlattenedCache[position];
            if (item == null)
                return null;

            if (item is SectionModel section)
            {
                if (view == null || view.FindViewById<TextView>(Resource.Id.Header) == null)
                {
                    view = Activity.LayoutInflater.Inflate(Resource.Layout.SectionHeader, null);
                }

                view.FindViewById<TextView>(Resource.Id.Header).Text = section.Header;

            }
            else
            {
                // A view without the close button came from a header, so a fresh row is inflated.
                // No click handler is attached here, and no case below makes the close button
                // visible.
                if (view == null || view.FindViewById<ImageView>(Resource.Id.CloseButton) == null)
                {
                    view = Activity.LayoutInflater.Inflate(Resource.Layout.ListRow, null);                    
                }

                // All three icons are reset to Gone before the switch turns on the one for this
                // item, because recycled rows keep the icons of their previous item.
                view.FindViewById<ImageView>(Resource.Id.CloseButton).Visibility = ViewStates.Gone;
                view.FindViewById<ImageView>(Resource.Id.ListRowChevron).Visibility = ViewStates.Gone;
                view.FindViewById<ImageView>(Resource.Id.ListRowIconLeft).Visibility = ViewStates.Gone;

                switch (item)
                {
                    case TreatmentType treatmentType:
                        view.FindViewById<TextView>(Resource.Id.ListRowTitle).Text = treatmentType.Description;
                        view.FindViewById<ImageView>(Resource.Id.ListRowChevron).Visibility = ViewStates.Visible;
                        break;

                    case RecentTreatmentViewModel recentTreatment:
                        view.FindViewById<TextView>(Resource.Id.ListRowTitle).Text = recentTreatment.TreatmentDescription;
                        view.FindViewById<ImageView>(Resource.Id.ListRowIconLeft).Visibility = ViewStates.Visible;
                        break;

                    default:
                        LogHelper.Error(nameof(HealthTreatmentAdapter),
                            "Unknown item type: " + item.GetType().Name);
                        view.FindViewById<TextView>(Resource.Id.ListRowTitle).Text = "Unknown";
                        break;
                }

            }

            return view;
        }
    }
}
