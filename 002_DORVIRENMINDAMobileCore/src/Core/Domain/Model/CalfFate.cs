/*
 * Calf outcomes; Died is 0 and thus the default, not Unknown.
 */
namespace DORVIREN.MINDAMobile.Core.Domain.Model
{
    public enum CalfFate
    {
        Died,
        Sold,
        Bobbied,
        Reared,
        Unknown
    }
}
