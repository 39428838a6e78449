namespace DORVIREN.MINDAMobile.Android.Adapters;

using global::Android.Views;
using global::Android.Widget;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

/// <summary>A date heading of the calving schedule.</summary>
public class TagHeaderViewHolder : RecyclerView.ViewHolder
{
    public TagHeaderViewHolder(View itemView) : base(itemView)
    {
        Header = (TextView)itemView;
    }

    public TextView Header { get; }
}

/// <summary>A cow due on the calving schedule: a tap starts her calving when the row allows it.</summary>
public class TagItemViewHolder : RecyclerView.ViewHolder
{
    public TagItemViewHolder(View itemView) : base(itemView)
    {
        Label = (TextView)itemView;
        itemView.Click += (s, e) => RowModel?.OnClick?.Invoke();
    }

    public TextView Label { get; }

    public CalvingScheduleRowModel RowModel { get; set; }
}
