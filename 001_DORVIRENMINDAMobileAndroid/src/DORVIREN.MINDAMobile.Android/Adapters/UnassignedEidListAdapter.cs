using System;
using System.Collections.Generic;
using Android.App;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The EIDs not yet assigned to an animal, in their sections (suggested, available); each row shows the EID and
    /// the birth ID it was registered with.
    /// </summary>
    public class UnassignedEidListAdapter : GroupedListAdapter<UnassignedEidViewModel>
    {
        public UnassignedEidListAdapter(Activity context, Func<IEnumerable<SectionModel>> sectionSelector) : base(context, sectionSelector)
        {
        }

        protected override string GetItemLabel(object item)
        {
            return ((UnassignedEidViewModel)item).LabelText;
        }
    }
}
