/*
 * Reads one employee's extra-hour rows for a date period through the client's Logic; the other
 * classes here keep no fields.
 */
using System;
using System.Data;

namespace time.track.logic
{
    public class SAP
    {
        private readonly Logic _logic;

        public SAP(Logic logic)
        {
            _logic = logic;
        }

        /// <summary>
        /// The employee's extra-hour rows of the period, each with its quantity.
        /// </summary>
        public DataTable getExtraHours(string idEmployee, DateTime startDate, DateTime endDate)
        {
            DataSet ds = _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, startDate, endDate);
            // Only the first table of the data set is returned, and a null data set gives null.
            return ds == null ? null : ds.Tables[0];
        }
    }

    public class Drarilin
    {
        public Drarilin(Logic logic)
        {
        }
    }

    public class Primavera
    {
    }
}
