/*
 * Covers the service's start-up, settings and tick paths. Building a timetrackService reads the
 * encoded AppSettings.txt and records this machine in AppsVersion, and Check queues the due alerts
 * in local mode. CheckCloud lists cloud accounts from the database named in the settings, and
 * Program.CheckStatus runs each listed service in turn. Settings are written through Support
 * before each service is built, and a memory appender captures the messages the logging tests look
 * for.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using static time.track.tests.Support;

namespace time.track.tests
{
    public class ServiceTests
    {
        [Fact]
        public void LocalModeRecordsItsVersionAndQueuesTheDueAlertsOnCheck()
        {
            Support db = new Support();
            db.Alert("due", "a3c091dd-6fb4-44cd-9ee7-561ff38df8e2", "2");
            // Same type and limit as due, but its lastProcess lies far ahead, so the check is
            // expected to leave it untouched.
            db.Alert("ahead", "a3c091dd-6fb4-44cd-9ee7-561ff38df8e2", "2", ", lastProcess", ", '2099-01-01 04:00:00'");
            db.Exec($"insert into ExtraHours values ('e1', '{D(Yesterday.Date.AddHours(18))}', 3.5)");

            timetrackService service = db.Service();
            // The stub's hardware id is the machine name, and the row exists before Check runs, so
            // constructing the service wrote it.
            Assert.Equal("Service", db.Scalar("select app from AppsVersion where hardwareId = '" + System.Environment.MachineName + "'"));

            service.Check();

            Assert.Equal(new[] { "due Ana Silva" }, db.Subjects());
            // Body fields: yesterday, limit 2, 3.5 hours and 1 day.
            Assert.Equal($"{Yesterday:d}||2|{3.5}|1||", db.Scalar("select body from AlertsEmail"));
            Assert.Equal("e1@example.com", db.Scalar("select emails from AlertsEmail"));
            Assert.Equal(NextRun(), db.LastProcess("due"));
            Assert.Equal("2099-01-01 04:00:00", db.LastProcess("ahead"));
        }

        [Fact]
        public void CloudModeListsTheActiveAccountsAndChecksEachOnItsOwn()
        {
            Support db = new Support();
            string today = D(Now.Date);
            // Only the two active TIMETRACK_CLOUD accounts whose date has not passed are expected
            // in the list; the one dated today still counts. Each entry is the account, '|', and
            // the last column as True or False.
            db.Exec("insert into Accounts values ('withService', 1, 'TIMETRACK_CLOUD', '" + today + "', 1);" +
                    "insert into Accounts values ('withoutService', 1, 'TIMETRACK_CLOUD', '2099-01-01 00:00:00', 0);" +
                    "insert into Accounts values ('expired', 1, 'TIMETRACK_CLOUD', '" + D(Now.Date.AddDays(-1)) + "', 1);" +
                    "insert into Accounts values ('inactive', 0, 'TIMETRACK_CLOUD', '2099-01-01 00:00:00', 1);" +
                    "insert into Accounts values ('otherType', 1, 'OTHER', '2099-01-01 00:00:00', 1);");
            db.Alert("due", "47234c52-0764-42ae-8202-55e6d168c81e", "");
            File.Delete(Path.Combine(ExeFolder, "AppSettings.txt"));
            // Built while no settings file exists, this service has no connection string.
            timetrackService withoutSettings = new timetrackService("withoutSettings");
            // Written after that construction, these settings are what CheckCloud and the
            // withService client read.
            WriteSettings("PT|false|Data Source=" + db.Database + "|true");

            Assert.True(timetrackService.CheckCloud(out List<string> clients));
            Assert.Equal(new[] { "withService|True", "withoutService|False" }, clients.OrderBy(c => c, System.StringComparer.Ordinal));

            // A client whose Check throws leaves the clients after it checked in the same tick.
            List<timetrackService> services = (List<timetrackService>)typeof(Program).GetField("listServices", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            services.AddRange(new[] { withoutSettings, new timetrackService("withService") });
            Program.CheckStatus(null);
            // listServices is static, so it is emptied to keep these services out of later tests.
            services.Clear();
            Assert.Equal(new[] { "due Ana Silva" }, db.Subjects());
        }

        [Fact]
        public void MissingOrEmptySettingsLeaveTheServiceWithoutDatabase()
        {
            // Attached first, so the message logged while the settings are read is captured.
            var log = CaptureLog();
            File.Delete(Path.Combine(ExeFolder, "AppSettings.txt"));
            Assert.False(timetrackService.CheckCloud(out List<string> clients));
            Assert.Null(new timetrackService("").SqlConnectionString);
            Assert.Contains(log.GetEvents(), e => e.RenderedMessage.Contains("App Settings does not exist, run service configuration first!"));

            // An empty third field gives an empty connection string, not null.
            WriteSettings("PT|false||false");
            Assert.Equal("", new timetrackService("").SqlConnectionString);
        }

        [Fact]
        public void ShortSettingsTakeTheDefaultsAndUnparsableOnesAreRefused()
        {
            // Settings with only four fields leave the remaining ones at these defaults.
            timetrackService service = new Support().Service();
            Assert.False(service.UseCloud);
            Assert.True(service.SendAttachEmails);
            Assert.Equal(9999, service.TimeToKillThread);
            Assert.Equal(30, service.ToleranceToSendSMS);
            Assert.False(service.NeedToProcessSAPWS);
            Assert.Equal("3_ausencias.txt", service.NameFileAbsences);

            var log = CaptureLog();
            // A second field that does not parse refuses the whole file: the connection string
            // stays null and an error is logged.
            WriteSettings("PT|maybe|Data Source=x.db|false");
            Assert.Null(new timetrackService("").SqlConnectionString);
            Assert.Contains(log.GetEvents(), e => e.RenderedMessage.Contains("Error processing App Settings"));
        }
    }
}
