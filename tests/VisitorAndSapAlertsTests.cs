/*
 * Tests for the alert service that seed a test database through Support, build a timetrackService,
 * call Check and read back the queued AlertsEmail rows. The first test covers visitor alerts, and
 * the second covers employee alerts that run only when the service is built with SAP settings.
 * Each test calls Check twice, so the assertions also show that a second pass on the same day
 * queues nothing new.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;
using static time.track.tests.Support;

namespace time.track.tests
{
    public class VisitorAndSapAlertsTests
    {
        /// <summary>
        /// Each alert has sendToEmployees set and a subject template that starts with the alert's
        /// own id, so every queued subject shows which alert fired, e.g. "away Rui Costa". The body
        /// template joins the date and the visitor name with a bar.
        /// </summary>
        private static void VisitorAlert(Support db, string idAlert, string idVisitors, string idAlertType, string properties)
        {
            db.Exec("insert into VisitorsAlerts (idVisitorsAlerts, idVisitors, idAlertType, properties, sendToEmployees, employeesSubjectTemplate, employeesBodyTemplate) " +
                    $"values ('{idAlert}', '{idVisitors}', '{idAlertType}', '{properties}', 1, '{idAlert} [VisitorName]', '[Date]|[VisitorName]')");
        }

        [Fact]
        public void VisitorAlertsSendOnTheirDayOncePerDay()
        {
            Support db = new Support();
            // v1 has all four date columns set, while v2 and v3 leave the last three null; v2 also
            // gets one visitor movement three days ago.
            db.Exec("insert into Visitors values ('v1', 'Rui Costa', 'rui@example.com', " +
                    $"'{D(Now.Date.AddDays(-12))}', '{D(Now.Date.AddYears(-3))}', '{D(Now.Date.AddYears(-40))}', '{D(Now.Date.AddDays(3))}');" +
                    $"insert into Visitors values ('v2', 'Eva Reis', 'eva@example.com', '{D(Now.Date.AddDays(-10))}', null, null, null);" +
                    $"insert into Visitors values ('v3', 'Sem Email', 'a@b', '{D(Now.Date.AddDays(-12))}', null, null, null);" +
                    $"insert into VisitorsMoviments values ('v2', '{D(Now.Date.AddDays(-3))}')");
            VisitorAlert(db, "beforeItsHour", "v1", "d22cd6a4-51f5-4ad0-b1bf-921ac7d277c5", "");
            // The update has no where clause, so its effect depends on order: at this point only
            // beforeItsHour exists, and the later alerts keep their default executionHour.
            db.Exec("update VisitorsAlerts set executionHour = '2001-01-01 23:59:59'");
            VisitorAlert(db, "lastPayment", "v1", "c9426b24-ab5c-4660-a798-914547a27bd3", "10");
            VisitorAlert(db, "lastPaymentInGrace", "v2", "c9426b24-ab5c-4660-a798-914547a27bd3", "10");
            VisitorAlert(db, "noAddress", "v3", "c9426b24-ab5c-4660-a798-914547a27bd3", "10");
            VisitorAlert(db, "annuity", "v1", "b8641594-5837-4310-bd12-a21d1ccc7c5d", "");
            VisitorAlert(db, "birthday", "v1", "773eaf06-ac37-4f37-b3e3-e32aef851850", "");
            VisitorAlert(db, "monthly", "v1", "18ef1359-54ce-4099-ba75-6ad3ed7779d7", "3");
            VisitorAlert(db, "away", "v1", "956b1344-83c3-4a40-bdb6-8fb4583d92e8", "7");
            VisitorAlert(db, "visiting", "v2", "956b1344-83c3-4a40-bdb6-8fb4583d92e8", "7");
            timetrackService service = db.Service();

            service.Check();
            // The second Check must add nothing, because GetVisitorsAlertsToProcess skips rows
            // whose lastProcess is already on today's date.
            service.Check();

            // Only five of v1's alerts queue e-mails; beforeItsHour, lastPaymentInGrace, noAddress
            // and visiting queue none.
            Assert.Equal(new[] { "annuity Rui Costa", "away Rui Costa", "birthday Rui Costa", "lastPayment Rui Costa", "monthly Rui Costa" },
                         db.Subjects().OrderBy(s => s, StringComparer.Ordinal));
            Assert.Equal($"{Now:d}|Rui Costa", db.Scalar("select body from AlertsEmail where subject = 'away Rui Costa'"));
            Assert.Equal("rui@example.com", db.Scalar("select distinct emails from AlertsEmail"));
            // Every processed alert, including those that queued nothing, ends with the same
            // lastProcess of today at 04:00, so distinct gives one row.
            Assert.Equal(new[] { D(Now.Date.AddHours(4)) }, db.Query("select distinct lastProcess from VisitorsAlerts where idVisitorsAlerts <> 'beforeItsHour'").Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        }

        [Fact]
        public void SapAlertsRunOnceADayWhenSetAndSendByAlertName()
        {
            Support db = new Support();
            string[] names = { "ConsecutiveLates", "MonthFaults", "YearFaults", "ExtraHoursDay", "ExtraHoursMonth", "ExtraHoursYear" };
            foreach (string name in names)
            {
                db.Exec($"insert into AlertType values ('t{name}', '{name}')");
                // For every alert type there is one alert for e1 and one for e2, each with empty
                // properties.
                db.Alert(name + "e1", "t" + name, "", idEmployees: "e1");
                db.Alert(name + "e2", "t" + name, "", idEmployees: "e2");
            }
            // e1 is late on the five days ending yesterday, and e2 only on the four days ending
            // yesterday.
            for (int day = 0; day < 5; day++)
            {
                db.Exec($"insert into WorkResume (idEmployees, date, late) values ('e1', '{D(Yesterday.Date.AddDays(-day))}', 1)");
                if (day < 4)
                {
                    db.Exec($"insert into WorkResume (idEmployees, date, late) values ('e2', '{D(Yesterday.Date.AddDays(-day))}', 1)");
                }
            }
            // Sixteen absences fall on yesterday: ab0 to ab2 for e2 and ab3 to ab15 (13) for e1.
            for (int absence = 0; absence < 16; absence++)
            {
                string idEmployees = absence < 3 ? "e2" : "e1";
                db.Exec($"insert into Absences values ('ab{absence}', '{idEmployees}', '64696ecc-4ffd-4e76-b646-67b947444cbb', '{D(Yesterday.Date)}', '{D(Yesterday.Date.AddHours(23))}')");
            }
            db.Exec($"insert into ExtraHours values ('e1', '{D(Yesterday.Date.AddHours(20))}', 200.5);" +
                    $"insert into ExtraHours values ('e2', '{D(Yesterday.Date.AddHours(20))}', 2)");

            // A service built without SAP settings queues no e-mail for these alerts.
            db.Service().Check();
            Assert.Empty(db.Subjects());

            string sapSettings = "|||||||true||false|9999|true|false|false|false|false|true|true|30|true|false|true";
            timetrackService service = db.Service(sapSettings);
            Assert.True(service.NeedToProcessSAPWS);
            service.Check();
            service.Check();

            // After two checks, each of e1's six alerts has queued exactly one e-mail, and none of
            // e2's has.
            Assert.Equal(names.Select(n => n + "e1 Ana Silva").OrderBy(s => s, StringComparer.Ordinal), db.Subjects());
        }
    }
}
