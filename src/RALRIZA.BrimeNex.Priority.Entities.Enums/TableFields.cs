/*
 * Nested enums whose member names match the columns returned by SqlDataDal. In Customers and
 * PriorityCustomers the member order also follows the order of the SELECT lists.
 */
namespace RALRIZA.BrimeNex.Priority.Entities.Enums
{
    /// <summary>
    /// Columns of the data layer's results.
    /// </summary>
    public static class TableFields
    {
        public static class Tables
        {
            public enum Customers
            {
                Id,
                subscrid,
                IsNewCustomer,
                lastupdated,
            }

            public enum PriorityCustomers
            {
                Id,
                AvailabilityCode,
                AvailabilityLevel,
                WasSiteCheckedManually,
                PriorityContractId,
                LastChange,
            }

            /// <summary>
            /// The member names match the column and the two aliases returned by
            /// GetReportCalcDataBySubscriber.
            /// </summary>
            public enum SP_CopyRptCallsCalculate
            {
                QuotaMinuts,
                TotalTimeToDebit,
                TotalCalls,
            }
        }
    }
}
