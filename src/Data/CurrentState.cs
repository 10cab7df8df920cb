namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// Where the program's database is.
    /// </summary>
    public static class CurrentState
    {
        /// <summary>
        /// The connection string of GetDefaultEntities; by default a SQLite file in the working
        /// folder.
        /// </summary>
        public static string ConnectionString { get; set; } = "Data Source=GartetixX.db";

        /// <summary>
        /// A new Entities on ConnectionString; the caller disposes it.
        /// </summary>
        public static Entities GetDefaultEntities()
        {
            return new Entities(ConnectionString);
        }
    }
}
