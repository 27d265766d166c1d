/*
 * Builds the service configuration from App.config and hooks Ctrl+C to the shared stop handler. It
 * then starts the ServiceBL singleton, blocks the main thread until a stop is signalled and stops
 * the service. Both the stop handler and the service come from SingletonT, so any other code
 * asking for these types gets the same instances.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading;

using RALRIZA.BrimeNex.Priority.BL;
using RALRIZA.BrimeNex.Priority.BL.Service;
using RALRIZA.BrimeNex.Priority.Common;
using RALRIZA.Common;

namespace RALRIZA.BrimeNex.Priority
{
    /// <summary>
    /// Starts the service with the settings of App.config; Ctrl+C or a forced stop ends it.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var appConfig = SingletonT<AppConfiguration>.Instance;
            // Collects the values of every appSettings key starting with "Operation"
            // (case-sensitive), in the order the keys appear.
            var pairs = ConfigurationManager.AppSettings.AllKeys.Where(k => k.StartsWith("Operation")).Select(k => appConfig.GetAppConfig(k)).ToList();
            int port;
            // A missing or non-numeric TestPort leaves port at 0.
            Int32.TryParse(appConfig.GetAppConfig("TestPort", "0"), out port);
            bool isDebugData = appConfig.GetAppConfig("IsDebugData").ToLower() == bool.TrueString.ToLower();
            var config = new SvcConfig(appConfig.GetAppConfig("WebServiceUrl"), pairs, isDebugData, port, AppContext.BaseDirectory);

            var stopHandler = SingletonT<StopProcessHandler>.Instance;
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling the default termination keeps the process alive, so the wait returns
                // and Stop still runs.
                e.Cancel = true;
                stopHandler.ForceStopProcess();
            };

            var service = SingletonT<ServiceBL>.Instance;
            service.Init(null, config);
            service.Start();
            stopHandler.WaitStopProcess(Timeout.Infinite);
            service.Stop();
        }
    }
}
