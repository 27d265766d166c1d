/*
 * Console logger bound to one owner object. Each line carries the owner's runtime type name, a
 * title that can be set later and an optional address. SetClassDerived creates a helper only for
 * ILogInstance objects that have none yet, so repeated calls keep the first helper.
 */
using System;

using RALRIZA.Common.Logger.Logging;

namespace RALRIZA.Common.Logger
{
    /// <summary>
    /// Writes log lines to the console: time, status, class, title, function and message.
    /// </summary>
    public class LogHelper
    {
        /// <summary>
        /// Printed as name/group/info; a null part prints as empty text.
        /// </summary>
        public class TitleDataObject
        {
            #region Fields
            private string _name;
            private string _group;
            private string _info;
            #endregion

            public TitleDataObject(string name, string group, string info)
            {
                _name = name;
                _group = group;
                _info = info;
            }

            public override string ToString()
            {
                return _name + "/" + _group + "/" + _info;
            }
        }

        #region Fields
        private string _className;
        private TitleDataObject _title;
        #endregion

        public string CoIPAddress { get; set; }

        /// <summary>
        /// Takes the runtime type name, so a subclass logs under its own name; a null owner throws.
        /// </summary>
        public LogHelper(object owner)
        {
            _className = owner.GetType().Name;
        }

        /// <summary>
        /// Gives the object its logHelper, once.
        /// </summary>
        public static void SetClassDerived(object owner)
        {
            var instance = owner as ILogInstance;
            if (null != instance && null == instance.logHelper)
            {
                instance.logHelper = new LogHelper(owner);
            }
        }

        public void SetTitleObject(TitleDataObject title)
        {
            _title = title;
        }

        public void PrintLine(string func, string msg)
        {
            PrintLine(func, LogStatus.LOGSYSTEM, msg);
        }

        public void PrintLine(string func, LogStatus status, string msg)
        {
            // Before SetTitleObject is called, the title prints as empty brackets "[]". The
            // address is added, with a leading space, only when it is not empty.
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} [{3}]{4} {5}: {6}", DateTime.Now, status, _className, _title,
                string.IsNullOrEmpty(CoIPAddress) ? "" : " " + CoIPAddress, func, msg);
        }
    }
}
