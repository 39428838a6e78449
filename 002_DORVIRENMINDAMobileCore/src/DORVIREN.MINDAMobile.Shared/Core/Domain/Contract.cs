/*
 * Contract for an animal and season, tied to Animal through a SQLite-Net Extensions foreign key.
 */
using SQLiteNetExtensions.Attributes;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using System;

namespace DORVIREN.MINDAMobile.Core.Domain
{
	public class Contract
	{
		[ForeignKey(typeof(Animal))]
		public int AnimalKey { get; set; }
		public int Season { get; set; }
		public string ContractType { get; set; }
		public string Status { get; set; }
		/// <summary>
		/// Parsed on every read with case-sensitive Enum.TryParse; a null or unmatched string gives
		/// null, while a numeric string such as "7" parses even if no member has that value.
		/// </summary>
		public ContractMatingType? ContractMatingType 
		{
			get
			{
				if(Enum.TryParse(ContractType, out ContractMatingType contract))
				{
					return contract;
				}
				return null;
			}
		}
	}
}
