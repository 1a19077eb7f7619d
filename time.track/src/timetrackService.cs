/*
 * Builds one service instance per client from an encoded, pipe-separated settings file beside the
 * entry executable, then creates the shared Logic object, loads parameters, devices and an
 * administrative user, and records version and licence permissions. CheckCloud reads the same file
 * without needing an instance to decide whether cloud mode is on and, if so, lists accounts
 * through GetAccounts so the caller can create one instance per account. Within the constructor
 * the settings are parsed before _logic is created, and loadParameters runs after _logic exists
 * but before the helpers and licence calls. When settings are missing or unreadable the
 * constructor returns early and leaves those members unset.
 */
using log4net;
using log4net.Config;
using Microsoft.ApplicationBlocks.Data;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using time.track.logic;
using time.track.utils;
using static time.track.utils.Shared;

namespace time.track
{
    internal partial class timetrackService
    {
        #region class variables

        /// <summary>
        /// ThreadStatic gives each thread its own copy, shared by all instances running on that
        /// thread; on a thread that never assigns it, it reads null.
        /// </summary>
        [ThreadStatic]
        private static Thread workerThread;
        /// <summary>
        /// The constructor does not create this event, so it is null until assigned.
        /// </summary>
        protected ManualResetEvent m_shutdownEvent;
        /// <summary>
        /// Per-thread like workerThread; on a thread that never sets it, it holds
        /// DateTime.MinValue.
        /// </summary>
        [ThreadStatic]
        private static DateTime threadStarted;
        /// <summary>
        /// These report tables start null and are instance fields, so each client's instance keeps
        /// its own.
        /// </summary>
        private DataTable _dtEmployeesReport = null;
        private DataTable _dtAccessReport = null;
        private DataTable _dtEmployeesMissingSchedule = null;
        /// <summary>
        /// Static fields are shared by every instance in the process. In cloud mode one instance is
        /// created per client, so the last-run times below are kept per instance.
        /// </summary>
        private static bool isImportingMoviments = false;
        /// <summary>
        /// Set only in the constructor, after _logic exists, because two of them take _logic; an
        /// early return leaves all three null.
        /// </summary>
        private readonly SAP sap;
        private readonly Drarilin drarilin;
        private readonly Primavera primavera;
        /// <summary>
        /// Created by the field initialiser before the constructor body runs, so it exists even
        /// when the settings file is missing.
        /// </summary>
        readonly private Licence _licence = new Licence();
        private readonly List<Thread> threads = new List<Thread>();
        private readonly List<Thread> threadsCompleted = new List<Thread>();
        /// <summary>
        /// Last-run times for periodic tasks. The constructor sets some to the current moment and
        /// others to midnight today, so each first interval is measured from start-up or from the
        /// start of the day.
        /// </summary>
        private DateTime lastTemperatureNotificationCheck;
        private DateTime lastImmediateWhenMovementsOutsideSchedule;
        private DateTime lastEntryExitDependencies;
        private DateTime lastImportMovements;
        private DateTime lastEticadataUpdate;
        private DateTime lastEticadataLogin;
        private DateTime lastEticadataImport;
        private DateTime lastEticadataImportEmployees;
        private DateTime lastUpdateTaskDisable;
        private DateTime lastSgmSend;
        private DateTime lastSgmImportEmployees;
        private DateTime lastApproveTaskManagementMovementsAfterXDays;

        /// <summary>
        /// Static, so a single list is shared by every instance in the process, including every
        /// cloud client, unlike the per-instance last-run times.
        /// </summary>
        private static IList<RestResponseCookie> cookies = null;

        private readonly Logic _logic;
        /// <summary>
        /// Null when the constructor returned early.
        /// </summary>
        public Logic Logic
        {
            get
            {
                return _logic;
            }
        }
        public Licence fLicence
        {
            get
            {
                return _licence;
            }
        }

        public bool UseSQLLite { get; set; }

        public string SqlConnectionString { get; set; }
        public bool UseCloud { get; set; }
        public string PathToExe { get; set; }
        public string Language { get; set; }
        public string TimetrackPortalURL { get; set; }
        public string Pictures { get; set; }
        public string PathSaveBackupFiles { get; set; }
        public string SaveReportsFiles { get; set; }
        public bool SendAttachEmails { get; set; }

        public bool ForceAbort { get; set; }

        public int TimeToKillThread { get; set; }
        public bool CheckPing { get; set; }
        public bool OnlyTimeDevices { get; set; }
        public bool NeedToProcessPlayAlarm { get; set; }
        public bool NeedToProcessEmployeesDeleted { get; set; }
        public bool CloseDays { get; set; }
        public bool NeedToProcessNotTratedMoviments { get; set; }
        public bool NeedToProcessNotTratedTaskMoviments { get; set; }
        public int ToleranceToSendSMS { get; set; }
        public bool MovimentsWithouTreatment { get; set; }
        public bool MovimentsByCreatedAt { get; set; }
        public bool NeedToProcessSAPWS { get; set; }
        public string FolderSAPIn { get; set; }
        public string FolderSAPOut { get; set; }
        public string NameFileAbsences { get; set; }
        public string NameFileChangeScale { get; set; }
        public string NameFileChangeSchedules { get; set; }
        public string NameFileExtraHours { get; set; }
        public string NameFileIDs { get; set; }
        public string NameFileMoviments { get; set; }
        public string NameFileNightWork { get; set; }
        public string NameFilePresences { get; set; }
        public string NameFileVacations { get; set; }
        public string PrimaveraFolderLocation { get; set; }
        public string PrimaveraFilename { get; set; }
        public string ExcelLocation { get; set; }
        public string FolderDrarilinExport { get; set; }
        public string NameFileDrarilin { get; set; }
        public bool ConvertCardDrarilin { get; set; }
        public bool NeedNetworkCredentials { get; set; }
        public string ClientId { get; set; }
        public string InfosMULTIFolderLocation { get; set; }
        public string NetworkCredentialsLogin { get; set; }
        public string NetworkCredentialsPassword { get; set; }
        public string NetworkCredentialsDomain { get; set; }
        public bool ImportMovementsBeforeExport { get; set; }

        public string URLLogin { get; set; }
        public string URLLogout { get; set; }
        public string URLOpenCompany { get; set; }

        public string URLGetTasks { get; set; }
        public string URLGetTasksByID { get; set; }
        public string URLUpdateState { get; set; }
        public string URLFinish { get; set; }
        public string EticadataLogin { get; set; }
        public string EticadataPassword { get; set; }
        public string EticadataLanguage { get; set; }
        public string EticadataServer { get; set; }
        public string EticadataSystem { get; set; }
        public string EticadataCompany { get; set; }
        public string EticadataExercise { get; set; }
        public string EticadataSection { get; set; }

        public bool ProccessReceivedSMS { get; set; }
        public string ClientSMS { get; set; }

        public string URLGop { get; set; }
        public string URLGopEmployees { get; set; }
        public string URLEmployees { get; set; }
        public string URLSgmApi { get; set; }
        public string HydraSgmServer { get; set; }
        public string HydraSgmDatabase { get; set; }
        public string HydraSgmLogin { get; set; }
        public string HydraSgmPassword { get; set; }
        public string NameFileAbsencesSapAO { get; set; }
        public string NameFileExtraHoursSapAO { get; set; }

        #endregion class variables

        #region constructor

        /// <summary>
        /// Order matters: settings are read first, then the last-run times are set, then _logic is
        /// built from the connection string and language just read, then parameters load, and only
        /// after that are the helpers and licence permissions set up.
        /// </summary>
        public timetrackService(string clientId)
        {
            ClientId = clientId;
            Log.Info("timetrackService work: " + clientId);

            // The entry assembly's folder is used rather than the current directory, which is only
            // changed below.
            string pathToExe = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            string Filename = "timetrackService.exe";
            // A fixed file name is appended to the entry assembly folder rather than being read
            // from the assembly itself.
            PathToExe = pathToExe + "\\" + Filename;

            Log.Debug("CurrentDirectory: " + Environment.CurrentDirectory);
            Log.Debug("BaseDirectory: " + AppDomain.CurrentDomain.BaseDirectory);
            // Changes the process-wide current directory, so relative paths resolve against the
            // application base for every instance and thread, not just this one.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            try
            {
                if (System.IO.File.Exists(Path.Combine(pathToExe, "AppSettings.txt")))
                {

                    var st = System.IO.File.ReadAllText(Path.Combine(pathToExe, "AppSettings.txt"));

                    // Globals.Decode takes the raw text and the exe folder; the result is split on
                    // '|' into positional fields, so each setting is known only by its index and
                    // no value may contain '|'.
                    string[] vars = Globals.Decode(st, pathToExe).Split('|');

                    // Each field falls back to a default when the array is too short, so shorter
                    // files still load. For example, a file with 20 fields sets indices 0 to 19,
                    // and every later property takes its default. A present but malformed boolean
                    // or integer makes Convert throw, which the catch below turns into an early
                    // return.
                    Language = vars.Length > 0 ? vars[0] : "PT";
                    UseSQLLite = vars.Length > 1 ? Convert.ToBoolean(vars[1]) : false;
                    SqlConnectionString = vars.Length > 2 ? vars[2] : "";

                    //Database Configuration
                    UseCloud = vars.Length > 3 ? Convert.ToBoolean(vars[3]) : false;
                    // Indices 4, 9 and 11 are never read, so those positions are skipped; the
                    // field after UseCloud is index 5.
                    TimetrackPortalURL = vars.Length > 5 ? vars[5] : "";
                    // Path defaults are built from the exe folder with a backslash, so a folder F
                    // gives F\Images.
                    Pictures = vars.Length > 6 ? vars[6] : pathToExe + "\\Images";
                    PathSaveBackupFiles = vars.Length > 7 ? vars[7] : pathToExe + "\\BD";
                    SaveReportsFiles = vars.Length > 8 ? vars[8] : pathToExe + "\\ServiceReports";
                    SendAttachEmails = vars.Length > 10 ? Convert.ToBoolean(vars[10]) : true;

                    ForceAbort = vars.Length > 12 ? Convert.ToBoolean(vars[12]) : false;
                    // 9999 applies only when index 13 is absent.
                    TimeToKillThread = vars.Length > 13 ? Convert.ToInt32(vars[13]) : 9999;

                    CheckPing = vars.Length > 14 ? Convert.ToBoolean(vars[14]) : true;
                    OnlyTimeDevices = vars.Length > 15 ? Convert.ToBoolean(vars[15]) : false;
                    NeedToProcessPlayAlarm = vars.Length > 16 ? Convert.ToBoolean(vars[16]) : false;
                    NeedToProcessEmployeesDeleted = vars.Length > 17 ? Convert.ToBoolean(vars[17]) : false;
                    CloseDays = vars.Length > 18 ? Convert.ToBoolean(vars[18]) : false;
                    NeedToProcessNotTratedMoviments = vars.Length > 19 ? Convert.ToBoolean(vars[19]) : true;
                    NeedToProcessNotTratedTaskMoviments = vars.Length > 20 ? Convert.ToBoolean(vars[20]) : true;
                    ToleranceToSendSMS = vars.Length > 21 ? Convert.ToInt32(vars[21]) : 30;
                    MovimentsWithouTreatment = vars.Length > 22 ? Convert.ToBoolean(vars[22]) : true;
                    MovimentsByCreatedAt = vars.Length > 23 ? Convert.ToBoolean(vars[23]) : false;

                    NeedToProcessSAPWS = vars.Length > 24 ? Convert.ToBoolean(vars[24]) : false;
                    FolderSAPIn = vars.Length > 25 ? vars[25] : "";
                    FolderSAPOut = vars.Length > 26 ? vars[26] : "";
                    // Only the array length is checked, so an empty field in the file yields an
                    // empty name rather than the default shown.
                    NameFileAbsences = vars.Length > 27 ? vars[27] : "3_ausencias.txt";
                    NameFileChangeScale = vars.Length > 28 ? vars[28] : "2_AltHorario.txt";
                    NameFileChangeSchedules = vars.Length > 29 ? vars[29] : "2_Subst.txt";
                    NameFileExtraHours = vars.Length > 30 ? vars[30] : "6_TrabalhoSuplementar.txt";
                    NameFileIDs = vars.Length > 31 ? vars[31] : "9_IDs.txt";
                    NameFileMoviments = vars.Length > 32 ? vars[32] : "8_marcacoes.txt";
                    NameFileNightWork = vars.Length > 33 ? vars[33] : "7_TrabalhoNocturno.txt";
                    NameFilePresences = vars.Length > 34 ? vars[34] : "4_presencas.txt";
                    NameFileVacations = vars.Length > 35 ? vars[35] : "5_contingentes.txt";

                    PrimaveraFolderLocation = vars.Length > 36 ? vars[36] : "";
                    PrimaveraFilename = vars.Length > 37 ? vars[37] : "";

                    ExcelLocation = vars.Length > 38 ? vars[38] : "";

                    FolderDrarilinExport = vars.Length > 39 ? vars[39] : "";
                    NameFileDrarilin = vars.Length > 40 ? vars[40] : "Drarilin.txt";
                    ConvertCardDrarilin = vars.Length > 41 ? Convert.ToBoolean(vars[41]) : false;

                    NeedNetworkCredentials = vars.Length > 42 ? Convert.ToBoolean(vars[42]) : false;
                    InfosMULTIFolderLocation = vars.Length > 43 ? vars[43] : "";
                    NetworkCredentialsLogin = vars.Length > 44 ? vars[44] : "";
                    NetworkCredentialsPassword = vars.Length > 45 ? vars[45] : "";
                    NetworkCredentialsDomain = vars.Length > 46 ? vars[46] : "";

                    ImportMovementsBeforeExport = vars.Length > 47 ? Convert.ToBoolean(vars[47]) : false;

                    URLLogin = vars.Length > 48 ? vars[48] : "";
                    URLOpenCompany = vars.Length > 49 ? vars[49] : "";
                    URLGetTasks = vars.Length > 50 ? vars[50] : "";
                    URLGetTasksByID = vars.Length > 51 ? vars[51] : "";
                    URLUpdateState = vars.Length > 52 ? vars[52] : "";
                    URLFinish = vars.Length > 53 ? vars[53] : "";

                    EticadataLogin = vars.Length > 54 ? vars[54] : "";
                    EticadataPassword = vars.Length > 55 ? vars[55] : "";
                    EticadataLanguage = vars.Length > 56 ? vars[56] : "";
                    EticadataServer = vars.Length > 57 ? vars[57] : "";
                    EticadataSystem = vars.Length > 58 ? vars[58] : "";
                    EticadataCompany = vars.Length > 59 ? vars[59] : "";
                    EticadataExercise = vars.Length > 60 ? vars[60] : "";
                    EticadataSection = vars.Length > 61 ? vars[61] : "";
                    URLLogout = vars.Length > 62 ? vars[62] : "";

                    ProccessReceivedSMS = vars.Length > 63 ? Convert.ToBoolean(vars[63]) : false;

                    ClientSMS = vars.Length > 64 ? vars[64] : "";
                    URLGop = vars.Length > 65 ? vars[65] : "";
                    URLGopEmployees = vars.Length > 66 ? vars[66] : "";
                    URLEmployees = vars.Length > 67 ? vars[67] : "";
                    URLSgmApi = vars.Length > 68 ? vars[68] : "";
                    HydraSgmServer = vars.Length > 69 ? vars[69] : "";
                    HydraSgmDatabase = vars.Length > 70 ? vars[70] : "";
                    HydraSgmLogin = vars.Length > 71 ? vars[71] : "";
                    HydraSgmPassword = vars.Length > 72 ? vars[72] : "";
                    NameFileAbsencesSapAO = vars.Length > 73 ? vars[73] : "";
                    NameFileExtraHoursSapAO = vars.Length > 74 ? vars[74] : "";
                }
                else
                {
                    // Nothing in this branch sets UseCloud, so it is still false and the client id
                    // prefix is always empty here.
                    Log.Error((UseCloud ? ClientId : "") + " App Settings does not exist, run service configuration first!");
                    // Returning here leaves _logic, sap, drarilin and primavera null, and readonly
                    // fields cannot be assigned later. Any caller must expect an instance that was
                    // not initialised when settings are missing.
                    return;
                }
            }
            catch (Exception e)
            {
                // UseCloud is true here only if parsing got past index 3 before failing, so
                // whether the client id is prefixed depends on how far parsing got.
                Log.Error((UseCloud ? ClientId : "") + " Error processing App Settings, run service configuration first!" + e.Message, e);
                return;
            }

            #region variables

            // These three start at the current moment; the date-based ones below start at midnight
            // today.
            lastTemperatureNotificationCheck = DateTime.Now;
            lastImmediateWhenMovementsOutsideSchedule = DateTime.Now;
            lastEntryExitDependencies = DateTime.Now;
            lastImportMovements = DateTime.Now.Date;
            lastEticadataUpdate = DateTime.Now.Date;
            lastEticadataLogin = DateTime.Now.Date;
            lastEticadataImport = DateTime.Now.Date;
            lastEticadataImportEmployees = DateTime.Now.Date;
            lastApproveTaskManagementMovementsAfterXDays = DateTime.Now.Date;
            lastUpdateTaskDisable = DateTime.Now;
            // Starts seven days before today at midnight and is raised to a fixed floor date when
            // earlier, so it never precedes that date.
            lastSgmSend = DateTime.Now.AddDays(-7).Date;
            lastSgmImportEmployees = DateTime.Now.Date;
            if (lastSgmSend < new DateTime(2023, 6, 1))
            {
                lastSgmSend = new DateTime(2023, 6, 1);
            }

            #endregion variables

            // The same assembly version string is also passed to UpdateAppsVersion below, so both
            // record one value.
            _logic = new Logic(clientId, "", SqlConnectionString, UseCloud, pathToExe, Language, Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // Must follow the creation of _logic because it reads and writes _logic.Parameters;
            // the culture it sets applies only to the constructing thread.
            loadParameters();

            sap = new SAP(_logic);
            drarilin = new Drarilin(_logic);
            primavera = new Primavera();
            // This runs outside the settings try block, so a database failure here throws out of
            // the constructor instead of being logged.
            _logic.DbMethods.UpdateAppsVersion("Service", Assembly.GetExecutingAssembly().GetName().Version.ToString(), Licence.GetHardwareID(), time.track.logic.Utils.LocalIPAddress());
            // Permissions are first set from the local licence and then, in cloud mode,
            // overwritten by the per-client cloud licence, so the cloud result wins.
            _logic.Parameters.TimeTrackPermitions = fLicence.GetLicenceInfo("Service");
            if (UseCloud) _logic.Parameters.TimeTrackPermitions = fLicence.GetLicenceInfoCloud(ClientId, _logic, "Service");

            // When the licence flag is off, every URL, login and file-name setting from index 48
            // onward is cleared, except the SMS settings at 63 and 64, so those features see empty
            // strings whatever the file holds.
            if (!fLicence.EticadataProcess)
            {
                URLLogin = "";
                URLOpenCompany = "";
                URLGetTasks = "";
                URLGetTasksByID = "";
                URLUpdateState = "";
                URLFinish = "";
                EticadataLogin = "";
                EticadataPassword = "";
                EticadataLanguage = "";
                EticadataServer = "";
                EticadataSystem = "";
                EticadataCompany = "";
                EticadataExercise = "";
                EticadataSection = "";
                URLLogout = "";

                URLGop = "";
                URLGopEmployees = "";
                URLEmployees = "";
                URLSgmApi = "";
                HydraSgmServer = "";
                HydraSgmDatabase = "";
                HydraSgmLogin = "";
                HydraSgmPassword = "";
                NameFileAbsencesSapAO = "";
                NameFileExtraHoursSapAO = "";
            }

            Log.Info("timetrackService working: " + clientId);
        }

        /// <summary>
        /// Returns true only when the settings file exists, index 3 parses as true and no exception
        /// occurs. Each entry is the account id and the ModuleService value joined by '|'; for
        /// example, account 17 with module value True yields "17|True". On an exception, clients
        /// may already be partly filled even though false is returned.
        /// </summary>
        public static bool CheckCloud(out List<string> clients)
        {
            clients = new List<string>();
            bool useCloud = false;
            try
            {
                string pathToExe = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                string SqlConnectionString = string.Empty;
                if (System.IO.File.Exists(Path.Combine(pathToExe, "AppSettings.txt")))
                {
                    var st = System.IO.File.ReadAllText(Path.Combine(pathToExe, "AppSettings.txt"));
                    string[] vars = Globals.Decode(st, pathToExe).Split('|');
                    SqlConnectionString = vars.Length > 2 ? vars[2] : "";
                    //Database Configuration
                    useCloud = vars.Length > 3 ? Convert.ToBoolean(vars[3]) : false;
                }
                if (useCloud)
                {
                    // GetAccounts returns an empty table on failure or when there are no rows, so
                    // the loop adds nothing and true is still returned.
                    DataTable dtAccounts = GetAccounts(SqlConnectionString);
                    for (int i = 0; i < dtAccounts.Rows.Count; i++)
                    {
                        clients.Add(dtAccounts.Rows[i]["Account_id"].ToString() + "|" + dtAccounts.Rows[i]["ModuleService"].ToString());
                    }
                }
            }
            catch (Exception e)
            {
                useCloud = false;
                Log.Error("", e);
            }

            return useCloud;
        }


        /// <summary>
        /// An empty connection string, a failed query or zero rows all yield a new DataTable with
        /// no columns rather than null, so callers can read Rows.Count without a null check.
        /// </summary>
        public static DataTable GetAccounts(string connectionString)
        {
            DataTable dtAccounts = new DataTable();
            string sqlAccounts = "select * from Accounts where state > 0 AND AccountType_id = 'TIMETRACK_CLOUD' AND ExpirationDate >= '{0}' ";
            // Comparing against midnight today means an account whose expiry falls on today still
            // matches.
            string query = string.Format(sqlAccounts, DateTime.Now.Date.ToString("yyyy-MM-dd HH:mm:ss"));

            try
            {
                if (connectionString != "")
                {
                    try
                    {
                        DataSet dsAccounts;
                        // The DataSet is disconnected, so its tables stay readable after the
                        // connection is disposed at the end of the using block.
                        using (SqlConnection con = new SqlConnection(connectionString))
                        {
                            dsAccounts = SqlHelper.ExecuteDataset(con, CommandType.Text, query);
                        }

                        if (dsAccounts != null)
                        {
                            if (dsAccounts.Tables.Count > 0)
                            {
                                if (dsAccounts.Tables[0].Rows.Count > 0)
                                {
                                    dtAccounts = dsAccounts.Tables[0];
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Inner failures are logged with an empty message and swallowed, leaving
                        // the empty table as the result.
                        Log.Error("", ex);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("GetAccounts: " + e.Message, e);
            }
            return dtAccounts;
        }

        /// <summary>
        /// The employee load at the end reads the user id from the AutUser assigned just before it,
        /// so those two steps must stay in that order.
        /// </summary>
        public void loadParameters()
        {
            _logic.Parameters.AllAuxTab = _logic.DbMethods.getAllAuxTables(false, true, "");
            _logic.Parameters.LoadConfigurationParametro("");
            // Culture is set on the calling thread only, so formatting on other threads is
            // unaffected.
            CultureInfo culture = new CultureInfo(_logic.Parameters.GetStringLanguage(_logic.Parameters.Language));
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            _logic.Parameters.LoadAuxiliarParameters();

            // Devices load only when none are held yet, so a second call keeps the existing list.
            if (_logic.Parameters.AllDevices == null) LoadDevices();

            // A fixed user id; the roles and functions read for it are passed into the AutUser
            // built below.
            var Id = "4a4ba34f-3395-4544-843c-db227dd9c1fb";
            var roles = _logic.DbMethods.GetUserRoles(Id);
            var functions = _logic.DbMethods.GetUserFunctions(Id);
            _logic.Parameters.UserAutentication = new AutUser(Id, "admin", roles, functions, new DataTable(), false, true, true, "2f890c23-f934-4b95-ad6d-8a7cbda52b22", false, true, true, true, false, true, false, false);
            // Replaces the Employees table loaded with the other auxiliary tables at the start of
            // this method, this time using the id of the AutUser just assigned.
            _logic.Parameters.AllAuxTab.Employees = _logic.DbMethods.getAllEmployeesDetails(_logic.Parameters.UserAutentication.IdUser, false, false);
        }
        #endregion constructor
    }
}
