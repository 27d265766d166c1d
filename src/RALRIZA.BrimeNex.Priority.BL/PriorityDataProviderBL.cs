/*
 * Wraps a SqlDataDal data layer for the priority component. Report queries get their end-of-range
 * time computed here before the call. Priority rows are turned into AvailabilityElement and
 * HistoryElement objects, and rows with invalid codes are dropped. Priority and history writes are
 * passed through only when the instance was built with isWrite set. All data access goes through
 * the SqlDal property, so the layer given to the constructor must be a SqlDataDal.
 */
using System;
using System.Collections.Generic;
using System.Data;

using RALRIZA.BrimeNex.Priority.Common;
using RALRIZA.BrimeNex.Priority.DAL;
using RALRIZA.BrimeNex.Priority.Entities.Entities;
using RALRIZA.BrimeNex.Priority.Entities.Enums;

using RALRIZA.Common;
using RALRIZA.Common.Logger;

using PriorityCustomers = RALRIZA.BrimeNex.Priority.Entities.Enums.TableFields.Tables.PriorityCustomers;



namespace RALRIZA.BrimeNex.Priority.BL
{
    public class PriorityDataProviderBL : AbstractDataProvider, ILogInstance
    {
        #region Variable

        /// <summary>
        /// Uses as, which yields null instead of throwing when the layer given to the constructor
        /// is another SqlBaseDal subtype; every query and write below then throws
        /// NullReferenceException on first use.
        /// </summary>
        private SqlDataDal SqlDal
        {
            get
            {
                return _sqlDal as SqlDataDal;
            }
        }

        private bool _hasTransaction = false;
        /// <summary>
        /// Set once in the constructor; when false, both Set methods return without touching the
        /// database and without raising any error.
        /// </summary>
        private bool _isWrite;

        #endregion

        #region Constructor
        public PriorityDataProviderBL(SqlBaseDal sqlDal, bool isWrite)
            : base(sqlDal)
        {
            LogHelper.SetClassDerived(this);
            _isWrite = isWrite;
        }
        
        #endregion
        #region  Methods

        /// <summary>
        /// Gets all customers.
        /// </summary>
        /// <returns>DataTable.</returns>
        public DataTable GetAllCustomers()
        {
            return SqlDal.GetAllCustomers();
        }




        /// <summary>
        /// Gets results of calculation report by subscriber id and monthBegin date.
        /// </summary>
        /// <param name="id">Id.</param>
        /// <param name="monthBegin">Date.</param>
        /// <returns>DataTable.</returns>
        public DataTable GetReportCalcDataBySubscriber(Int32 id, DateTime monthBegin)
        {
            // The range ends DaysInMonth minus one days after monthBegin, at 23:59:59 of that day:
            // for a 30-day month and monthBegin at midnight on day 1, 29 days are added, giving
            // day 30 at 23:59:59. The day and time of monthBegin are added to, not replaced, so a
            // monthBegin on day 5 pushes the end into the next month.
            DateTime monthEnd;
            monthEnd = monthBegin.AddDays(DateTime.DaysInMonth(monthBegin.Year,monthBegin.Month) - 1) ;
            monthEnd = monthEnd.AddHours(23);
            monthEnd = monthEnd.AddMinutes(59);
            monthEnd = monthEnd.AddSeconds(59);

            return SqlDal.GetReportCalcDataBySubscriber(id, monthBegin,monthEnd);
            
            
        }


        /// <summary>
        /// Gets results of calculation report by subscriber id and monthBegin date and limited for today.
        /// </summary>
        /// <param name="id">Id.</param>
        /// <param name="monthBegin">Date.</param>
        /// <param name="currentDateTimeEnd">Date.</param>
        /// <returns>DataTable.</returns>
        public DataTable GetReportCalcDataBySubscriber(Int32 id, DateTime monthBegin, DateTime currentDateTimeEnd)
        {
            // The end is the last second of the day before currentDateTimeEnd, in its year and
            // month; on day 15 this gives day 14 at 23:59:59. Day 1 has no earlier day in the same
            // month, so days is raised to 1 and that range ends at 23:59:59 of day 1 itself, which
            // includes the current day.
            int days = currentDateTimeEnd.Day - 1;
            if (0 == days)
                days = 1;
            DateTime monthEnd = new DateTime(currentDateTimeEnd.Year, currentDateTimeEnd.Month, days, 23, 59, 59);
            
            return SqlDal.GetReportCalcDataBySubscriber(id, monthBegin, monthEnd);


        }

        /// <summary>
        /// Gets all priorities.
        /// </summary>
        /// <returns>Dictionary.</returns>
        public Dictionary<int, AvailabilityElement> GetAllPriorities()
        {
            // Keyed by customer id; a later row with the same id replaces the earlier entry.
            var priorities = new Dictionary<int, AvailabilityElement>();
            var availabilityCodes=EnumHelperT<AvailabilityTypeEnum>.Values;
            var table = SqlDal.GetAllPriorities();

            foreach (DataRow row in table.Rows)
            {
                // The third argument is the default for each column; an id read as 0 fails the
                // check below and the row is dropped.
                int id = StaticMethods.setValue<Int32>(row, PriorityCustomers.Id.ToString(), 0);
                int availabilityCode = StaticMethods.setValue<Int32>(row, PriorityCustomers.AvailabilityCode.ToString(), 0);
                int availabilityLevel = StaticMethods.setValue<Int32>(row, PriorityCustomers.AvailabilityLevel.ToString(), 0);
                bool wasSiteCheckedManually = StaticMethods.setValue<Boolean>(row, PriorityCustomers.WasSiteCheckedManually.ToString(), false);
                int priorityContractId = StaticMethods.setValue<Int32>(row, PriorityCustomers.PriorityContractId.ToString(), 0);
                DateTime lastChange = StaticMethods.setValue<DateTime>(row, PriorityCustomers.LastChange.ToString(), DateTime.MinValue);

                // Only rows with a positive id and an availability code that is a defined
                // AvailabilityTypeEnum value are kept; the level value is converted without such a
                // check.
                if (id > 0 && availabilityCodes.Contains(availabilityCode))
                {
                    priorities[id] = new AvailabilityElement(id, EnumHelperT<AvailabilityTypeEnum>.GetEnum(availabilityCode), EnumHelperT<AvailabilityLevelTypesEnum>.GetEnum(availabilityLevel), wasSiteCheckedManually, priorityContractId, lastChange);
                }

            }
            return priorities;
        }

        /// <summary>
        /// Gets from histry customers.
        /// </summary>
        /// <param name="id">Id.</param>
        /// <returns>AvailabilityType.</returns>
        public HistoryElement GetFromHistory(int id)
        {
            // Returned with its fields unset when there are no rows, or when the code is not a
            // positive, defined AvailabilityTypeEnum value.
            var history = new HistoryElement();
            var table = SqlDal.GetFromHistory(id);
                if (0 < table.Rows.Count)
                {
                    // Only the first row is read; any further rows are ignored.
                    var row = table.Rows[0];
                    Int32 availabilityCode = StaticMethods.setValue<int>(row, PriorityCustomers.AvailabilityCode.ToString(), 0);

                    if (availabilityCode > 0 && EnumHelperT<AvailabilityTypeEnum>.Values.Contains(availabilityCode))
                    {
                        history.AvailabilityCode = EnumHelperT<AvailabilityTypeEnum>.GetEnum(availabilityCode);
                       
                        history.LastChange = StaticMethods.setValue<DateTime>(row, PriorityCustomers.LastChange.ToString(), DateTime.MinValue);
                    }
                }
            
            return history;
        }

        /// <summary>
        /// Sets the customer priority.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="newPriority">The new priority.</param>
        /// <param name="priorityLevelNum">The priority level num.</param>
        /// <param name="operationUser">The operation user.</param>
        /// <param name="currentDateTime">The current date time.</param>
        public void SetCustomerPriority(Int32 id, AvailabilityTypeEnum newPriority, AvailabilityLevelTypesEnum priorityLevelNum, int operationUser, DateTime currentDateTime)
        {
            if (_isWrite)
            {
                // The enums are sent as their integer codes, the same codes GetAllPriorities
                // converts back into enum values.
                SqlDal.SetCustomerPriority(id, (int)newPriority, (int)priorityLevelNum, operationUser, currentDateTime, false);  
            }
        }

        /// <summary>
        /// Sets the customer priority history.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="priorityNum">The new priority.</param>
        /// <param name="priorityLevelNum">The priority level num.</param>
        /// <param name="operationUser">The operation user.</param>
        /// <param name="currentDateTime">The current date time.</param>
        public void SetCustomerPriorityHistory(Int32 id, AvailabilityTypeEnum priorityNum, AvailabilityLevelTypesEnum priorityLevelNum, int operationUser, DateTime currentDateTime)
        {
            // DateTime.MinValue is replaced by the fixed early date on the next line before the
            // write; the replacement also runs when _isWrite is false, where it has no effect.
            if (currentDateTime == DateTime.MinValue)
            {
                currentDateTime = new DateTime(1900, 1, 1);
            }
            if (_isWrite)
            {
                SqlDal.SetCustomerPriorityHistory(id, (int)priorityNum, (int)priorityLevelNum, operationUser, currentDateTime, false);
            }
        }
        #endregion
    }
}
