/*
 * Tests the CheckData job end to end. Each test rebuilds the test database from SQL made by the
 * Customer and Priority helpers and runs one check through TestSupport.RunCheck. It then asserts
 * on the captured log and on the PriorityCustomers and PriorityCustomersHistory rows. All tests
 * share one database, so they run one at a time and each reset wipes what the last test left.
 */
using System.Collections.Generic;

using RALRIZA.BrimeNex.Priority.Entities.Enums;
using Xunit;

using static RALRIZA.BrimeNex.Priority.Entities.Enums.AvailabilityLevelTypesEnum;
using static RALRIZA.BrimeNex.Priority.Entities.Enums.AvailabilityTypeEnum;

namespace RALRIZA.BrimeNex.Priority.Tests
{
    /// <summary>
    /// The CheckData job against the test database, checked as of TestSupport.CheckDate (2026-06-16).
    /// </summary>
    public class PriorityCheckDataTests
    {
        /// <summary>
        /// A lastupdated value well before CheckDate; the customers given a recent value instead
        /// (C3, C5) come out differently.
        /// </summary>
        private const string cOld = "2026-01-01";

        /// <summary>
        /// Customer C{id}, new-customer flag set, with calls of the given minutes on the 2nd of June, May, April and March (0: none).
        /// </summary>
        private static string Customer(int id, string lastUpdated, int quota, params int[] minutes)
        {
            string sql = $"INSERT INTO Customers (Id, subscrid, IsNewCustomer, lastupdated, QuotaMinuts) VALUES ({id}, 'C{id}', 1, '{lastUpdated}', {quota});";
            // Index i goes to month 6 - i, padded to two digits, so index 0 is CheckDate's month
            // and index 3 is three months earlier. A 0 leaves that month with no call at all.
            for (int i = 0; i < minutes.Length; i++)
            {
                if (minutes[i] > 0)
                {
                    sql += $"INSERT INTO Calls (CustomerId, CallDate, TimeToDebit) VALUES ({id}, '2026-{6 - i:00}-02 10:00', {minutes[i]});";
                }
            }

            return sql;
        }

        /// <summary>
        /// lastChange goes into the SQL unquoted, so a caller may pass an expression such as now()
        /// - interval '1 day'. PriorityContractId is always 3 here, unlike the 7 the job writes.
        /// </summary>
        private static string Priority(int id, AvailabilityTypeEnum code, AvailabilityLevelTypesEnum level, string table = "PriorityCustomers", string lastChange = "'2026-05-01'")
        {
            return $"INSERT INTO {table} (Id, AvailabilityCode, AvailabilityLevel, WasSiteCheckedManually, PriorityContractId, LastChange) VALUES ({id}, {(int)code}, {(int)level}, false, 3, {lastChange});";
        }

        /// <summary>
        /// C2 has 150 minutes this month against a quota of 100 and a seeded priority; C1 and C3
        /// have neither calls nor priority.
        /// </summary>
        private static readonly string cJobData =
            Customer(1, "2026-06-01", 100) + Customer(2, cOld, 100, 150) + Customer(3, "2026-06-01", 100) + Priority(2, InsufficientGoodCredit, CurrentQuota80);

        [Fact]
        public void OneTimeCheck_WritesNewPriorityAndPreviousOneToHistory()
        {
            TestSupport.ResetDatabase(cJobData);

            string log = TestSupport.RunCheck(checkClients: "C1,C2");

            Assert.Contains("Calc Customers Priority: Success[2]; Errors:[0]. Changed:[2]", log);
            // 2 is NewCustomerAI and 9 is GeneralQuotaExhausted; 7 is the ServiceOperationUser set
            // by RunCheck, and the time is CheckDate.
            Assert.Equal(new List<string> { "1|2|3|7|06/16/2026 12:00:00", "2|9|6|7|06/16/2026 12:00:00" },
                TestSupport.Query("SELECT Id, AvailabilityCode, AvailabilityLevel, PriorityContractId, LastChange FROM PriorityCustomers ORDER BY Id"));
            // C1 had no row, so its history holds UnKnown, level 1, contract 0 and the minimum
            // date; C2's keeps its seeded values.
            Assert.Equal(new List<string> { "1|1|1|0|01/01/1900 00:00:00", "2|5|12|3|05/01/2026 00:00:00" },
                TestSupport.Query("SELECT Id, AvailabilityCode, AvailabilityLevel, PriorityContractId, LastChange FROM PriorityCustomersHistory ORDER BY Id"));
        }

        [Fact]
        public void FailedWrite_IsCountedAsErrorAndLogged()
        {
            TestSupport.ResetDatabase(cJobData + "DROP TABLE PriorityCustomersHistory;");

            string log = TestSupport.RunCheck(checkClients: "C2");

            Assert.Contains("Calc for Customer[2] failed:", log);
            Assert.Contains("Customers Data Error.", log);
        }

        [Fact]
        public void ReadOnlyCheck_ComputesAndWritesNothing()
        {
            TestSupport.ResetDatabase(cJobData);

            string log = TestSupport.RunCheck(isDbReadOnly: true);

            Assert.Contains("Calc Customers Priority: Success[3]; Errors:[0]. Changed:[3]", log);
            // Contract 7 marks rows this run would write, so an empty result means neither table
            // changed.
            Assert.Empty(TestSupport.Query("SELECT Id FROM PriorityCustomers WHERE PriorityContractId = 7 UNION ALL SELECT Id FROM PriorityCustomersHistory"));
        }

        [Fact]
        public void SpecialTypesNewCustomersAndWeekLetPeriod()
        {
            // C1 is Blocked; C2 lacks the new-customer flag; C3 and C5 are recent; C4 is old with
            // NewCustomerAI; C6 to C8 are in WeekLetPeriod, C7 with a day-old history entry.
            TestSupport.ResetDatabase(
                Customer(1, cOld, 100) + Priority(1, Blocked, CurrentQuota80) +
                Customer(2, cOld, 100) + "UPDATE Customers SET IsNewCustomer = 0 WHERE Id = 2;" +
                Customer(3, "2026-06-01", 100) +
                Customer(4, cOld, 100, 30, 90, 90, 90) + Priority(4, NewCustomerAI, CurrentNewCustomerAI) +
                Customer(5, "2026-05-01", 100, 30, 90, 90, 90) + Priority(5, NewCustomerAI, CurrentNewCustomerAI) +
                Customer(6, cOld, 100) + Priority(6, WeekLetPeriod, Indeterminite) + Priority(6, BadCredit, CurrentQuota80, "PriorityCustomersHistory") +
                Customer(7, cOld, 100) + Priority(7, WeekLetPeriod, CurrentQuota80) + Priority(7, BadCredit, CurrentQuota80, "PriorityCustomersHistory", "now() - interval '1 day'") +
                Customer(8, cOld, 100) + "UPDATE Customers SET IsNewCustomer = 0 WHERE Id = 8;" + Priority(8, WeekLetPeriod, NotFoundPriority) + Priority(8, BadCredit, CurrentQuota80, "PriorityCustomersHistory"));

            TestSupport.RunCheck();

            Assert.Equal(new List<string> { "C1|Blocked|NotFoundPriority", "C2|Good|NotFoundPriority", "C3|NewCustomerAI|CurrentNewCustomerAI",
                "C4|InsufficientGoodCredit|CurrentQuota80", "C5|NewCustomerAI|CurrentNewCustomerAI", "C6|BadCredit|GetPrevValue", "C7|WeekLetPeriod|CurrentQuota80",
                "C8|Good|NotFoundPriority" },
                TestSupport.Priorities());
            // After the three seeded rows, the job appends rows for C1, C3, C4, C6 and C8, each
            // with the code held before the run. C3 had none and gets UnKnown; C2, C5 and C7 get
            // no row.
            Assert.Equal(new List<string> { "6|6", "7|6", "8|6", "1|10", "3|1", "4|2", "6|8", "8|8" },
                TestSupport.Query("SELECT Id, AvailabilityCode FROM PriorityCustomersHistory ORDER BY HistoryId"));
        }

        [Fact]
        public void QuotaOfThisMonthAndOverQuotaInPreviousMonths()
        {
            // Calls are listed newest first. C3 passes quota one month back, C4 two, C5 three, and
            // C6 in two months. C8's only call comes the day before CheckDate.
            TestSupport.ResetDatabase(
                Customer(1, cOld, 0, 10) + Customer(2, cOld, 100, 150) + Customer(3, cOld, 100, 50, 130) + Customer(4, cOld, 100, 50, 90, 130) +
                Customer(5, cOld, 100, 50, 90, 90, 130) + Customer(6, cOld, 100, 50, 110, 110, 90) + Customer(7, cOld, 100, 61, 90, 90, 90) +
                Customer(8, cOld, 100) + "INSERT INTO Calls (CustomerId, CallDate, TimeToDebit) VALUES (8, '2026-06-15 15:00', 150);");

            TestSupport.RunCheck();

            // For example, C2, with 150 of 100 in the check month, gives CurrentQuota100. C3, with
            // 130 one month back, gives N1_Quota120, while C5, with 130 three months back, gives
            // only InsufficientGoodCredit.
            Assert.Equal(new List<string> { "C1|WeekLet|QuotaZero", "C2|GeneralQuotaExhausted|CurrentQuota100", "C3|GeneralQuotaExhausted|N1_Quota120",
                "C4|WeekLet|N2_Quota120", "C5|InsufficientGoodCredit|N3_Quota120", "C6|WeekLet|N3_WeekLet", "C7|GeneralQuotaExhausted|CurrentQuota120",
                "C8|GeneralQuotaExhausted|CurrentQuota100" },
                TestSupport.Priorities());
        }

        [Fact]
        public void UnderQuotaRulesAndMonthsWithoutCalls()
        {
            // C1 to C4 stay at or below quota with different months; C5 has no calls one month
            // back; C6 has no calls and an existing BadCredit priority.
            TestSupport.ResetDatabase(
                Customer(1, cOld, 100, 30, 90, 90, 90) + Customer(2, cOld, 100, 50, 50, 50, 90) + Customer(3, cOld, 100, 50, 50, 50, 50) +
                Customer(4, cOld, 100, 50, 90, 100, 100) + Customer(5, cOld, 100, 50, 0, 100, 100) + Customer(6, cOld, 100) + Priority(6, BadCredit, N3_Quota80));

            string log = TestSupport.RunCheck();

            // C3, with 50 of 100 in all four months, gets BadCredit; C2, the same but with 90
            // three months back, gets InsufficientGoodCredit.
            Assert.Equal(new List<string> { "C1|InsufficientGoodCredit|CurrentQuota80", "C2|InsufficientGoodCredit|N2_Quota80", "C3|BadCredit|N3_Quota80",
                "C4|BadCredit|N3_Quota80_100", "C5|NewCustomerAI|N1_NoCalls", "C6|BadCredit|N3_Quota80" },
                TestSupport.Priorities());
            // C6's priority stays as seeded, so no history row is written for it.
            Assert.Empty(TestSupport.Query("SELECT Id FROM PriorityCustomersHistory WHERE Id = 6"));
            Assert.Contains("Calls EMPTY Data for Customer[6][C6]", log);
        }
    }
}
