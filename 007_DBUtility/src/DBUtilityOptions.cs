namespace DBUtility
{
    /// <summary>
    /// What the database properties are initialized from.
    /// </summary>
    public class DBUtilityOptions
    {
        /// <summary>
        /// The user the connection signs in as; statements use it for "&amp;SchemaName".
        /// </summary>
        public string UserName { get; set; }
    }
}
