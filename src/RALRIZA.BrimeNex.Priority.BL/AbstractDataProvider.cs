/*
 * Builds data providers around a SQL data-access object. The static factory reads the connection
 * string and an optional timeout from the configuration singleton, then adds a Timeout clause if
 * the string has none. It wraps a new SqlDataDal in a PriorityDataProviderBL together with the
 * write flag. Construction always runs the private parameterless constructor, which registers the
 * instance with the logger.
 */
using System;
using System.Linq;
using RALRIZA.BrimeNex.Priority.Common;
using RALRIZA.Common.Logger;
using RALRIZA.Common;
using RALRIZA.BrimeNex.Priority.DAL;

namespace RALRIZA.BrimeNex.Priority.BL
{
    public abstract class AbstractDataProvider
    {
        protected const int cRetry = 10;

        public LogHelper logHelper { get; set; }
        protected SqlBaseDal _sqlDal { get; private set; }

        private AbstractDataProvider()
        {
            LogHelper.SetClassDerived(this);
        }
        private AbstractDataProvider(string dataSource, int dataSourceTimeOut)
            : this()
        {
        }

        public AbstractDataProvider(SqlBaseDal sqlDal)
            : this()
        {
            _sqlDal = sqlDal;
        }


        /// <summary>
        /// Create with settings from the configuration file.
        /// </summary>
        /// <param name="isWrite">if true (Write and Read Connection) else (Read Only)</param>
        /// <returns></returns>
        public static PriorityDataProviderBL GetDataProvider(bool isWrite)
        {
            string connString = SingletonT<AppConfiguration>.Instance.GetConnectConfig("SqlServerConnection");
            int iTimeOut = 30;

            try
            {
                // A missing or non-numeric setting throws here, and the catch keeps the 30-second
                // default.
                iTimeOut = Convert.ToInt32(SingletonT<AppConfiguration>.Instance.GetAppConfig("SqlServerConnectionTimeOut"));
            }
            catch { }

            #region ConnStr, Tiemout
            // Case-insensitive check. With a 45-second timeout, "Server=x;Database=y" becomes
            // "Server=x;Database=y;Timeout=45", while any string already containing "timeout"
            // stays unchanged.
            if (connString.ToLower().IndexOf("timeout") == -1)
                connString += ";Timeout=" + iTimeOut.ToString();
            #endregion

            SqlBaseDal sqlDal = new SqlDataDal(connString, iTimeOut);
            return new PriorityDataProviderBL(sqlDal, isWrite);
        }
    }
}
