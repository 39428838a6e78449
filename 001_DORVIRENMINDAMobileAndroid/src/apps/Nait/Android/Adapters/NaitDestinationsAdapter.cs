/*
 * Grouped list adapter for destination locations; it passes the section selector to the base and
 * labels each row with the Display text of its NaitLocation.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Views;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class NaitDestinationsAdapter<T> : GroupedListAdapter<T>
    {
        public NaitDestinationsAdapter(Activity context, Func<IEnumerable<SectionModel>> sectionSelector)
            : base(context, sectionSelector)
        {
        }

        protected override string GetItemLabel(object item)
        {
            // Every item in the sections must be a NaitLocation: the as cast gives null for
            // anything else, and reading Display then throws.
            return (item as NaitLocation).Display;
        }
    }
}
