/*
 * Calf sex values; Bull is 0 and thus the default, not Unknown.
 */
namespace DORVIREN.MINDAMobile.Core.Domain.Model
{
    public enum CalfSex
    {
        Bull,
        Heifer,
        Unknown
    }
}
