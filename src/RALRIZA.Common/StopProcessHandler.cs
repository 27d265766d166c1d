using System.Threading;

namespace RALRIZA.Common
{
    /// <summary>
    /// Lets a worker stop the whole program: the start waits on it.
    /// </summary>
    public class StopProcessHandler
    {
        #region Fields
        private readonly AutoResetEvent _stopEvent = new AutoResetEvent(false);
        #endregion

        public void ForceStopProcess()
        {
            _stopEvent.Set();
        }

        public bool WaitStopProcess(int millisecondsTimeout)
        {
            return _stopEvent.WaitOne(millisecondsTimeout);
        }
    }
}
