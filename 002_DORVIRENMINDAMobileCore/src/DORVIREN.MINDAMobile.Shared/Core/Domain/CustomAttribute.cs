/*
 * Name and string value attached to an animal through a SQLite-Net Extensions foreign key on
 * AnimalKey; Id is neither primary key nor indexed.
 */
using SQLiteNetExtensions.Attributes;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.Domain
{
	public class CustomAttribute
	{
        [ForeignKey(typeof(Animal))]
        public int AnimalKey { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
	}
}
