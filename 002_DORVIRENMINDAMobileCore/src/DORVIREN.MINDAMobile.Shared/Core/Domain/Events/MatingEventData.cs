/*
 * Stores the mating product as ProductId, along with semen batch and bull identifiers. Product is
 * a typed view over ProductId and is not serialized itself.
 */
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    [DataContract]
	public class MatingEventData
	{
        [DataMember]
		public int? ProductId { get; set; }

		/// <summary>
		/// Casts both ways without checking, so any integer maps to a Product value even if no
		/// member has it. Setting null clears ProductId.
		/// </summary>
		public Product? Product
		{
			get
			{
				if (ProductId == null)
				{
					return null;
				}
				else
				{
					return (Product)ProductId;
				}
			}
			set
			{
				ProductId = (int?)value;
			}
		}

        [DataMember]
		public string SemenBatchCode { get; set; }

        [DataMember]
		public int? BullCode { get; set; }

        [DataMember]
        public string BullDisplayId { get; set; }

        [DataMember]
        public int? BullAnimalKey { get; set; }
    }
}
