using System;
using System.Collections.Generic;
using Android.App;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The herd's EIDs not yet given to an animal, shown by EID (and birth ID), to pick one from.</summary>
    public class UnassignedEidListAdapter : GroupedListAdapter<UnassignedEidViewModel>
    {
        public UnassignedEidListAdapter(Activity context, Func<IEnumerable<SectionModel>> sectionSelector) : base(context, sectionSelector)
        {
        }

        protected override string GetItemLabel(object item) => ((UnassignedEidViewModel)item).LabelText;
    }

    /// <summary>The tags free in the herd's tag range, to pick one from.</summary>
    public class UnassignedTagListAdapter : GroupedListAdapter<UnassignedTagViewModel>
    {
        public UnassignedTagListAdapter(Activity context, Func<IEnumerable<SectionModel>> sectionSelector) : base(context, sectionSelector)
        {
        }

        protected override string GetItemLabel(object item) => ((UnassignedTagViewModel)item).TagText;
    }
}
