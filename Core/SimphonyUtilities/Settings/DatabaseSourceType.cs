namespace SimphonyUtilities.Settings {
    /// <summary>
    /// Defines the connect methods of the database source.
    /// </summary>
    public enum DatabaseSourceType {
        /// <summary>
        /// The Microsoft SQL Server is the data source.
        /// </summary>
        SqlServer,
        /// <summary>
        /// The Oracle Database server is the data source.
        /// </summary>
        Oracle,
        /// <summary>
        /// The connect method is unknown.
        /// </summary>
        Unknown,
    }
}
