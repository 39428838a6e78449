/*
 * Declares an empty data-contract-free class with no members in the web service DTO namespace.
 */
namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    public class AccessesDTO
    {
    }
}
