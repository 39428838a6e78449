/*
 * Animal sex values 0 to 6; Female, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.Domain.Model
{
    public enum Sex
    {
        Female,
        Male,
        Spay,
        Steer,
        Freemartin,
        Unknown,
        Vasectomised
    }
}
