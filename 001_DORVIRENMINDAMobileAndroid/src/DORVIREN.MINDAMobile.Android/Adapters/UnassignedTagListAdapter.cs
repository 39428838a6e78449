using System;
using System.Collections.Generic;
using Android.App;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The herd's tag numbers not yet given to an animal, under their section header.
    /// </summary>
    public class UnassignedTagListAdapter : GroupedListAdapter<UnassignedTagViewModel>
    {
        public UnassignedTagListAdapter(Activity context, Func<IEnumerable<SectionModel>> sectionSelector) : base(context, sectionSelector)
        {
        }

        protected override string GetItemLabel(object item)
        {
            return ((UnassignedTagViewModel)item).TagText;
        }
    }
}
