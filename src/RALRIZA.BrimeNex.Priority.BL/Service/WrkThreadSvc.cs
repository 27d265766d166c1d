/*
 * Worker thread that runs a derived class's data check on a schedule read from SvcConfig for its
 * instance name. The schedule is either an interval in seconds or, when the interval is negative,
 * a list of times of day. Prologue decides whether any schedule exists. Each Process call asks
 * IsStateCheck whether a run is due, refreshes configuration, calls DataCheckProcedure, logs any
 * status text and moves the next interval check forward. A debug setting can stop the whole
 * process after the first run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net.Mail;
using System.Reflection;

using RALRIZA.Common;
using RALRIZA.Common.Logger;
using RALRIZA.Common.Logger.Logging;
using RALRIZA.BrimeNex.Priority.Common;
using RALRIZA.ServiceInterfaces;
using RALRIZA.BrimeNex.Priority.Entities.Entities;
using RALRIZA.BrimeNex.Priority.Entities.Enums;

namespace RALRIZA.BrimeNex.Priority.BL.Service
{
    public abstract class WrkThreadSvc : ThreadBase, ILogInstance
    {
        private const int _defaultLoopWait = 100;
        private const int _defaultMaxConnectionErrorCount = 3;

        private LogHelper.TitleDataObject _logTitle = null;
        protected string _instanceName;
        protected string _operationName;
        protected MethodEnum _opCode;

        protected bool frequencyInMinutes;
        protected SvcConfig _config;
        private DateTime _dtCheckNextCheck;
        private int _readInterval = 0;
        /// <summary>
        /// One entry per configured time of day. Its Date field records the day that slot last
        /// fired, so each slot fires at most once per day.
        /// </summary>
        private DT_Pair[] _readPairs;
        protected MailParamters _mailParameters;

        /// <summary>
        /// List of days and hours to check state.
        /// </summary>
        private class DT_Pair
        {
            public TimeSpan Time;
            public DateTime Date;
        }

        #region ILogInstance
        public LogHelper logHelper { get; set; }
        #endregion

        public WrkThreadSvc(string name, SvcConfig config)
        {
            LogHelper.SetClassDerived(this);

            _config = config;

            _instanceName = name;
            _readInterval = _config.GetInterval(_instanceName);
            // A negative interval means the entry was configured with times of day. An interval of
            // zero, including an unknown name, leaves _readPairs null.
            if (_readInterval < 0) // Times supports
            {
                TimeSpan[] times = _config.GetTimes(_instanceName);
                if (null != times)
                {
                    _readPairs = new DT_Pair[times.Length];
                    for (int i = 0; i < times.Length; ++i)
                    {
                        _readPairs[i] = new DT_Pair();
                        _readPairs[i].Time = times[i];
                    }
                }
            }

            frequencyInMinutes = false;
            _logTitle = new LogHelper.TitleDataObject(name, "NS", "NA");
            logHelper.SetTitleObject(_logTitle);
        }

        /// <summary>
        /// Interval mode is due once the clock reaches _dtCheckNextCheck. Times mode is due when a
        /// slot matches the current hour and minute and has not fired today. For example, an 08:30
        /// slot fires on the first call at 08:30 and stamps today's date, so later calls in that
        /// minute return false. Only the first matching slot is stamped.
        /// </summary>
        private bool IsStateCheck()
        {
            bool result = false;

            DateTime dtn = DateTime.Now;

            if (_readInterval > 0)
            {
                if (dtn >= this._dtCheckNextCheck)
                    result = true;
            }
            else if (_readPairs.Length > 0)
            {
                int h = dtn.Hour;
                int m = dtn.Minute;

                DT_Pair[] pairs = null;
                try
                {
                    pairs = _readPairs.Where(p => p.Time.Hours == h && p.Time.Minutes == m).Distinct().ToArray();
                    if (pairs.Length > 0)
                    {
                        if (pairs[0].Date != dtn.Date)
                        {
                            result = true;
                            pairs[0].Date = dtn.Date;
                        }
                    }
                }
                catch { }
            }

            return result;
        }


        protected override bool Prologue(object param)
        {
            // Setting the next check to now makes the first interval run happen on the first
            // Process call.
            _dtCheckNextCheck = DateTime.Now;

            // False when neither a positive interval nor any times exist, such as for a name
            // absent from SvcConfig.
            return (_readInterval > 0 || _readPairs?.Length > 0);
        }


        protected override bool Process(object param)
        {
            #region Get process name
            string processName = MethodBase.GetCurrentMethod().Name;
            #endregion

            bool result = true;

            if (IsStateCheck())
            {
                #region processing data source main procedure (no mail source)
                string statusInformation = string.Empty;
                // Stays LogException after a normal run, becomes LogError if the check throws, and
                // is raised to LogCritical when DataCheckProcedure returns true.
                LogStatus logStatus = LogStatus.LogException;

                bool isStatisticDone = false;
                try
                {
                    try
                    {
                        // A failed refresh is ignored, so the check still runs with the previous
                        // settings.
                        SingletonT<AppConfiguration>.Instance.RefreshConfig();
                    }
                    catch { }

                    isStatisticDone = DataCheckProcedure(_instanceName, ref statusInformation);
                }
                catch (Exception exc)
                {
                    statusInformation = exc.ToString();
                    logStatus = LogStatus.LogError;
                }

                if (isStatisticDone)
                    logStatus = LogStatus.LogCritical;

                if (!string.IsNullOrEmpty(statusInformation))
                { 
                    logHelper.PrintLine(processName, logStatus, statusInformation);
                }

                #endregion
                // In times mode _readInterval is negative, so this sets a past time that only the
                // interval branch would read.
                _dtCheckNextCheck = DateTime.Now.AddSeconds(_readInterval);

                // A case-insensitive match on "true" signals a process-wide stop, waits, stops
                // this thread and returns false.
                if (SingletonT<AppConfiguration>.Instance.GetAppConfig("IsDebugOneTime").ToLower() == bool.TrueString.ToLower())
                {
                    logHelper.PrintLine(processName, LogStatus.LogCritical, "DEBUG: One Time force stop.");
                    SingletonT<StopProcessHandler>.Instance.ForceStopProcess();
                    IsStoped(1000);
                    ForceStop();
                    result = false;
                }
            }

            // Called with the 100 ms loop wait on every pass, whether or not a check ran.
            IsStoped(_defaultLoopWait);
            return result;
        }

        /// <summary>
        /// Derived classes perform the check for the named instance. Text placed in result is
        /// logged, and a true return raises its log level to critical.
        /// </summary>
        protected abstract bool DataCheckProcedure(string name, ref string result);
    }
}
