/*
 * Holds the herd and farm lists returned for a user's permissions.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    public class UserPermissionsResponse
    {
		[DataMember]
		public List<HerdDTO> Herds { get; set; }

		[DataMember]
		public List<FarmDTO> Farms { get; set; }
	}
}
