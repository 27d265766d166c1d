/*
 * Recalculates each customer's availability code and check level from the stored priority, the
 * customer row and monthly call reports that compare debited minutes with quota minutes. Prologue
 * picks the data provider from the read-only setting. DataCheckProcedure then fixes the run's
 * reference time, loads every stored priority once into _currentPriorities, and passes each
 * customer row to CalcPriorityBySubscriber. That method keeps special codes and handles the
 * WeekLetPeriod and new-customer states; otherwise it runs an ordered series of quota tests where
 * the first match wins. When the result differs from the stored values, it writes the new priority
 * and, where the customer already had one, a history record of the replaced values.
 */
namespace RALRIZA.BrimeNex.Priority.BL.Service
{
    using RALRIZA.BrimeNex.Priority.Common;
    using RALRIZA.BrimeNex.Priority.Entities.Entities;
    using RALRIZA.BrimeNex.Priority.Entities.Enums;
    using RALRIZA.Common;
    using RALRIZA.Common.Logger;
    using RALRIZA.Common.Logger.Logging;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// The private fields are refilled on every DataCheckProcedure call and read by
    /// CalcPriorityBySubscriber, so all customers of one run share the same reference time,
    /// operation user and priority snapshot.
    /// </summary>
    public class PriorityCheckData : WrkThreadSvc
    {
        /// <summary>
        /// Days a customer stays in WeekLetPeriod, counted from the last history change, before the
        /// earlier code is restored.
        /// </summary>
        private const int TWO_WEEKS = 14;
        /// <summary>
        /// Days after the customer row's lastupdated value during which an UnKnown customer becomes
        /// NewCustomerAI and a NewCustomerAI customer keeps that code.
        /// </summary>
        private const int DAYS_NEW_CUSTOMER = 90;


        /// <summary>
        /// Summary of used categories
        /// </summary>
        [DebuggerDisplay("QuotaMinuts(100%): {QuotaMinuts}; TotalTimeToDebit(Current):{TotalTimeToDebit}; TotalCalls:{TotalCalls}")]
        public class RepObject
        {
            public int QuotaMinuts { get; set; }
            public decimal TotalTimeToDebit { get; set; }
            public int TotalCalls { get; set; }

            public RepObject()
            {
                this.QuotaMinuts = 0;
                this.TotalTimeToDebit = 0;
                this.TotalCalls = 0;
            }

            /// <summary>
            /// Reads only the first row. An empty table yields zero quota, zero debited time and
            /// zero calls, and the threshold tests then treat that month accordingly: for example 0
            /// &gt; 0 * 1.2 is false, so an empty month never counts as over quota.
            /// </summary>
            public static RepObject LoadFromTable(DataTable table)
            {
                RepObject repObject = new RepObject();
                if (table.Rows.Count > 0)
                {
                    DataRow row = table.Rows[0];
                    repObject.QuotaMinuts = StaticMethods.setValue<int>(row, TableFields.Tables.SP_CopyRptCallsCalculate.QuotaMinuts.ToString(), 0);
                    repObject.TotalTimeToDebit = StaticMethods.setValue<decimal>(row, TableFields.Tables.SP_CopyRptCallsCalculate.TotalTimeToDebit.ToString(), 0M);
                    repObject.TotalCalls = StaticMethods.setValue<int>(row, TableFields.Tables.SP_CopyRptCallsCalculate.TotalCalls.ToString(), 0);
                }
                return repObject;
            }
        }

        private PriorityDataProviderBL _dataProvider;
        private DateTime _currentDateTime;
        private int _operationUser;
        private Dictionary<int, AvailabilityElement> _currentPriorities;

        /// <summary>
        /// Codes that are kept as they are: a customer holding one skips the quota tests and gets
        /// level NotFoundPriority. Good is included, so restoring Good from WeekLetPeriod also ends
        /// the calculation.
        /// </summary>
        private static readonly AvailabilityTypeEnum[] cSpecialPriorityTypes = new AvailabilityTypeEnum[] {
            AvailabilityTypeEnum.Blocked,
            AvailabilityTypeEnum.Suspended,
            AvailabilityTypeEnum.HighRisk,
            AvailabilityTypeEnum.Error,
            AvailabilityTypeEnum.Bankrupt,
            AvailabilityTypeEnum.Good,
            AvailabilityTypeEnum.VIP,
            AvailabilityTypeEnum.ManualSet,
        };

        /// <summary>
        /// Indexes into recsPrevMonths: 0, 1 and 2 hold the reports that start one, two and three
        /// months before the current month start.
        /// </summary>
        private enum NPrevMonths
        {
            PrevFirst, PrevSecond, PrevThrid
        }


        public PriorityCheckData(string name, MethodEnum opCode, SvcConfig config) : base(name, config)
        {
            LogHelper.SetClassDerived(this);
            this._operationName = name;
            this._opCode = opCode;
        }


        protected override bool Prologue(object param)
        {
            // Only the text true, in any letter case, counts as read-only, and the provider is
            // requested with the negated flag. _dataProvider is assigned only here and is used by
            // both calculation methods.
            bool isDbReadOnly = SingletonT<AppConfiguration>.Instance.GetAppConfig("IsDbReadOnly").ToLower() == Boolean.TrueString.ToLower();
            this._dataProvider = AbstractDataProvider.GetDataProvider(!isDbReadOnly);
            return base.Prologue(param);
        }

        /// <summary>
        /// Returns true when at least one customer was calculated successfully; result receives the
        /// summary text.
        /// </summary>
        protected override bool DataCheckProcedure(string name, ref string result)
        {
            string vFunc = MethodBase.GetCurrentMethod().Name;
            bool res = false;
            int recError = 0;
            int customerSuccess = 0;
            int changedPriority = 0;
            logHelper.PrintLine(vFunc, LogStatus.LOGSYSTEM, "Data Process. Begin.");

            //Current
            this._currentDateTime = DateTime.Now.ToLocalTime();
            string[] arrCheckClients = null;
            if (SingletonT<AppConfiguration>.Instance.GetAppConfig("IsDebugCurrentDateTime").ToLower() == Boolean.TrueString.ToLower())
            {
                //Only for debug!!!
                string dbgDateTime = SingletonT<AppConfiguration>.Instance.GetAppConfig("DebugCurrentDateTime");
                // Replaces the reference time with the configured debug value. TryParseExact
                // always assigns its out argument, so a value that doesn't match the exact pattern
                // leaves DateTime.MinValue here.
                DateTime.TryParseExact(dbgDateTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out this._currentDateTime);

                string dbgCheckClients = SingletonT<AppConfiguration>.Instance.GetAppConfig("DebugCheckClients", string.Empty);
                if (!string.IsNullOrEmpty(dbgCheckClients))
                {
                    // When the debug list is set, only customers whose subscrid equals one of
                    // these comma-, semicolon- or pipe-separated entries are processed; for
                    // example A1;B2 limits the run to two subscribers.
                    arrCheckClients = dbgCheckClients.Split(new char[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }

            //Operation user
            Int32.TryParse(SingletonT<AppConfiguration>.Instance.GetAppConfig("ServiceOperationUser", "0"), out this._operationUser);

            // Loaded once before the loop, so every customer is compared with the priority stored
            // at the start of the run, keyed by customer id. _operationUser stays 0 if its setting
            // isn't an integer.
            this._currentPriorities = this._dataProvider.GetAllPriorities();

            DataTable tblCustomers = this._dataProvider.GetAllCustomers();
            // With no customers, res stays false and result keeps whatever the caller passed in.
            if (tblCustomers.Rows.Count > 0)
            {
                foreach (DataRow row in tblCustomers.Rows)
                {
                    int custId = StaticMethods.setValue<int>(row, TableFields.Tables.Customers.Id.ToString(), 0);
                    // Filtering applies only in debug mode, since arrCheckClients is set nowhere
                    // else.
                    if (null != arrCheckClients)
                    {
                        string subscrid = StaticMethods.setValue<string>(row, TableFields.Tables.Customers.subscrid.ToString(), string.Empty);
                        if (arrCheckClients.Count(p => p == subscrid) == 0)
                            continue;
                    }

                    ChangeCalcStatusEnum chStatus = ChangeCalcStatusEnum.NONE;
                    // Rows without a positive id are logged but are counted neither as a success
                    // nor as an error.
                    if (custId > 0)
                    {
                        bool isCalculated = this.CalcPriorityBySubscriber(custId, row, out chStatus);
                        // A false return counts as an error even when the priority was written, as
                        // happens when an exception follows the write or when the current-month
                        // report is empty.
                        if (true == isCalculated)
                        {
                            customerSuccess++;
                            if (chStatus == ChangeCalcStatusEnum.CHANGED)
                                changedPriority++;
                        }
                        else
                        {
                            recError++;
                        }
                    }
                    else
                    {
                        logHelper.PrintLine(vFunc, LogStatus.LOGERROR, string.Format("Record Data Error. ID[{0}]", custId));
                    }
                }

                // For example, 40 successes, 2 errors and 5 changes give Success[40]; Errors:[2].
                // Changed:[5]. The text is replaced when no customer succeeded.
                result = String.Format("Calc Customers Priority: Success[{0}]; Errors:[{1}]. Changed:[{2}]", customerSuccess, recError, changedPriority);

                if (customerSuccess > 0)
                    res = true;
                else
                    result = "Customers Data Error.";

            }

            logHelper.PrintLine(vFunc, LogStatus.LOGSYSTEM, "Data Process. End.");

            return res;
        }


        /// <summary>
        /// Returns true when a rule produced a result. resultStatus becomes CHANGED or NEW only
        /// when the priority is written; otherwise it stays NONE.
        /// </summary>
        private bool CalcPriorityBySubscriber(int custId, DataRow row, out ChangeCalcStatusEnum resultStatus)
        {
            string vFunc = MethodBase.GetCurrentMethod().Name;
            resultStatus = ChangeCalcStatusEnum.NONE;
            bool res = false;

            bool hasSpecialPriority = false;
            AvailabilityTypeEnum calcAvailability = AvailabilityTypeEnum.Undefined;
            AvailabilityLevelTypesEnum calcLevel = AvailabilityLevelTypesEnum.Indeterminite;

            try
            {
                // A missing IsNewCustomer value is treated as 1, so the customer counts as new.
                int isNewCustomer = StaticMethods.setValue<int>(row, TableFields.Tables.Customers.IsNewCustomer.ToString(), 1);
                string subscrid = StaticMethods.setValue<string>(row, TableFields.Tables.Customers.subscrid.ToString(), "");
                // A missing lastupdated becomes DateTime.MinValue, so both 90-day tests treat the
                // customer as past that window.
                DateTime lastUpdated = StaticMethods.setValue<DateTime>(row, TableFields.Tables.Customers.lastupdated.ToString(), DateTime.MinValue);

                ChangeCalcStatusEnum chStatus = ChangeCalcStatusEnum.NONE;

                logHelper.PrintLine(vFunc, LogStatus.LOGSYSTEM, string.Format("Calc for Customer[{0}][{1}]. Begin.", custId, subscrid));

                //Check Current Priority
                AvailabilityElement currentPriority = null;
                if (this._currentPriorities.ContainsKey(custId))
                    currentPriority = this._currentPriorities[custId];
                else
                {
                    // Customers with no stored priority start from UnKnown if new and Good
                    // otherwise, with level NotFoundPriority and status NEW. These defaults then
                    // go through the same checks as stored priorities.
                    currentPriority = new AvailabilityElement(custId, (isNewCustomer == 1) ? AvailabilityTypeEnum.UnKnown : AvailabilityTypeEnum.Good, AvailabilityLevelTypesEnum.NotFoundPriority, false, 0, DateTime.MinValue);
                    calcAvailability = currentPriority.AvailabilityCode;
                    calcLevel = currentPriority.LevelCheckResult;
                    chStatus = ChangeCalcStatusEnum.NEW;
                }
                // Captured before SetPriorityCode may alter currentPriority, so the comparison and
                // the history record both use the code held at the start.
                AvailabilityTypeEnum prevAvailability = currentPriority.AvailabilityCode;

                //Check Week Let
                if (currentPriority.AvailabilityCode == AvailabilityTypeEnum.WeekLetPeriod)
                {
                    HistoryElement history = this._dataProvider.GetFromHistory(custId);
                    // This check reads the system clock rather than _currentDateTime, so the debug
                    // date has no effect on it.
                    DateTime toCheckDate = DateTime.Now.ToLocalTime();
                    // Example: last change on the 1st and today the 20th gives 1 + 14 = 15 < 20,
                    // so the code is restored. New customers get the history code, or UnKnown when
                    // it's Undefined; others always get Good. Because Good is a special type, the
                    // next block then keeps it, and the comparison marks it CHANGED since
                    // prevAvailability is still WeekLetPeriod.
                    if (history.LastChange.AddDays(TWO_WEEKS) < toCheckDate)
                    {
                        if (history.AvailabilityCode != AvailabilityTypeEnum.Undefined)
                            currentPriority.SetPriorityCode((isNewCustomer == 1) ? history.AvailabilityCode : AvailabilityTypeEnum.Good);
                        else
                            currentPriority.SetPriorityCode((isNewCustomer == 1) ? AvailabilityTypeEnum.UnKnown : AvailabilityTypeEnum.Good);

                        calcLevel = AvailabilityLevelTypesEnum.GetPrevValue;
                        calcAvailability = currentPriority.AvailabilityCode;
                        chStatus = ChangeCalcStatusEnum.CHANGED;
                    }
                    else
                    {
                        // Within the two weeks, the code and level are kept and the quota tests
                        // are skipped.
                        calcAvailability = currentPriority.AvailabilityCode;
                        calcLevel = currentPriority.LevelCheckResult;
                        hasSpecialPriority = true;
                        res = true;
                    }
                }


                //Check Special Types
                if (cSpecialPriorityTypes.Count(p => p == currentPriority.AvailabilityCode) > 0)
                {
                    hasSpecialPriority = true;
                    if (chStatus != ChangeCalcStatusEnum.NEW)
                        chStatus = ChangeCalcStatusEnum.CONSTANT;

                    calcAvailability = currentPriority.AvailabilityCode;
                    calcLevel = AvailabilityLevelTypesEnum.NotFoundPriority;
                    res = true;
                }


                if (!hasSpecialPriority)
                {
                    bool is2NewCustomers = false;
                    // Every path through the body ends in break, so it runs once; the loop only
                    // lets the first matching rule skip the remaining tests.
                    while (!is2NewCustomers)
                    {
                        //Check NewCustomerAI
                        if (currentPriority.AvailabilityCode == AvailabilityTypeEnum.UnKnown)
                        {
                            // Example: lastupdated 10 days before the reference time gives 10 ≤
                            // 90, so the customer becomes NewCustomerAI. Past the window, an
                            // UnKnown customer goes on to the quota tests.
                            if (lastUpdated.AddDays(DAYS_NEW_CUSTOMER) >= this._currentDateTime)
                            {
                                calcAvailability = AvailabilityTypeEnum.NewCustomerAI;
                                calcLevel = AvailabilityLevelTypesEnum.CurrentNewCustomerAI;
                                chStatus = ChangeCalcStatusEnum.CHANGED;
                                res = true;
                                break;
                            }
                        }


                        //Check NewCustomerAI
                        if (currentPriority.AvailabilityCode == AvailabilityTypeEnum.NewCustomerAI)
                        {
                            // An expired NewCustomerAI customer becomes UnKnown with level
                            // ChangeToNoneFromAI. There is no break here, so the quota tests below
                            // can still replace both values.
                            if (lastUpdated.AddDays(DAYS_NEW_CUSTOMER) < this._currentDateTime)
                            {
                                calcAvailability = AvailabilityTypeEnum.UnKnown;
                                calcLevel = AvailabilityLevelTypesEnum.ChangeToNoneFromAI;
                                chStatus = ChangeCalcStatusEnum.CHANGED;
                            }
                            else
                            {
                                calcAvailability = currentPriority.AvailabilityCode;
                                calcLevel = currentPriority.LevelCheckResult;
                                res = true;
                                break;
                            }
                        }


                        //Get subscriber calls
                        DateTime calculateFromDate = this._currentDateTime.AddDays(-1 * (this._currentDateTime.Day - 1));
                        // Together these steps subtract the elapsed days, hours, minutes and
                        // seconds from the reference time. For example, the 15th at 10:20:30.250
                        // becomes the 1st at 00:00:00.250, since milliseconds are kept.
                        calculateFromDate = calculateFromDate.AddHours(-1 * this._currentDateTime.Hour);
                        calculateFromDate = calculateFromDate.AddMinutes(-1 * this._currentDateTime.Minute);
                        DateTime monthBegin = calculateFromDate.AddSeconds(-1 * this._currentDateTime.Second);
                        // Current month report, from the month start to the reference time.
                        DataTable tbl1 = this._dataProvider.GetReportCalcDataBySubscriber(custId, monthBegin, this._currentDateTime);
                        // Without a current report, the stored code is kept and a level set
                        // earlier, such as ChangeToNoneFromAI, survives. res stays false here, so
                        // the caller counts this customer as an error.
                        if (tbl1.Rows.Count == 0)
                        {
                            logHelper.PrintLine(vFunc, LogStatus.LOGWARNING, string.Format("Calls EMPTY Data for Customer[{0}][{1}]. State not changed.", custId, subscrid));
                            calcAvailability = currentPriority.AvailabilityCode;
                            if (calcLevel == AvailabilityLevelTypesEnum.Indeterminite)
                                calcLevel = currentPriority.LevelCheckResult;
                            if (chStatus != ChangeCalcStatusEnum.NEW)
                                chStatus = ChangeCalcStatusEnum.EMPTY;
                            break;
                        }

                        RepObject recPrevMonth0 = RepObject.LoadFromTable(tbl1);

                        //Check Quota = 0%
                        if (recPrevMonth0.QuotaMinuts == 0)
                        {
                            calcAvailability = AvailabilityTypeEnum.WeekLet;
                            calcLevel = AvailabilityLevelTypesEnum.QuotaZero;
                            res = true;
                            break;
                        }


                        //Check Quota = 100%
                        //Check DIFF TotalTimeToDebit.Current is > Quota
                        if (recPrevMonth0.TotalTimeToDebit > recPrevMonth0.QuotaMinuts)
                        {
                            calcAvailability = AvailabilityTypeEnum.GeneralQuotaExhausted;
                            calcLevel = AvailabilityLevelTypesEnum.CurrentQuota100;
                            res = true;
                            break;
                        }


                        //Check DIFF TotalTimeToDebit30DaysBack > 120% of quota
                        //Get subscriber calls
                        DataTable tbl2 = this._dataProvider.GetReportCalcDataBySubscriber(custId, monthBegin.AddMonths(-1));
                        DataTable tbl3 = this._dataProvider.GetReportCalcDataBySubscriber(custId, monthBegin.AddMonths(-2));
                        DataTable tbl4 = this._dataProvider.GetReportCalcDataBySubscriber(custId, monthBegin.AddMonths(-3));
                        RepObject[] recsPrevMonths = new RepObject[3];
                        recsPrevMonths[(int)NPrevMonths.PrevFirst] = RepObject.LoadFromTable(tbl2);
                        recsPrevMonths[(int)NPrevMonths.PrevSecond] = RepObject.LoadFromTable(tbl3);
                        recsPrevMonths[(int)NPrevMonths.PrevThrid] = RepObject.LoadFromTable(tbl4);

                        // Over 120% in the nearest previous month gives GeneralQuotaExhausted, in
                        // the second month WeekLet, and in the third InsufficientGoodCredit; the
                        // nearest month is tested first. Quota 300 gives a threshold of 360, so
                        // 361 matches.
                        if (recsPrevMonths[(int)NPrevMonths.PrevFirst].TotalTimeToDebit > (decimal)(recsPrevMonths[(int)NPrevMonths.PrevFirst].QuotaMinuts * 1.2))
                        {
                            calcAvailability = AvailabilityTypeEnum.GeneralQuotaExhausted;
                            calcLevel = AvailabilityLevelTypesEnum.N1_Quota120;
                            res = true;
                            break;
                        }


                        if (recsPrevMonths[(int)NPrevMonths.PrevSecond].TotalTimeToDebit > (decimal)(recsPrevMonths[(int)NPrevMonths.PrevSecond].QuotaMinuts * 1.2))
                        {
                            calcAvailability = AvailabilityTypeEnum.WeekLet;
                            calcLevel = AvailabilityLevelTypesEnum.N2_Quota120;
                            res = true;
                            break;
                        }


                        if (recsPrevMonths[(int)NPrevMonths.PrevThrid].TotalTimeToDebit > (decimal)(recsPrevMonths[(int)NPrevMonths.PrevThrid].QuotaMinuts * 1.2))
                        {
                            calcAvailability = AvailabilityTypeEnum.InsufficientGoodCredit;
                            calcLevel = AvailabilityLevelTypesEnum.N3_Quota120;
                            res = true;
                            break;
                        }


                        //Check if TotalTimeToDebit30DaysBack > Quota 3 months
                        int rpQuota = recsPrevMonths.Count(p => (p.TotalTimeToDebit > p.QuotaMinuts) && (p.TotalTimeToDebit < (decimal)(p.QuotaMinuts * 1.2)));
                        if (rpQuota >= 2)
                        {
                            calcAvailability = AvailabilityTypeEnum.WeekLet;
                            calcLevel = AvailabilityLevelTypesEnum.N3_WeekLet;
                            res = true;
                            break;
                        }


                        //Calc for remain days in the month
                        int dayToCalc = this._currentDateTime.Day - 1;
                        // Only completed days are counted, and the 1st and 2nd both use one day,
                        // so the division never sees zero.
                        if (0 == dayToCalc) dayToCalc = 1;
                        // The projection scales debited time to the whole month. On the 11th of a
                        // 30-day month, dayToCalc is 10: 130 minutes project to 390, above 360 for
                        // quota 300 (CurrentQuota120), while 70 minutes project to 210, below 240
                        // (CurrentQuota80). Projections from 80% to 120% inclusive go on to the
                        // tests below.
                        int daysInMonth = DateTime.DaysInMonth(this._currentDateTime.Year, this._currentDateTime.Month);

                        //Check if TotalTimeToDebit.Current is > Quota 120% recalculated for the whole month
                        if ((recPrevMonth0.TotalTimeToDebit / dayToCalc) * daysInMonth > (decimal)(recPrevMonth0.QuotaMinuts * 1.2))
                        {
                            calcAvailability = AvailabilityTypeEnum.GeneralQuotaExhausted;
                            calcLevel = AvailabilityLevelTypesEnum.CurrentQuota120;
                            res = true;
                            break;
                        }


                        //Check if TotalTimeToDebit.Current is < Quota 80% recalculated for the whole month
                        if ((recPrevMonth0.TotalTimeToDebit / dayToCalc) * daysInMonth < (decimal)(recPrevMonth0.QuotaMinuts * 0.8))
                        {
                            calcAvailability = AvailabilityTypeEnum.InsufficientGoodCredit;
                            calcLevel = AvailabilityLevelTypesEnum.CurrentQuota80;
                            res = true;
                            break;
                        }


                        //Check TotalTimeToDebit30DaysBack < 80% of quota
                        int countDiffN3 = recsPrevMonths.Count(p => (p.TotalTimeToDebit < (decimal)(p.QuotaMinuts * 0.8)));
                        if (countDiffN3 == 2)
                        {
                            calcAvailability = AvailabilityTypeEnum.InsufficientGoodCredit;
                            calcLevel = AvailabilityLevelTypesEnum.N2_Quota80;
                            res = true;
                            break;
                        }

                        if (countDiffN3 == 3)
                        {
                            calcAvailability = AvailabilityTypeEnum.BadCredit;
                            calcLevel = AvailabilityLevelTypesEnum.N3_Quota80;
                            res = true;
                            break;
                        }


                        //Check if any TotalTimeToDebit30DaysBack >= 80% Quota and TotalTimeToDebit30DaysBack < Quota
                        if (recsPrevMonths.Count(p => (p.TotalTimeToDebit >= (decimal)(p.QuotaMinuts * 0.8) && p.TotalTimeToDebit < p.QuotaMinuts)) >= 1)
                        {
                            // Reached when any previous month lies in [80%, 100%) of its quota,
                            // for example 240 up to but not including 300 for quota 300.
                            calcAvailability = AvailabilityTypeEnum.BadCredit;
                            calcLevel = AvailabilityLevelTypesEnum.N3_Quota80_100;
                            res = true;
                            break;
                        }


                        //Check if no calls
                        if (recsPrevMonths[(int)NPrevMonths.PrevFirst].TotalCalls == 0)
                        {
                            // Reached when the nearest previous month has no calls, including a
                            // missing report, which loads as zero calls.
                            calcAvailability = AvailabilityTypeEnum.NewCustomerAI;
                            calcLevel = AvailabilityLevelTypesEnum.N1_NoCalls;
                            res = true;
                            break;
                        }


                        // When no rule matched, calcAvailability and calcLevel keep what was set
                        // before the loop (for an existing customer with no earlier match,
                        // Undefined and Indeterminite), and res stays false.
                        logHelper.PrintLine(vFunc, LogStatus.LOGWARNING, string.Format("No Priority Change condition for Customer[{0}][{1}]", custId, subscrid));
                        break;
                    }
                }


                //Compare
                if (prevAvailability != calcAvailability || currentPriority.LevelCheckResult != calcLevel)
                {
                    // Any difference from the values held at the start overrides CONSTANT, EMPTY
                    // and also NEW, so a new customer whose result differs from its defaults is
                    // written with a history record too.
                    chStatus = ChangeCalcStatusEnum.CHANGED;
                }

                if (chStatus == ChangeCalcStatusEnum.CHANGED || chStatus == ChangeCalcStatusEnum.NEW)
                {
                    resultStatus = chStatus;
                    // The new values are stamped with the run's operation user and reference time.
                    this._dataProvider.SetCustomerPriority(custId, calcAvailability, calcLevel, this._operationUser, this._currentDateTime);

                    //Write To History if not New
                    if (chStatus != ChangeCalcStatusEnum.NEW)
                    {
                        resultStatus = ChangeCalcStatusEnum.CHANGED;
                        // The history row carries the replaced values: the starting code together
                        // with the stored level, updater and update time.
                        this._dataProvider.SetCustomerPriorityHistory(currentPriority.CustomerID, prevAvailability, currentPriority.LevelCheckResult, currentPriority.UpdatorID, currentPriority.LastUpdate);
                    }


                    logHelper.PrintLine(vFunc, LogStatus.LOGSYSTEM, string.Format("Availability Change for Customer[{0}][{1}] => Prev=[{2}]; New=[{3}]; Status[{4}]; Level[{5}]. End.", custId, subscrid, prevAvailability, calcAvailability, chStatus, calcLevel));
                }
                else
                {
                    if (chStatus == ChangeCalcStatusEnum.CONSTANT)
                        logHelper.PrintLine(vFunc, LogStatus.LOGSYSTEM, string.Format("Constant Availability for Customer[{0}][{1}] => Value=[{2}]; Status[{3}]; Level[{4}]. End.", custId, subscrid, currentPriority.AvailabilityCode, chStatus, calcLevel));

                    if (chStatus == ChangeCalcStatusEnum.NONE || chStatus == ChangeCalcStatusEnum.EMPTY)
                        logHelper.PrintLine(vFunc, LogStatus.LOGSYSTEM, string.Format("No Changed Availability for Customer[{0}][{1}] => Value=[{2}]; Status[{3}]; Level[{4}]{5}. End.", custId, subscrid, currentPriority.AvailabilityCode, chStatus, calcLevel, (chStatus == ChangeCalcStatusEnum.EMPTY) ? "; Empty Calls set." : ""));

                }

                logHelper.PrintLine(vFunc, LogStatus.LOGSYSTEM, string.Format("Calc for Customer[{0}][{1}] = [{2}]; Status[{3}]; Level[{4}]. End.", custId, subscrid, calcAvailability, chStatus, calcLevel));

            }
            catch (Exception ex)
            {
                // Any exception makes this customer an error. A write done before the failure
                // stays in place, and resultStatus may already hold CHANGED or NEW.
                res = false;
                logHelper.PrintLine(vFunc, LogStatus.LogException, string.Format("Calc for Customer[{0}] failed: {1}", custId, ex.Message));
            }

            return res;
        }
    }
}
