/*
 * Carries a calving note and comment for serialization. The two-argument constructor stores the
 * birthing code in Comment.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.WebService
{
	[DataContract]
	public class CalvingCommentDTO
	{
		[DataMember]
		public string Notes { get; set; }
		[DataMember]
		public string Comment { get; set; }

		public CalvingCommentDTO() { }

		public CalvingCommentDTO(string birthingCode, string notes)
		{
			Notes = notes;
			Comment = birthingCode;
		}
	}
}
