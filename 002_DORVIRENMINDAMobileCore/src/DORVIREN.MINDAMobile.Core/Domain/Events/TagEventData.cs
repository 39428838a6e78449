/*
 * Serializable tag event payload holding a tag and an official ID, both data members.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.Domain.Events;

[DataContract]
public class TagEventData
{
	// Cloned Tags
	[DataMember]
	public string Tag { get; set; }

	[DataMember]
	public string OfficialID { get; set; }
}
