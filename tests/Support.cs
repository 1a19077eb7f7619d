/*
 * Gives each test its own SQLite file in the temp folder, built from the schema script, and writes
 * the encoded AppSettings.txt beside the test host. A service built afterwards then reaches that
 * file through the SqlHelper stub. Helpers insert an employee with an alert whose templates expose
 * every placeholder, run SQL as given, and read queued e-mails and lastProcess values back as
 * strings. Dates are compared as text in one invariant format, and Now and Yesterday are taken
 * once, so all expectations share one clock.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Microsoft.Data.Sqlite;
using time.track.utils;
using Xunit;

// Every test class writes the one AppSettings.txt beside the test host.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace time.track.tests
{
    /// <summary>
    /// A database made from the schema and the encoded settings file that points the service at it.
    /// </summary>
    internal class Support
    {
        /// <summary>
        /// The entry assembly is the test host, so the settings file lands in its folder, and that
        /// folder path is also the key Encode uses for the file.
        /// </summary>
        public static readonly string ExeFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        public static readonly DateTime Now = DateTime.Now;
        public static readonly DateTime Yesterday = Now.AddDays(-1);

        /// <summary>
        /// A new file name for each instance keeps each test's data apart.
        /// </summary>
        public readonly string Database = Path.Combine(Path.GetTempPath(), "timetrack-" + Guid.NewGuid() + ".db");

        public Support()
        {
            // The whole schema script runs as one command; opening the connection creates the
            // file.
            Exec(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sql", "timetrack.sql")));
        }

        public static void WriteSettings(string settings)
        {
            File.WriteAllText(Path.Combine(ExeFolder, "AppSettings.txt"), Encode(settings, ExeFolder));
        }

        /// <summary>
        /// A local-mode service on this database, built after the given rows are in place.
        /// </summary>
        public timetrackService Service(string settingsTail = "")
        {
            // Fields are separated by '|'; settingsTail appends further fields after the four
            // given here.
            WriteSettings("PT|false|Data Source=" + Database + "|false" + settingsTail);
            return new timetrackService("");
        }

        /// <summary>
        /// The settings file's format, and the stored dates' (under CryptorEngine's key).
        /// </summary>
        public static string Encode(string text, string key)
        {
            // XORs each UTF-8 byte with the key's bytes in turn, then Base64-encodes the result.
            // With a 3-byte key, byte 4 is XORed with key byte 1 (4 % 3). Applying the same XOR to
            // the decoded bytes gives the text back. An empty key with non-empty text throws
            // DivideByZeroException.
            byte[] data = Encoding.UTF8.GetBytes(text);
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= keyBytes[i % keyBytes.Length];
            }
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// The format the SqlHelper stub uses for DateTime parameters, so dates written here and by
        /// the service compare as equal text.
        /// </summary>
        public static string D(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        public void Exec(string sql)
        {
            using (SqliteConnection con = new SqliteConnection("Data Source=" + Database))
            {
                con.Open();
                using (SqliteCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public DataTable Query(string sql)
        {
            using (SqliteConnection con = new SqliteConnection("Data Source=" + Database))
            {
                con.Open();
                using (SqliteCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = sql;
                    DataTable dt = new DataTable();
                    dt.Load(cmd.ExecuteReader());
                    return dt;
                }
            }
        }

        public string Scalar(string sql)
        {
            DataTable dt = Query(sql);
            // Gives null when no row matches. A database null reads as an empty string, which is
            // how LastProcess shows an alert that never ran.
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0].ToString();
        }

        /// <summary>
        /// An employee with a company e-mail and mobile, and an alert of the given type for them.
        /// </summary>
        public void Alert(string idAlert, string idAlertType, string properties, string extraColumns = "", string extraValues = "", string idEmployees = "e1")
        {
            // insert or ignore keeps an employee row that a test inserted first, with its own
            // columns. The subject template gives '<idAlert> <name>', and the body lists the seven
            // placeholders separated by '|', so tests index its fields 0 to 6. extraColumns and
            // extraValues must each begin with a comma and pair up.
            Exec($"insert or ignore into Employees (idEmployees, name, companyEmail) values ('{idEmployees}', 'Ana Silva', '{idEmployees}@example.com');" +
                 "insert into EmployeesAlerts (idEmployeesAlerts, idEmployees, idAlertType, properties, sendToEmployees, employeesSubjectTemplate, employeesBodyTemplate, " +
                 "superiorSubjectTemplate, superiorBodyTemplate" + extraColumns + ") " +
                 $"values ('{idAlert}', '{idEmployees}', '{idAlertType}', '{properties}', 1, '{idAlert} [EmployeeName]', " +
                 $"'[Date]|[MovimentFailure]|[AlertLimit]|[HoursTotal]|[DaysTotal]|[DocumentType]|[DeviceName]', 'superior {idAlert}', 'to superior'" + extraValues + ")");
        }

        public string[] Subjects()
        {
            DataTable dt = Query("select subject from AlertsEmail order by subject");
            string[] subjects = new string[dt.Rows.Count];
            for (int i = 0; i < subjects.Length; i++)
            {
                subjects[i] = dt.Rows[i][0].ToString();
            }
            return subjects;
        }

        public string LastProcess(string idAlert)
        {
            return Scalar($"select lastProcess from EmployeesAlerts where idEmployeesAlerts = '{idAlert}'");
        }

        public static string NextRun()
        {
            // 04:00 on the day after Now: the lastProcess the tests expect once an alert has run.
            return D(Now.Date.AddDays(1).AddHours(4));
        }

        /// <summary>
        /// Collects what the service logs from here on.
        /// </summary>
        public static MemoryAppender CaptureLog()
        {
            ILog log = Shared.Log;
            MemoryAppender appender = new MemoryAppender();
            ((Hierarchy)LogManager.GetRepository(typeof(Shared).Assembly)).Root.AddAppender(appender);
            ((Hierarchy)LogManager.GetRepository(typeof(Shared).Assembly)).Configured = true;
            return appender;
        }
    }
}
