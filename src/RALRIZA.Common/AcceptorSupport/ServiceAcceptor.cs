/*
 * Extends the test-port acceptor with a service name, an application path and a longer help page.
 * The help page adds three route command names to the base list and wraps the result in HTML and a
 * hand-built HTTP response header. Test requests and command dispatch go to TestAcceptor
 * unchanged.
 */
using System;
using System.Net.Sockets;

using RALRIZA.BrimeNex.Priority.Common;
using RALRIZA.Common.Logger;

namespace RALRIZA.AcceptorSupport
{
    public class ServiceAcceptor : TestAcceptor
    {
        #region Const
        private const string cRoutes = "!naroutes";
        private const string cRoutesFile = "!naroutesfile";
        private const string cClearRoutes = "!clearroutes";
        #endregion

        #region Fields
        private string _appPath;
        #endregion

        public ServiceAcceptor(string address, int port, int timeout, string appPath)
            : base(address, port, timeout)
        {
            UseName = "ServiceAcceptor";
            LogHelper.SetClassDerived(this);
            _appPath = appPath;
        }

        protected override string GetTest()
        {
            return base.GetTest();
        }

        protected override string GetHelp()
        {
            string body = base.GetHelp() +
                "<br/>!naroutes" +
                "<br/>!naroutesfile" +
                "<br/>!clearroutes";

            // Unlike the base help, this reply carries its own status line and headers, because
            // TestAcceptor sends the returned string as-is.
            return MakeOutWithHeader(body, true);
        }

        protected override string GuardCheckDefinitionHandler(string input)
        {
            return base.GuardCheckDefinitionHandler(input);
        }

        /// <summary>
        /// Content-Length counts string characters, which equals the UTF-8 bytes sent only for
        /// ASCII text. The blank line after the headers separates them from the body.
        /// </summary>
        private string MakeOutWithHeader(string OutText, bool isHtml)
        {
            if (isHtml)
            {
                OutText = "<html><body>" + OutText + "</body></html>";
            }

            string sHTTPHeader = "HTTP/1.1 200 OK\n";
            sHTTPHeader += "Date: " + DateTime.Now.ToString("R") + "\n";
            sHTTPHeader += "Server: Apache\n";
            sHTTPHeader += "Content-Length: " + OutText.Length.ToString() + "\n";
            sHTTPHeader += "Pragma: no-cache\n"; //HTTP 1.1.
            sHTTPHeader += "Age: 1\n"; //HTTP 1.1.
            sHTTPHeader += "Content-Type: application/xml\n"; //Return type.
            sHTTPHeader += "Connection: close"; //Return type.
            sHTTPHeader += "\n\n"; //It is need for deviding responses

            OutText = sHTTPHeader + OutText;
            return OutText;
        }
    }
}
