/*
 * Contract giving the database path and a factory for a sqlite-net SQLiteConnection.
 */
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Infrastructure
{
    public interface IDatabaseDefinition
    {
        string DatabasePath { get; }
        SQLiteConnection CreateDatabaseConnection();
    }
}
