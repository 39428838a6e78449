// Replacement for SQLiteNetExtensions' relationship attributes (no registry serves the package for
// this target): ForeignKey, OneToMany, OneToOne and CascadeOperation, the members this app uses.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1 << 1,
        CascadeInsert = 1 << 2,
        CascadeDelete = 1 << 3,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    /// <summary>Marks a column as holding the primary key of a row of <see cref="ForeignType"/>.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }

    /// <summary>A relationship property: sqlite-net ignores it, the *WithChildren calls fill it.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }

        public bool IsCascadeRead => CascadeOperations.HasFlag(CascadeOperation.CascadeRead);

        public bool IsCascadeDelete => CascadeOperations.HasFlag(CascadeOperation.CascadeDelete);
    }

    /// <summary>A list of the rows whose foreign key points at this row.</summary>
    public class OneToManyAttribute : RelationshipAttribute
    {
    }

    /// <summary>The row that this row's foreign key points at.</summary>
    public class OneToOneAttribute : RelationshipAttribute
    {
    }
}
