/*
 * Runs one pass of a client's alert processing. Check rebuilds the report tables as instance
 * fields, hands the due employee alerts to processAlerts, then queues the e-mails those tables
 * hold, runs the visitor alerts and, at most once a day, the SAP alerts. sendReportEmail resolves
 * a recipient and fills templates, needToExecute tests an alert's hour, and processEmail passes an
 * employee's alerts to needToSendEmails.
 */
using System;
using System.Data;
using time.track.logic;
using time.track.utils;

namespace time.track
{
    internal partial class timetrackService
    {
        /// <summary>
        /// Starts at DateTime.MinValue, so the first pass after start-up runs the SAP alerts when
        /// they are enabled.
        /// </summary>
        private DateTime lastProcessAlertsSAP;

        /// <summary>
        /// Runs each minute for this client: the employee alerts that are due, then the e-mails they
        /// gathered, the visitor alerts, and once a day the SAP alerts.
        /// </summary>
        public void Check()
        {
            DateTime now = DateTime.Now;

            // Rebuilt on every pass, so rows from an earlier minute are not sent again.
            _dtEmployeesReport = new DataTable();
            foreach (string column in new[] { "idEmployees", "idEmployeesSuperior", "sendToEmployees", "employeesSubjectTemplate", "employeesBodyTemplate", "idEmployeesAlerts",
                                              "sendToSuperior", "superiorSubjectTemplate", "superiorBodyTemplate", "properties", "sendToSpecificEmail" })
            {
                _dtEmployeesReport.Columns.Add(column);
            }
            // Clone copies only the columns; the access report drops the superior column because
            // its rows are sent to idEmployees below.
            _dtAccessReport = _dtEmployeesReport.Clone();
            _dtAccessReport.Columns.Remove("idEmployeesSuperior");
            _dtEmployeesMissingSchedule = new DataTable();
            foreach (string column in new[] { "idEmployeesAlerts", "subject", "body", "emails" })
            {
                _dtEmployeesMissingSchedule.Columns.Add(column);
            }
            // The blank row makes Rows[0] exist when it is read below; while its emails stay
            // empty, no missing-schedule e-mail is queued.
            _dtEmployeesMissingSchedule.Rows.Add("", "", "", "");

            // This call is outside the try, so an exception here leaves Check before any e-mail,
            // visitor or SAP step runs.
            processAlerts(_logic.DbMethods.GetEmployeesAlertsToProcess(now));

            try
            {
                DataRow drMissingSchedule = _dtEmployeesMissingSchedule.Rows[0];
                if (drMissingSchedule["emails"].ToString() != "")
                {
                    _logic.DbMethods.AddAlertsEmail(drMissingSchedule["idEmployeesAlerts"].ToString(), drMissingSchedule["emails"].ToString(), drMissingSchedule["subject"].ToString(),
                                                    drMissingSchedule["body"].ToString(), "", false, false, false);
                }
                foreach (DataRow drReport in _dtEmployeesReport.Rows)
                {
                    // Convert.ToBoolean accepts "True"/"False" text; any other value throws, which
                    // stops the remaining reports of this pass and is logged by the catch.
                    if (Convert.ToBoolean(drReport["sendToSuperior"]))
                    {
                        sendReportEmail(drReport, drReport["idEmployeesSuperior"].ToString(), drReport["superiorSubjectTemplate"].ToString(), drReport["superiorBodyTemplate"].ToString(), now);
                    }
                }
                foreach (DataRow drReport in _dtAccessReport.Rows)
                {
                    if (Convert.ToBoolean(drReport["sendToEmployees"]))
                    {
                        sendReportEmail(drReport, drReport["idEmployees"].ToString(), drReport["employeesSubjectTemplate"].ToString(), drReport["employeesBodyTemplate"].ToString(), now);
                    }
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error queueing gathered e-mails: " + ex.Message, ex);
            }

            processAlertsVisitors(_logic.DbMethods.GetVisitorsAlertsToProcess(now));

            if (NeedToProcessSAPWS && lastProcessAlertsSAP.Date != now.Date)
            {
                // Set before the call, so a failing SAP run is not retried until the next calendar
                // day.
                lastProcessAlertsSAP = now;
                processAlertsSAP();
            }
        }

        /// <summary>
        /// Queues one report e-mail to the recipient (company address, else personal), with the
        /// templates filled from the employee of the report row.
        /// </summary>
        private void sendReportEmail(DataRow drReport, string idRecipient, string subjectTemplate, string bodyTemplate, DateTime now)
        {
            DataTable dtEmployee = _logic.DbMethods.getEmployee(drReport["idEmployees"].ToString(), true);
            DataTable dtRecipient = _logic.DbMethods.getEmployee(idRecipient, true);
            if (dtEmployee != null && dtEmployee.Rows.Count > 0 && dtRecipient != null && dtRecipient.Rows.Count > 0)
            {
                string emailTo = dtRecipient.Rows[0]["companyEmail"].ToString();
                // An address under six characters counts as missing. The personal address is tried
                // next, and if it is also short, nothing is queued.
                if (emailTo.Length < 6)
                {
                    emailTo = dtRecipient.Rows[0]["personalEmail"].ToString();
                }
                if (emailTo.Length >= 6)
                {
                    // Only the date, the employee name and the portal URL carry values.
                    // [VisitorName] stays in the text, and every other known placeholder is
                    // removed.
                    string subject = Utils.replaceStringTemplates(dtEmployee, subjectTemplate, now, "", "", "", "", "", null, "", "", "", "", TimetrackPortalURL, "");
                    string body = Utils.replaceStringTemplates(dtEmployee, bodyTemplate, now, "", "", "", "", "", null, "", "", "", "", TimetrackPortalURL, "");
                    _logic.DbMethods.AddAlertsEmail(drReport["idEmployeesAlerts"].ToString(), emailTo, subject, body, "", false, false, false);
                }
            }
        }

        /// <summary>
        /// True once now has reached the alert's execution hour that day; an alert without one is
        /// always due.
        /// </summary>
        private bool needToExecute(DataRow drAlert, DateTime now)
        {
            // A DBNull hour also reads as empty. Otherwise only the time of day is compared: with
            // 08:30, a call at 08:29 gives false and any call from 08:30 to midnight gives true.
            if (drAlert["executionHour"].ToString() == "")
            {
                return true;
            }
            return now.TimeOfDay >= Convert.ToDateTime(drAlert["executionHour"]).TimeOfDay;
        }

        /// <summary>
        /// Queues the e-mails of the employee's alerts whose type has the given name.
        /// </summary>
        private void processEmail(string idEmployee, string alertName)
        {
            DataTable dtAlerts = _logic.DbMethods.GetEmployeeAlertsByName(idEmployee, alertName);
            if (dtAlerts != null)
            {
                foreach (DataRow drAlert in dtAlerts.Rows)
                {
                    // Each alert is evaluated for yesterday, counted from the current clock rather
                    // than from the pass's now.
                    needToSendEmails(drAlert, DateTime.Now.AddDays(-1), "", "", "", "", "", false, false);
                }
            }
        }

        public void LoadDevices()
        {
            // Replaces the device table on the shared Parameters, so every later reader sees the
            // new one.
            _logic.Parameters.AllDevices = _logic.DbMethods.getAllDevices();
        }

        public void SendToLog(string text)
        {
            Shared.ServiceLog.Info(text);
        }
    }
}
