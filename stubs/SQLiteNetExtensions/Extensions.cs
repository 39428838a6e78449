// Replacement for SQLiteNetExtensions' read/delete extensions over sqlite-net (no registry serves the
// package for this target): GetAllWithChildren, FindWithChildren, DeleteAll and DeleteAllIds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        /// <summary>Reads the rows of T matching <paramref name="filter"/> and fills their relationship properties.</summary>
        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false)
            where T : new()
        {
            var query = conn.Table<T>();
            var elements = (filter == null ? query : query.Where(filter)).ToList();
            foreach (var element in elements)
            {
                conn.GetChildren(element, recursive);
            }
            return elements;
        }

        /// <summary>Finds the row of T with the given primary key and fills its relationship properties.</summary>
        public static T FindWithChildren<T>(this SQLiteConnection conn, object pk, bool recursive = false)
            where T : new()
        {
            var element = conn.Find<T>(pk);
            if (element != null)
            {
                conn.GetChildren(element, recursive);
            }
            return element;
        }

        /// <summary>Fills the relationship properties of <paramref name="element"/>; recursive follows CascadeRead ones further.</summary>
        public static void GetChildren<T>(this SQLiteConnection conn, T element, bool recursive = false)
        {
            GetChildren(conn, (object)element, recursive, new HashSet<object>());
        }

        private static void GetChildren(SQLiteConnection conn, object element, bool recursive, HashSet<object> visited)
        {
            if (!visited.Add(element))
            {
                return;
            }

            var type = element.GetType();
            var mapping = conn.GetMapping(type);
            foreach (var property in type.GetRuntimeProperties())
            {
                // Only OneToMany and OneToOne properties are filled in this stub; ManyToOne,
                // ManyToMany and TextBlob properties are left as they were, unlike
                // SQLiteNetExtensions, which reads those relationships too.
                var relationship = property.GetCustomAttribute<RelationshipAttribute>(true);
                if (relationship == null || !property.CanWrite)
                {
                    continue;
                }

                var loaded = new List<object>();
                if (relationship is OneToManyAttribute)
                {
                    var childType = property.PropertyType.GetGenericArguments().First();
                    var childMapping = conn.GetMapping(childType);
                    var foreignKey = Relations.ForeignKeyTo(childType, type);
                    var children = conn.Query(childMapping,
                        $"select * from \"{childMapping.TableName}\" where \"{childMapping.FindColumnWithPropertyName(foreignKey.Name).Name}\" = ?",
                        mapping.PK.GetValue(element));
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(childType));
                    foreach (var child in children)
                    {
                        list.Add(child);
                    }
                    property.SetValue(element, list);
                    loaded.AddRange(children);
                }
                else if (relationship is OneToOneAttribute)
                {
                    var otherMapping = conn.GetMapping(property.PropertyType);
                    var ownKey = Relations.ForeignKeyTo(type, property.PropertyType);
                    object other;
                    if (ownKey != null)
                    {
                        var keyValue = ownKey.GetValue(element);
                        other = keyValue == null ? null : conn.Find(keyValue, otherMapping);
                    }
                    else
                    {
                        var otherKey = Relations.ForeignKeyTo(property.PropertyType, type);
                        other = conn.Query(otherMapping,
                            $"select * from \"{otherMapping.TableName}\" where \"{otherMapping.FindColumnWithPropertyName(otherKey.Name).Name}\" = ? limit 1",
                            mapping.PK.GetValue(element)).FirstOrDefault();
                    }
                    property.SetValue(element, other);
                    if (other != null)
                    {
                        loaded.Add(other);
                    }
                }

                if (recursive && relationship.IsCascadeRead)
                {
                    foreach (var child in loaded)
                    {
                        GetChildren(conn, child, true, visited);
                    }
                }
            }
        }
    }

    public static class WriteOperations
    {
        /// <summary>Deletes the given rows by primary key; recursive also deletes their CascadeDelete children.</summary>
        public static void DeleteAll(this SQLiteConnection conn, IEnumerable objects, bool recursive = false)
        {
            conn.RunInTransaction(() =>
            {
                foreach (var element in objects.Cast<object>().Where(x => x != null).ToList())
                {
                    if (recursive)
                    {
                        DeleteChildren(conn, element);
                    }
                    conn.Delete(element);
                }
            });
        }

        /// <summary>Deletes the rows of T with the given primary keys.</summary>
        public static void DeleteAllIds<T>(this SQLiteConnection conn, IEnumerable<object> primaryKeyValues)
        {
            var mapping = conn.GetMapping(typeof(T));
            conn.RunInTransaction(() =>
            {
                foreach (var pk in primaryKeyValues)
                {
                    conn.Delete(pk, mapping);
                }
            });
        }

        private static void DeleteChildren(SQLiteConnection conn, object element)
        {
            var type = element.GetType();
            var mapping = conn.GetMapping(type);
            foreach (var property in type.GetRuntimeProperties())
            {
                var relationship = property.GetCustomAttribute<RelationshipAttribute>(true);
                // With recursive, this stub deletes only the direct OneToMany children, with one
                // delete statement per property, and does not follow the children's own
                // CascadeDelete relationships or other relationship kinds, which
                // SQLiteNetExtensions also follows.
                if (relationship is not OneToManyAttribute || !relationship.IsCascadeDelete)
                {
                    continue;
                }

                var childType = property.PropertyType.GetGenericArguments().First();
                var childMapping = conn.GetMapping(childType);
                var foreignKey = Relations.ForeignKeyTo(childType, type);
                conn.Execute(
                    $"delete from \"{childMapping.TableName}\" where \"{childMapping.FindColumnWithPropertyName(foreignKey.Name).Name}\" = ?",
                    mapping.PK.GetValue(element));
            }
        }
    }

    internal static class Relations
    {
        /// <summary>The property of <paramref name="type"/> marked as a foreign key to <paramref name="target"/> (or a base of it).</summary>
        public static PropertyInfo ForeignKeyTo(Type type, Type target)
        {
            return type.GetRuntimeProperties().FirstOrDefault(p =>
            {
                var foreignKey = p.GetCustomAttribute<ForeignKeyAttribute>(true);
                return foreignKey != null && foreignKey.ForeignType.IsAssignableFrom(target);
            });
        }
    }
}
