/*
 * Heat events carry no data fields of their own.
 */
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    [DataContract]
    public class HeatEventData
    {

    }
}
