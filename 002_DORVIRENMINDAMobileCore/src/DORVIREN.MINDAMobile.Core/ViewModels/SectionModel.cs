/*
 * Plain data shapes for a headed list section of untyped items, plus a variant carrying select-all
 * visibility, state and label text.
 */
using System.Collections.Generic;


namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class SectionModel
    {
        public string Header { get; set; }

        public List<object> Items { get; set; }

        public bool HideHeader { get; set; }
    }

    public class SelectAllSectionModel : SectionModel
    {
        public bool ShowSelectAll { get; set; }

        public bool Selected { get; set; }

        public string SelectAllText { get; set; }
    }

}
