/*
 * Row that shows a group: its displayed value and set type are read live from the wrapped group,
 * so Group must be non-null before either is read.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class GroupDataRowModel : DataRowModel
    {
        public override string Value { get { return Group.Name; } }
        public SetType Type { get { return Group.Type; } }

        public GroupModel Group { get; set; }

        public GroupDataRowModel(GroupModel group) : base()
        {
            Group = group;
        }
    }
}
