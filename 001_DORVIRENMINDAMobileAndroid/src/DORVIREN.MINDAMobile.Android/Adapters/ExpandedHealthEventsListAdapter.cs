/*
 * Shows the animals of a recorded health event, fed by a selector, with the same rows and warnings
 * as its base adapter.
 */
using System;
using System.Collections.Generic;
using Android.App;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The animals of a recorded health event.
    /// </summary>
    public class ExpandedHealthEventsListAdapter : ExpandedEventsListAdapter
    {
        public ExpandedHealthEventsListAdapter(Activity context, Func<IEnumerable<AssociatedCow>> animalsSelector) : base(context, animalsSelector)
        {
        }
    }
}
