/*
 * Shows the events of one recent activity in grouped sections. Each is a text row whose detail is
 * the event date followed by one "Label: Value" line per extra data row. No click action is passed
 * to the base.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The events of one recent activity: the animal (or the kind of activity), the date and the event's data.</summary>
    public class RecentActivityEventDataListAdapter
        : GenericGroupedListAdapter<GenericSectionModel<RecentActivityDataModel>, RecentActivityDataModel, TextRowViewHolder<RecentActivityDataModel>>
    {
        private readonly RecentActivityLandingPageType _activityType;

        public RecentActivityEventDataListAdapter(Activity context, List<GenericSectionModel<RecentActivityDataModel>> sections, RecentActivityLandingPageType showAnimalInfo)
            : base(context, sections, null)
        {
            _activityType = showAnimalInfo;
        }

        protected override GenericListItemViewHolder<RecentActivityDataModel> CreateItemViewHolder()
        {
            return new TextRowViewHolder<RecentActivityDataModel>(_context.LayoutInflater.Inflate(Resource.Layout.text_row, null));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            if (holder is TextRowViewHolder<RecentActivityDataModel> row)
            {
                var data = row.RowModel.Item;
                // A null date becomes a null line, and null extra rows become an empty sequence;
                // null and empty lines are then filtered out. A dated event with one row labelled
                // Dose valued 10 ml gives two lines, the date and then "Dose: 10 ml".
                var lines = new[] { data.EventDate?.GetDateTheWayEliLikesIt() }
                    .Concat(data.ExtraDataRows?.Select(x => $"{x.Label}: {x.Value}") ?? Enumerable.Empty<string>())
                    .Where(x => !string.IsNullOrEmpty(x));

                // Without an animal identifier, the title falls back to the activity type's
                // description.
                row.Bind(data.AnimalIdentifier ?? _activityType.Description(), string.Join("\n", lines));
            }
        }
    }
}
