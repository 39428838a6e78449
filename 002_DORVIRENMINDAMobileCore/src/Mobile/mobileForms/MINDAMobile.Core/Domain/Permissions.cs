/*
 * View is 0, so HasFlag(View) always holds; Edit is Record | ViewEvents, which is 3.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    [Flags]
    public enum Permissions
    {
        Record = 1,
        View = 0,
        ViewEvents = 2,
        Edit = (ViewEvents | Record)
    }
}
