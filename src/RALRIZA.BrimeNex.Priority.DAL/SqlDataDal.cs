/*
 * Holds the SQL of the priority service on top of SqlBaseDal. It reads customers, current
 * priorities, the newest history row and per-customer call totals. It writes a priority both to
 * the current table and to the history table. The two writes share one column list, one
 * placeholder list and one parameter builder, so both tables receive the same six values in the
 * same order.
 */
using System;
using System.Data;

namespace RALRIZA.BrimeNex.Priority.DAL
{
    /// <summary>
    /// The queries of the priority service.
    /// </summary>
    public class SqlDataDal : SqlBaseDal
    {
        #region Const
        /// <summary>
        /// The order must line up position by position with cPriorityValues. The SELECTs reuse this
        /// list, so their columns come back in the order of TableFields.Tables.PriorityCustomers.
        /// </summary>
        private const string cPriorityColumns = "Id, AvailabilityCode, AvailabilityLevel, WasSiteCheckedManually, PriorityContractId, LastChange";
        private const string cPriorityValues = "@id, @code, @level, @manually, @user, @date";
        #endregion

        public SqlDataDal(string connString, int timeout)
            : base(connString, timeout)
        {
        }

        public DataTable GetAllCustomers()
        {
            return ExecuteTable("SELECT Id, subscrid, IsNewCustomer, lastupdated FROM Customers ORDER BY Id");
        }

        public DataTable GetAllPriorities()
        {
            return ExecuteTable("SELECT " + cPriorityColumns + " FROM PriorityCustomers");
        }

        /// <summary>
        /// The newest history row of the customer.
        /// </summary>
        public DataTable GetFromHistory(int id)
        {
            // Sorting by HistoryId descending with LIMIT 1 keeps the row with the highest
            // HistoryId; an id with no history gives an empty table.
            return ExecuteTable("SELECT " + cPriorityColumns + " FROM PriorityCustomersHistory WHERE Id = @id ORDER BY HistoryId DESC LIMIT 1", ("id", id));
        }

        /// <summary>
        /// The customer's quota, minutes to debit and count of calls between the dates; no row without calls.
        /// </summary>
        public DataTable GetReportCalcDataBySubscriber(int id, DateTime from, DateTime to)
        {
            // BETWEEN includes both dates. COUNT(*) counts the joined call rows. Because the join
            // is inner, a customer with no calls in the range yields zero rows rather than a count
            // of 0.
            return ExecuteTable(
                "SELECT c.QuotaMinuts, SUM(k.TimeToDebit) AS TotalTimeToDebit, COUNT(*) AS TotalCalls " +
                "FROM Customers c JOIN Calls k ON k.CustomerId = c.Id " +
                "WHERE c.Id = @id AND k.CallDate BETWEEN @from AND @to GROUP BY c.QuotaMinuts",
                ("id", id), ("from", from), ("to", to));
        }

        public void SetCustomerPriority(int id, int priority, int level, int operationUser, DateTime date, bool wasSiteCheckedManually)
        {
            // Upsert keyed on Id: a new id inserts a row, and an existing id has the other five
            // columns overwritten with the same parameter values.
            ExecuteNonQuery(
                "INSERT INTO PriorityCustomers (" + cPriorityColumns + ") VALUES (" + cPriorityValues + ") " +
                "ON CONFLICT (Id) DO UPDATE SET AvailabilityCode = @code, AvailabilityLevel = @level, " +
                "WasSiteCheckedManually = @manually, PriorityContractId = @user, LastChange = @date",
                PriorityParameters(id, priority, level, operationUser, date, wasSiteCheckedManually));
        }

        public void SetCustomerPriorityHistory(int id, int priority, int level, int operationUser, DateTime date, bool wasSiteCheckedManually)
        {
            // Plain insert with no conflict clause, so every call adds a new history row.
            ExecuteNonQuery(
                "INSERT INTO PriorityCustomersHistory (" + cPriorityColumns + ") VALUES (" + cPriorityValues + ")",
                PriorityParameters(id, priority, level, operationUser, date, wasSiteCheckedManually));
        }

        private static (string, object)[] PriorityParameters(int id, int priority, int level, int operationUser, DateTime date, bool wasSiteCheckedManually)
        {
            return new (string, object)[] { ("id", id), ("code", priority), ("level", level), ("manually", wasSiteCheckedManually), ("user", operationUser), ("date", date) };
        }
    }
}
