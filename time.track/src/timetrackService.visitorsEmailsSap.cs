/*
 * Turns stored alert rows into queued emails and SMS messages, and runs fixed-threshold checks on
 * employee time data. processAlertsVisitors walks a table of alert rows and runs the visitor date
 * and access checks. When a check is met it calls needToSendEmailsVisitors, and it writes a
 * last-process date back for the rows it matches. needToSendEmails expands an alert's subject and
 * body templates against an employee record and queues messages for the employee, the employee's
 * superiors and fixed recipient lists, either directly or by merging them into the shared
 * _dtEmployeesMissingSchedule row. processAlertsSAP checks each employee's lates, absences and
 * extra hours up to the end of yesterday and calls processEmail with a named key for each
 * threshold crossed. Failures are logged through Shared.Log, prefixed with ClientId when UseCloud
 * is set.
 */
#region "Imports"
using System;
using System.Data;
using time.track.logic;
using time.track.utils;
#endregion

namespace time.track
{
    partial class timetrackService
    {
		#region Alerts
		/// <summary>
		/// Walks the alert rows in order. Three alert types first go through needToExecute, and
		/// every other type always proceeds. Rows that proceed are matched on idAlertType: most
		/// types only get their last-process date pushed one year ahead, while the five visitor
		/// checks query visitor data, may queue an email and then store today's 04:00 date. A row
		/// that proceeds but matches no branch is left untouched. An exception outside the
		/// per-check try blocks ends the loop, so later rows are skipped for this call.
		/// </summary>
		private void processAlertsVisitors(DataTable dtAlerts)
        {
            try
            {
                // Captured once so every needToExecute call in this pass compares against the same
                // instant. The branches below read DateTime.Now again each time they need it.
                DateTime now = DateTime.Now;
                // Today at 04:00:00, built from the clock at call time. It is the last-process
                // value stored for the visitor checks and for rows that needToExecute rejected. A
                // pass at 23:30 on 10 May stores 10 May 04:00, a time earlier than the pass
                // itself.
                DateTime afterProcessAlert = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 4, 0, 0);
                for (int i = 0; i < dtAlerts.Rows.Count; i++)
                {                    
                    // Compared as text against the fixed type ids below. A DBNull value becomes
                    // "", which matches no branch, so such a row does nothing.
                    string idAlertType = dtAlerts.Rows[i]["idAlertType"].ToString();

                    bool mustExecute = true;
                    // Only these three types are gated. The current row and the instant captured
                    // above go to needToExecute, whose result decides between the branches below
                    // and the else at the end of the loop.
                    if (idAlertType == "d22cd6a4-51f5-4ad0-b1bf-921ac7d277c5" || idAlertType == "47234c52-0764-42ae-8202-55e6d168c81e" || idAlertType == "cd5df96e-2a65-42b7-9369-7dde78d2419a")
                    {
                        // A false result sends the row to the else branch at the bottom, which
                        // stores today's 04:00 date instead of handling the alert.
                        mustExecute = needToExecute(dtAlerts.Rows[i], now);
                    }

                    if (mustExecute)
                    {
                        // Read for every row that proceeds, but only the visitor checks use it,
                        // passing it to getVisitor or getVisitorMoviments.
                        string idVisitor = dtAlerts.Rows[i]["idVisitors"].ToString();
                        // This branch and the following ones, up to the first visitor check, do
                        // not queue any message. Each one only stores a last-process date one year
                        // after now through UpdateEmployeesAlertsLastProcess, keyed by the row's
                        // idVisitorsAlerts value.
                        if (idAlertType == "f2c5c798-6c3f-45f2-b943-00db280ca1a1")//SAP Backup                        
                        {
                            //Need to be updated by SAP proccess!!! here its just for not be executed constantly
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "76fb09a9-5686-4a33-931c-6aa55d710ecc")//SAP Backup Execution                        
                        {
                            //Need to be updated by SAP proccess!!! here its just for not be executed constantly
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "3aea44ce-39e5-4fba-b13c-4493a5fb3071")//SAP Backup Failure
                        {
                            //Need to be updated by SAP proccess!!! here its just for not be executed constantly
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "a3c091dd-6fb4-44cd-9ee7-561ff38df8e2")//SAP Extra Hours Day
                        {
                            //Need to be updated by SAP proccess!!! here its just for not be executed constantly
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "d22cd6a4-51f5-4ad0-b1bf-921ac7d277c5")//SAP recovery hour / debit negative                        
                        {
                            //Need to be updated by SAP proccess!!! here its just for not be executed constantly
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "a09ef9a1-0b2a-45eb-a11d-9d55572efee1")//SAP Vacations
                        {
                            //Need to be updated by SAP proccess!!! here its just for not be executed constantly
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "85c40452-0eb8-40b8-a3b1-2ab9791e5391")//Import Employee                        
                        {
                            //Need to be updated by Employee import proccess!!! here its just for not be executed constantly
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "85651ab8-fb3b-4f41-b106-16970aef36bf")//Import Employee Failure                        
                        {
                            //Need to be updated by Employee import proccess!!! here its just for not be executed constantly
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "99212d54-b58a-46dd-9ea5-1459cf96f003")//Import Justification Failure
                        {
                            //Need to be updated by Justification import proccess!!! here its just for not be executed constantly
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "47234c52-0764-42ae-8202-55e6d168c81e")//Worked Extra Hour
                        {
                            //Need to be updated by Worked Extra Hour proccess!!! here its just for not be executed constantly
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "cd5df96e-2a65-42b7-9369-7dde78d2419a")//Worked Overtime
                        {
                            //Need to be updated by Worked Extra Hour proccess!!! here its just for not be executed constantly
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "3610e268-2b8a-44ae-9ece-647569501c4a")//Missing Schedule                        
                        {
                            //Need to be updated by missing schedule proccess!!! here its just for not be executed constantly
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "27e955cd-6bda-4490-96e9-c1e7c53a4f1d")//SALVAR CPF                        
                        {
                            //Need to be updated by Utils CPF proccess!!!
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "27e955cd-6bda-4490-96e9-c1e7c53a4f1e")//SALVAR Nascimento Invalido                       
                        {
                            //Need to be updated by Utils CPF proccess!!!
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "27e955cd-6bda-4490-96e9-c1e7c53a4f1f")//SALVAR Data Admissão Invalida
                        {
                            //Need to be updated by Utils CPF proccess!!!
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "520c60be-a294-4a5d-a37a-e2b20fafb567")//Funcionario Desligado sem data de demissão
                        {
                            //Need to be updated by Resumer SP Event!!!
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "48dedf33-5a46-4842-a112-01c15a3f46bb")//Sem turnos
                        {
                            //Need to be updated by Resumer SP Event!!!
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "c843159b-7162-46b3-93fa-6620b5e95190")//Sem escala
                        {
                            //Need to be updated by Resumer SP Event!!!
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "b73c72d0-0f94-44cd-8a1c-74c43cf1f3fc")//Data admissão anterior a data de nascimento
                        {
                            //Need to be updated by Resumer SP Event!!!
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "6534b33a-e945-432a-90fa-645669c3eb03")//Incoerencia na diferença entre data de admissão e de demissão                        
                        {
                            //Need to be updated by Resumer SP Event!!!
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "9b2888f4-b719-4c9c-9201-3964eab4e3e6")
                        {
                            //Need to be updated by recess calculate sp of sapJusitificationProcess function 
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "c9426b24-ab5c-4660-a798-914547a27bd3")//Projeto customizado: Ultimo pagamento                        
                        {
                            // The empty catch swallows any failure in this check. A missing
                            // lastPayment, a non-numeric properties value or a failed lookup just
                            // means no email, and the last-process update after the catch still
                            // runs.
                            try
                            {
                                // A null or empty result skips the check without an email.
                                DataTable dt = _logic.DbMethods.getVisitor(idVisitor);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    // Convert.ToDateTime throws on a DBNull value, which lands in
                                    // the empty catch below.
                                    DateTime lastPayment = Convert.ToDateTime(dt.Rows[0]["lastPayment"]);
                                    // For this type, properties holds a grace period in whole days
                                    // that is added to the last payment.
                                    int delay = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                    lastPayment = lastPayment.AddDays(delay);
                                    // Strictly after the grace day. With lastPayment 1 March and
                                    // properties 30, the limit is 31 March: nothing is sent on 31
                                    // March, and every pass from 1 April queues an email for as
                                    // long as lastPayment stays unchanged.
                                    if (lastPayment.Date < DateTime.Now.Date)
                                    {
                                        // This check has no movement, limit or total values, and
                                        // no attachment, so those five arguments are empty.
                                        needToSendEmailsVisitors(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "");
                                    }
                                }
                            }
                            catch { }

                            // Outside the try, so it runs even when the check above threw.
                            _logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), afterProcessAlert);
                        }
                        else if (idAlertType == "b8641594-5837-4310-bd12-a21d1ccc7c5d")//Projeto customizado: Anuidade                        
                        {
                            try
                            {
                                // Same visitor lookup as the last-payment check. A row without
                                // annuity throws on conversion and ends in the empty catch.
                                DataTable dt = _logic.DbMethods.getVisitor(idVisitor);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    DateTime annuity = Convert.ToDateTime(dt.Rows[0]["annuity"]);                                    
                                    // Moves the stored annuity day into the current year so only
                                    // month and day count. A 29 February value falls on 28
                                    // February in a non-leap year.
                                    annuity = annuity.Date.AddYears(DateTime.Now.Year - annuity.Year);
                                    // Only the date parts are compared, so the email is queued on
                                    // the anniversary day itself. A stored 15 August 2019 matches
                                    // on 15 August of the current year and on no other day.
                                    if (annuity.Date == DateTime.Now.Date)
                                    {
                                        // Every pass that runs on the matching day queues another
                                        // email, since nothing here records that one was already
                                        // sent.
                                        needToSendEmailsVisitors(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "");
                                    }
                                }
                            }
                            catch { }

                            // Stored whether or not the date matched or the lookup failed.
                            _logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), afterProcessAlert);
                        }
                        else if (idAlertType == "773eaf06-ac37-4f37-b3e3-e32aef851850")//Projeto customizado: Data de Aniversario                        
                        {
                            try
                            {
                                DataTable dt = _logic.DbMethods.getVisitor(idVisitor);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    // A missing dateBirth throws on conversion and is swallowed by
                                    // the catch below.
                                    DateTime birthday = Convert.ToDateTime(dt.Rows[0]["dateBirth"]);                                    
                                    // Same year shift as the annuity check. A birth date of 29
                                    // February falls on 28 February in non-leap years.
                                    birthday = birthday.Date.AddYears(DateTime.Now.Year - birthday.Year);
                                    // Matches only on the shifted birthday, for example 3 July
                                    // 1990 on 3 July of the current year.
                                    if (birthday.Date == DateTime.Now.Date)
                                    {
                                        needToSendEmailsVisitors(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "");
                                    }
                                }
                            }
                            catch { }

                            // Same unconditional last-process update as the other visitor checks.
                            _logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), afterProcessAlert);
                        }
                        else if (idAlertType == "18ef1359-54ce-4099-ba75-6ad3ed7779d7")//Projeto customizado: Data de Mensalidade                        
                        {
                            try
                            {
                                DataTable dt = _logic.DbMethods.getVisitor(idVisitor);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    // A missing monthlyPayment throws on conversion and is
                                    // swallowed by the catch below.
                                    DateTime nextPayment = Convert.ToDateTime(dt.Rows[0]["monthlyPayment"]);
                                    // For this type, properties is a lead time in days that is
                                    // subtracted from the due date, unlike the grace days that are
                                    // added in the last-payment check.
                                    int delay = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                    // With monthlyPayment 10 May and properties 3, the reminder
                                    // day is 7 May. A negative properties value moves it after the
                                    // due date: -2 gives 12 May.
                                    nextPayment = nextPayment.AddDays(-delay);
                                    // Exact day match, so for a given stored monthlyPayment the
                                    // email goes out only on that one calendar day.
                                    if (nextPayment.Date == DateTime.Now.Date)
                                    {
                                        needToSendEmailsVisitors(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "");
                                    }
                                }
                            }
                            catch { }

                            _logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), afterProcessAlert);
                        }
                        else if (idAlertType == "956b1344-83c3-4a40-bdb6-8fb4583d92e8")//Projeto customizado: Recorrencia de Acesso                        
                        {
                            try
                            {
                                // For this type, properties is the length of the look-back window
                                // in days. A non-numeric value throws into the empty catch and no
                                // email is sent.
                                int days = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                // The window covers the last days full days before today. With
                                // days 7 on 15 June, it runs from 8 June 00:00:00 to 14 June
                                // 23:59:59, and today's accesses are not counted. With days 0, the
                                // start (today 00:00) falls after the end (yesterday 23:59:59).
                                DateTime dInitialPeriod = DateTime.Now.AddDays(-days);
                                dInitialPeriod = new DateTime(dInitialPeriod.Year, dInitialPeriod.Month, dInitialPeriod.Day, 0, 0, 0);

                                DateTime dFinalPeriod = DateTime.Now.AddDays(-1);
                                dFinalPeriod = new DateTime(dFinalPeriod.Year, dFinalPeriod.Month, dFinalPeriod.Day, 23, 59, 59);

                                DataTable dtMoviment = _logic.DbMethods.getVisitorMoviments(idVisitor, dInitialPeriod, dFinalPeriod);
                                // A null result counts as unknown and sends nothing. Only an empty
                                // table counts as no access.
                                if (dtMoviment != null)
                                {
                                    if (dtMoviment.Rows.Count == 0)
                                    {
                                        needToSendEmailsVisitors(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "");
                                    }
                                }
                            }
                            catch { }

                            // Stored after every attempt, including one that threw.
                            _logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), afterProcessAlert);
                        }
                        else if (idAlertType == "cc298845-8754-4c4b-9227-28c1364be6db" || idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f14" || idAlertType == "ffcf7be3-257b-488b-bca7-2fea19a3353e" || idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f22" || idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f23")
                        {
                            //Need to be updated by Proccess!!! here its just for not be executed constantly
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                    }
                    else
                    {
                        // Rows rejected by needToExecute get today's 04:00 date rather than a date
                        // a year ahead.
                        _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), afterProcessAlert);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the per-check catches reach here, and they end the pass
                // for the remaining rows.
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error process alerts: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds messages for one employee alert row and queues them in three independent groups:
        /// the employee, the employee's superiors, and the fixed lists in sendToSpecificEmail and
        /// sendToSpecificSMS. Each group expands its templates through Utils.replaceStringTemplates
        /// against the employee table from getEmployee. checkOnlyEmail and checkEmailSendOnDate are
        /// handed unchanged to AddAlertsEmail, and checkEmailSendOnDate also to AddAlertsSMS. With
        /// sendEmailScheduleFailure false, superior and specific-list emails are merged into row 0
        /// of _dtEmployeesMissingSchedule instead of being queued. That row must already exist.
        /// Employee emails and all SMS are still queued directly.
        /// </summary>
        private void needToSendEmails(DataRow drAlert, DateTime occurrenceDate, string movimentFailure, string alertLimit, string hoursTotal, string daysTotal, string attachPath, bool checkOnlyEmail, bool checkEmailSendOnDate, string documentType = "", bool sendEmailScheduleFailure = true, string deviceName = "", string lateTotalTime = "")
        {
            try
            {
                string idEmployees = drAlert["idEmployees"].ToString();
                // If the employee is not found, no group runs and nothing is queued.
                DataTable dtEmployee = _logic.DbMethods.getEmployee(idEmployees, true);
                if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                {
                    //Employees
                    if (Convert.ToBoolean(drAlert["sendToEmployees"]) || Convert.ToBoolean(drAlert["sendToEmployeesSMS"]))
                    {
                        string emailSubject = Utils.replaceStringTemplates(dtEmployee, drAlert["employeesSubjectTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, "", "", deviceName, "", TimetrackPortalURL, lateTotalTime);
                        // The SMS further down reuses this email body as its text, so there is no
                        // separate SMS template.
                        string emailBody = Utils.replaceStringTemplates(dtEmployee, drAlert["employeesBodyTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, "", "", deviceName, "", TimetrackPortalURL, lateTotalTime);

                        if (Convert.ToBoolean(drAlert["sendToEmployees"]))
                        {
                            string emailTo = dtEmployee.Rows[0]["companyEmail"].ToString();
                            if (emailTo == "" || emailTo.Length < 6)
                            {
                                emailTo = dtEmployee.Rows[0]["personalEmail"].ToString();
                            }
                            if (emailTo != "" && emailTo.Length >= 6)
                            {
                                // Queued under the alert's idEmployeesAlerts, with
                                // mergeEmailsIntoOne taken from the alert row.
                                _logic.DbMethods.AddAlertsEmail(drAlert["idEmployeesAlerts"].ToString(), emailTo, emailSubject, emailBody, attachPath, checkOnlyEmail, checkEmailSendOnDate, Convert.ToBoolean(drAlert["mergeEmailsIntoOne"]));
                            }
                        }

                        if (Convert.ToBoolean(drAlert["sendToEmployeesSMS"]))
                        {
                            // Same 6-character rule and company-then-personal fallback as for the
                            // email address.
                            string smsNumber = dtEmployee.Rows[0]["companyMobilePhone"].ToString();
                            if (smsNumber == "" || smsNumber.Length < 6)
                            {
                                smsNumber = dtEmployee.Rows[0]["personalMobilePhone"].ToString();
                            }
                            if (smsNumber != "" && smsNumber.Length >= 6)
                            {
                                _logic.DbMethods.AddAlertsSMS(drAlert["idEmployeesAlerts"].ToString(), smsNumber, emailBody, checkEmailSendOnDate);
                            }
                        }
                    }

                    //Superior
                    if (Convert.ToBoolean(drAlert["sendToSuperior"]) || Convert.ToBoolean(drAlert["sendToSuperiorSMS"]))
                    {
                        // An employee can have several superior rows. Each idEmployeesSuperior is
                        // looked up on its own below, and an id with no employee row is skipped.
                        DataTable dtEmployeeSuperior = _logic.DbMethods.GetEmployeeSuperior(idEmployees);
                        if (dtEmployeeSuperior != null && dtEmployeeSuperior.Rows.Count > 0)
                        {
                            // The data argument is still dtEmployee, the subordinate, so
                            // placeholders in the superior templates describe the employee the
                            // alert is about, not the superior receiving it.
                            string emailSubjectSuperior = Utils.replaceStringTemplates(dtEmployee, drAlert["superiorSubjectTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, "", "", deviceName, "", TimetrackPortalURL, lateTotalTime);
                            string emailBodySuperior = Utils.replaceStringTemplates(dtEmployee, drAlert["superiorBodyTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, "", "", deviceName, "", TimetrackPortalURL, lateTotalTime);

                            string emails = "";
                            for (int i = 0; i < dtEmployeeSuperior.Rows.Count; i++)
                            {
                                DataTable dtSuperior = _logic.DbMethods.getEmployee(dtEmployeeSuperior.Rows[i]["idEmployeesSuperior"].ToString(), true);
                                if (dtSuperior != null && dtSuperior.Rows.Count > 0)
                                {
                                    if (Convert.ToBoolean(drAlert["sendToSuperior"]))
                                    {
                                        string emailTo = dtSuperior.Rows[0]["companyEmail"].ToString();
                                        if (emailTo == "" || emailTo.Length < 6)
                                        {
                                            emailTo = dtSuperior.Rows[0]["personalEmail"].ToString();
                                        }
                                        if (emailTo != "" && emailTo.Length >= 6)
                                        {
                                            emails += emailTo + ";";
                                        }
                                    }

                                    if (Convert.ToBoolean(drAlert["sendToSuperiorSMS"]))
                                    {
                                        string smsNumber = dtSuperior.Rows[0]["companyMobilePhone"].ToString();
                                        if (smsNumber == "" || smsNumber.Length < 6)
                                        {
                                            smsNumber = dtSuperior.Rows[0]["personalMobilePhone"].ToString();
                                        }
                                        if (smsNumber != "" && smsNumber.Length >= 6)
                                        {
                                            // Unlike the email, each superior's number gets its
                                            // own SMS.
                                            _logic.DbMethods.AddAlertsSMS(drAlert["idEmployeesAlerts"].ToString(), smsNumber, emailBodySuperior, checkEmailSendOnDate);
                                        }
                                    }
                                }
                            }

                            // When no superior has a usable address, no superior email is queued
                            // or merged.
                            if (emails != "")
                            {
                                if (sendEmailScheduleFailure)
                                {
                                    // One queued email carries the whole superior address list.
                                    _logic.DbMethods.AddAlertsEmail(drAlert["idEmployeesAlerts"].ToString(), emails, emailSubjectSuperior, emailBodySuperior, attachPath, checkOnlyEmail, checkEmailSendOnDate, Convert.ToBoolean(drAlert["mergeEmailsIntoOne"]));
                                }
                                else
                                {
                                    // Merge path: the first caller fills idEmployeesAlerts and
                                    // subject, and later callers keep them. Each call appends its
                                    // body with HTML line breaks.
                                    if (_dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"].ToString() == "")
                                    {
                                        _dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"] = drAlert["idEmployeesAlerts"].ToString();
                                    }
                                    if (_dtEmployeesMissingSchedule.Rows[0]["subject"].ToString() == "")
                                    {
                                        _dtEmployeesMissingSchedule.Rows[0]["subject"] = emailSubjectSuperior;
                                    }
                                    _dtEmployeesMissingSchedule.Rows[0]["body"] += emailBodySuperior + "<br/><br/>";
                                    foreach (string em in emails.Split(';'))
                                    {
                                        if (!_dtEmployeesMissingSchedule.Rows[0]["emails"].ToString().Contains(em))
                                        {
                                            _dtEmployeesMissingSchedule.Rows[0]["emails"] += em + ";";
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //Specific Email and SMS
                    if (drAlert["sendToSpecificEmail"].ToString() != "" || drAlert["sendToSpecificSMS"].ToString() != "")
                    {
                        //First Superior
                        string emailSubjectSuperior = Utils.replaceStringTemplates(dtEmployee, drAlert["superiorSubjectTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, "", "", deviceName, "", TimetrackPortalURL, lateTotalTime);
                        // The superior version is built first, still against the employee's data.
                        string emailBodySuperior = Utils.replaceStringTemplates(dtEmployee, drAlert["superiorBodyTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, "", "", deviceName, "", TimetrackPortalURL, lateTotalTime);
                        // The email is only sent when the list is set and both expansions produced
                        // text.
                        if (drAlert["sendToSpecificEmail"].ToString() != "" && emailSubjectSuperior != "" && emailBodySuperior != "")
                        {
                            if (sendEmailScheduleFailure)
                            {
                                _logic.DbMethods.AddAlertsEmail(drAlert["idEmployeesAlerts"].ToString(), drAlert["sendToSpecificEmail"].ToString().Replace(',', ';'), emailSubjectSuperior, emailBodySuperior, "", checkOnlyEmail, checkEmailSendOnDate, Convert.ToBoolean(drAlert["mergeEmailsIntoOne"]));
                            }
                            else
                            {
                                if (_dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"].ToString() == "")
                                {
                                    _dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"] = drAlert["idEmployeesAlerts"].ToString();
                                }
                                if (_dtEmployeesMissingSchedule.Rows[0]["subject"].ToString() == "")
                                {
                                    _dtEmployeesMissingSchedule.Rows[0]["subject"] = emailSubjectSuperior;
                                }
                                // This merge appends the body with two newlines, where the
                                // superior merge above uses "<br/><br/>".
                                _dtEmployeesMissingSchedule.Rows[0]["body"] += emailBodySuperior + "\n\n";
                                // Same skip rule as the superior merge: empty pieces and addresses
                                // already present are not appended.
                                foreach (string em in drAlert["sendToSpecificEmail"].ToString().Replace(',', ';').Split(';'))
                                {
                                    if (!_dtEmployeesMissingSchedule.Rows[0]["emails"].ToString().Contains(em))
                                    {
                                        _dtEmployeesMissingSchedule.Rows[0]["emails"] += em + ";";
                                    }
                                }
                            }
                        }
                        if (drAlert["sendToSpecificSMS"].ToString() != "")
                        {
                            // Numbers are split on semicolons only, so a comma-separated entry
                            // stays one piece. Empty pieces are skipped, but the SMS is not gated
                            // on the body being non-empty.
                            string[] listNumbers = drAlert["sendToSpecificSMS"].ToString().Split(';');
                            foreach (string phone in listNumbers)
                            {
                                if (phone != "")
                                {
                                    _logic.DbMethods.AddAlertsSMS(drAlert["idEmployeesAlerts"].ToString(), phone, emailBodySuperior, checkEmailSendOnDate);
                                }
                            }
                        }

                        //Now Employee
                        emailSubjectSuperior = Utils.replaceStringTemplates(dtEmployee, drAlert["employeesSubjectTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, "", "", deviceName, "", TimetrackPortalURL, lateTotalTime);
                        // The same two variables now hold the employee version. The specific
                        // recipients therefore receive two emails and two SMS per alert: the
                        // superior text first, then the employee text.
                        emailBodySuperior = Utils.replaceStringTemplates(dtEmployee, drAlert["employeesBodyTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, "", "", deviceName, "", TimetrackPortalURL, lateTotalTime);
                        // Same conditions as the superior-text email above.
                        if (drAlert["sendToSpecificEmail"].ToString() != "" && emailSubjectSuperior != "" && emailBodySuperior != "")
                        {
                            if (sendEmailScheduleFailure)
                            {
                                // The second queued email goes to the same converted list, again
                                // without attachPath.
                                _logic.DbMethods.AddAlertsEmail(drAlert["idEmployeesAlerts"].ToString(), drAlert["sendToSpecificEmail"].ToString().Replace(',', ';'), emailSubjectSuperior, emailBodySuperior, "", checkOnlyEmail, checkEmailSendOnDate, Convert.ToBoolean(drAlert["mergeEmailsIntoOne"]));
                            }
                            else
                            {
                                if (_dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"].ToString() == "")
                                {
                                    _dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"] = drAlert["idEmployeesAlerts"].ToString();
                                }
                                if (_dtEmployeesMissingSchedule.Rows[0]["subject"].ToString() == "")
                                {
                                    _dtEmployeesMissingSchedule.Rows[0]["subject"] = emailSubjectSuperior;
                                }
                                // In merge mode, both texts are appended to the shared body, the
                                // superior text first.
                                _dtEmployeesMissingSchedule.Rows[0]["body"] += emailBodySuperior + "\n\n";
                                foreach (string em in drAlert["sendToSpecificEmail"].ToString().Replace(',', ';').Split(';'))
                                {
                                    if (!_dtEmployeesMissingSchedule.Rows[0]["emails"].ToString().Contains(em))
                                    {
                                        _dtEmployeesMissingSchedule.Rows[0]["emails"] += em + ";";
                                    }
                                }
                            }
                        }
                        if (drAlert["sendToSpecificSMS"].ToString() != "")
                        {
                            // Each listed number gets a second SMS, this time carrying the
                            // employee body.
                            string[] listNumbers = drAlert["sendToSpecificSMS"].ToString().Split(';');
                            foreach (string phone in listNumbers)
                            {
                                if (phone != "")
                                {
                                    _logic.DbMethods.AddAlertsSMS(drAlert["idEmployeesAlerts"].ToString(), phone, emailBodySuperior, checkEmailSendOnDate);
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an empty _dtEmployeesMissingSchedule table on the merge
                // path, ends the remaining groups for this alert and is logged here.
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error process alerts: " + ex.Message, ex);
            }
        }
        
        /// <summary>
        /// Visitor counterpart of needToSendEmails. The alert's own idVisitors is looked up, and
        /// the templates are expanded with no employee table, passing the visitor row in its own
        /// argument slot instead. The visitor message is governed by the row's sendToEmployees
        /// flag. Only the visitor's email field is used, with no fallback, and the same 6-character
        /// minimum applies. checkOnlyEmail and checkEmailSendOnDate are always false here, and no
        /// SMS is queued.
        /// </summary>
        private void needToSendEmailsVisitors(DataRow drAlert, DateTime occurrenceDate, string movimentFailure, string alertLimit, string hoursTotal, string daysTotal, string attachPath)
        {
            try
            {
                string idVisitors = drAlert["idVisitors"].ToString();
                // When no visitor row comes back, nothing is queued.
                DataTable dtVisitor = _logic.DbMethods.getVisitor(idVisitors);
                if (dtVisitor != null && dtVisitor.Rows.Count > 0)
                {
                    //Visitor                    
                    if (Convert.ToBoolean(drAlert["sendToEmployees"]))
                    {//Mesagem enviada para o convidado
                        string emailSubject = Utils.replaceStringTemplates(null, drAlert["employeesSubjectTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, "", dtVisitor.Rows[0], "", "", "", "", TimetrackPortalURL, "");
                        string emailBody = Utils.replaceStringTemplates(null, drAlert["employeesBodyTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, "", dtVisitor.Rows[0], "", "", "", "", TimetrackPortalURL, "");

                        // Visitors have a single address column, so there is no
                        // company-to-personal fallback as with employees.
                        string emailTo = dtVisitor.Rows[0]["email"].ToString();

                        if (emailTo != "" && emailTo.Length >= 6)
                        {
                            // Queued under idVisitorsAlerts, not idEmployeesAlerts, with
                            // mergeEmailsIntoOne read from the alert row.
                            _logic.DbMethods.AddAlertsEmail(drAlert["idVisitorsAlerts"].ToString(), emailTo, emailSubject, emailBody, attachPath, false, false, Convert.ToBoolean(drAlert["mergeEmailsIntoOne"]));
                        }
                    }

                    //Superior
                    if (Convert.ToBoolean(drAlert["sendToSuperior"]))
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // Template or queueing failures are logged here and do not reach
                // processAlertsVisitors.
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error process alerts: " + ex.Message, ex);
            }
        }
        #endregion

        #region AlertsSAP
        /// <summary>
        /// Runs the fixed-threshold checks for every employee returned for the service user, always
        /// measured up to the end of yesterday. Each threshold that is crossed calls processEmail
        /// with a named alert key.
        /// </summary>
        private void processAlertsSAP()
        {
            try
            {
                // Every window below ends at 23:59:59 on this day. On a 1 January run, yesterday
                // is 31 December, so the month and year windows cover the previous month and year.
                DateTime yesterday = DateTime.Now.AddDays(-1);
                // The only catch is outside this loop, so an exception for one employee skips all
                // later employees in this pass.
                DataTable dtEmployee = _logic.DbMethods.getAllEmployeesDetails(_logic.Parameters.UserAutentication.IdUser, false, false);
                for (int j = 0; j < dtEmployee.Rows.Count; j++)
                {
                    string idEmployee = dtEmployee.Rows[j]["idEmployees"].ToString();
                    //ConsecutiveLates
                    DateTime dInitialPeriod = yesterday.AddDays(-30);
                    // A 31-day window from yesterday minus 30 days through yesterday. With
                    // yesterday on 31 May, it runs from 1 May 00:00:00 to 31 May 23:59:59.
                    dInitialPeriod = new DateTime(dInitialPeriod.Year, dInitialPeriod.Month, dInitialPeriod.Day, 0, 0, 0);
                    DateTime dFinalPeriod = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);
                    
                    DataTable dtWorkedHours = _logic.DbMethods.GetWorkResume(dInitialPeriod, dFinalPeriod, idEmployee);
                    int totalConsecutiveLates = 0;
                    // Counts backwards from the last returned row and stops at the first row not
                    // marked late, so only the unbroken run ending at that last row counts.
                    for (int i = dtWorkedHours.Rows.Count - 1; i >= 0; i--)
                    {
                        if (Convert.ToBoolean(dtWorkedHours.Rows[i]["late"]))
                        {
                            totalConsecutiveLates++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    // Five or more. For example, late flags false, true, true, true, true, true in
                    // row order give 5 and trigger the alert, while a false in the last row gives
                    // 0.
                    if (totalConsecutiveLates >= 5)
                    {
                        processEmail(idEmployee, "ConsecutiveLates");
                    }
                    //Faults
                    dInitialPeriod = new DateTime(yesterday.Year, yesterday.Month, 1, 0, 0, 0);
                    dFinalPeriod = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);
                    // Absences are filtered by one fixed reason id, and each returned row counts
                    // as one absence.
                    DataTable dtFaults = _logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployee, dInitialPeriod,dFinalPeriod,"64696ecc-4ffd-4e76-b646-67b947444cbb");
                    // Strictly more than 3, so the fourth absence in the month triggers it.
                    if (dtFaults != null && dtFaults.Rows.Count > 3)
                    {
                        processEmail(idEmployee, "MonthFaults");
                    }

                    //Faults Year
                    dInitialPeriod = new DateTime(yesterday.Year, 1, 1, 0, 0, 0);
                    dFinalPeriod = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);
                    dtFaults = _logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployee, dInitialPeriod, dFinalPeriod, "64696ecc-4ffd-4e76-b646-67b947444cbb");
                    // Strictly more than 12, so the thirteenth absence since 1 January triggers
                    // it.
                    if (dtFaults != null && dtFaults.Rows.Count > 12)
                    {
                        processEmail(idEmployee, "YearFaults");
                    }

                    //ExtraHours
                    dInitialPeriod = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 0, 0, 0);
                    dFinalPeriod = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);
                    // Thresholds are in the units of the quantity column returned by
                    // sap.getExtraHours.
                    double maxQuantity = 2;
                    DataTable dtExtraHours = sap.getExtraHours(idEmployee, dInitialPeriod, dFinalPeriod);
                    // A null or empty result skips the check.
                    if (dtExtraHours != null && dtExtraHours.Rows.Count > 0)
                    {
                        double quantity = 0;
                        for (int i = 0; i < dtExtraHours.Rows.Count; i++)
                        {
                            quantity += Convert.ToDouble(dtExtraHours.Rows[i]["quantity"]);
                        }
                        // Strictly greater: rows of 1.5 and 1.0 sum to 2.5 and trigger the alert,
                        // while a sum of exactly 2 does not.
                        if (quantity > maxQuantity)
                        {
                            processEmail(idEmployee, "ExtraHoursDay");
                        }
                    }

                    //ExtraHoursMonth
                    dInitialPeriod = new DateTime(yesterday.Year, yesterday.Month, 1, 0, 0, 0);
                    dFinalPeriod = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);
                    maxQuantity = 40;
                    dtExtraHours = sap.getExtraHours(idEmployee, dInitialPeriod, dFinalPeriod);
                    if (dtExtraHours != null && dtExtraHours.Rows.Count > 0)
                    {
                        double quantity = 0;
                        for (int i = 0; i < dtExtraHours.Rows.Count; i++)
                        {
                            quantity += Convert.ToDouble(dtExtraHours.Rows[i]["quantity"]);
                        }
                        // The monthly alert needs a sum above 40.
                        if (quantity > maxQuantity)
                        {
                            processEmail(idEmployee, "ExtraHoursMonth");
                        }
                    }

                    //ExtraHoursYear
                    dInitialPeriod = new DateTime(yesterday.Year, 1, 1, 0, 0, 0);
                    dFinalPeriod = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);
                    maxQuantity = 200;
                    dtExtraHours = sap.getExtraHours(idEmployee, dInitialPeriod, dFinalPeriod);
                    if (dtExtraHours != null && dtExtraHours.Rows.Count > 0)
                    {
                        double quantity = 0;
                        for (int i = 0; i < dtExtraHours.Rows.Count; i++)
                        {
                            quantity += Convert.ToDouble(dtExtraHours.Rows[i]["quantity"]);
                        }
                        // The yearly alert needs a sum above 200.
                        if (quantity > maxQuantity)
                        {
                            processEmail(idEmployee, "ExtraHoursYear");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception object is passed to the logger, but its message is not added to
                // the text here, unlike the other handlers.
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alerts: ", ex);
            }
        }
        #endregion
    }
}
