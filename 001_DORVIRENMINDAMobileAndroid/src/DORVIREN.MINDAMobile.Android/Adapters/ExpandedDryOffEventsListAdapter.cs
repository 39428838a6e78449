using System;
using System.Collections.Generic;
using Android.App;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The animals of a recorded dry off event.
    /// </summary>
    public class ExpandedDryOffEventsListAdapter : ExpandedEventsListAdapter
    {
        public ExpandedDryOffEventsListAdapter(Activity context, Func<IEnumerable<AssociatedCow>> animalsSelector) : base(context, animalsSelector)
        {
        }
    }
}
