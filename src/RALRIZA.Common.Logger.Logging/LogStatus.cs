/*
 * Status tags written in the bracketed field of each LogHelper line; PrintLine without a status
 * uses LOGSYSTEM.
 */
namespace RALRIZA.Common.Logger.Logging
{
    public enum LogStatus
    {
        LogException,
        LogError,
        LogCritical,
        LOGSYSTEM,
        LOGERROR,
        LOGWARNING,
        LOG_STATUS_PROCESSING,
        LOG_STATUS_PROGRAMERROR,
    }
}
