/*
 * Parses per-operation schedule strings into dsElement records keyed by operation name and answers
 * lookups on them. AppHostSupport.ParsePairs splits each string into key/value pairs on '|'. Each
 * entry gets either an interval, given in minutes and stored in seconds, or a list of times of
 * day. Lookups for unknown names return defaults: interval 0, null times and empty strings.
 * WrkThreadSvc builds its schedule from GetInterval and GetTimes.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using RALRIZA.Common;

namespace RALRIZA.BrimeNex.Priority.BL
{
    /// <summary>
    /// Schedule record for one operation. The times constructor sets _interval to -1 and fills
    /// _times, while the interval constructors leave _times null.
    /// </summary>
    public class dsElement
    {
        public string _name;
        public int _interval;
        public TimeSpan[] _times;
        public string _debuginfo;

        public string _connectionString;

        public dsElement(string name, int interval) : this(name, interval, string.Empty, string.Empty) { }

        public dsElement(string name, int interval, string debuginfo, string connection)
        {
            _name = name;
            _interval = interval;
            _debuginfo = debuginfo;
            _connectionString = connection;
            _times = null;
        }

        public dsElement(string name, TimeSpan[] time, string debuginfo, string connection)
        {
            _name = name;
            _interval = -1;
            _debuginfo = debuginfo;
            _connectionString = connection;
            _times = time;
        }
    }

    public class SvcConfig : BaseConfig
    {
        private Dictionary<string, dsElement> _pairDataSource;

        public int TestPort { get; private set; }

        public SvcConfig(string url, List<string> pair, bool debugData, int port, string appDir)
        {
            TestPort = port;
            AppPath = appDir;
            WebServiceUrl = url;
            isDebugData = debugData;

            _pairDataSource = new Dictionary<string, dsElement>();
            // An entry that throws while parsing is skipped rather than aborting construction.
            for (int i = 0; i < pair.Count; ++i)
            {
                try
                {
                    Dictionary<string, string> res = AppHostSupport.ParsePairs(pair[i], '|');
                    string operation = string.Empty;
                    int interval = -1;
                    TimeSpan time = TimeSpan.Zero;
                    string debug = string.Empty;
                    string connectString = string.Empty;

                    if (res.ContainsKey("operation"))
                        operation = res["operation"];
                    if (res.ContainsKey("connection"))
                        connectString = res["connection"];
                    if (res.ContainsKey("debug"))
                        debug = res["debug"];
                    if (res.ContainsKey("interval"))
                    {
                        // A failed parse sets interval to 0, so "interval=abc" still creates an
                        // interval entry of 0 seconds instead of falling back to times. For
                        // example, "interval=5" gives 300 seconds, while "interval=-5" stays
                        // negative and defers to times.
                        if (Int32.TryParse(res["interval"], out interval))
                        {
                            if (interval > 0) // minutes converted to seconds
                                interval = interval * 60;
                        }
                    }

                    TimeSpan[] times = null;
                    if (res.ContainsKey("time"))
                    {
                        string str_time = res["time"];
                        // For example, "08:00,17:30" yields two slots. Parts that TimeSpan cannot
                        // parse are dropped, and if none parse, times stays null.
                        string[] timeParts = str_time.Split(new char[] { ',', '|' });
                        List<TimeSpan> spans = new List<TimeSpan>();

                        foreach (string tsn in timeParts)
                        {
                            if (TimeSpan.TryParse(tsn, out time))
                            {
                                spans.Add(time);
                            }
                        }

                        if (spans.Count > 0)
                            times = spans.ToArray();
                    }

                    // An interval wins when both are given, and an entry with neither is skipped.
                    // A repeated operation name overwrites the earlier entry, and a missing
                    // operation key stores under the empty string.
                    if (interval >= 0)
                        _pairDataSource[operation] = new dsElement(operation, interval, debug, connectString);
                    else if (null != times)
                        _pairDataSource[operation] = new dsElement(operation, times, debug, connectString);
                    else
                        continue;
                }
                catch { continue; }
            }
        }

        public int GetInterval(string name)
        {
            int result = 0;
            if (_pairDataSource.ContainsKey(name))
            {
                result = _pairDataSource[name]._interval;
            }

            return result;
        }

        public TimeSpan[] GetTimes(string name)
        {
            TimeSpan[] result = null;
            if (_pairDataSource.ContainsKey(name))
            {
                result = _pairDataSource[name]._times;
            }

            return result;
        }

        public string GetDebug(string name)
        {
            string result = string.Empty;
            if (_pairDataSource.ContainsKey(name))
            {
                result = _pairDataSource[name]._debuginfo;
            }

            return result;
        }
        /// <summary>
        /// Names come in dictionary enumeration order. ElementAt re-enumerates the values for each
        /// index.
        /// </summary>
        public string[] Services
        {
            get
            {
                string[] names = new string[_pairDataSource.Count];
                for (int i = 0; i < names.Length; ++i)
                {
                    names[i] = _pairDataSource.Values.ElementAt(i)._name;
                }

                return names;
            }
        }

        public bool isDebugData { get; private set; }

        /// <returns>Service instance give connectionString</returns>
        public string GetConnectionString(string name)
        {
            string result = string.Empty;
            if (_pairDataSource.ContainsKey(name))
            {
                result = _pairDataSource[name]._connectionString;
            }

            return result;
        }
    }
}
