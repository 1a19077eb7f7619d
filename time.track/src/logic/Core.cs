using System;
using System.Data;
using time.track.utils;

namespace time.track.logic
{
    /// <summary>
    /// The attendance rules the alerts rest on: holidays, schedules, vacations and closing days.
    /// </summary>
    public class Core
    {
        private const string AutomaticExitMovementType = "15fdeb65-f005-4af2-bce3-b65007b2044a";

        private readonly DbMethods _dbMethods;

        public Core(DbMethods dbMethods)
        {
            _dbMethods = dbMethods;
        }

        /// <summary>
        /// True when the day is a holiday, with whether it is a half day and its description.
        /// </summary>
        public bool VerifyHolidays(DateTime date, string idEmployees, out bool halfDay, out string description)
        {
            halfDay = false;
            description = "";
            DataTable dtHolidays = _dbMethods.getHolidays(date);
            if (dtHolidays == null || dtHolidays.Rows.Count == 0)
            {
                return false;
            }
            halfDay = Convert.ToBoolean(dtHolidays.Rows[0]["halfDay"]);
            description = dtHolidays.Rows[0]["description"].ToString();
            return true;
        }

        public bool GetHolidayFromWorkResume(DataRow drWorkResume, DateTime date, string idEmployees)
        {
            return VerifyHolidays(date, idEmployees, out _, out _);
        }

        /// <summary>
        /// The schedule in force on the day, with startOfDay and endOfDay set from the day and the
        /// schedule's hours; the end falls on the next day when it is not after the start.
        /// </summary>
        public bool HasEmployeeSchedule(string idEmployees, DateTime date, out DataTable dtSchedules, out bool option, out string text)
        {
            option = false;
            text = "";
            dtSchedules = _dbMethods.GetEmployeeScheduleFromDate(idEmployees, date.Date);
            if (dtSchedules == null || dtSchedules.Rows.Count == 0)
            {
                return false;
            }
            while (dtSchedules.Rows.Count > 1)
            {
                dtSchedules.Rows.RemoveAt(1);
            }
            DataRow drSchedule = dtSchedules.Rows[0];
            DateTime startOfDay = date.Date + TimeOfDay(drSchedule["startHour"]);
            DateTime endOfDay = date.Date + TimeOfDay(drSchedule["endHour"]);
            if (endOfDay <= startOfDay)
            {
                endOfDay = endOfDay.AddDays(1);
            }
            dtSchedules.Columns.Add("startOfDay", typeof(DateTime));
            dtSchedules.Columns.Add("endOfDay", typeof(DateTime));
            drSchedule["startOfDay"] = startOfDay;
            drSchedule["endOfDay"] = endOfDay;
            return true;
        }

        public bool IsEmployeeOnVacations(string idEmployees, DateTime date, out int vacations)
        {
            DataTable dtVacations = _dbMethods.getEmployeeVacationsByPeriod(idEmployees, date.Date, date.Date.AddDays(1).AddSeconds(-1));
            vacations = dtVacations == null ? 0 : dtVacations.Rows.Count;
            return vacations > 0;
        }

        /// <summary>
        /// When the last movement of the interval is an entry, records an exit at the end of the
        /// schedule's day.
        /// </summary>
        public void AutomaticCloseDays(string idEmployees, DateTime date, DataTable dtMoviments, DataTable dtSchedules, DateTime startDate, DateTime endDate, bool option)
        {
            if (Shared.IsEntryMovement(dtMoviments.Rows[dtMoviments.Rows.Count - 1]["idMovimentsType"].ToString()))
            {
                _dbMethods.AddMoviment(idEmployees, Convert.ToDateTime(dtSchedules.Rows[0]["endOfDay"]), AutomaticExitMovementType);
            }
        }

        private static TimeSpan TimeOfDay(object hour)
        {
            return hour == DBNull.Value ? TimeSpan.Zero : Convert.ToDateTime(hour).TimeOfDay;
        }
    }
}
