/*
 * Removal kinds as flags 1, 2 and 4, so Culled | Died is 5; no member is 0.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    [Flags]
    public enum RemovalType
    {
        Culled = 1,
        Sold = 2,
        Died = 4
    }
}
