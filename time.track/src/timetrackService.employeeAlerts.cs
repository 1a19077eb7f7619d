/*
 * Runs one pass over a table of employee alert rows, decides for each row whether its alert
 * condition holds, and records in the database when that row should next be handled. Each row's
 * idAlertType picks one branch, and five types first need needToExecute to agree. Most branches
 * read work summaries, absences, schedules, movements or employee fields through _logic.DbMethods
 * and _logic.Core, compare them with the number or list in the row's properties column, and call
 * needToSendEmails with the row. Two report types do not send mail here; they append rows to the
 * shared _dtAccessReport and _dtEmployeesReport tables instead. After a branch,
 * UpdateEmployeesAlertsLastProcess stores the row's next lastProcess value, which is usually 04:00
 * of the next day, a year ahead for some types, or the current time when the row is postponed.
 */
using System;
using System.Data;
using System.Linq;
using time.track.logic;
using time.track.utils;

namespace time.track
{
    /// <summary>
    /// Class for the Windows Service
    /// </summary>
    internal partial class timetrackService
    {
        /// <summary>
        /// Process alerts to employees
        /// </summary>
        /// <param name="dtAlerts"></param>
        private void processAlerts(DataTable dtAlerts)
        {
            // The outer try only catches what the per-branch handlers let through, such as a
            // missing column in dtAlerts, a failing fingerprint query or a failing lastProcess
            // update. Such an exception ends the whole loop, so the rows after the failing one are
            // not handled in this call.
            try
            {
                // now is captured once and passed to needToExecute, so every gated row in this
                // pass is judged against the same instant; the branches read DateTime.Now again.
                // As a worked value for newLastProcess, a pass at 15:20 gives 04:00 of the
                // following day. dtNotProcess is the pass time itself and is stored for rows whose
                // needToExecute check declines.
                DateTime now = DateTime.Now;

                //Data para o campo lastProcess. As 4 horas da manhã para ter a certeza que as data não sejam maiores que o proximo dia
                DateTime newLastProcess = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 4, 0, 0);
                //adiciona 1 dia para a data ser o dia seguinte
                newLastProcess = newLastProcess.AddDays(1);

                //Data que nao processa
                DateTime dtNotProcess = DateTime.Now;

                //1 - percorrer os alertas
                for (int idx = 0; idx < dtAlerts.Rows.Count; idx++)
                {
                    // The type is matched as plain text against fixed ids. An id that none of the
                    // branches below lists still gets proceed = true, but it matches no branch, so
                    // its row gets neither an e-mail nor a lastProcess update.
                    string idAlertType = dtAlerts.Rows[idx]["idAlertType"].ToString();

                    // Check if alert is only sent when the employee has a fingerprint
                    bool onlySendIfEmployeeHasFingerPrint = Utils.GetBoolFromString(dtAlerts.Rows[idx]["onlySendIfEmployeeHasFingerPrint"].ToString(), false);

                    // When the row asks for the fingerprint filter and the employee has no
                    // fingerprint row (null or empty table), no branch runs at all for this row.
                    // So no e-mail goes out, whatever the alert type.
                    if (onlySendIfEmployeeHasFingerPrint)
                    {
                        // The employee id comes from the alert row as text; the same column is
                        // read again later as idEmployees.
                        DataTable dtEmployeeFingerprint = _logic.DbMethods.GetEmployeeFingerPrint(dtAlerts.Rows[idx]["idEmployees"].ToString());

                        if (dtEmployeeFingerprint == null || dtEmployeeFingerprint.Rows.Count == 0)
                        {
                            // The skipped row still gets the same next-day 04:00 value that a
                            // processed row gets, before continue moves on to the next alert row.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                            continue;
                        }
                    }

                    // proceed starts true, so every type outside the five listed below runs its
                    // branch on each call, and only those five depend on needToExecute.
                    bool proceed = true;

                    // These ids must match the ids tested in the branches further down; taking one
                    // out of this list makes that type run on every call without the needToExecute
                    // check.
                    if (idAlertType == "d22cd6a4-51f5-4ad0-b1bf-921ac7d277c5" ||  // Documents
                        idAlertType == "47234c52-0764-42ae-8202-55e6d168c81e" ||  // PackageHoursAvailable
                        idAlertType == "cd5df96e-2a65-42b7-9369-7dde78d2419a" ||  // ReportsAvailaible
                        idAlertType == "7406a2d9-1f29-4953-8228-e6620f73b735" ||  // DocumentsNotFilled
                        idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f20")  // ReportsAvailaible (By device)
                    {
                        // needToExecute gets the whole alert row and the pass time. When it
                        // returns false, the else at the end of the loop body stores dtNotProcess
                        // as lastProcess and no branch runs.
                        proceed = needToExecute(dtAlerts.Rows[idx], now);
                    }

                    if (proceed)
                    {
                        // idEmployees is read once per row and used as the employee key for every
                        // query in the branches below.
                        string idEmployees = dtAlerts.Rows[idx]["idEmployees"].ToString();
                        // yesterday keeps the current time of day. Branches that need whole days
                        // rebuild it at 00:00:00 and 23:59:59; for example, a pass at 09:15 gives
                        // yesterday 09:15 and the window yesterday 00:00:00 to yesterday 23:59:59.
                        DateTime yesterday = DateTime.Now.AddDays(-1);

                        // This type sends nothing here. It only moves lastProcess to one year
                        // after now.
                        if (idAlertType == "f2c5c798-6c3f-45f2-b943-00db280ca1a1") //DataYear
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "76fb09a9-5686-4a33-931c-6aa55d710ecc") // ConsecutiveFaults
                        {
                            // Before 08:00 the whole branch is skipped, including the lastProcess
                            // update, so the row keeps the lastProcess value it had.
                            if (DateTime.Now.Hour >= 8)
                            {
                                try
                                {
                                    // Window example: a pass at 10:00 gives a start 31 days before
                                    // today at 00:00:00 and an end of yesterday at 23:59:59. That
                                    // makes 31 full calendar days, which bounds the longest run of
                                    // faults that can be counted.
                                    DateTime startDate = yesterday.AddDays(-30);
                                    startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
                                    DateTime endDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);

                                    // Only the period and the employee vary; the empty string and
                                    // the six false flags are passed the same way by every
                                    // GetWorkResume call in this method.
                                    DataTable dtWork = _logic.DbMethods.GetWorkResume(startDate, endDate, idEmployees, "", false, false, false, false, false, false);

                                    // properties must hold a whole number. Empty text, DBNull or
                                    // any other text that Convert.ToInt32 rejects throws; the
                                    // catch below logs it, and the row still gets newLastProcess.
                                    int numberOfFaults = Convert.ToInt32(dtAlerts.Rows[idx]["properties"]);

                                    int consecutiveNumberOfFaults = 0;
                                    // The loop walks from the last row backwards and stops at the
                                    // first row whose fault is false, so only the unbroken run at
                                    // the end of the table counts. Example: fault flags false,
                                    // true, true, true give 3 and fire with properties 3; flags
                                    // true, false, true give only 1.
                                    for (int countRow = dtWork.Rows.Count - 1; countRow >= 0; countRow--)
                                    {
                                        // Convert.ToBoolean throws on DBNull, and the catch below
                                        // then ends the check for this row.
                                        if (Convert.ToBoolean(dtWork.Rows[countRow]["fault"]))
                                        {
                                            consecutiveNumberOfFaults++;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }

                                    // The test is >=, so reaching the threshold is enough. The
                                    // threshold itself, not the counted run, goes to
                                    // needToSendEmails as the fourth argument.
                                    if (consecutiveNumberOfFaults >= numberOfFaults)
                                    {
                                        // send email
                                        needToSendEmails(dtAlerts.Rows[idx], yesterday, "", numberOfFaults.ToString(), "", "", "", false, false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The log prefix is ClientId when UseCloud is set and empty
                                    // otherwise; every catch in this method uses the same prefix.
                                    Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert ConsecutiveFaults, employee id: {idEmployees}, message: {ex.Message}", ex);
                                }

                                // This update sits after the try/catch, so it runs whether the
                                // check succeeded or threw, as long as the hour gate was passed.
                                _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                            }
                        }
                        else if (idAlertType == "3aea44ce-39e5-4fba-b13c-4493a5fb3071") // ConsecutiveLates
                        {
                            // The hour gate works as in the consecutive-faults branch: before
                            // 08:00 neither the check nor the lastProcess update happens.
                            if (DateTime.Now.Hour >= 8)
                            {
                                try
                                {
                                    // The window is the same 31 days as in the consecutive-faults
                                    // branch: from 31 days before today at 00:00:00 to yesterday
                                    // at 23:59:59.
                                    DateTime startDate = yesterday.AddDays(-30);
                                    startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
                                    DateTime endDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);

                                    DataTable dtWork = _logic.DbMethods.GetWorkResume(startDate, endDate, idEmployees, "", false, false, false, false, false, false);

                                    // A non-numeric properties value throws, is logged by the
                                    // catch below, and the row still gets newLastProcess.
                                    int numberOfLates = Convert.ToInt32(dtAlerts.Rows[idx]["properties"]);

                                    int consecutiveNumberOfLates = 0;
                                    // The run is counted from the last row backwards and stops at
                                    // the first row that is not late. Example: late flags true,
                                    // false, true, true give 2.
                                    for (int countRow = dtWork.Rows.Count - 1; countRow >= 0; countRow--)
                                    {
                                        if (Convert.ToBoolean(dtWork.Rows[countRow]["late"]))
                                        {
                                            consecutiveNumberOfLates++;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }

                                    // Unlike the faults branch, this call passes both the
                                    // threshold (fourth argument) and the counted run (sixth
                                    // argument), each as text.
                                    if (consecutiveNumberOfLates >= numberOfLates)
                                    {
                                        // send email
                                        needToSendEmails(dtAlerts.Rows[idx], yesterday, "", numberOfLates.ToString(), "", consecutiveNumberOfLates.ToString(), "", false, false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert ConsecutiveLates, employee id: {idEmployees}, message: {ex.Message}", ex);
                                }

                                // Runs after the try/catch whenever the hour gate was passed.
                                _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                            }
                        }
                        else if (idAlertType == "a3c091dd-6fb4-44cd-9ee7-561ff38df8e2") //DayExtraHours
                        {
                            try
                            {

                                // A one-day window covering all of yesterday. This type has no
                                // hour gate, so it runs at any hour of the pass.
                                DateTime startDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 0, 0, 0);
                                DateTime endDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);

                                // The threshold is a whole number and is compared directly with
                                // the summed quantity column; a value that does not convert throws
                                // into the catch below.
                                int numberOfExtraHours = Convert.ToInt32(dtAlerts.Rows[idx]["properties"]);

                                DataSet ds = _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployees, startDate, endDate);
                                // Only the first table of the DataSet is read. A null DataSet or
                                // one with no tables throws here and ends up in the catch below.
                                DataTable dtExtraHours = ds.Tables[0];
                                // numberOfMovements counts the rows it sums, so it ends equal to
                                // Rows.Count.
                                int numberOfMovements = 0;
                                if (dtExtraHours != null && dtExtraHours.Rows.Count > 0)
                                {
                                    double totalQuantity = 0;
                                    for (int i = 0; i < dtExtraHours.Rows.Count; i++)
                                    {
                                        numberOfMovements++;
                                        totalQuantity = totalQuantity + Convert.ToDouble(dtExtraHours.Rows[i]["quantity"]);
                                    }

                                    // The test is strictly greater. Example: quantities 1.5 and 1
                                    // sum to 2.5 and fire with threshold 2, but a sum of exactly 2
                                    // does not. The sum is passed as text formatted with the
                                    // current culture.
                                    if (totalQuantity > numberOfExtraHours)
                                    {
                                        needToSendEmails(dtAlerts.Rows[idx], yesterday, "", numberOfExtraHours.ToString(), totalQuantity.ToString(), numberOfMovements.ToString(), "", false, false);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert DayExtraHours, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }

                            // Runs whether the extra-hours check succeeded or threw.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "d22cd6a4-51f5-4ad0-b1bf-921ac7d277c5")//Document
                        {
                            // Debug entry marking that the documents branch is being run for this
                            // row.
                            Shared.Log.Debug($"{(UseCloud ? ClientId : "")} Documents");
                            try
                            {
                                // properties packs a day count and a list of document types, read
                                // in the steps below.
                                string properties = dtAlerts.Rows[idx]["properties"].ToString();
                                string documentsTypes = "";
                                int numberOfDaysSelected = 0;
                                // Format example "n=15:1,3". Splitting on ':' gives "n=15" and
                                // "1,3"; splitting the first part on '=' gives 15 days, and the
                                // text before '=' is ignored. The second part is kept as
                                // documentsTypes, and anything after a further ':' is dropped.
                                string[] propertiesArray = properties.Split(new char[] { ':' });
                                // Without a ':' both values keep their defaults, documentsTypes
                                // stays empty, and the branch sends nothing.
                                if (propertiesArray.Length > 1)
                                {
                                    string[] daysArray = propertiesArray[0].Split(new char[] { '=' });
                                    if (daysArray.Length > 1)
                                    {
                                        // Without an '=' in the first part numberOfDaysSelected
                                        // stays 0, so only documents ending today match; a
                                        // non-numeric count throws into the catch below.
                                        numberOfDaysSelected = Convert.ToInt32(daysArray[1]);
                                    }
                                    documentsTypes = propertiesArray[1];
                                }

                                // No document types means no employee or document queries at all.
                                if (documentsTypes != "")
                                {
                                    // If the employee record is missing, no document check runs,
                                    // but lastProcess is still updated below.
                                    DataTable dtEmployee = _logic.DbMethods.getEmployee(idEmployees, true);
                                    if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                                    {
                                        // startDate is today at midnight, taken from the pass
                                        // time.
                                        DateTime startDate = DateTime.Now.Date;
                                        // Each check below compares a stored date exactly with
                                        // EndDate, so a document fires only on the single day that
                                        // is numberOfDaysSelected days before it ends. Example:
                                        // with 15, a contract ending 15 days from today fires
                                        // today and nowhere else.
                                        DateTime EndDate = startDate.AddDays(numberOfDaysSelected);
                                        // This is a substring test on the raw text, so a digit
                                        // anywhere counts, including inside a longer number. The
                                        // seven checks are independent, and each can send its own
                                        // e-mail in the same pass.
                                        if (documentsTypes.Contains("1"))
                                        {
                                            //contratos
                                            DataTable dtContracts = _logic.DbMethods.GetEmployeeContracts(idEmployees);
                                            // A null or empty contracts table skips the contract
                                            // check.
                                            if (dtContracts != null && dtContracts.Rows.Count > 0)
                                            {
                                                // Only the last contract row is compared; earlier
                                                // rows are not looked at. A DBNull endDate throws
                                                // from Convert.ToDateTime, and the catch below then
                                                // skips every document check that comes after it.
                                                if (Convert.ToDateTime(dtContracts.Rows[dtContracts.Rows.Count - 1]["endDate"]).Date == EndDate.Date)
                                                {
                                                    needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false);
                                                }
                                            }
                                        }
                                        if (documentsTypes.Contains("2"))
                                        {
                                            //Skills
                                            DataTable dtSkill = _logic.DbMethods.GetEmployeeSkills(idEmployees);
                                            // A null or empty skills table skips the skill check.
                                            if (dtSkill != null && dtSkill.Rows.Count > 0)
                                            {
                                                // The first skill ending on EndDate sends one e-mail
                                                // and the break stops the loop, so several matching
                                                // skills still give one e-mail.
                                                for (int i = 0; i < dtSkill.Rows.Count; i++)
                                                {
                                                    if (Convert.ToDateTime(dtSkill.Rows[i]["dateEnd"]).Date == EndDate.Date)
                                                    {
                                                        needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        if (documentsTypes.Contains("3"))
                                        {
                                            //Carrer function
                                            DataTable dtCareer = _logic.DbMethods.GetEmployeeCareerFunction(idEmployees);
                                            // A null or empty career table skips this check.
                                            if (dtCareer != null && dtCareer.Rows.Count > 0)
                                            {
                                                // As with contracts, only the last row is compared
                                                // with EndDate.
                                                if (Convert.ToDateTime(dtCareer.Rows[dtCareer.Rows.Count - 1]["endDate"]).Date == EndDate.Date)
                                                {
                                                    needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false);
                                                }

                                            }
                                        }
                                        // Aptitude exams are read from a separate query.
                                        if (documentsTypes.Contains("4"))
                                        {
                                            //aptitude exam
                                            DataTable dtAptitudeExam = _logic.DbMethods.getAllAptitudeExamsEmployee(idEmployees);
                                            if (dtAptitudeExam != null && dtAptitudeExam.Rows.Count > 0)
                                            {
                                                // There is no break here, so each exam whose
                                                // expirationDate equals EndDate sends its own
                                                // e-mail; two matching exams give two e-mails.
                                                for (int i = 0; i < dtAptitudeExam.Rows.Count; i++)
                                                {
                                                    if (Convert.ToDateTime(dtAptitudeExam.Rows[i]["expirationDate"]).Date == EndDate.Date)
                                                    {
                                                        needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false);
                                                    }
                                                }
                                            }
                                        }
                                        if (documentsTypes.Contains("5"))
                                        {
                                            //Operational Skills
                                            DataTable dtOperationalSkill = _logic.DbMethods.GetEmployeeOperationalSkills(idEmployees);
                                            if (dtOperationalSkill != null && dtOperationalSkill.Rows.Count > 0)
                                            {
                                                // Like the exams loop, each matching row sends an
                                                // e-mail.
                                                for (int i = 0; i < dtOperationalSkill.Rows.Count; i++)
                                                {
                                                    if (Convert.ToDateTime(dtOperationalSkill.Rows[i]["dateEnd"]).Date == EndDate.Date)
                                                    {
                                                        needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false);
                                                    }
                                                }
                                            }
                                        }
                                        // This check uses identityTicketDate from the employee row
                                        // already loaded, with no extra query; a DBNull value
                                        // throws into the catch below.
                                        if (documentsTypes.Contains("6"))
                                        {
                                            //Carta de conducao
                                            if (Convert.ToDateTime(dtEmployee.Rows[0]["identityTicketDate"]).Date == EndDate.Date)
                                            {
                                                needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false);
                                            }
                                        }
                                        if (documentsTypes.Contains("7"))
                                        {
                                            //Outros documentos
                                            DataTable dtEmployeeDocument = _logic.DbMethods.GetEmployeeDocuments(idEmployees, "");
                                            // A null or empty documents table skips this check.
                                            if (dtEmployeeDocument != null && dtEmployeeDocument.Rows.Count > 0)
                                            {
                                                // One e-mail per document whose expirationDate
                                                // equals EndDate.
                                                for (int i = 0; i < dtEmployeeDocument.Rows.Count; i++)
                                                {
                                                    if (Convert.ToDateTime(dtEmployeeDocument.Rows[i]["expirationDate"]).Date == EndDate.Date)
                                                    {
                                                        needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception stops all document checks that had not run yet for
                                // this row.
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert DocumentsEnding, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }

                            // Runs after the try/catch, so a failing document check still moves
                            // lastProcess to the next day.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "a09ef9a1-0b2a-45eb-a11d-9d55572efee1") //DayFault
                        {
                            // Only moves lastProcess one year ahead; nothing is sent here.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "85c40452-0eb8-40b8-a3b1-2ab9791e5391") //MonthLateLimite
                        {
                            // Month-to-date check of late time, with no hour gate.
                            try
                            {

                                // The window runs from the first of yesterday's month to the end
                                // of yesterday. When the pass runs on the first of a month,
                                // yesterday is the last day of the previous month, so that whole
                                // month is covered.
                                DateTime startDate = new DateTime(yesterday.Year, yesterday.Month, 1, 0, 0, 0);
                                DateTime endDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);

                                DataTable dtWork = _logic.DbMethods.GetWorkResume(startDate, endDate, idEmployees, "", false, false, false, false, false, false);

                                // Here the threshold is in minutes and is compared with the summed
                                // late time, not with the number of late days.
                                int LateMinutesAllowed = Convert.ToInt32(dtAlerts.Rows[idx]["properties"]);

                                int minutes = 0;
                                int numberOfLateDays = 0;
                                // Only rows flagged late add to the day count and the minute
                                // total.
                                for (int i = 0; i < dtWork.Rows.Count; i++)
                                {
                                    if (Convert.ToBoolean(dtWork.Rows[i]["late"]))
                                    {
                                        numberOfLateDays++;

                                        // Only the Hour and Minute parts of lateTime are counted:
                                        // seconds are dropped, and the date part is ignored.
                                        DateTime timeLate = Convert.ToDateTime(dtWork.Rows[i]["lateTime"]);
                                        minutes += timeLate.Hour * 60;
                                        minutes += timeLate.Minute;
                                    }
                                }

                                // Worked example: late times 00:25 and 01:10 give 25 + 70 = 95
                                // minutes. With a limit of 60 the alert fires, with hours = 1.58
                                // and 2 late days.
                                if (minutes > LateMinutesAllowed)
                                {
                                    // Dividing by 60.0 keeps the fraction: 95 / 60.0 = 1.5833,
                                    // which rounds to 1.58.
                                    double hours = Math.Round(minutes / 60.0, 2);
                                    needToSendEmails(dtAlerts.Rows[idx], yesterday, "", LateMinutesAllowed.ToString(), hours.ToString(), numberOfLateDays.ToString(), "", false, false);
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert LateLimite, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }

                            // Runs whether the calculation succeeded or threw.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "85651ab8-fb3b-4f41-b106-16970aef36bf") //MonthExtraHours
                        {
                            try
                            {

                                // Same month-to-date window as the late-limit branch: the first of
                                // yesterday's month to yesterday 23:59:59.
                                DateTime startDate = new DateTime(yesterday.Year, yesterday.Month, 1, 0, 0, 0);
                                DateTime endDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);

                                // A non-numeric threshold throws into the catch below.
                                int numberOfExtraHours = Convert.ToInt32(dtAlerts.Rows[idx]["properties"]);

                                DataSet ds = _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployees, startDate, endDate);
                                // Only the first result table is used; a null DataSet throws into
                                // the catch below.
                                DataTable dtExtraHours = ds.Tables[0];
                                int numberOfMovements = 0;
                                if (dtExtraHours != null && dtExtraHours.Rows.Count > 0)
                                {
                                    double totalQuantity = 0;
                                    for (int i = 0; i < dtExtraHours.Rows.Count; i++)
                                    {
                                        numberOfMovements++;
                                        totalQuantity = totalQuantity + Convert.ToDouble(dtExtraHours.Rows[i]["quantity"]);
                                    }

                                    // Strictly greater, so a total equal to the threshold does not
                                    // send.
                                    if (totalQuantity > numberOfExtraHours)
                                    {
                                        needToSendEmails(dtAlerts.Rows[idx], yesterday, "", numberOfExtraHours.ToString(), totalQuantity.ToString(), numberOfMovements.ToString(), "", false, false);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert MonthExtraHours, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }
                            // Runs whether the sum succeeded or threw.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "99212d54-b58a-46dd-9ea5-1459cf96f003") //MonthFaults
                        {
                            try
                            {
                                // Same month-to-date window as the other monthly branches.
                                DateTime startDate = new DateTime(yesterday.Year, yesterday.Month, 1, 0, 0, 0);
                                DateTime endDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);
                                int numberOfFaults = Convert.ToInt32(dtAlerts.Rows[idx]["properties"]);
                                // Only absences with this fixed reason id are returned, and each
                                // returned row counts as one.
                                DataTable dtAbsences = _logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployees, startDate, endDate, "64696ecc-4ffd-4e76-b646-67b947444cbb");
                                // Fires only when there are strictly more rows than the threshold.
                                // Example: threshold 2 and 3 rows fire, 2 rows do not. The row
                                // count goes to the sixth argument as text.
                                if (dtAbsences != null && dtAbsences.Rows.Count > numberOfFaults)
                                {
                                    needToSendEmails(dtAlerts.Rows[idx], yesterday, "", numberOfFaults.ToString(), "", "" + dtAbsences.Rows.Count, "", false, false);
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert MonthFaults, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }
                            // Runs whether the query succeeded or threw.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "47234c52-0764-42ae-8202-55e6d168c81e") //PackageHoursAvailable
                        {
                            try
                            {
                                // No condition is checked beyond the needToExecute gate at the
                                // top, so each run of this branch asks for an e-mail.
                                needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false);
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert PackageHoursAvailable, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }

                            // Runs whether needToSendEmails succeeded or threw.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "cd5df96e-2a65-42b7-9369-7dde78d2419a") //ReportsAvailaible
                        {
                            try
                            {
                                // This is a substring test on properties. A value containing "5"
                                // takes this path even if it also contains 1 to 4, so it is never
                                // added to the superior report as well.
                                if (dtAlerts.Rows[idx]["properties"].ToString().Contains("5"))
                                {
                                    // DataRowCollection.Add(params object[]) fills the columns by
                                    // position, so this order must match the column order of
                                    // _dtAccessReport. Passing more values than the table has
                                    // columns throws, and the catch below logs it.
                                    _dtAccessReport.Rows.Add(idEmployees,
                                                          dtAlerts.Rows[idx]["sendToEmployees"].ToString(),
                                                          dtAlerts.Rows[idx]["employeesSubjectTemplate"].ToString(),
                                                          dtAlerts.Rows[idx]["employeesBodyTemplate"].ToString(),
                                                          dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(),
                                                          dtAlerts.Rows[idx]["sendToSuperior"].ToString(),
                                                          dtAlerts.Rows[idx]["superiorSubjectTemplate"].ToString(),
                                                          dtAlerts.Rows[idx]["superiorBodyTemplate"].ToString(),
                                                          dtAlerts.Rows[idx]["properties"].ToString(),
                                                          dtAlerts.Rows[idx]["sendToSpecificEmail"].ToString());
                                }
                                else if (dtAlerts.Rows[idx]["properties"].ToString().Contains("1") ||
                                    dtAlerts.Rows[idx]["properties"].ToString().Contains("2") ||
                                    dtAlerts.Rows[idx]["properties"].ToString().Contains("3") ||
                                    dtAlerts.Rows[idx]["properties"].ToString().Contains("4"))
                                {
                                    // Each superior row that resolves to an employee record adds
                                    // one entry, so two superiors give two entries for the same
                                    // employee. Superiors that getEmployee does not find are
                                    // skipped without a log entry.
                                    DataTable dtSuperior = _logic.DbMethods.GetEmployeeSuperior(idEmployees);
                                    if (dtSuperior != null && dtSuperior.Rows.Count > 0)
                                    {
                                        for (int countSuperior = 0; countSuperior < dtSuperior.Rows.Count; countSuperior++)
                                        {
                                            DataTable dtSuperiorEmployee = _logic.DbMethods.getEmployee(dtSuperior.Rows[countSuperior]["idEmployeesSuperior"].ToString(), false);
                                            if (dtSuperiorEmployee != null && dtSuperiorEmployee.Rows.Count > 0)
                                            {
                                                // The same positional rule applies to
                                                // _dtEmployeesReport, with the superior's id as the
                                                // second value.
                                                _dtEmployeesReport.Rows.Add(idEmployees,
                                                                                dtSuperior.Rows[countSuperior]["idEmployeesSuperior"].ToString(),
                                                                  dtAlerts.Rows[idx]["sendToEmployees"].ToString(),
                                                                  dtAlerts.Rows[idx]["employeesSubjectTemplate"].ToString(),
                                                                  dtAlerts.Rows[idx]["employeesBodyTemplate"].ToString(),
                                                                  dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(),
                                                                  dtAlerts.Rows[idx]["sendToSuperior"].ToString(),
                                                                  dtAlerts.Rows[idx]["superiorSubjectTemplate"].ToString(),
                                                                  dtAlerts.Rows[idx]["superiorBodyTemplate"].ToString(),
                                                                  dtAlerts.Rows[idx]["properties"].ToString(),
                                                                  dtAlerts.Rows[idx]["sendToSpecificEmail"].ToString());
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert ReportsAvailaible, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }

                            // Runs whether the report rows were added or the attempt threw.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "3610e268-2b8a-44ae-9ece-647569501c4a") //YearExtraHours
                        {
                            try
                            {

                                // The window starts on January 1 of yesterday's year. On a pass on
                                // January 1 it covers the whole previous year.
                                DateTime startDate = new DateTime(yesterday.Year, 1, 1, 0, 0, 0);
                                DateTime endDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);

                                // A non-numeric threshold throws into the catch below.
                                int numberOfExtraHours = Convert.ToInt32(dtAlerts.Rows[idx]["properties"]);

                                DataSet ds = _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployees, startDate, endDate);
                                // Only the first table of the DataSet is read.
                                DataTable dtExtraHours = ds.Tables[0];
                                int numberOfMovements = 0;
                                if (dtExtraHours != null && dtExtraHours.Rows.Count > 0)
                                {
                                    double totalQuantity = 0;
                                    for (int i = 0; i < dtExtraHours.Rows.Count; i++)
                                    {
                                        numberOfMovements++;
                                        totalQuantity = totalQuantity + Convert.ToDouble(dtExtraHours.Rows[i]["quantity"]);
                                    }

                                    // Strictly greater, as in the daily and monthly extra-hours
                                    // branches.
                                    if (totalQuantity > numberOfExtraHours)
                                    {
                                        needToSendEmails(dtAlerts.Rows[idx], yesterday, "", numberOfExtraHours.ToString(), totalQuantity.ToString(), numberOfMovements.ToString(), "", false, false);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert YearExtraHours, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }
                            // Runs whether the sum succeeded or threw.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "27e955cd-6bda-4490-96e9-c1e7c53a4f1d") //YearFaults
                        {
                            try
                            {
                                // Year-to-date window, from January 1 of yesterday's year to
                                // yesterday 23:59:59.
                                DateTime startDate = new DateTime(yesterday.Year, 1, 1, 0, 0, 0);
                                DateTime endDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);
                                int numberOfFaults = Convert.ToInt32(dtAlerts.Rows[idx]["properties"]);
                                // Same fixed reason id as the monthly faults branch, but over the
                                // longer window.
                                DataTable dtAbsences = _logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployees, startDate, endDate, "64696ecc-4ffd-4e76-b646-67b947444cbb");
                                // Strictly more rows than the threshold are needed to fire.
                                if (dtAbsences != null && dtAbsences.Rows.Count > numberOfFaults)
                                {
                                    needToSendEmails(dtAlerts.Rows[idx], yesterday, "", numberOfFaults.ToString(), "", "" + dtAbsences.Rows.Count, "", false, false);
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert YearFaults, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }
                            // Runs whether the query succeeded or threw.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "27e955cd-6bda-4490-96e9-c1e7c53a4f1e") //MovimentFailure -- Movimmentos em falta      
                        {
                            try
                            {
                                // Yesterday must not be a holiday and must have a schedule.
                                // Because of the short-circuit &&, the schedule lookup is not made
                                // at all on a holiday.
                                if (!_logic.Core.VerifyHolidays(yesterday, idEmployees, out _, out _) &&
                                    _logic.Core.HasEmployeeSchedule(idEmployees, yesterday, out DataTable dtSchedules, out bool _, out _))
                                {
                                    // The out table can still be null or empty, so it is checked
                                    // before any row is read.
                                    if (dtSchedules != null && dtSchedules.Rows.Count > 0)
                                    {
                                        // The default window is yesterday from midnight to
                                        // 23:59:59; it is kept only for the fixed schedule id
                                        // tested next.
                                        DateTime startDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 0, 0, 0);
                                        DateTime endDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);

                                        // Only the first schedule row is used for the window and
                                        // for the isento check.
                                        string idSchedule = dtSchedules.Rows[0]["idSchedules"].ToString();
                                        // Any schedule other than this fixed id gets the shifted
                                        // window built below.
                                        if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                                        {
                                            // The fallback is yesterday at 00:00, whose Hour and
                                            // Minute are 0. So an unreadable hourToChangeDay
                                            // leaves the window start at midnight.
                                            DateTime hourToChangeDay = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 0, 0, 0);
                                            bool startPreviousDay = false;
                                            try
                                            {
                                                // Convert.ToDateTime throws on DBNull or on text it
                                                // cannot parse; the catch logs it and keeps the
                                                // fallback, and the branch goes on.
                                                hourToChangeDay = Convert.ToDateTime(dtSchedules.Rows[0]["hourToChangeDay"]);
                                            }
                                            catch (Exception ex)
                                            {
                                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error: hourToChangeDay not defined. Use default (00:00)", ex);
                                            }
                                            try
                                            {
                                                // An unreadable flag falls back to false, as the
                                                // catch below shows.
                                                startPreviousDay = Convert.ToBoolean(dtSchedules.Rows[0]["startPreviousDay"]);
                                            }
                                            catch (Exception ex)
                                            {
                                                startPreviousDay = false;
                                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error: startPreviousDay not defined. Use default false", ex);
                                            }

                                            // Only the time of day of hourToChangeDay is used.
                                            // Example: 06:30 with startPreviousDay false gives a
                                            // window from yesterday 06:30:00 to today 06:29:59.
                                            // With startPreviousDay true the window runs from the
                                            // day before yesterday at 06:30:00 to yesterday at
                                            // 06:29:59.
                                            startDate = startDate.AddHours(hourToChangeDay.Hour);
                                            startDate = startDate.AddMinutes(hourToChangeDay.Minute);

                                            if (startPreviousDay)
                                            {
                                                startDate = startDate.AddDays(-1);
                                            }

                                            // The end is one second short of a full day after the
                                            // start, so the windows of two days next to each other
                                            // do not overlap.
                                            endDate = startDate.AddDays(1).AddSeconds(-1);
                                        }

                                        //get all moviments, including half-day and list approved moviments
                                        DataTable dtMoviments = _logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval(idEmployees, startDate, endDate);

                                        // A day with no movements at all sends nothing for this
                                        // type, because an empty day does not have an odd count.
                                        if (dtMoviments != null && dtMoviments.Rows.Count > 0)
                                        {
                                            // An odd count means at least one movement has no
                                            // pair. Automatic closing is tried only when the
                                            // AutomaticOutOnDayEnd parameter is on.
                                            if (_logic.Parameters.AutomaticOutOnDayEnd && dtMoviments.Rows.Count % 2 != 0)
                                            {
                                                if (dtSchedules != null && dtSchedules.Rows.Count > 0)
                                                {
                                                    // AutomaticCloseDays is skipped when the schedule's
                                                    // isento value is true; Convert.ToBoolean throws on
                                                    // DBNull, which goes to the catch below.
                                                    if (!Convert.ToBoolean(dtSchedules.Rows[0]["isento"]))
                                                    {
                                                        // AutomaticCloseDays gets the same window and
                                                        // movement list that produced the odd count; the
                                                        // list is then read again so the check below sees
                                                        // its result.
                                                        _logic.Core.AutomaticCloseDays(idEmployees, yesterday, dtMoviments, dtSchedules, startDate, endDate, false);

                                                        // refresh values
                                                        dtMoviments = _logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval(idEmployees, startDate, endDate);
                                                    }
                                                }
                                            }

                                            // The alert fires only if the count is still odd after
                                            // the optional closing. A null result from the second
                                            // read throws here and goes to the catch below.
                                            if (dtMoviments.Rows.Count % 2 != 0)
                                            {
                                                needToSendEmails(dtAlerts.Rows[idx], yesterday, "47dbbf47-5a16-4c7b-85eb-f85f88e83cce", "", "", "", "", false, false);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert MovimentFailure, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }
                            // Runs whether the check succeeded or threw.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "27e955cd-6bda-4490-96e9-c1e7c53a4f1f") //MonthLate
                        {
                            // Before 08:00 neither the check nor the lastProcess update runs.
                            if (DateTime.Now.Hour >= 8)
                            {
                                try
                                {
                                    // Month-to-date window from the first of yesterday's month.
                                    DateTime startDate = new DateTime(yesterday.Year, yesterday.Month, 1, 0, 0, 0);
                                    DateTime endDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);

                                    DataTable dtWork = _logic.DbMethods.GetWorkResume(startDate, endDate, idEmployees, "", false, false, false, false, false, false);

                                    // A non-numeric properties value throws into the catch below.
                                    int lateDaysAllowed = Convert.ToInt32(dtAlerts.Rows[idx]["properties"]);
                                    int minutes = 0;
                                    int numberOfLateDays = 0;
                                    // As in the late-limit branch, only the Hour and Minute parts
                                    // of lateTime add to the minute total.
                                    for (int i = 0; i < dtWork.Rows.Count; i++)
                                    {
                                        if (Convert.ToBoolean(dtWork.Rows[i]["late"]))
                                        {
                                            numberOfLateDays++;

                                            DateTime timeLate = Convert.ToDateTime(dtWork.Rows[i]["lateTime"]);
                                            minutes += timeLate.Hour * 60;
                                            minutes += timeLate.Minute;
                                        }
                                    }

                                    // The threshold from properties is compared with
                                    // numberOfLateDays, not with the minute total. The minutes
                                    // are only reported, converted to hours.
                                    if (numberOfLateDays > lateDaysAllowed)
                                    {
                                        //calculate horas mini minutos
                                        double hours = Math.Round(minutes / 60.0, 2);
                                        // Example: 3 late days totalling 95 minutes with 2 allowed
                                        // fire, passing 2, 1.58 and 3 as text.
                                        needToSendEmails(dtAlerts.Rows[idx], yesterday, "", lateDaysAllowed.ToString(), hours.ToString(), numberOfLateDays.ToString(), "", false, false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert MonthLate, employee id: {idEmployees}, message: {ex.Message}", ex);
                                }
                                // Runs whether the check succeeded or threw, once the hour gate
                                // was passed.
                                _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                            }
                        }
                        else if (idAlertType == "520c60be-a294-4a5d-a37a-e2b20fafb567") //3Month - Horas por trabalhar
                        {
                            // Like the other branches that follow it, this type only moves
                            // lastProcess one year ahead and sends nothing.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "48dedf33-5a46-4842-a112-01c15a3f46bb") //1Month – Saldo Ferias
                        {
                            // Only postpones the row by one year.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "c843159b-7162-46b3-93fa-6620b5e95190") //5Month – Saldos Gozar
                        {
                            // Only postpones the row by one year.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "b73c72d0-0f94-44cd-8a1c-74c43cf1f3fc") //7Month – Saldo (fim ano)
                        {
                            // Only postpones the row by one year.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "6534b33a-e945-432a-90fa-645669c3eb03") //6Month – Saldos Gozar – funcionários
                        {
                            // Only postpones the row by one year.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "9b2888f4-b719-4c9c-9201-3964eab4e3e6") //4Month – Saldos Gozar (fim ano)
                        {
                            // Only postpones the row by one year.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "c9426b24-ab5c-4660-a798-914547a27bd3") //2Month - Horas Extra por justificar
                        {
                        }
                        else if (idAlertType == "b8641594-5837-4310-bd12-a21d1ccc7c5d") //FaultsWithoutJustification
                        {
                        }
                        else if (idAlertType == "773eaf06-ac37-4f37-b3e3-e32aef851850") //dateBirth
                        {
                            // The empty catch swallows any failure, such as a decrypt error, an
                            // unparsable date or a missing row, without logging it; lastProcess is
                            // still updated below.
                            try
                            {
                                // getEmployee is called with false here; the documents branches
                                // pass true.
                                DataTable dtEmployee = _logic.DbMethods.getEmployee(idEmployees, false);
                                if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                                {
                                    // dateBirth is stored encrypted. The decrypted text is parsed
                                    // by Convert.ToDateTime with the current culture.
                                    string dateBirthDecrypt = Data.CryptorEngine.Decrypt(dtEmployee.Rows[0]["dateBirth"].ToString());
                                    DateTime dateBirth = Convert.ToDateTime(dateBirthDecrypt);
                                    Shared.Log.Debug($"{(UseCloud ? ClientId : "")} dateBirth:" + dateBirth.ToString("yyyy-MM-dd"));
                                    // Only day and month are compared, so the year plays no part.
                                    // A birthday on 29 February matches only in leap years.
                                    if (dateBirth.Day == DateTime.Now.Day && dateBirth.Month == DateTime.Now.Month)
                                    {
                                        //send alert e-mail in the morning
                                        needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false);
                                    }
                                }
                            }
                            catch
                            {
                            }

                            // Runs after the empty catch, so even a failed read moves the row to
                            // the next day.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "18ef1359-54ce-4099-ba75-6ad3ed7779d7") //dateBirth
                        {
                        }
                        else if (idAlertType == "956b1344-83c3-4a40-bdb6-8fb4583d92e8") //3Month - Horas Extra por justificar
                        {
                        }
                        else if (idAlertType == "cc298845-8754-4c4b-9227-28c1364be6db") //LateUnjustified
                        {
                            // Before 08:00 neither the check nor the lastProcess update runs.
                            if (DateTime.Now.Hour >= 8)
                            {
                                try
                                {
                                    // The window covers all of yesterday: midnight plus one day
                                    // minus one second gives yesterday 23:59:59.
                                    DataTable dtWork = _logic.DbMethods.GetWorkResume(yesterday.Date, yesterday.Date.AddDays(1).AddSeconds(-1), idEmployees, "", false, false, false, false, false, false);

                                    // Each work-summary row is checked on its own, so each
                                    // qualifying row can send its own e-mail.
                                    for (int i = 0; i < dtWork.Rows.Count; i++)
                                    {
                                        // A row is skipped when it has the fixed schedule id, a
                                        // weekly schedule, monthIsento set, or a holiday as judged
                                        // by GetHolidayFromWorkResume; the && chain stops at the
                                        // first of these that holds.
                                        if (dtWork.Rows[i]["idSchedule"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && !Convert.ToBoolean(dtWork.Rows[i]["weekSchedule"]) &&
                                            !Convert.ToBoolean(dtWork.Rows[i]["monthIsento"]) &&
                                            !_logic.Core.GetHolidayFromWorkResume(dtWork.Rows[i], yesterday, idEmployees))
                                        {
                                            //sem aprovaçao 
                                            bool isAbsenceUnjustified = Convert.ToBoolean(dtWork.Rows[i]["isOnAbsences"]) && !Convert.ToBoolean(dtWork.Rows[i]["fault"]);
                                            // Being on vacation leaves the row out, as does an
                                            // absence that is not marked as a fault.
                                            bool isVacancesUnjustified = Convert.ToBoolean(dtWork.Rows[i]["isOnVacancies"]);

                                            // Only rows that are neither on such an absence nor on
                                            // vacation are compared with the minimum work time.
                                            if (!isAbsenceUnjustified && !isVacancesUnjustified)
                                            {
                                                int totalMinWork = 0;
                                                int totalWorked = 0;

                                                DateTime minWorkHours = Convert.ToDateTime(dtWork.Rows[i]["minWorkHours"]);
                                                DateTime efectiveWorkHours = Convert.ToDateTime(dtWork.Rows[i]["efectiveWorkHours"]);
                                                DateTime extraHours = Convert.ToDateTime(dtWork.Rows[i]["extraHours"]);

                                                //min work
                                                totalMinWork = (minWorkHours.Hour * 60) + minWorkHours.Minute;
                                                // Worked example: minWorkHours 08:00 gives 480.
                                                // Effective 07:10 plus extra 00:20 gives 430 + 20 =
                                                // 450, which is below 480, so the alert fires.
                                                totalWorked = (efectiveWorkHours.Hour * 60) + efectiveWorkHours.Minute + (extraHours.Hour * 60) + extraHours.Minute;

                                                // A zero minimum means there is nothing to fall
                                                // short of, so the row is not checked.
                                                if (totalMinWork > 0)
                                                {
                                                    // Strictly less; working exactly the minimum does
                                                    // not send.
                                                    if (totalWorked < totalMinWork)
                                                    {
                                                        // bool.TryParse reads "true" or "false" in any
                                                        // letter case. Anything else, including an empty
                                                        // value, leaves isJustified false, so true is passed
                                                        // as the last argument.
                                                        bool.TryParse(dtAlerts.Rows[idx]["properties"].ToString(), out bool isJustified);

                                                        // Sends one e-mail per qualifying row, passing the
                                                        // negated properties flag as the last argument.
                                                        needToSendEmails(dtAlerts.Rows[idx], yesterday, "", "", "", "", "", false, false, "", !isJustified);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The log text is shared with other branches in this method
                                    // and does not identify this alert type.
                                    Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert MonthLate, employee id: {idEmployees}, message: {ex.Message}", ex);
                                }
                                // Runs whether the check succeeded or threw, once the hour gate
                                // was passed.
                                _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                            }
                        }
                        else if (idAlertType == "ffcf7be3-257b-488b-bca7-2fea19a3353e") //FaultUnjustified
                        {
                            // Before 08:00 neither the check nor the lastProcess update runs.
                            if (DateTime.Now.Hour >= 8)
                            {
                                try
                                {
                                    // Saturday and Sunday are skipped by weekday alone, before any
                                    // query. A holiday, or a day without a schedule, also skips
                                    // the check.
                                    if (yesterday.DayOfWeek != DayOfWeek.Saturday &&
                                        yesterday.DayOfWeek != DayOfWeek.Sunday &&
                                        !_logic.Core.VerifyHolidays(yesterday, idEmployees, out _, out _) &&
                                        _logic.Core.HasEmployeeSchedule(idEmployees, yesterday, out DataTable dtSchedules, out _, out _))
                                    {
                                        if (dtSchedules != null && dtSchedules.Rows.Count > 0)
                                        {
                                            // Default window of yesterday from midnight to
                                            // 23:59:59, kept only for the fixed schedule id.
                                            DateTime startDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 0, 0, 0);
                                            DateTime endDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);

                                            string idSchedule = dtSchedules.Rows[0]["idSchedules"].ToString();
                                            // Other schedules get the shifted window, worked out
                                            // in the same way as in the missing-movements branch.
                                            if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                                            {
                                                // There is no fallback here. A DBNull or unparsable
                                                // hourToChangeDay or startPreviousDay throws, and
                                                // the catch below ends the check for this row.
                                                DateTime hourToChangeDay = Convert.ToDateTime(dtSchedules.Rows[0]["hourToChangeDay"]);
                                                bool startPreviousDay = Convert.ToBoolean(dtSchedules.Rows[0]["startPreviousDay"]);

                                                startDate = startDate.AddHours(hourToChangeDay.Hour);
                                                startDate = startDate.AddMinutes(hourToChangeDay.Minute);

                                                if (startPreviousDay)
                                                {
                                                    // With startPreviousDay the window starts one day
                                                    // earlier; for example, 06:00 gives the day before
                                                    // yesterday 06:00:00 to yesterday 05:59:59.
                                                    startDate = startDate.AddDays(-1);
                                                }

                                                // The end is one second short of a full day after
                                                // the start.
                                                endDate = startDate.AddDays(1).AddSeconds(-1);
                                            }

                                            // The schedule's isento value is passed to the query
                                            // together with the window and yesterday's date.
                                            DataTable dtAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployees, startDate, endDate, yesterday.Date, Convert.ToBoolean(dtSchedules.Rows[0]["isento"]), false, true);

                                            bool hasFault = false;
                                            // hasFault becomes true if any row has the fixed
                                            // reason id; the loop does not stop early, so later
                                            // rows only repeat the same result.
                                            for (int i = 0; i < dtAbsences.Rows.Count; i++)
                                            {
                                                if (dtAbsences.Rows[i]["idReason"].ToString() == "de0032ab-357b-42e9-9188-d61592dbe2c5")
                                                {
                                                    hasFault = true;
                                                }
                                            }

                                            if (hasFault)
                                            {
                                                // The absence case passes yesterday's date at
                                                // midnight, while the late case below passes
                                                // yesterday with its time of day; both pass true as
                                                // the eighth argument.
                                                needToSendEmails(dtAlerts.Rows[idx], yesterday.Date, "", "", "", "", "", true, false);
                                            }
                                            else
                                            {
                                                // Only reached when there is no matching absence. It
                                                // reads yesterday's work summary from midnight to
                                                // 23:59:59.
                                                DataTable dtWork = _logic.DbMethods.GetWorkResume(yesterday.Date, yesterday.Date.AddDays(1).AddSeconds(-1), idEmployees, "", false, false, false, false, false, false);
                                                for (int i = 0; i < dtWork.Rows.Count; i++)
                                                {
                                                    if (Convert.ToBoolean(dtWork.Rows[i]["late"]))
                                                    {
                                                        needToSendEmails(dtAlerts.Rows[idx], yesterday, "", "", "", "", "", true, false);
                                                        // The break limits this case to one e-mail, however
                                                        // many late rows there are.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert MonthLate, employee id: {idEmployees}, message: {ex.Message}", ex);
                                }
                                // Runs whether the check succeeded or threw, once the hour gate
                                // was passed.
                                _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                            }
                        }
                        else if (idAlertType == "ffcf7be3-257b-488b-bca7-2fea19a3353f") //Not reaching weekly work
                        {
                            // Before 08:00 neither the weekly check nor the lastProcess update
                            // runs.
                            if (DateTime.Now.Hour >= 8)
                            {
                                try
                                {
                                    // The weekly check runs only when yesterday was Sunday, so
                                    // only on a Monday pass. On other days the branch just moves
                                    // lastProcess to the next day.
                                    if (yesterday.DayOfWeek == DayOfWeek.Sunday)
                                    {
                                        // endWeek is Sunday 23:59:59 and startWeek becomes the
                                        // Monday six days earlier at 00:00.
                                        DateTime startWeek = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 0, 0, 0);
                                        startWeek = startWeek.AddDays(-6); //Segunda-feira
                                        DateTime endWeek = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);

                                        // verify if employee have weekly work schedule
                                        DataTable dtScheduleEmployeeStart = _logic.DbMethods.GetEmployeeScheduleFromDate(idEmployees, startWeek);

                                        if (dtScheduleEmployeeStart != null && dtScheduleEmployeeStart.Rows.Count > 0)
                                        {
                                            // Employees whose schedule is not weekly are skipped;
                                            // Convert.ToBoolean throws on DBNull into the catch
                                            // below.
                                            bool weekSchedule = Convert.ToBoolean(dtScheduleEmployeeStart.Rows[0]["weekSchedule"]);
                                            if (weekSchedule)
                                            {
                                                string idSchedule = dtScheduleEmployeeStart.Rows[0]["idSchedules"].ToString();

                                                // get week work
                                                DateTime weeklyworkHours = Convert.ToDateTime(dtScheduleEmployeeStart.Rows[0]["minWeekWorkHours"]);

                                                // convert to timeSpan
                                                TimeSpan totalWeeklyWorkHours = weeklyworkHours - new DateTime(2001, 1, 1);

                                                // speficif days of the week
                                                DateTime countWeeklyWorkHoursDays = startWeek;
                                                // The required time is minWeekWorkHours minus
                                                // 2001-01-01 at 00:00; for example, a stored
                                                // 2001-01-02 16:00 gives 40 hours. The loop runs
                                                // from Monday 00:00 while the day is before Sunday
                                                // 23:59:59, so it covers seven days, Sunday
                                                // included.
                                                while (countWeeklyWorkHoursDays < endWeek)
                                                {
                                                    // Absences are read one day at a time, with the
                                                    // schedule's isento value.
                                                    DataTable dtAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployees, countWeeklyWorkHoursDays, countWeeklyWorkHoursDays.AddDays(1).AddSeconds(-1), countWeeklyWorkHoursDays, Convert.ToBoolean(dtScheduleEmployeeStart.Rows[0]["isento"]), false, true);

                                                    for (int i = 0; i < dtAbsences.Rows.Count; i++)
                                                    {
                                                        // Each absence row whose reason is neither of the
                                                        // two fixed ids takes 8 hours off the requirement,
                                                        // one deduction per row, so two such rows on one day
                                                        // take off 16 hours.
                                                        if (dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbb" &&
                                                            dtAbsences.Rows[i]["idReason"].ToString() != "de0032ab-357b-42e9-9188-d61592dbe2c5")
                                                        {
                                                            totalWeeklyWorkHours = totalWeeklyWorkHours.Subtract(TimeSpan.FromHours(8));
                                                        }
                                                    }

                                                    // A vacation day takes off 8 hours on its own.
                                                    if (_logic.Core.IsEmployeeOnVacations(idEmployees, countWeeklyWorkHoursDays, out int _))
                                                    {
                                                        totalWeeklyWorkHours = totalWeeklyWorkHours.Subtract(TimeSpan.FromHours(8));
                                                    }

                                                    // A holiday takes off another 8 hours. The
                                                    // deductions add up, so a day that is both a
                                                    // vacation and a holiday removes 16 hours, and the
                                                    // requirement can go below zero.
                                                    if (_logic.Core.VerifyHolidays(countWeeklyWorkHoursDays, idEmployees, out bool _, out string _))
                                                    {
                                                        totalWeeklyWorkHours = totalWeeklyWorkHours.Subtract(TimeSpan.FromHours(8));
                                                    }

                                                    // Moves to the next day at the same 00:00 time.
                                                    countWeeklyWorkHoursDays = countWeeklyWorkHoursDays.AddDays(1);
                                                }

                                                int minWeeklyWorkHours = 0;
                                                // Worked time is summed from the whole week's work
                                                // summary, not from the day loop above.
                                                DataTable dtWorkOfWeek = _logic.DbMethods.GetWorkResume(startWeek, endWeek, idEmployees, "", false, false, false, false, false, false);
                                                for (int i = 0; i < dtWorkOfWeek.Rows.Count; i++)
                                                {
                                                    DateTime efectiveWorkHours = Convert.ToDateTime(dtWorkOfWeek.Rows[i]["efectiveWorkHours"]);
                                                    DateTime extraHours = Convert.ToDateTime(dtWorkOfWeek.Rows[i]["extraHours"]);
                                                    // Effective and extra time each count only their
                                                    // Hour and Minute, so each row adds less than 24
                                                    // hours per field.
                                                    minWeeklyWorkHours += ((efectiveWorkHours.Hour * 60) + efectiveWorkHours.Minute) + ((extraHours.Hour * 60) + extraHours.Minute);
                                                }

                                                // Worked example: 40 hours with one holiday leaves
                                                // 32 hours = 1920 minutes; 1800 worked minutes are
                                                // fewer, so the alert fires. With a negative
                                                // requirement it cannot fire.
                                                if (minWeeklyWorkHours < totalWeeklyWorkHours.TotalMinutes)
                                                {
                                                    needToSendEmails(dtAlerts.Rows[idx], yesterday, "", "", "", "", "", true, false);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert MonthLate, employee id: {idEmployees}, message: {ex.Message}", ex);
                                }
                                // Runs on every pass after 08:00, including passes where yesterday
                                // was not Sunday.
                                _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                            }
                        }
                        else if (idAlertType == "7406a2d9-1f29-4953-8228-e6620f73b735") //DocumentsNotFilled
                        {
                            try
                            {
                                string properties = dtAlerts.Rows[idx]["properties"].ToString();
                                // Empty properties means no field to check and no employee query.
                                if (properties != "")
                                {
                                    // If the employee record is missing, nothing is checked, but
                                    // lastProcess is still updated below.
                                    DataTable dtEmployee = _logic.DbMethods.getEmployee(idEmployees, true);
                                    if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                                    {
                                        // properties lists the field numbers separated by ',',
                                        // e.g. "1,10". Each missing field sends its own e-mail,
                                        // labelled with the text passed as the last argument.
                                        string[] fields = properties.Split(',');
                                        // Contains on the string array is the LINQ exact-element
                                        // test, so "1" does not match "10", unlike the substring
                                        // test in the documents branch. Elements are not trimmed,
                                        // so "1, 10" yields " 10", which matches none of the
                                        // checks.
                                        if (fields.Contains("1"))
                                        {
                                            // DBNull.ToString() returns an empty string, so a null
                                            // column counts as missing in the same way as an empty
                                            // one.
                                            if (dtEmployee.Rows[0]["fiscalNumber"].ToString() == "")
                                            {
                                                needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false, "NIF");
                                            }
                                        }
                                        if (fields.Contains("2"))
                                        {
                                            if (dtEmployee.Rows[0]["identityTicket"].ToString() == "")
                                            {
                                                // Same empty-value test; every selected empty field
                                                // sends its own e-mail in the same pass.
                                                needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false, "CC/BI");
                                            }
                                        }
                                        if (fields.Contains("3"))
                                        {
                                            if (dtEmployee.Rows[0]["passportNumber"].ToString() == "")
                                            {
                                                needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false, "Passaporte");
                                            }
                                        }
                                        if (fields.Contains("4"))
                                        {
                                            if (dtEmployee.Rows[0]["address"].ToString() == "")
                                            {
                                                // The same rule applies to each remaining field: one
                                                // e-mail per empty field selected in properties.
                                                needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false, "Morada");
                                            }
                                        }
                                        if (fields.Contains("5"))
                                        {
                                            if (dtEmployee.Rows[0]["postalCode"].ToString() == "")
                                            {
                                                needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false, "Código-Postal");
                                            }
                                        }
                                        if (fields.Contains("6"))
                                        {
                                            if (dtEmployee.Rows[0]["personalMobilePhone"].ToString() == "")
                                            {
                                                needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false, "Telemóvel Pessoal");
                                            }
                                        }
                                        if (fields.Contains("7"))
                                        {
                                            if (dtEmployee.Rows[0]["companyMobilePhone"].ToString() == "")
                                            {
                                                needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false, "Telemóvel Empresa");
                                            }
                                        }
                                        if (fields.Contains("8"))
                                        {
                                            if (dtEmployee.Rows[0]["personalHousePhone"].ToString() == "")
                                            {
                                                needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false, "Telefone Pessoal");
                                            }
                                        }
                                        if (fields.Contains("9"))
                                        {
                                            if (dtEmployee.Rows[0]["companyPhone"].ToString() == "")
                                            {
                                                needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false, "Telefone Empresa");
                                            }
                                        }
                                        if (fields.Contains("10"))
                                        {
                                            if (dtEmployee.Rows[0]["personalEmail"].ToString() == "")
                                            {
                                                // Checks that the personal e-mail column is empty,
                                                // with the same rules as the other fields.
                                                needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false, "Email Pessoal");
                                            }
                                        }
                                        if (fields.Contains("11"))
                                        {
                                            if (dtEmployee.Rows[0]["companyEmail"].ToString() == "")
                                            {
                                                needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false, "Email Empresa");
                                            }
                                        }
                                        if (fields.Contains("12"))
                                        {
                                            if (dtEmployee.Rows[0]["nib"].ToString() == "")
                                            {
                                                needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false, "NIB");
                                            }
                                        }
                                        if (fields.Contains("13"))
                                        {
                                            if (dtEmployee.Rows[0]["socialSecurity"].ToString() == "")
                                            {
                                                needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false, "Segurança Social");
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert DocumentsNotFilled, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }

                            // Runs whether the field checks succeeded or threw.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f09") //DataYear
                        {

                            // The empty catch hides any failure, such as a non-numeric properties
                            // value, a decrypt error or an unparsable date, without logging it.
                            try
                            {
                                // properties holds the number of years to add to the join date.
                                int numberOfYears = Convert.ToInt32(dtAlerts.Rows[idx]["properties"]);

                                DataTable dtEmployee = _logic.DbMethods.getEmployee(idEmployees, false);
                                if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                                {
                                    // joinDate is stored encrypted and is parsed after decryption
                                    // with the current culture.
                                    string joinDateDecrypt = Data.CryptorEngine.Decrypt(dtEmployee.Rows[0]["joinDate"].ToString());
                                    // Example: a join date exactly five years before today with
                                    // properties 5 lands on today and fires. A 29 February join
                                    // date moves to 28 February in years that are not leap years,
                                    // as DateTime.AddYears does.
                                    DateTime joinDate = Convert.ToDateTime(joinDateDecrypt).AddYears(numberOfYears);
                                    Shared.Log.Debug($"{(UseCloud ? ClientId : "")} joinDate:" + joinDate.ToString("yyyy-MM-dd"));

                                    // Only the dates are compared, so the anniversary fires on
                                    // exactly one day.
                                    if (joinDate.Date == DateTime.Now.Date)
                                    {
                                        //send alert e-mail in the morning
                                        needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false);
                                    }
                                }
                            }
                            catch
                            {
                            }

                            // Runs after the empty catch, so even a failed read moves the row to
                            // the next day.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f14") //MonthFaults
                        {
                            try
                            {
                                // A one-day window covering all of yesterday.
                                DateTime startDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 0, 0, 0);
                                DateTime endDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);
                                // Uses a fixed reason id of its own, different from the one in the
                                // monthly and yearly fault branches.
                                DataTable dtAbsences = _logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployees, startDate, endDate, "64696ecc-4ffd-4e76-b646-67b947444cbc");
                                // Any matching row fires, and the row count is passed as text in
                                // the sixth argument.
                                if (dtAbsences != null && dtAbsences.Rows.Count > 0)
                                {
                                    needToSendEmails(dtAlerts.Rows[idx], yesterday, "", "", "", "" + dtAbsences.Rows.Count, "", false, false);
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert MonthFaults, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }
                            // Runs whether the query succeeded or threw.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f17") //MovimentFailure -- 
                        {
                            // lastProcess starts at the next day's 04:00 and is replaced by the
                            // pass time only if a watch is still open at the end.
                            DateTime lastProcess = newLastProcess;
                            try
                            {
                                DateTime today = DateTime.Now;

                                // Unlike most branches, this one looks at today, from midnight to
                                // 23:59:59.
                                DateTime startDate = new DateTime(today.Year, today.Month, today.Day, 0, 0, 0);
                                DateTime endDate = new DateTime(today.Year, today.Month, today.Day, 23, 59, 59);

                                bool checkMovimentsBlock = false;
                                bool blocked = false;

                                //BLOCK
                                DataTable dtAbsences = _logic.DbMethods.GetEmployeeDatePeriodAbsences(idEmployees, startDate, endDate);
                                // Only absences overlapping today are examined.
                                if (dtAbsences != null && dtAbsences.Rows.Count > 0)
                                {
                                    foreach (DataRow drCheck in dtAbsences.Rows)
                                    {
                                        // Each absence flagged alertsWhenMovements reopens the
                                        // watch and queries today's movements again. With two
                                        // flagged absences and movements present, two e-mails are
                                        // sent.
                                        if (Convert.ToBoolean(drCheck["alertsWhenMovements"]))
                                        {
                                            checkMovimentsBlock = true;

                                            DataTable dtMoviments = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, startDate, endDate, false);
                                            if (dtMoviments != null && dtMoviments.Rows.Count > 0)
                                            {
                                                // Finding movements closes the watch and sets
                                                // blocked, so the vacation check below is skipped.
                                                checkMovimentsBlock = false;
                                                blocked = true;

                                                needToSendEmails(dtAlerts.Rows[idx], today, "", "", "", "", "", false, false);
                                            }
                                        }
                                    }
                                }
                                // The vacation check runs only when no flagged absence was found
                                // and no e-mail was sent for one.
                                if (!checkMovimentsBlock && !blocked)
                                {
                                    if(_logic.Parameters.VacationsAlertsWhenMovements)
                                    {
                                        // The watch is set before vacations are even looked up.
                                        // With the parameter on, the row gets the pass time as
                                        // lastProcess unless movements are found on a vacation
                                        // day.
                                        checkMovimentsBlock = true;

                                        DataTable dtVacations = _logic.DbMethods.getEmployeeVacationsByPeriod(idEmployees, startDate, endDate);
                                        if (dtVacations != null && dtVacations.Rows.Count > 0)
                                        {
                                            checkMovimentsBlock = true;

                                            DataTable dtMoviments = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, startDate, endDate, false);
                                            if (dtMoviments != null && dtMoviments.Rows.Count > 0)
                                            {
                                                // Movements on a vacation day close the watch and
                                                // send the alert, so lastProcess stays at the next
                                                // day's 04:00.
                                                checkMovimentsBlock = false;

                                                needToSendEmails(dtAlerts.Rows[idx], today, "", "", "", "", "", false, false);
                                            }
                                        }
                                    }
                                }
                                

                                // Trace: a flagged absence with no movements yet leaves the watch
                                // open. The row then stores the pass time instead of the next
                                // day's 04:00.
                                if (checkMovimentsBlock)
                                {
                                    // today holds the pass time, not midnight.
                                    lastProcess = today;
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert MonthFaults, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }

                            // Stores either the next day's 04:00 or the pass time, as worked out
                            // above; it also runs after an exception.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), lastProcess);
                        }
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f20") //ReportsAvailaible (By device)
                        {
                            try
                            {
                                // properties is a day offset added to the pass time; a non-numeric
                                // value throws into the catch below.
                                int numberOfdays = Convert.ToInt32(dtAlerts.Rows[idx]["properties"]);
                                // Example: properties 2 looks two days ahead of the pass time.
                                DateTime targetDate = DateTime.Now.AddDays(numberOfdays);
                                string devicesNames = "";
                                DataTable dtDevicesOfEmployee = _logic.DbMethods.GetTimeZonesOfEmployeeForDate(idEmployees, targetDate);
                                // With no time-zone rows for the target date nothing is sent.
                                if (dtDevicesOfEmployee != null && dtDevicesOfEmployee.Rows.Count > 0)
                                {
                                    foreach (DataRow drDevice in dtDevicesOfEmployee.Rows)
                                    {
                                        // Names are joined with "; ", so the devices A and B give
                                        // "A; B".
                                        devicesNames += devicesNames == "" ? $"{drDevice["device"]}" : $"; {drDevice["device"]}";
                                    }

                                    // The target date and the joined names go to needToSendEmails,
                                    // with true as the second-to-last argument.
                                    needToSendEmails(dtAlerts.Rows[idx], targetDate, "", "", "", "", "", false, false, "", true, devicesNames);
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert ReportsAvailaible, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }

                            // Runs whether the lookup succeeded or threw.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f22") //MovimentFailure - Movement not recorded (only alert if work day)
                        {
                            // This branch has no hour gate.
                            try
                            {
                                // Holidays and days without a schedule are skipped, as in the
                                // other missing-movement branches.
                                if (!_logic.Core.VerifyHolidays(yesterday, idEmployees, out _, out _) &&
                                    _logic.Core.HasEmployeeSchedule(idEmployees, yesterday, out DataTable dtSchedules, out _, out _))
                                {
                                    if (dtSchedules != null && dtSchedules.Rows.Count > 0)
                                    {
                                        // The window comes straight from the schedule's startOfDay
                                        // and endOfDay values. Their full date and time are used,
                                        // not rebuilt from yesterday.
                                        DateTime startOfDay = Convert.ToDateTime(dtSchedules.Rows[0]["startOfDay"]);
                                        DateTime endOfDay = Convert.ToDateTime(dtSchedules.Rows[0]["endOfDay"]);

                                        //get all moviments, including half-day and list approved moviments
                                        DataTable dtMoviments = _logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval(idEmployees, startOfDay, endOfDay);

                                        // Only an empty, non-null result sends; a null table sends
                                        // nothing.
                                        if (dtMoviments != null && dtMoviments.Rows.Count == 0)
                                        {
                                            needToSendEmails(dtAlerts.Rows[idx], yesterday, "", "", "", "", "", false, false);
                                        }
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert MovimentFailure, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }
                            // Runs whether the check succeeded or threw.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);

                        }
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f23") //MonthLate
                        {
                            // Before 08:00 neither the check nor the lastProcess update runs.
                            if (DateTime.Now.Hour >= 8)
                            {
                                try
                                {
                                    // properties gives a day count; a non-numeric value throws
                                    // into the catch below.
                                    int daysToMove = Convert.ToInt32(dtAlerts.Rows[idx]["properties"]);

                                    // The cut-off is the pass time minus that many days. Example:
                                    // 3 gives now minus three days, with the time of day kept.
                                    DataTable dtMovimentsWaitingApproval = _logic.DbMethods.GetTaskManagementMovementsToApprove(idEmployees, DateTime.Now.AddDays(-daysToMove));

                                    // Any returned movement sends one e-mail, with the day count
                                    // passed as text.
                                    if (dtMovimentsWaitingApproval != null && dtMovimentsWaitingApproval.Rows.Count > 0)
                                    {
                                        needToSendEmails(dtAlerts.Rows[idx], yesterday, "", daysToMove.ToString(), "", "", "", false, false);
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert MonthLate, employee id: {idEmployees}, message: {ex.Message}", ex);
                                }
                                // Runs whether the query succeeded or threw, once the hour gate
                                // was passed.
                                _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                            }
                        }
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f25") //Proof Of Life Approaching Date
                        {
                            try
                            {
                                // properties is the number of days ahead to look.
                                int daysBeforeAlert = Convert.ToInt32(dtAlerts.Rows[idx]["properties"]);
                                // The query date is the pass time plus that many days. Example: 10
                                // looks ten days ahead.
                                DataTable dt = _logic.DbMethods.GetEmployeesProofOfLifeApprochingDate(DateTime.Now.AddDays(daysBeforeAlert), idEmployees);
                                // Any returned row sends one e-mail.
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false);
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert Proof Of Life Approaching Date, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }

                            // Runs whether the query succeeded or threw.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f26") //Proof Of Life Passed
                        {
                            try
                            {
                                // Same query as the approaching-date branch, but with the pass
                                // time minus one day. The empty catch below drops any failure
                                // without a log entry.
                                DataTable dt = _logic.DbMethods.GetEmployeesProofOfLifeApprochingDate(DateTime.Now.AddDays(-1), idEmployees);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false);
                                }
                            }
                            catch
                            {
                            }

                            // Runs after the empty catch, so a failed query still moves the row to
                            // the next day.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f27") //3Month – Tempo em débito 
                        {
                            // Only postpones the row by one year.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f29") //Contingent day/hour in debit
                        {
                            try
                            {
                        
                                // The same number is compared with both the day balance and the
                                // hour balance below.
                                int numberOfDays = Convert.ToInt32(dtAlerts.Rows[idx]["properties"]);

                                // Balances are read as of yesterday, with its time of day kept.
                                DataTable dtEmployeeContingentValuesTravelBreakByDate = _logic.DbMethods.GetEmployeeContingentValuesTravelBreakByDate(idEmployees, yesterday);
                                if (dtEmployeeContingentValuesTravelBreakByDate != null && dtEmployeeContingentValuesTravelBreakByDate.Rows.Count > 0)
                                {
                                    foreach (DataRow drBalance in dtEmployeeContingentValuesTravelBreakByDate.Rows)
                                    {
                                        // The values are converted from text, which uses the
                                        // current culture; a DBNull value gives an empty string,
                                        // which throws into the catch below.
                                        double balanceDays = Convert.ToDouble(drBalance["balanceDays"].ToString());
                                        double balanceHours = Convert.ToDouble(drBalance["balanceHours"].ToString());
                                        // Either balance reaching the threshold is enough, and
                                        // each matching row sends its own e-mail. Example:
                                        // threshold 3 with balances of 1 day and 4 hours fires.
                                        if (balanceDays >= numberOfDays || balanceHours >= numberOfDays)
                                        {
                                            needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert Contingent day/hour in debit, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }

                            // Runs whether the check succeeded or threw.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f30") //Contingent day/hour in debit when absent
                        {
                            try
                            {
                                int numberOfDays = Convert.ToInt32(dtAlerts.Rows[idx]["properties"]);

                                // A threshold of zero or less turns the check off; the number
                                // itself is not compared with anything else.
                                if (numberOfDays > 0)
                                {
                                    DataTable dtEmployeeContingentValuesTravelBreakByDate = _logic.DbMethods.GetEmployeeContingentValuesTravelBreakByDate(idEmployees, yesterday);
                                    if (dtEmployeeContingentValuesTravelBreakByDate != null && dtEmployeeContingentValuesTravelBreakByDate.Rows.Count > 0)
                                    {
                                        // Fires only when yesterday has both a contingent balance
                                        // row and a matching absence row.
                                        DataTable dtAbsencesEmployeeContingentValuesTravelBreakByDate = _logic.DbMethods.GetAbsencesEmployeeContingentValuesTravelBreakByDate(idEmployees, yesterday);
                                        if (dtAbsencesEmployeeContingentValuesTravelBreakByDate != null && dtAbsencesEmployeeContingentValuesTravelBreakByDate.Rows.Count > 0)
                                        {
                                            needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false);
                                        }
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert Contingent day/hour in debit when absent, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }

                            // Runs whether the check succeeded or threw.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f31") //Employee Device Movement in the PT - days
                        {
                            try
                            {
                                // properties gives the number of days to look back.
                                int numberOfDays = Convert.ToInt32(dtAlerts.Rows[idx]["properties"]);

                                // A value of zero or less turns the check off.
                                if (numberOfDays > 0)
                                {
                                    DataTable dtEmployee = _logic.DbMethods.getEmployee(idEmployees, false);
                                    if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                                    {
                                        // The employee's humanResourcesArea text is the location
                                        // that the movements are compared with; an empty value
                                        // skips the check.
                                        string humanResources = dtEmployee.Rows[0]["humanResourcesArea"].ToString();
                                        if (!string.IsNullOrEmpty(humanResources))
                                        {
                                            // Example: with 5 the window starts five days before
                                            // yesterday at 00:00 and ends at yesterday 23:59:59.
                                            DateTime startDateValidation = yesterday.Date.AddDays(-numberOfDays);

                                            DataTable dtDeviceMovementsLocation = _logic.DbMethods.GetDeviceMovementsLocation(idEmployees, startDateValidation, yesterday.Date.AddDays(1).AddSeconds(-1));
                                            if (dtDeviceMovementsLocation != null && dtDeviceMovementsLocation.Rows.Count > 0)
                                            {
                                                // Quotes in the area text are doubled so that
                                                // DataTable.Select reads the value as a single
                                                // literal.
                                                DataRow[] filterLocation = dtDeviceMovementsLocation.Select("location = '" + humanResources.Replace("'", "''") + "'");
                                                // The alert is considered only when no movement in
                                                // the window was at that location.
                                                if (filterLocation.Length == 0)
                                                {
                                                    // Only the first returned row is examined, and its
                                                    // date decides the alert.
                                                    DateTime lastDeviceMovementDate = Convert.ToDateTime(dtDeviceMovementsLocation.Rows[0]["date"]);
                                                    // Example with 5: the first row must be earlier than
                                                    // four days before yesterday at 00:00 for the alert
                                                    // to fire.
                                                    if (lastDeviceMovementDate < startDateValidation.AddDays(1))
                                                    {
                                                        needToSendEmails(dtAlerts.Rows[idx], DateTime.Now, "", "", "", "", "", false, false);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            catch
                            {
                            }

                            // Runs after the empty catch, so even a failure moves the row to the
                            // next day.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);
                        }
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f35") //MovimentFailure - Negative work hours 
                        {
                            try
                            {
                                // Repeats the fingerprint check made at the start of the loop,
                                // this time inside the branch.
                                if(onlySendIfEmployeeHasFingerPrint)
                                {
                                    DataTable dtEmployeeFingerprint = _logic.DbMethods.GetEmployeeFingerPrint(idEmployees);
                                    if (dtEmployeeFingerprint == null || dtEmployeeFingerprint.Rows.Count == 0)
                                    {
                                        // continue moves to the next alert row without running the
                                        // lastProcess update at the end of this branch, so this
                                        // row keeps its previous value.
                                        continue;
                                    }
                                }

                                // Holidays and days without a schedule are skipped.
                                if (!_logic.Core.VerifyHolidays(yesterday, idEmployees, out _, out _) &&
                                    _logic.Core.HasEmployeeSchedule(idEmployees, yesterday, out DataTable dtSchedules, out _, out _))
                                {
                                    // Rows[0] is read without a row-count check; an empty schedule
                                    // table throws, and the catch below logs it.
                                    DateTime startOfDay = Convert.ToDateTime(dtSchedules.Rows[0]["startOfDay"]);
                                    DateTime endOfDay = Convert.ToDateTime(dtSchedules.Rows[0]["endOfDay"]);

                                    //get all moviments, including half-day and list approved moviments
                                    DataTable dtMoviments = _logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval(idEmployees, startOfDay, endOfDay);

                                    // Unlike the other no-movement branch, a null result here also
                                    // sends the alert.
                                    if (dtMoviments == null || dtMoviments.Rows.Count == 0)
                                    {
                                        needToSendEmails(dtAlerts.Rows[idx], yesterday, "", "", "", "", "", false, false);
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error processing alert MovimentFailure, employee id: {idEmployees}, message: {ex.Message}", ex);
                            }
                            // Runs whether the check succeeded or threw, unless the continue above
                            // was taken.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), newLastProcess);

                        }
                    }
                    else
                    {
                        // Rows that needToExecute declined store the pass time as lastProcess.
                        _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[idx]["idEmployeesAlerts"].ToString(), dtNotProcess);//processar no dia seguinte
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs only the failure that ended the loop; any rows that come after it wait for
                // a later call.
                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error process alerts: {ex.Message}", ex);
            }
        }    
    }
}
