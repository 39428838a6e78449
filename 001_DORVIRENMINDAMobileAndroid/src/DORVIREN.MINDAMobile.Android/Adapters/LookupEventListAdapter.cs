using System.Collections.Generic;
using Android.App;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The events that can be added to the animal being looked up.</summary>
    public class LookupEventListAdapter : EnumListAdapter<AddEventType>
    {
        public LookupEventListAdapter(Activity activity, List<AddEventType> eventTypes) : base(activity, eventTypes, Resource.Layout.simple_list_row)
        {
        }
    }
}
