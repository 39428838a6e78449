/*
 * Tells the shared data layer that the SQLite file lives in the user profile folder, and opens
 * read-write connections that create the file if it is missing.
 */
using System;
using SQLite;
using DORVIREN.MINDAMobile.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Android.Infrastructure
{
    public class AndroidDatabaseDefinition : IDatabaseDefinition
    {
        public string DatabasePath => System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile) + "/database.db";

        /// <summary>
        /// Passing false for ticks makes sqlite-net store DateTime values as text in the format
        /// given, with seven fractional digits and an hour offset.
        /// </summary>
        public SQLiteConnection CreateDatabaseConnection()
        {
            //when migrating database - yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffzz
            return new SQLiteConnection(new SQLiteConnectionString(DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false, null, null, null, null, "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffzz"));
        }
    }
}
