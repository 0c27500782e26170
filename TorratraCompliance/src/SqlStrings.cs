using Torratra.Common;

namespace Torratra.Compliance.SQL
{
    /// <summary>
    /// Where the compliance database file lives. Backup and restore copy this one file.
    /// </summary>
    public static class SqlStrings
    {
        /// <summary>
        /// Name of the SQLite database file.
        /// </summary>
        public const string DatabaseFileName = "Compliance.db";

        /// <summary>
        /// Folder of the database file: the common data folder of DataLocations.
        /// </summary>
        public static string DatabaseLocation()
        {
            return DataLocations.Load().CommonData;
        }
    }
}
