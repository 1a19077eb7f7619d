/*
 * Reads and writes the time-tracking database through SqlHelper with parameterised SQL text. Every
 * read goes through GetTable and GetDataSet, and every write goes through Execute, so a failing
 * command is logged with its method name or SQL and does not throw. Most readers are one query
 * each, and those filtering an employee over a period share GetPeriodRows and its @idEmployees,
 * @start and @end parameters. Alerts are processed by reading due rows, queuing e-mails or SMS
 * with sent = 0 through the Add methods, and writing the next lastProcess back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using time.track.utils;

namespace time.track.logic
{
    /// <summary>
    /// Data access of the service. A command that fails is logged; a read then returns null.
    /// </summary>
    public class DbMethods
    {
        /// <summary>
        /// Only the connection string is kept; SqlHelper opens a connection for each call.
        /// </summary>
        private readonly string _connectionString;

        public DbMethods(string connectionString)
        {
            _connectionString = connectionString;
        }

        #region Alerts

        /// <summary>
        /// Employee alerts never processed or whose next run (lastProcess) is not after now.
        /// </summary>
        public DataTable GetEmployeesAlertsToProcess(DateTime now)
        {
            // A lastProcess equal to now counts as due, while a lastProcess later than now keeps
            // the alert out until that moment.
            return GetTable("GetEmployeesAlertsToProcess", "select * from EmployeesAlerts where lastProcess is null or lastProcess <= @now",
                            new SqlParameter("@now", now));
        }

        /// <summary>
        /// Visitor alerts never processed or last processed before the given day.
        /// </summary>
        public DataTable GetVisitorsAlertsToProcess(DateTime now)
        {
            // The cut is midnight of now's day. An alert processed today at 04:00 is not selected
            // again until tomorrow, while one processed yesterday at 23:59 is due.
            return GetTable("GetVisitorsAlertsToProcess", "select * from VisitorsAlerts where lastProcess is null or lastProcess < @today",
                            new SqlParameter("@today", now.Date));
        }

        public DataTable GetEmployeeAlertsByName(string idEmployees, string name)
        {
            // The alert type is matched by its name in AlertType, so every alert of the employee
            // with a type of that name is returned.
            return GetTable("GetEmployeeAlertsByName", "select ea.* from EmployeesAlerts ea inner join AlertType t on t.idAlertType = ea.idAlertType " +
                            "where ea.idEmployees = @idEmployees and t.name = @name",
                            new SqlParameter("@idEmployees", idEmployees), new SqlParameter("@name", name));
        }

        public void UpdateEmployeesAlertsLastProcess(string idEmployeesAlerts, DateTime lastProcess)
        {
            // A failure here is logged by Execute and not reported to the caller, so the alert is
            // read again as due on the next pass.
            Execute("update EmployeesAlerts set lastProcess = @lastProcess where idEmployeesAlerts = @id",
                    new SqlParameter("@lastProcess", lastProcess), new SqlParameter("@id", idEmployeesAlerts));
        }

        public void UpdateVisitorsAlertsLastProcess(string idVisitorsAlerts, DateTime lastProcess)
        {
            Execute("update VisitorsAlerts set lastProcess = @lastProcess where idVisitorsAlerts = @id",
                    new SqlParameter("@lastProcess", lastProcess), new SqlParameter("@id", idVisitorsAlerts));
        }

        /// <summary>
        /// Queues an e-mail. checkOnlyEmail: not when the same e-mail (alert, addresses, subject
        /// and body) is already queued; checkEmailSendOnDate: not when one was queued for them
        /// today; mergeEmailsIntoOne: an unsent e-mail to the same addresses gets this body
        /// appended instead.
        /// </summary>
        public void AddAlertsEmail(string idAlert, string emails, string subject, string body, string attachPath, bool checkOnlyEmail, bool checkEmailSendOnDate, bool mergeEmailsIntoOne)
        {
            // The following checks build on this prefix, so any earlier queued e-mail, sent or
            // not, is matched by alert id and exact address string.
            string sqlSameAlert = "select idAlertsEmail from AlertsEmail where idAlert = @idAlert and emails = @emails";
            // Subject and body must match exactly, so a body that contains something changing,
            // such as a date, lets a new e-mail through.
            if (checkOnlyEmail && HasRows(sqlSameAlert + " and subject = @subject and body = @body", new SqlParameter("@idAlert", idAlert), new SqlParameter("@emails", emails),
                                          new SqlParameter("@subject", subject), new SqlParameter("@body", body)))
            {
                return;
            }
            // The window runs from today at 00:00 up to, but not including, tomorrow at 00:00,
            // taken from the clock at the time of the call.
            if (checkEmailSendOnDate && HasRows(sqlSameAlert + " and date >= @today and date < @tomorrow", new SqlParameter("@idAlert", idAlert), new SqlParameter("@emails", emails),
                                                new SqlParameter("@today", DateTime.Now.Date), new SqlParameter("@tomorrow", DateTime.Now.Date.AddDays(1))))
            {
                return;
            }
            if (mergeEmailsIntoOne)
            {
                // The merge matches only the address string and the unsent flag; the alert id and
                // subject are not compared.
                DataTable dtUnsent = GetTable("AddAlertsEmail", "select idAlertsEmail, body from AlertsEmail where emails = @emails and sent = 0",
                                              new SqlParameter("@emails", emails));
                if (dtUnsent != null && dtUnsent.Rows.Count > 0)
                {
                    // The first returned unsent row keeps its subject, and the new body is added
                    // after two line breaks, so "A" followed by "B" becomes "A<br/><br/>B".
                    Execute("update AlertsEmail set body = @body where idAlertsEmail = @id",
                            new SqlParameter("@body", dtUnsent.Rows[0]["body"] + "<br/><br/>" + body), new SqlParameter("@id", dtUnsent.Rows[0]["idAlertsEmail"].ToString()));
                    return;
                }
            }
            // A new row gets a fresh GUID, today's clock time and sent = 0, and the attachment
            // path is stored as given.
            Execute("insert into AlertsEmail (idAlertsEmail, idAlert, emails, subject, body, attachPath, date, sent) values (@id, @idAlert, @emails, @subject, @body, @attachPath, @date, 0)",
                    new SqlParameter("@id", Guid.NewGuid().ToString()), new SqlParameter("@idAlert", idAlert), new SqlParameter("@emails", emails),
                    new SqlParameter("@subject", subject), new SqlParameter("@body", body), new SqlParameter("@attachPath", attachPath), new SqlParameter("@date", DateTime.Now));
        }

        /// <summary>
        /// Queues an SMS; with checkSendOnDate, not when one was queued today for the same alert
        /// and number.
        /// </summary>
        public void AddAlertsSMS(string idAlert, string phone, string body, bool checkSendOnDate)
        {
            // The SMS check uses the same day window as the e-mail check, keyed by alert id and
            // phone number.
            if (checkSendOnDate && HasRows("select idAlertsSMS from AlertsSMS where idAlert = @idAlert and phone = @phone and date >= @today and date < @tomorrow",
                                           new SqlParameter("@idAlert", idAlert), new SqlParameter("@phone", phone),
                                           new SqlParameter("@today", DateTime.Now.Date), new SqlParameter("@tomorrow", DateTime.Now.Date.AddDays(1))))
            {
                return;
            }
            Execute("insert into AlertsSMS (idAlertsSMS, idAlert, phone, body, date, sent) values (@id, @idAlert, @phone, @body, @date, 0)",
                    new SqlParameter("@id", Guid.NewGuid().ToString()), new SqlParameter("@idAlert", idAlert), new SqlParameter("@phone", phone),
                    new SqlParameter("@body", body), new SqlParameter("@date", DateTime.Now));
        }

        #endregion

        #region Service

        public void UpdateAppsVersion(string app, string version, string hardwareId, string ip)
        {
            DateTime now = DateTime.Now;
            // The lambda builds a new parameter array for each command, because an SqlParameter
            // already added to one command's collection cannot be added to another. Both commands
            // share the same captured timestamp.
            Func<SqlParameter[]> parameters = () => new[] { new SqlParameter("@app", app), new SqlParameter("@version", version), new SqlParameter("@hardwareId", hardwareId),
                                                            new SqlParameter("@ip", ip), new SqlParameter("@date", now) };
            // When no row exists for this app and hardware id, the update writes 0 rows and the
            // insert follows. A failed update returns -1 and does not lead to an insert.
            if (Execute("update AppsVersion set version = @version, ip = @ip, date = @date where app = @app and hardwareId = @hardwareId", parameters()) == 0)
            {
                Execute("insert into AppsVersion (app, version, hardwareId, ip, date) values (@app, @version, @hardwareId, @ip, @date)", parameters());
            }
        }

        public DataTable getConfiguration()
        {
            return GetTable("getConfiguration", "select * from Configuration");
        }

        public AuxTables getAllAuxTables(bool option1, bool option2, string idUser)
        {
            // Only the Employees table of the returned AuxTables is filled.
            return new AuxTables { Employees = getAllEmployeesDetails(idUser, false, false) };
        }

        public DataTable GetUserRoles(string idUser)
        {
            return GetTable("GetUserRoles", "select * from UsersRoles where idUser = @idUser", new SqlParameter("@idUser", idUser));
        }

        public DataTable GetUserFunctions(string idUser)
        {
            return GetTable("GetUserFunctions", "select * from UsersFunctions where idUser = @idUser", new SqlParameter("@idUser", idUser));
        }

        public DataTable getAllDevices()
        {
            return GetTable("getAllDevices", "select * from Devices");
        }

        #endregion

        #region Employees

        public DataTable getAllEmployeesDetails(string idUser, bool option1, bool option2)
        {
            // Every employee is returned, ordered by name.
            return GetTable("getAllEmployeesDetails", "select * from Employees order by name");
        }

        public DataTable getEmployee(string idEmployees, bool option)
        {
            return GetTable("getEmployee", "select * from Employees where idEmployees = @idEmployees", new SqlParameter("@idEmployees", idEmployees));
        }

        public DataTable GetEmployeeSuperior(string idEmployees)
        {
            // The per-employee readers below share GetEmployeeRows; the last argument is the order
            // clause, or empty for none.
            return GetEmployeeRows("GetEmployeeSuperior", "EmployeesSuperiors", idEmployees, "");
        }

        public DataTable GetEmployeeFingerPrint(string idEmployees)
        {
            return GetEmployeeRows("GetEmployeeFingerPrint", "EmployeesFingerPrints", idEmployees, "");
        }

        public DataTable GetEmployeeContracts(string idEmployees)
        {
            return GetEmployeeRows("GetEmployeeContracts", "Contracts", idEmployees, " order by startDate");
        }

        public DataTable GetEmployeeSkills(string idEmployees)
        {
            return GetEmployeeRows("GetEmployeeSkills", "Skills", idEmployees, "");
        }

        public DataTable GetEmployeeCareerFunction(string idEmployees)
        {
            return GetEmployeeRows("GetEmployeeCareerFunction", "CareerFunctions", idEmployees, " order by startDate");
        }

        public DataTable getAllAptitudeExamsEmployee(string idEmployees)
        {
            return GetEmployeeRows("getAllAptitudeExamsEmployee", "AptitudeExams", idEmployees, "");
        }

        public DataTable GetEmployeeOperationalSkills(string idEmployees)
        {
            return GetEmployeeRows("GetEmployeeOperationalSkills", "OperationalSkills", idEmployees, "");
        }

        public DataTable GetEmployeeDocuments(string idEmployees, string idDocumentType)
        {
            return GetEmployeeRows("GetEmployeeDocuments", "EmployeesDocuments", idEmployees, "");
        }

        /// <summary>
        /// The employee when the proof-of-life date falls on the given day.
        /// </summary>
        public DataTable GetEmployeesProofOfLifeApprochingDate(DateTime date, string idEmployees)
        {
            // The day runs from date's midnight up to the next midnight, so a proof-of-life date
            // at any time of that day matches.
            return GetTable("GetEmployeesProofOfLifeApprochingDate", "select * from Employees where idEmployees = @idEmployees and proofOfLifeDate >= @start and proofOfLifeDate < @end",
                            new SqlParameter("@idEmployees", idEmployees), new SqlParameter("@start", date.Date), new SqlParameter("@end", date.Date.AddDays(1)));
        }

        #endregion

        #region Work

        /// <summary>
        /// The daily work summary of the period, in date order.
        /// </summary>
        public DataTable GetWorkResume(DateTime startDate, DateTime endDate, string idEmployees, string filter = "", bool option1 = false, bool option2 = false,
                                       bool option3 = false, bool option4 = false, bool option5 = false, bool option6 = false)
        {
            // Both ends are inclusive on the full date and time. An endDate at 00:00 therefore
            // takes only rows stamped exactly at that midnight from its last day.
            return GetPeriodRows("GetWorkResume", "select * from WorkResume where idEmployees = @idEmployees and date >= @start and date <= @end order by date",
                                 idEmployees, startDate, endDate);
        }

        public DataSet GetEmployeeDatePeriodExtraHours(string idEmployees, DateTime startDate, DateTime endDate)
        {
            // The result is the whole DataSet, whose first table holds the rows, or null when the
            // query failed.
            return GetDataSet("GetEmployeeDatePeriodExtraHours", "select * from ExtraHours where idEmployees = @idEmployees and date >= @start and date <= @end order by date",
                              new SqlParameter("@idEmployees", idEmployees), new SqlParameter("@start", startDate), new SqlParameter("@end", endDate));
        }

        public DataTable GetEmployeeDatePeriodAbsences(string idEmployees, DateTime startDate, DateTime endDate)
        {
            // An absence matches when it overlaps the period, that is, it starts on or before the
            // end and ends on or after the start. Because of the inner join, absences whose reason
            // has no Reasons row are left out.
            return GetPeriodRows("GetEmployeeDatePeriodAbsences", "select a.*, r.alertsWhenMovements from Absences a inner join Reasons r on r.idReason = a.idReason " +
                                 "where a.idEmployees = @idEmployees and a.startDate <= @end and a.endDate >= @start", idEmployees, startDate, endDate);
        }

        public DataTable GetEmployeeDatePeriodAbsencesByReason(string idEmployees, DateTime startDate, DateTime endDate, string idReason)
        {
            // The overlap rule is the same as for all absences, narrowed to one reason and without
            // the Reasons join.
            return GetTable("GetEmployeeDatePeriodAbsencesByReason", "select * from Absences where idEmployees = @idEmployees and idReason = @idReason and startDate <= @end and endDate >= @start",
                            new SqlParameter("@idEmployees", idEmployees), new SqlParameter("@idReason", idReason),
                            new SqlParameter("@start", startDate), new SqlParameter("@end", endDate));
        }

        public DataTable GetEmployeeAbsencesFromDate(string idEmployees, DateTime startDate, DateTime endDate, DateTime date, bool isento, bool option1, bool option2)
        {
            // Only the employee and the overlap with the period filter the rows.
            return GetPeriodRows("GetEmployeeAbsencesFromDate", "select * from Absences where idEmployees = @idEmployees and startDate <= @end and endDate >= @start",
                                 idEmployees, startDate, endDate);
        }

        public DataTable getEmployeeVacationsByPeriod(string idEmployees, DateTime startDate, DateTime endDate)
        {
            // Core.IsEmployeeOnVacations passes one whole day, so any vacation touching that day
            // counts.
            return GetPeriodRows("getEmployeeVacationsByPeriod", "select * from Vacations where idEmployees = @idEmployees and startDate <= @end and endDate >= @start",
                                 idEmployees, startDate, endDate);
        }

        public DataTable getHolidays(DateTime date)
        {
            // A holiday stored at any time of the day matches, because the window is half open at
            // the next midnight.
            return GetTable("getHolidays", "select * from Holidays where date >= @start and date < @end",
                            new SqlParameter("@start", date.Date), new SqlParameter("@end", date.Date.AddDays(1)));
        }

        /// <summary>
        /// The schedules assigned to the employee from the given date back, the newest first.
        /// </summary>
        public DataTable GetEmployeeScheduleFromDate(string idEmployees, DateTime date)
        {
            // Newest first means Rows[0] is the schedule in force on the date;
            // Core.HasEmployeeSchedule keeps only that row.
            return GetTable("GetEmployeeScheduleFromDate", "select s.*, es.startDate from EmployeesSchedules es inner join Schedules s on s.idSchedules = es.idSchedules " +
                            "where es.idEmployees = @idEmployees and es.startDate <= @date order by es.startDate desc",
                            new SqlParameter("@idEmployees", idEmployees), new SqlParameter("@date", date));
        }

        /// <summary>
        /// The contingent balances in force on the given day.
        /// </summary>
        public DataTable GetEmployeeContingentValuesTravelBreakByDate(string idEmployees, DateTime date)
        {
            // The day runs from 00:00 to 23:59:59, so a value that ends exactly at midnight
            // starting that day still overlaps it.
            return GetPeriodRows("GetEmployeeContingentValuesTravelBreakByDate", "select * from ContingentValues where idEmployees = @idEmployees and startDate <= @end and endDate >= @start",
                                 idEmployees, date.Date, date.Date.AddDays(1).AddSeconds(-1));
        }

        /// <summary>
        /// The absences on the given day.
        /// </summary>
        public DataTable GetAbsencesEmployeeContingentValuesTravelBreakByDate(string idEmployees, DateTime date)
        {
            // The call reuses the absence overlap query with the same whole-day window.
            return GetEmployeeAbsencesFromDate(idEmployees, date.Date, date.Date.AddDays(1).AddSeconds(-1), date, false, false, false);
        }

        public DataTable GetTaskManagementMovementsToApprove(string idEmployees, DateTime date)
        {
            // Only unapproved movements dated strictly before date are returned.
            return GetTable("GetTaskManagementMovementsToApprove", "select * from TaskManagementMovements where idEmployees = @idEmployees and approved = 0 and date < @date",
                            new SqlParameter("@idEmployees", idEmployees), new SqlParameter("@date", date));
        }

        #endregion

        #region Moviments

        /// <summary>
        /// The movements of the interval, in date order.
        /// </summary>
        public DataTable GetAllLastEmployeeMovimentsFrominterval(string idEmployees, DateTime startDate, DateTime endDate)
        {
            // Date order matters here: Core.AutomaticCloseDays reads the last row as the latest
            // movement.
            return GetPeriodRows("GetAllLastEmployeeMovimentsFrominterval", "select * from Moviments where idEmployees = @idEmployees and date >= @start and date <= @end order by date",
                                 idEmployees, startDate, endDate);
        }

        public DataTable GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(string idEmployees, DateTime startDate, DateTime endDate, bool option)
        {
            // A movement counts as having no work code when the code is null or an empty string.
            return GetPeriodRows("GetLastEmployeeMovimentsWithoutWorkCodeFrominterval", "select * from Moviments where idEmployees = @idEmployees and date >= @start and date <= @end " +
                                 "and (workCode is null or workCode = '') order by date", idEmployees, startDate, endDate);
        }

        /// <summary>
        /// The employee's movements of the interval with the device's name and location, in date
        /// order.
        /// </summary>
        public DataTable GetDeviceMovementsLocation(string idEmployees, DateTime startDate, DateTime endDate)
        {
            // Because of the inner join, movements whose device has no Devices row are dropped.
            return GetPeriodRows("GetDeviceMovementsLocation", "select m.date, m.idDevices, d.device, d.location from Moviments m inner join Devices d on d.idDevices = m.idDevices " +
                                 "where m.idEmployees = @idEmployees and m.date >= @start and m.date <= @end order by m.date", idEmployees, startDate, endDate);
        }

        /// <summary>
        /// The devices of the employee's time zones in force on the given day.
        /// </summary>
        public DataTable GetTimeZonesOfEmployeeForDate(string idEmployees, DateTime date)
        {
            // Time zones overlapping the whole day are returned, ordered by device name.
            return GetPeriodRows("GetTimeZonesOfEmployeeForDate", "select tz.*, d.device from EmployeesTimeZones tz inner join Devices d on d.idDevices = tz.idDevices " +
                                 "where tz.idEmployees = @idEmployees and tz.startDate <= @end and tz.endDate >= @start order by d.device", idEmployees, date.Date, date.Date.AddDays(1).AddSeconds(-1));
        }

        public void AddMoviment(string idEmployees, DateTime date, string idMovimentsType)
        {
            // Each movement gets a fresh GUID as its id.
            Execute("insert into Moviments (idMoviments, idEmployees, date, idMovimentsType) values (@id, @idEmployees, @date, @idMovimentsType)",
                    new SqlParameter("@id", Guid.NewGuid().ToString()), new SqlParameter("@idEmployees", idEmployees),
                    new SqlParameter("@date", date), new SqlParameter("@idMovimentsType", idMovimentsType));
        }

        #endregion

        #region Visitors

        public DataTable getVisitor(string idVisitors)
        {
            return GetTable("getVisitor", "select * from Visitors where idVisitors = @idVisitors", new SqlParameter("@idVisitors", idVisitors));
        }

        public DataTable getVisitorMoviments(string idVisitors, DateTime startDate, DateTime endDate)
        {
            // Both ends of the period are inclusive, and the rows come in date order.
            return GetTable("getVisitorMoviments", "select * from VisitorsMoviments where idVisitors = @idVisitors and date >= @start and date <= @end order by date",
                            new SqlParameter("@idVisitors", idVisitors), new SqlParameter("@start", startDate), new SqlParameter("@end", endDate));
        }

        #endregion

        private DataTable GetEmployeeRows(string method, string table, string idEmployees, string orderBy)
        {
            // The table name and order clause are joined straight into the text, so orderBy must
            // start with a space: " order by startDate" gives "... = @idEmployees order by
            // startDate".
            return GetTable(method, "select * from " + table + " where idEmployees = @idEmployees" + orderBy, new SqlParameter("@idEmployees", idEmployees));
        }

        private DataTable GetPeriodRows(string method, string sql, string idEmployees, DateTime startDate, DateTime endDate)
        {
            return GetTable(method, sql, new SqlParameter("@idEmployees", idEmployees), new SqlParameter("@start", startDate), new SqlParameter("@end", endDate));
        }

        private bool HasRows(string sql, params SqlParameter[] parameters)
        {
            // A failed query reads as no rows, so an AddAlertsEmail or AddAlertsSMS check that
            // fails lets the message be queued.
            DataTable dt = GetTable("HasRows", sql, parameters);
            return dt != null && dt.Rows.Count > 0;
        }

        private DataTable GetTable(string method, string sql, params SqlParameter[] parameters)
        {
            DataSet ds = GetDataSet(method, sql, parameters);
            // Only the first table of the result set is returned.
            return ds == null ? null : ds.Tables[0];
        }

        private DataSet GetDataSet(string method, string sql, params SqlParameter[] parameters)
        {
            try
            {
                // Any exception, including a failed connection, is caught below; the method name
                // leads the log line and null is returned.
                return SqlHelper.ExecuteDataset(_connectionString, CommandType.Text, sql, parameters);
            }
            catch (Exception ex)
            {
                Shared.Log.Error(method + ": " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// The number of rows written, or -1 when the command failed.
        /// </summary>
        private int Execute(string sql, params SqlParameter[] parameters)
        {
            try
            {
                // Returning -1 on failure keeps it apart from a command that ran and matched 0
                // rows.
                return SqlHelper.ExecuteNonQuery(_connectionString, CommandType.Text, sql, parameters);
            }
            catch (Exception ex)
            {
                Shared.Log.Error(sql + ": " + ex.Message, ex);
                return -1;
            }
        }
    }
}
