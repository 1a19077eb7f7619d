namespace time.track.logic
{
    /// <summary>
    /// Entry point of the business layer for one client: the data access, the loaded parameters
    /// and the attendance rules, all on the client's database.
    /// </summary>
    public class Logic
    {
        public Logic(string clientId, string idUser, string connectionString, bool useCloud, string pathToExe, string language, string version)
        {
            DbMethods = new DbMethods(connectionString);
            Parameters = new Parameters(DbMethods, language);
            Core = new Core(DbMethods);
        }

        public DbMethods DbMethods { get; private set; }
        public Parameters Parameters { get; private set; }
        public Core Core { get; private set; }
    }
}
