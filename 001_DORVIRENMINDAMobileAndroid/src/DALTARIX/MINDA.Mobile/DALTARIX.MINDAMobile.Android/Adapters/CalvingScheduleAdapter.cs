/*
 * Flattens date groups of animals due to calve into one RecyclerView list, with a header row for
 * each date followed by one row per animal. SetData builds that list and TodayPosition.
 * GetItemViewType separates headers from animals by their Upcoming state. OnCreateViewHolder
 * inflates the matching layout, and OnBindViewHolder fills it, giving each animal row a background
 * for its state. Clicking an animal passes its key to the caller's callback only when the session
 * has current herd record permission.
 */
namespace DORVIREN.MINDAMobile.Android.Adapters;

using global::Android.Widget;
using AndroidX.RecyclerView.Widget;
using static DORVIREN.MINDAMobile.Android.Resource.Drawable;
using DORVIREN.MINDAMobile.Android.Views;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using AndroidViews = global::Android.Views;

public class CalvingScheduleAdapter : RecyclerView.Adapter
{

    private const int GROUP_HEADER_VIEW_TYPE = 0;
    private const int GROUP_ITEM_VIEW_TYPE = 1;

    private List<CalvingScheduleRowModel> _items = new List<CalvingScheduleRowModel>();
    public List<UpcomingCalvingDateGroupModel> UpcomingCalvingAnimals;
    private global::Android.App.Activity _context;

    public int TodayPosition { get; private set; }

    private Action<int?> OnAnimalClicked;

    public CalvingScheduleAdapter(global::Android.App.Activity context, List<UpcomingCalvingDateGroupModel> upcomingCalvingAnimals, Action<int?> onAnimalClicked, ApplicationSession session)
    {
        _context = context;
        OnAnimalClicked = onAnimalClicked;
        SetData(upcomingCalvingAnimals, session);
    }

    public void SetData(List<UpcomingCalvingDateGroupModel> upcomingCalvingAnimals, ApplicationSession session)
    {
        UpcomingCalvingAnimals = upcomingCalvingAnimals;
        // The list is rebuilt from scratch on each call, so a second SetData replaces the rows
        // instead of appending to them.
        _items.Clear();
        UpcomingCalvingAnimals.ForEach((group) =>
        {
            // Headers use the Upcoming state only as a marker. Animal rows never get it, and
            // GetItemViewType relies on that to choose the header layout.
            _items.Add(new CalvingScheduleRowModel(group.DateDisplay, null, CalvingScheduleState.Upcoming, false));
            // TodayPosition is overwritten by each qualifying header, so it ends at the last group
            // in list order dated today or earlier. With groups for yesterday, today and tomorrow
            // of two animals each, the headers sit at 0, 3 and 6, and it ends as 3. If no group
            // qualifies, the earlier value (0 at first) is kept.
            if (group.Date <= DateTime.Today)
            {
                TodayPosition = _items.Count - 1;
            }
            _items.AddRange(group.Animals.Select((upcomingCalvingAnimal) =>
            {
                // An animal already flagged as calved is always shown as Recorded. Otherwise it is
                // Missed when its group's date has passed, and Calved when the date is today or
                // later.
                var state = group.Date < DateTime.Today ? CalvingScheduleState.Missed : CalvingScheduleState.Calved;
                if (upcomingCalvingAnimal.Calved)
                {
                    return new CalvingScheduleRowModel(upcomingCalvingAnimal.AnimalIdentifier, null, CalvingScheduleState.Recorded, upcomingCalvingAnimal.IsDueDateBasedOnAgedPregnancyDiagnosis);
                }
                // Without the permission the row has no click action. With it, a click passes the
                // animal's key to the callback given to the constructor.
                if (!session.HasCurrentHerdRecordPermission)
                {
                    return new CalvingScheduleRowModel(upcomingCalvingAnimal.AnimalIdentifier, null, state, upcomingCalvingAnimal.IsDueDateBasedOnAgedPregnancyDiagnosis);
                }
                return new CalvingScheduleRowModel(upcomingCalvingAnimal.AnimalIdentifier, () => OnAnimalClicked?.Invoke(upcomingCalvingAnimal.AnimalKey), state, upcomingCalvingAnimal.IsDueDateBasedOnAgedPregnancyDiagnosis);
            }).ToList());
        });
        // The whole list is reported as changed because rows may have been added, removed or
        // moved.
        NotifyDataSetChanged();
    }

    public override int ItemCount => _items.Count;

    private CalvingScheduleRowModel GetChildItem(int childPosition)
    {
        return _items[childPosition];
    }

    public override int GetItemViewType(int position)
    {
        return _items[position].State switch
        {
            CalvingScheduleState.Upcoming => GROUP_HEADER_VIEW_TYPE,
            _ => GROUP_ITEM_VIEW_TYPE,
        };
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        var item = GetChildItem(position);
        // The holder type follows from the view type chosen in OnCreateViewHolder, so header rows
        // get a TagHeaderViewHolder and stop once their text is set.
        if (holder is TagHeaderViewHolder headerViewHolder)
        {
            headerViewHolder.Header.Text = item.Value;
            return;
        }
        if (holder is TagItemViewHolder childViewHolder)
        {
            childViewHolder.RowModel = item;
            childViewHolder.Label.Text = item.Value;

            // Each of the three animal states sets a background, so a recycled holder never keeps
            // the colour of its previous row. The aged pregnancy diagnosis flag picks the
            // alternative drawable for Calved and Missed.
            switch (item.State)
            {
                case CalvingScheduleState.Recorded:
                    childViewHolder.Label.SetBackgroundResource(bcs_background);
                    break;
                case CalvingScheduleState.Calved:
                    if (item.IsDueDateBasedOnAgedPregnancyDiagnosis)
                    {
                        childViewHolder.Label.SetBackgroundResource(due_by_age);
                    }
                    else
                    {
                        childViewHolder.Label.SetBackgroundResource(actual);
                    }
                    break;
                case CalvingScheduleState.Missed:
                    if (item.IsDueDateBasedOnAgedPregnancyDiagnosis)
                    {
                        childViewHolder.Label.SetBackgroundResource(missed_due_by_age);
                    }
                    else
                    {
                        childViewHolder.Label.SetBackgroundResource(missed);
                    }
                    break;
            }
        }
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(AndroidViews.ViewGroup parent, int viewType)
    {
        if (viewType == GROUP_HEADER_VIEW_TYPE)
        {
            return new TagHeaderViewHolder(_context.LayoutInflater.Inflate(Resource.Layout.CalvingScheduleLabel, null));
        }
        else
        {
            return new TagItemViewHolder(_context.LayoutInflater.Inflate(Resource.Layout.CalvingScheduleItem, null));
        }
    }
}
