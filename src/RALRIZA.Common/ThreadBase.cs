using System;
using System.Threading;

namespace RALRIZA.Common
{
    /// <summary>
    /// Worker thread: Prologue, then Process while it returns true and no stop was signalled, then Epilogue.
    /// </summary>
    public abstract class ThreadBase
    {
        #region Fields
        private Thread _thread;
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        #endregion

        #region Public methods
        public void Start(object param)
        {
            _stopEvent.Reset();
            _thread = new Thread(Run);
            _thread.IsBackground = true;
            _thread.Start(param);
        }

        /// <summary>
        /// Signals the stop and waits for the thread.
        /// </summary>
        public virtual void Stop()
        {
            ForceStop();
            if (null != _thread && _thread != Thread.CurrentThread)
            {
                _thread.Join();
            }
        }

        /// <summary>
        /// Signals the stop only.
        /// </summary>
        public void ForceStop()
        {
            _stopEvent.Set();
        }

        public bool IsStoped()
        {
            return IsStoped(0);
        }

        /// <summary>
        /// Waits up to ms for a stop.
        /// </summary>
        public bool IsStoped(int ms)
        {
            return _stopEvent.WaitOne(ms);
        }

        public bool IsSuspend()
        {
            return false;
        }
        #endregion

        #region Thread body
        private void Run(object param)
        {
            if (Prologue(param))
            {
                while (!IsStoped() && Process(param))
                {
                }
            }

            Epilogue();
        }

        protected virtual bool Prologue(object param)
        {
            return true;
        }

        protected abstract bool Process(object param);

        protected virtual void Epilogue()
        {
        }
        #endregion
    }
}
