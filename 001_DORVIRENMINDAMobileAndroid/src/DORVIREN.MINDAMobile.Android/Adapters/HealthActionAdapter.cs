/*
 * Shows upcoming health actions as one flat list. Actions from all groups are joined in group
 * order. Each row draws its date header only when the action's ShowHeader flag is set, so a date
 * appears once above a run of actions. SetData rebuilds the list the same way and asks the list
 * view to redraw.
 */
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class HealthActionAdapter : BaseAdapter<HealthActionModel>
    {
        private Activity _context;

        public List<HealthActionModel> Actions { get; set; }

        public HealthActionAdapter(Activity context, List<HealthActionGroupModel> items)
        {
            // SelectMany keeps group order, then action order within each group; an empty group
            // adds nothing.
            Actions = items.SelectMany(x => x.Actions).ToList();
            _context = context;
        }

        public override HealthActionModel this[int position] => Actions[position];

        public override int Count => Actions.Count;

        public override long GetItemId(int position)
        {
            // Every row reports id 0, so ids do not tell rows apart.
            return 0;
        }

        public void SetData(List<HealthActionGroupModel> upcomingActions)
        {
            Actions = upcomingActions.SelectMany(x => x.Actions).ToList();
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.NextHealthActionRow, null);
            }

            var item = Actions[position];
            view.FindViewById<TextView>(Resource.Id.DateLabel).Text = item.EventDateDisplay;
            // Recycled views keep their last visibility, so both branches set it explicitly.
            if (item.ShowHeader)
            {
                view.FindViewById<LinearLayout>(Resource.Id.DateLayout).Visibility = ViewStates.Visible;
            }
            else
            {
                view.FindViewById<LinearLayout>(Resource.Id.DateLayout).Visibility = ViewStates.Gone;
            }
            view.FindViewById<TextView>(Resource.Id.AnimalsLabel).Text = item.AnimalDisplay;
            view.FindViewById<TextView>(Resource.Id.ActionTypeLabel).Text = item.ActionSummary;
            // Overdue actions replace the time with the overdue summary in the not-ready colour,
            // while other actions show the time in dim gray. Each branch sets both the text and
            // the colour for the same recycling reason.
            if (item.IsOverdue)
            {
                view.FindViewById<TextView>(Resource.Id.StatusLabel).Text = item.OverdueSummary;
                view.FindViewById<TextView>(Resource.Id.StatusLabel)
                    .SetTextColor(_context.Resources.GetColor(Resource.Color.minda_not_ready));
            }
            else
            {
                view.FindViewById<TextView>(Resource.Id.StatusLabel).Text = item.TimeDisplay;
                view.FindViewById<TextView>(Resource.Id.StatusLabel)
                    .SetTextColor(_context.Resources.GetColor(Resource.Color.dim_gray));
            }
            view.FindViewById<TextView>(Resource.Id.TypeLabel).Text = item.TreatmentDisplay;
            return view;
        }
    }
}
