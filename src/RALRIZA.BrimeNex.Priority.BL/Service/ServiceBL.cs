/*
 * Sets up and runs the service's work. Init reads a SvcConfig, optionally creates a test acceptor,
 * builds one worker task per supported service name, and installs a process-wide certificate
 * check. Start then starts the acceptor and the tasks, and Stop stops the tasks and then the
 * acceptor. The task list and the acceptor are the state shared by these calls, so Init must run
 * first; before it, Start and Stop find an empty list and a null acceptor and do nothing.
 */
using RALRIZA.AcceptorSupport;
using System;
using System.Collections.Generic;
using System.Reflection;

using System.Runtime.ConstrainedExecution;

using RALRIZA.BrimeNex.Priority.Entities.Enums;
using RALRIZA.Common.Logger;
using RALRIZA.Common.Logger.Logging;
using RALRIZA.ServiceInterfaces;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;


namespace RALRIZA.BrimeNex.Priority.BL.Service
{
    public class ServiceBL : CriticalFinalizerObject, IServiceManager, ILogInstance
    {
        #region variables

        private List<WrkThreadSvc> _tasks;
        private ServiceAcceptor _testAcceptor;

        /// <summary>
        /// Not assigned by the constructor; it must be set before Init runs, since Init logs
        /// through it for every service name.
        /// </summary>
        public LogHelper logHelper { get; set; }

        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors reports no errors, so an
        /// untrusted chain or a host name mismatch is rejected.
        /// </summary>
        private static RemoteCertificateValidationCallback userCertificateValidationCallback =
            (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;



        #endregion

        #region Constructurs

        private ServiceBL()
        {
            LogHelper.SetClassDerived(this);
            _tasks=new List<WrkThreadSvc>();
        }
        
        #endregion

        #region IServiceManager

        #region Public methods

        public void Init(Object serviceTypeDummy, IBaseConfiguration svc_config)
        {
            string cn = MethodBase.GetCurrentMethod().Name;
            // A configuration of any other type throws InvalidCastException here.
            var config = (SvcConfig)(svc_config);
            LogStatus logStatus;
            string message;
            // A TestPort of 0 means no test acceptor; otherwise it listens on all IPv4 interfaces
            // at that port.
            if (0 != config.TestPort)
            {
                _testAcceptor = new ServiceAcceptor("0.0.0.0", config.TestPort, 10000, config.AppPath);
            }
            for (int i = 0; i < config.Services.Length; i++)
            {
                logStatus = LogStatus.LOG_STATUS_PROCESSING;
                message = "add task for " + config.Services[i]+" operation";
                var method = MethodEnum.Undefined;
                
                // The comparison is exact and case-sensitive, so only the name CheckData creates a
                // task, and each repeat of it in the list adds another PriorityCheckData.
                if (config.Services[i] == MethodEnum.CheckData.ToString())
                {
                    method = MethodEnum.CheckData;
                    _tasks.Add(new PriorityCheckData(method.ToString(), method, config));
                }
                // Unmatched names are logged as a program error and skipped rather than thrown, so
                // Init still completes.
                if (method==MethodEnum.Undefined)
                {
                    message = "not supported task for " + config.Services[i] + " operation";
                    logStatus=LogStatus.LOG_STATUS_PROGRAMERROR;
                }
                
                logHelper.PrintLine(cn, logStatus, message);
            }
            logHelper.PrintLine("Init", LogStatus.LOG_STATUS_PROCESSING, "Defined  " + _tasks.Count + " tasks");

            // Set on ServicePointManager, this check applies to every connection in the process
            // that uses it, not only to these tasks.
            ServicePointManager.ServerCertificateValidationCallback = userCertificateValidationCallback;
        }



        public void Start()
        {
            try
            {
                if (null != _testAcceptor)
                {
                    _testAcceptor.Start(null);
                }
                // An exception from any start leaves the tasks after it unstarted; only its
                // message is logged.
                for (int i = 0; i < _tasks.Count; i++)
                {
                    _tasks[i].Start(null);
                }
            }
            catch (Exception e)
            {
                var cn = MethodBase.GetCurrentMethod().Name;
                logHelper.PrintLine(cn, e.Message);
            }

        }

        public void Stop()
        {
            // Tasks stop in list order before the acceptor; with no catch here, a throwing Stop
            // leaves the rest running.
            for (int i = 0; i < _tasks.Count; i++)
            {
                _tasks[i].Stop();
            }
            if (null != _testAcceptor)
            {
                _testAcceptor.Stop();
            }

        }

        #endregion
        #endregion
    }
}
