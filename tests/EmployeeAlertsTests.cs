/*
 * Seeds a database, runs one service pass over it and checks which alert e-mails and SMS get
 * queued and how each alert's lastProcess moves on. Most tests add employees, alerts and the rows
 * each rule reads through Support, call Check once, then read AlertsEmail, AlertsSMS and
 * EmployeesAlerts back as text. The last two tests call the queueing and schedule methods of the
 * service's logic directly. Alerts in a from-8 list are expected only when the shared Now is at 8
 * o'clock or later. Expected subjects take the form '<alert id> Ana Silva' from the subject
 * template that Support.Alert stores.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;
using static time.track.tests.Support;

namespace time.track.tests
{
    public class EmployeeAlertsTests
    {
        /// <summary>
        /// Worked out once from the shared Now, so every test in a run agrees on which side of 8
        /// o'clock the run falls.
        /// </summary>
        private static readonly bool After8 = Now.Hour >= 8;

        /// <summary>
        /// Builds the expected subjects: the always list, plus the from8 list only when After8,
        /// each with the employee name that the template appends, then sorted. For example, always
        /// {b} and from8 {a} give {"a Ana Silva", "b Ana Silva"} at 8 or later and {"b Ana Silva"}
        /// before.
        /// </summary>
        private static string[] Expected(string[] always, string[] from8)
        {
            return always.Concat(After8 ? from8 : new string[0]).Select(a => a + " Ana Silva").OrderBy(a => a, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Both sides of each comparison are sorted with the same ordinal comparer, so the check
        /// does not depend on the order the database returns.
        /// </summary>
        private static string[] Sorted(string[] subjects)
        {
            return subjects.OrderBy(a => a, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void ThresholdAlertsSendWhenTheirRuleHolds()
        {
            Support db = new Support();
            // day runs 2, 1, 0, giving one row each for yesterday and the two days before it.
            // Every row is a fault and a late of 30 minutes (the time part of lateTime), so the
            // run of such days ending yesterday is three long.
            for (int day = 2; day >= 0; day--)
            {
                db.Exec($"insert into WorkResume (idEmployees, date, fault, late, lateTime) values ('e1', '{D(Yesterday.Date.AddDays(-day))}', 1, 1, '2001-01-01 00:30:00')");
            }
            // 3.5 extra hours on yesterday evening, three absences yesterday (two under one reason
            // id, one under another) and a task movement five days back feed the extra-hour,
            // absence and task alerts below.
            db.Exec($"insert into ExtraHours values ('e1', '{D(Yesterday.Date.AddHours(20))}', 3.5);" +
                    $"insert into Absences values ('ab1', 'e1', '64696ecc-4ffd-4e76-b646-67b947444cbb', '{D(Yesterday.Date)}', '{D(Yesterday.Date.AddHours(23))}');" +
                    $"insert into Absences values ('ab2', 'e1', '64696ecc-4ffd-4e76-b646-67b947444cbb', '{D(Yesterday.Date)}', '{D(Yesterday.Date.AddHours(23))}');" +
                    $"insert into Absences values ('ab3', 'e1', '64696ecc-4ffd-4e76-b646-67b947444cbc', '{D(Yesterday.Date)}', '{D(Yesterday.Date.AddHours(23))}');" +
                    $"insert into TaskManagementMovements values ('e1', '{D(Now.AddDays(-5))}', 0)");
            // Pairs such as consecutiveFaults and consecutiveFaultsNot share a type and differ
            // only in the limit in properties. With three fault days, limit 3 is expected to send
            // and limit 4 is not; in the same way, 3.5 extra hours sends at 3 and not at 4.
            db.Alert("consecutiveFaults", "76fb09a9-5686-4a33-931c-6aa55d710ecc", "3");
            db.Alert("consecutiveFaultsNot", "76fb09a9-5686-4a33-931c-6aa55d710ecc", "4");
            db.Alert("consecutiveLates", "3aea44ce-39e5-4fba-b13c-4493a5fb3071", "3");
            db.Alert("monthLate", "27e955cd-6bda-4490-96e9-c1e7c53a4f1f", "0");
            db.Alert("tasks", "08d8268f-7d1f-4cc5-9380-0238302a9f23", "2");
            db.Alert("monthLateLimit", "85c40452-0eb8-40b8-a3b1-2ab9791e5391", "20");
            db.Alert("monthLateLimitNot", "85c40452-0eb8-40b8-a3b1-2ab9791e5391", "90");
            db.Alert("monthExtra", "85651ab8-fb3b-4f41-b106-16970aef36bf", "3");
            db.Alert("monthExtraNot", "85651ab8-fb3b-4f41-b106-16970aef36bf", "4");
            db.Alert("monthFaults", "99212d54-b58a-46dd-9ea5-1459cf96f003", "1");
            db.Alert("yearExtra", "3610e268-2b8a-44ae-9ece-647569501c4a", "3");
            db.Alert("yearFaults", "27e955cd-6bda-4490-96e9-c1e7c53a4f1d", "1");
            db.Alert("yearFaultsNot", "27e955cd-6bda-4490-96e9-c1e7c53a4f1d", "2");
            db.Alert("absences", "08d8268f-7d1f-4cc5-9380-0238302a9f14", "");

            db.Service().Check();

            // The first group is expected at any hour, the second only from 8 o'clock on; no alert
            // whose id ends in Not appears in either.
            Assert.Equal(Expected(new[] { "monthLateLimit", "monthExtra", "monthFaults", "yearExtra", "yearFaults", "absences" },
                                  new[] { "consecutiveFaults", "consecutiveLates", "monthLate", "tasks" }), Sorted(db.Subjects()));
            // Counts how many of the three late days fall in yesterday's month. If yesterday is
            // the 2nd, the earliest of them lies in the month before, so the count is 2 and the
            // hours 2 × 30 / 60 = 1. Later in a month all three count, giving 1.5 hours.
            int lateDaysInMonth = Enumerable.Range(0, 3).Count(day => Yesterday.AddDays(-day).Month == Yesterday.Month);
            // Fields follow the stored body template,
            // Date|MovimentFailure|AlertLimit|HoursTotal|DaysTotal|DocumentType|DeviceName. This
            // one holds yesterday, limit 20, the month's late hours and days, and leaves the other
            // fields empty.
            Assert.Equal($"{Yesterday:d}||20|{Math.Round(lateDaysInMonth * 30 / 60.0, 2)}|{lateDaysInMonth}||", db.Scalar("select body from AlertsEmail where subject like 'monthLateLimit %'"));
            // yearFaults reports limit 1 and a total of 2. yearFaultsNot has a limit of 2, equal
            // to that total, and is expected not to send.
            Assert.Equal($"{Yesterday:d}||1||2||", db.Scalar("select body from AlertsEmail where subject like 'yearFaults %'"));
            // An alert that ran without sending still has its lastProcess moved to 04:00 tomorrow.
            Assert.Equal(NextRun(), db.LastProcess("monthExtraNot"));
            // Before 8 this rule is expected not to run at all, so lastProcess stays null, which
            // Scalar reads as an empty string.
            Assert.Equal(After8 ? NextRun() : "", db.LastProcess("consecutiveFaultsNot"));
        }

        [Fact]
        public void DocumentsWaitForTheirHourThenSendForEachExpiringOrMissingOne()
        {
            Support db = new Support();
            // Every document date below is set 15 days ahead, matching the 15 in the days=
            // property.
            string expiry = D(Now.Date.AddDays(15));
            db.Alert("documents", "d22cd6a4-51f5-4ad0-b1bf-921ac7d277c5", "days=15:1,2,3,4,5,6,7");
            // Same type and properties as documents, but with 23:59:59 as the time part of
            // executionHour. Before that hour it is expected to send nothing and only have
            // lastProcess stamped with the current time.
            db.Alert("later", "d22cd6a4-51f5-4ad0-b1bf-921ac7d277c5", "days=15:1,2,3,4,5,6,7", ", executionHour", ", '2001-01-01 23:59:59'");
            db.Alert("notFilled", "7406a2d9-1f29-4953-8228-e6620f73b735", "2,4,10");
            // These updates need e1, which the Alert calls above create. Eight rows carry the
            // 15-day date: the identity ticket, a contract, two skills, a career function, two
            // aptitude exams and an employee document. The operational skill is set one day past
            // the 15 in the property.
            db.Exec($"update Employees set identityTicketDate = '{expiry}', address = 'Rua A';" +
                    $"insert into Contracts values ('e1', '2020-01-01 00:00:00', '{expiry}');" +
                    $"insert into Skills values ('e1', '{expiry}'); insert into Skills values ('e1', '{expiry}');" +
                    $"insert into CareerFunctions values ('e1', '2020-01-01 00:00:00', '{expiry}');" +
                    $"insert into AptitudeExams values ('e1', '{expiry}'); insert into AptitudeExams values ('e1', '{expiry}');" +
                    $"insert into OperationalSkills values ('e1', '{D(Now.Date.AddDays(16))}');" +
                    $"insert into EmployeesDocuments values ('e1', 'd1', '{expiry}')");

            db.Service().Check();

            Assert.Equal("7", db.Scalar("select count(*) from AlertsEmail where subject like 'documents %'"));
            Assert.Equal("0", db.Scalar("select count(*) from AlertsEmail where subject like 'later %'"));
            // The stamp must lie between one second before the shared Now and the moment of the
            // assertion, so it is the time of this check and not the next 04:00 run.
            Assert.InRange(DateTime.Parse(db.LastProcess("later")), Now.AddSeconds(-1), DateTime.Now);
            Assert.Equal(NextRun(), db.LastProcess("documents"));
            // Ordering by body fixes the order of the two notFilled e-mails. Field 5 of each body
            // is the [DocumentType] placeholder.
            DataTable dtNotFilled = db.Query("select body from AlertsEmail where subject like 'notFilled %' order by body");
            Assert.Equal(new[] { "CC/BI", "Email Pessoal" }, dtNotFilled.Rows.Cast<DataRow>().Select(r => r[0].ToString().Split('|')[5]));
        }

        /// <summary>
        /// Gives an employee the schedule 's' + id from startHour to endHour, with the day changing
        /// at midnight, linked from a fixed past start. weekColumns and weekValues must each begin
        /// with a comma and list matching columns and values. insert or ignore keeps an existing
        /// schedule with the same id.
        /// </summary>
        private static void Schedule(Support db, string idEmployees, string startHour, string endHour, string weekColumns = "", string weekValues = "")
        {
            db.Exec($"insert or ignore into Schedules (idSchedules, startHour, endHour, hourToChangeDay{weekColumns}) values ('s{idEmployees}', '2001-01-01 {startHour}', '2001-01-01 {endHour}', '2001-01-01 00:00:00'{weekValues});" +
                    $"insert into EmployeesSchedules values ('{idEmployees}', 's{idEmployees}', '2020-01-01 00:00:00')");
        }

        [Fact]
        public void MovementFailuresSendOnScheduledDays()
        {
            Support db = new Support();
            // e3 and e4 are absent all of today. e1 has a single movement at 09:00 yesterday, and
            // e3 one a minute into today, while absent. e5 is absent yesterday under another
            // reason id, and e6 worked 7 hours yesterday with no extra hours.
            db.Exec("insert into Reasons values ('r1', 'Doctor', 1);" +
                    $"insert into Absences values ('abT', 'e3', 'r1', '{D(Now.Date)}', '{D(Now.Date.AddHours(23))}');" +
                    $"insert into Absences values ('abW', 'e4', 'r1', '{D(Now.Date)}', '{D(Now.Date.AddHours(23))}');" +
                    $"insert into Moviments values ('m1', 'e1', '{D(Yesterday.Date.AddHours(9))}', '47dbbf47-5a16-4c7b-85eb-f85f88e83cce', null, null);" +
                    $"insert into Moviments values ('m2', 'e3', '{D(Now.Date.AddMinutes(1))}', '47dbbf47-5a16-4c7b-85eb-f85f88e83cce', null, null);" +
                    $"insert into Absences values ('abF', 'e5', 'de0032ab-357b-42e9-9188-d61592dbe2c5', '{D(Yesterday.Date)}', '{D(Yesterday.Date.AddHours(23))}');" +
                    $"insert into WorkResume (idEmployees, date, efectiveWorkHours, extraHours) values ('e6', '{D(Yesterday.Date)}', '2001-01-01 07:00:00', '2001-01-01 00:00:00')");
            Schedule(db, "e1", "09:00:00", "18:00:00");
            // e2's schedule ends before it starts, so it runs over midnight; e2 has no movements
            // at all.
            Schedule(db, "e2", "22:00:00", "06:00:00");
            Schedule(db, "e5", "09:00:00", "18:00:00");
            // e6's schedule is weekly, with a minimum week total in minWeekWorkHours; the update
            // below moves its start to 20 days ago.
            Schedule(db, "e6", "09:00:00", "18:00:00", ", weekSchedule, minWeekWorkHours", ", 1, '2001-01-02 16:00:00'");
            db.Exec($"update EmployeesSchedules set startDate = '{D(Now.Date.AddDays(-20))}' where idEmployees = 'e6'");
            // Passing idEmployees lets each alert watch its own employee, and Alert creates that
            // employee if the row is missing.
            db.Alert("oddMovements", "27e955cd-6bda-4490-96e9-c1e7c53a4f1e", "", idEmployees: "e1");
            db.Alert("noMovements", "08d8268f-7d1f-4cc5-9380-0238302a9f22", "", idEmployees: "e2");
            db.Alert("noWorkHours", "08d8268f-7d1f-4cc5-9380-0238302a9f35", "", idEmployees: "e2");
            // This alert watches e1, who has a movement, so it is expected not to send.
            db.Alert("noMovementsNot", "08d8268f-7d1f-4cc5-9380-0238302a9f22", "", idEmployees: "e1");
            db.Alert("whileAbsent", "08d8268f-7d1f-4cc5-9380-0238302a9f17", "", idEmployees: "e3");
            // e4 is absent today with no movement. This alert is expected to send nothing and to
            // have lastProcess stamped with the current time rather than 04:00 tomorrow.
            db.Alert("absentWaiting", "08d8268f-7d1f-4cc5-9380-0238302a9f17", "", idEmployees: "e4");
            db.Alert("faultUnjustified", "ffcf7be3-257b-488b-bca7-2fea19a3353e", "", idEmployees: "e5");
            db.Alert("weekly", "ffcf7be3-257b-488b-bca7-2fea19a3353f", "", idEmployees: "e6");

            db.Service().Check();

            // From 8 o'clock on, faultUnjustified is expected only when yesterday was a weekday,
            // and weekly only when today is a Monday.
            bool weekday = Yesterday.DayOfWeek != DayOfWeek.Saturday && Yesterday.DayOfWeek != DayOfWeek.Sunday;
            Assert.Equal(Expected(new[] { "oddMovements", "noMovements", "noWorkHours", "whileAbsent" },
                                  new[] { "faultUnjustified", "weekly" }.Where(a => a == "faultUnjustified" ? weekday : Now.DayOfWeek == DayOfWeek.Monday).ToArray()),
                         Sorted(db.Subjects()));
            // The body carries yesterday's date and, in the MovimentFailure field, the type id of
            // e1's single movement.
            Assert.Equal($"{Yesterday:d}|47dbbf47-5a16-4c7b-85eb-f85f88e83cce|||||", db.Scalar("select body from AlertsEmail where subject like 'oddMovements %'"));
            Assert.Equal(NextRun(), db.LastProcess("whileAbsent"));
            Assert.InRange(DateTime.Parse(db.LastProcess("absentWaiting")), Now.AddSeconds(-1), DateTime.Now);
        }

        [Fact]
        public void AutomaticOutOnDayEndClosesTheDayInsteadOfSending()
        {
            Support db = new Support();
            // With this Configuration row, e1's single 09:00 movement yesterday is expected to be
            // closed instead of reported.
            db.Exec("insert into Configuration values ('PT', 1, 0);" +
                    $"insert into Moviments values ('m1', 'e1', '{D(Yesterday.Date.AddHours(9))}', '47dbbf47-5a16-4c7b-85eb-f85f88e83cce', null, null)");
            Schedule(db, "e1", "09:00:00", "18:00:00");
            db.Alert("oddMovements", "27e955cd-6bda-4490-96e9-c1e7c53a4f1e", "");

            db.Service().Check();

            Assert.Empty(db.Subjects());
            // The closing movement is written at 18:00 yesterday, the end of e1's schedule, under
            // a movement type id of its own.
            Assert.Equal(D(Yesterday.Date.AddHours(18)), db.Scalar("select date from Moviments where idMovimentsType = '15fdeb65-f005-4af2-bce3-b65007b2044a'"));
        }

        [Fact]
        public void UnjustifiedLatesAreGatheredIntoOneEmailToTheSuperiors()
        {
            Support db = new Support();
            db.Exec("insert into Employees (idEmployees, name, companyEmail) values ('boss', 'Boss', 'boss@example.com');" +
                    "insert into EmployeesSuperiors values ('e1', 'boss'); insert into EmployeesSuperiors values ('e2', 'boss');");
            foreach (string idEmployees in new[] { "e1", "e2" })
            {
                // Each employee worked 7:10 of a minimum of 8:00 yesterday, with 20 minutes extra.
                // The late alerts go to superiors and, after the update below, not to the
                // employees.
                db.Exec($"insert into WorkResume (idEmployees, date, idSchedule, minWorkHours, efectiveWorkHours, extraHours) " +
                        $"values ('{idEmployees}', '{D(Yesterday.Date)}', 's1', '2001-01-01 08:00:00', '2001-01-01 07:10:00', '2001-01-01 00:20:00')");
                db.Alert("late" + idEmployees, "cc298845-8754-4c4b-9227-28c1364be6db", "true", ", sendToSuperior", ", 1", idEmployees);
            }
            // Turns off the employee copy of every alert, so only superior mail can appear.
            db.Exec("update EmployeesAlerts set sendToEmployees = 0");

            db.Service().Check();

            DataTable dt = db.Query("select idAlert, emails, subject, body from AlertsEmail");
            // Both employees share one superior, so the two superior messages are expected in one
            // row. It takes the first alert's superior subject, holds both bodies, each followed
            // by <br/><br/>, and has an address list that ends in a semicolon.
            Assert.Equal(After8 ? 1 : 0, dt.Rows.Count);
            if (After8)
            {
                Assert.Equal("boss@example.com;", dt.Rows[0]["emails"]);
                Assert.Equal("superior latee1", dt.Rows[0]["subject"]);
                Assert.Equal("to superior<br/><br/>to superior<br/><br/>", dt.Rows[0]["body"]);
            }
        }

        [Fact]
        public void DatesSendOnTheirDay()
        {
            Support db = new Support();
            db.Alert("birthday", "773eaf06-ac37-4f37-b3e3-e32aef851850", "");
            db.Alert("joined", "08d8268f-7d1f-4cc5-9380-0238302a9f09", "5");
            db.Alert("joinedNot", "08d8268f-7d1f-4cc5-9380-0238302a9f09", "4");
            db.Alert("proofOfLifeSoon", "08d8268f-7d1f-4cc5-9380-0238302a9f25", "10");
            db.Alert("proofOfLifePassed", "08d8268f-7d1f-4cc5-9380-0238302a9f26", "", idEmployees: "e2");
            // These updates need e1 and e2, which the Alert calls above create. Birth and join
            // dates are stored as yyyy-MM-dd encoded with Encode under the key 'time.track'. Birth
            // 30 years and join 5 years before today make both fall on today's day and month, so
            // joined (5) sends and joinedNot (4) does not. e1's proof-of-life date is 10 days
            // ahead; e2's passed yesterday.
            db.Exec($"update Employees set dateBirth = '{Encode(Now.AddYears(-30).ToString("yyyy-MM-dd"), "time.track")}', " +
                    $"joinDate = '{Encode(Now.AddYears(-5).ToString("yyyy-MM-dd"), "time.track")}', proofOfLifeDate = '{D(Now.Date.AddDays(10))}' where idEmployees = 'e1';" +
                    $"update Employees set proofOfLifeDate = '{D(Yesterday.Date)}' where idEmployees = 'e2'");

            db.Service().Check();

            // Nothing in this test depends on the hour.
            Assert.Equal(Expected(new[] { "birthday", "joined", "proofOfLifeSoon", "proofOfLifePassed" }, new string[0]), Sorted(db.Subjects()));
        }

        [Fact]
        public void BalancesPlacesAndReportsSendTheirEmails()
        {
            Support db = new Support();
            // e1 has a contingent value of 3 valid around today, an absence yesterday, a movement
            // at Door A three days ago, and two time-zone rows: Door B from today and Door A from
            // 08:00 three days ahead. Both doors are in Porto, while e1's area is set to Lisboa
            // below.
            db.Exec("insert into Employees (idEmployees, name, companyEmail) values ('boss', 'Boss', 'boss@example.com');" +
                    "insert into EmployeesSuperiors values ('e1', 'boss');" +
                    "insert into Devices values ('dA', 'Door A', 'Porto'); insert into Devices values ('dB', 'Door B', 'Porto');" +
                    $"insert into ContingentValues values ('e1', '{D(Yesterday.Date.AddDays(-10))}', '{D(Now.Date.AddDays(10))}', 3, 0);" +
                    $"insert into Absences values ('ab1', 'e1', 'r1', '{D(Yesterday.Date)}', '{D(Yesterday.Date.AddHours(23))}');" +
                    $"insert into Moviments values ('m1', 'e1', '{D(Yesterday.Date.AddDays(-2).AddHours(9))}', '47dbbf47-5a16-4c7b-85eb-f85f88e83cce', null, 'dA');" +
                    $"insert into EmployeesTimeZones values ('e1', 'dB', '{D(Now.Date)}', '{D(Now.Date.AddDays(5))}');" +
                    $"insert into EmployeesTimeZones values ('e1', 'dA', '{D(Now.Date.AddDays(3).AddHours(8))}', '{D(Now.Date.AddDays(5))}')");
            // With a contingent value of 3, limit 2 is expected to send and limit 4 not.
            db.Alert("contingent", "08d8268f-7d1f-4cc5-9380-0238302a9f29", "2");
            db.Alert("contingentNot", "08d8268f-7d1f-4cc5-9380-0238302a9f29", "4");
            db.Alert("contingentAbsent", "08d8268f-7d1f-4cc5-9380-0238302a9f30", "1");
            db.Alert("awayFromArea", "08d8268f-7d1f-4cc5-9380-0238302a9f31", "2");
            db.Alert("devices", "08d8268f-7d1f-4cc5-9380-0238302a9f20", "3");
            db.Alert("report", "cd5df96e-2a65-42b7-9369-7dde78d2419a", "1", ", sendToSuperior", ", 1");
            db.Alert("accessReport", "cd5df96e-2a65-42b7-9369-7dde78d2419a", "5");
            db.Exec("update Employees set humanResourcesArea = 'Lisboa' where idEmployees = 'e1'");

            db.Service().Check();

            // For report, only the superior e-mail is expected, which is why its subject carries
            // no employee name.
            Assert.Equal(Expected(new[] { "contingent", "contingentAbsent", "awayFromArea", "devices", "accessReport" }, new string[0])
                         .Append("superior report").OrderBy(a => a, StringComparer.Ordinal), Sorted(db.Subjects()));
            // Field 6 is [DeviceName]; both doors are listed, joined by '; '.
            Assert.Equal("Door A; Door B", db.Scalar("select body from AlertsEmail where subject like 'devices %'").Split('|')[6]);
            Assert.Equal("boss@example.com", db.Scalar("select emails from AlertsEmail where subject = 'superior report'"));
        }

        [Fact]
        public void ParkedTypesWaitAYearAndEmptyOnesStay()
        {
            Support db = new Support();
            db.Alert("dataYear", "f2c5c798-6c3f-45f2-b943-00db280ca1a1", "");
            db.Alert("balance", "48dedf33-5a46-4842-a112-01c15a3f46bb", "");
            db.Alert("empty", "c9426b24-ab5c-4660-a798-914547a27bd3", "");

            db.Service().Check();

            // dataYear and balance are expected to send nothing and to be moved one year ahead.
            // Only the date part is checked, so the time of day does not matter.
            Assert.StartsWith(Now.AddYears(1).ToString("yyyy-MM-dd"), db.LastProcess("dataYear"));
            Assert.StartsWith(Now.AddYears(1).ToString("yyyy-MM-dd"), db.LastProcess("balance"));
            // This type keeps a null lastProcess, read back as an empty string.
            Assert.Equal("", db.LastProcess("empty"));
            Assert.Empty(db.Subjects());
        }

        [Fact]
        public void DeliveryReachesEveryAudience()
        {
            Support db = new Support();
            // e1 is inserted before any Alert call, so Alert's insert or ignore keeps these
            // columns: a company e-mail, an empty company mobile, and a personal e-mail and
            // mobile. Superior b1 has only company contacts and b2 only personal ones; e2 has a
            // fingerprint.
            db.Exec("insert into Employees (idEmployees, name, companyEmail, personalEmail, companyMobilePhone, personalMobilePhone) " +
                    "values ('e1', 'Ana Silva', 'a@b', 'ana@example.com', '', '966666666');" +
                    "insert into Employees (idEmployees, name, companyEmail, companyMobilePhone) values ('b1', 'Boss One', 'one@example.com', '911111111');" +
                    "insert into Employees (idEmployees, name, personalEmail, personalMobilePhone) values ('b2', 'Boss Two', 'two@example.com', '922222222');" +
                    "insert into EmployeesSuperiors values ('e1', 'b1'); insert into EmployeesSuperiors values ('e1', 'b2');" +
                    "insert into EmployeesFingerPrints values ('e2', 'x')");
            // The specific e-mail list is comma separated, but the expected recipient rows join it
            // with semicolons; the specific SMS number ends with a semicolon.
            db.Alert("all", "47234c52-0764-42ae-8202-55e6d168c81e", "", ", sendToEmployeesSMS, sendToSuperior, sendToSuperiorSMS, sendToSpecificEmail, sendToSpecificSMS",
                     ", 1, 1, 1, 'x@example.com,y@example.com', '933333333;'");
            // e1 has no fingerprint, so this alert is expected to send nothing, yet its
            // lastProcess still moves to 04:00 tomorrow.
            db.Alert("noFingerPrint", "47234c52-0764-42ae-8202-55e6d168c81e", "", ", onlySendIfEmployeeHasFingerPrint", ", 1");
            // Both e2 alerts merge e-mails, so a single row with fingerPrint's subject is expected
            // for e2. Its body ends with <br/><br/> and a second body.
            db.Alert("fingerPrint", "47234c52-0764-42ae-8202-55e6d168c81e", "", ", onlySendIfEmployeeHasFingerPrint, mergeEmailsIntoOne", ", 1, 1", "e2");
            db.Alert("merged", "47234c52-0764-42ae-8202-55e6d168c81e", "", ", mergeEmailsIntoOne", ", 1", "e2");

            db.Service().Check();

            DataTable dt = db.Query("select emails, subject from AlertsEmail order by emails, subject");
            // Expected rows: e1 at the personal address, both superiors together in one row, and
            // the specific list twice, once with the employee message and once with the superior
            // one.
            Assert.Equal(new[] { "ana@example.com all Ana Silva", "e2@example.com fingerPrint Ana Silva", "one@example.com;two@example.com; superior all",
                                 "x@example.com;y@example.com all Ana Silva", "x@example.com;y@example.com superior all" },
                         dt.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
            Assert.EndsWith("<br/><br/>" + db.Scalar("select body from AlertsEmail where subject = 'all Ana Silva' and emails = 'ana@example.com'"),
                            db.Scalar("select body from AlertsEmail where emails = 'e2@example.com'"));
            Assert.Equal(NextRun(), db.LastProcess("noFingerPrint"));
            DataTable dtSms = db.Query("select phone, body from AlertsSMS order by phone, body");
            // SMS go to each superior's own mobile, company or personal, with the superior body;
            // to e1's personal mobile with the employee body; and to the specific number with both
            // bodies.
            Assert.Equal(new[] { "911111111 to superior", "922222222 to superior", "933333333 " + db.Scalar("select body from AlertsEmail where emails = 'ana@example.com'"),
                                 "933333333 to superior", "966666666 " + db.Scalar("select body from AlertsEmail where emails = 'ana@example.com'") },
                         dtSms.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
        }

        [Fact]
        public void QueueChecksSkipRepeatsAndMergeUnsentEmails()
        {
            Support db = new Support();
            // The queueing methods are called directly here, with no check run.
            logic.DbMethods dbMethods = db.Service().Logic.DbMethods;

            // The test expects three rows: 'one' once, because its repeat adds no row; 'two' as
            // its own row; 'four' for another alert; and 'five' joined onto the unsent 'one' row
            // for the same address. 'three' is expected not to be queued.
            dbMethods.AddAlertsEmail("a1", "x@example.com", "s", "one", "", false, false, false);
            dbMethods.AddAlertsEmail("a1", "x@example.com", "s", "one", "", true, false, false);
            dbMethods.AddAlertsEmail("a1", "x@example.com", "s", "two", "", true, false, false);
            dbMethods.AddAlertsEmail("a1", "x@example.com", "s", "three", "", false, true, false);
            dbMethods.AddAlertsEmail("a2", "x@example.com", "s", "four", "", true, true, false);
            dbMethods.AddAlertsEmail("a3", "x@example.com", "s", "five", "", false, false, true);
            // Of these three SMS calls, two rows are expected to remain.
            dbMethods.AddAlertsSMS("a1", "911111111", "one", true);
            dbMethods.AddAlertsSMS("a1", "911111111", "two", true);
            dbMethods.AddAlertsSMS("a1", "911111111", "three", false);

            Assert.Equal(new[] { "four", "one<br/><br/>five", "two" }, db.Query("select body from AlertsEmail order by body").Rows.Cast<DataRow>().Select(r => r[0].ToString()));
            Assert.Equal("2", db.Scalar("select count(*) from AlertsSMS"));
        }

        [Fact]
        public void ScheduleEndingBeforeItsStartEndsOnTheNextDay()
        {
            Support db = new Support();
            Schedule(db, "e1", "22:00:00", "06:00:00");

            logic.Core core = db.Service().Logic.Core;

            // Asked for yesterday, the 22:00 to 06:00 schedule starts at 22:00 yesterday. Its end
            // is earlier than its start, so it ends at 06:00 today. e2 has no schedule, so the
            // second call returns false.
            Assert.True(core.HasEmployeeSchedule("e1", Yesterday, out DataTable dtSchedules, out _, out _));
            Assert.Equal(Yesterday.Date.AddHours(22), dtSchedules.Rows[0]["startOfDay"]);
            Assert.Equal(Now.Date.AddHours(6), dtSchedules.Rows[0]["endOfDay"]);
            Assert.False(core.HasEmployeeSchedule("e2", Yesterday, out _, out _, out _));
        }
    }
}
