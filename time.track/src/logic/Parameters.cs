/*
 * Holds one client's settings on top of DbMethods. The constructor sets Language to the start-up
 * language, and each Load method reads the Configuration table again and overwrites its properties
 * from the first row. GetStringLanguage turns a two-letter code into a culture name, and the
 * remaining properties are plain holders that other code fills.
 */
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// Reference tables and configuration loaded once per client.
    /// </summary>
    public class Parameters
    {
        private readonly DbMethods _dbMethods;
        /// <summary>
        /// Kept apart from Language so every reload can fall back to the start-up value.
        /// </summary>
        private readonly string _defaultLanguage;

        public Parameters(DbMethods dbMethods, string defaultLanguage)
        {
            _dbMethods = dbMethods;
            _defaultLanguage = defaultLanguage;
            Language = defaultLanguage;
        }

        public AuxTables AllAuxTab { get; set; }
        public string Language { get; set; }
        public bool AutomaticOutOnDayEnd { get; set; }
        public bool VacationsAlertsWhenMovements { get; set; }
        public DataTable AllDevices { get; set; }
        public AutUser UserAutentication { get; set; }
        public string TimeTrackPermitions { get; set; }

        /// <summary>
        /// The language of the Configuration row, else the language the service was started with.
        /// </summary>
        public void LoadConfigurationParametro(string idUser)
        {
            DataTable dtConfiguration = _dbMethods.getConfiguration();
            // Reset first, so a reload after the row's language was cleared goes back to the
            // start-up language instead of keeping the old one.
            Language = _defaultLanguage;
            if (dtConfiguration != null && dtConfiguration.Rows.Count > 0 && dtConfiguration.Rows[0]["language"].ToString() != "")
            {
                Language = dtConfiguration.Rows[0]["language"].ToString();
            }
        }

        public void LoadAuxiliarParameters()
        {
            DataTable dtConfiguration = _dbMethods.getConfiguration();
            if (dtConfiguration != null && dtConfiguration.Rows.Count > 0)
            {
                // Values go through bool.TryParse, so "True" or "false" parse while "1" or empty
                // give false; with no row at all both properties keep whatever they held.
                AutomaticOutOnDayEnd = Utils.GetBoolFromString(dtConfiguration.Rows[0]["automaticOutOnDayEnd"].ToString(), false);
                VacationsAlertsWhenMovements = Utils.GetBoolFromString(dtConfiguration.Rows[0]["vacationsAlertsWhenMovements"].ToString(), false);
            }
        }

        public string GetStringLanguage(string language)
        {
            // Matching is exact and case-sensitive, so "en", null or any unknown code falls
            // through to pt-PT.
            switch (language)
            {
                case "EN":
                    return "en-GB";
                case "ES":
                    return "es-ES";
                case "FR":
                    return "fr-FR";
                default:
                    return "pt-PT";
            }
        }
    }

    public class AuxTables
    {
        public DataTable Employees { get; set; }
    }

    /// <summary>
    /// The user the service works as.
    /// </summary>
    public class AutUser
    {
        public AutUser(string idUser, string userName, DataTable roles, DataTable functions, DataTable permissions,
                       bool option1, bool option2, bool option3, string idProfile, bool option4, bool option5, bool option6,
                       bool option7, bool option8, bool option9, bool option10, bool option11)
        {
            // Only idUser is kept; none of the other arguments is stored.
            IdUser = idUser;
        }

        public string IdUser { get; private set; }
    }
}
