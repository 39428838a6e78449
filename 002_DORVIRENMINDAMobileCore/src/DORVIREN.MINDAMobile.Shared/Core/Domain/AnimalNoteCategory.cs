/*
 * SQLite-mapped lookup row pairing an integer primary key with a category name, with a
 * parameterless constructor and a copy constructor for both fields.
 */
using AutoMapper;
using Newtonsoft.Json;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public class AnimalNoteCategory
    {
		public AnimalNoteCategory()
		{
			
		}

		[PrimaryKey]
		public int Id { get; set; }
		public string CategoryName { get; set; }

		public AnimalNoteCategory(AnimalNoteCategory category)
		{
			Id = category.Id;
			CategoryName = category.CategoryName;
		}
    }
}
