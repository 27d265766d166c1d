/*
 * Answers short text commands on a test port. Each client handler reads until the first CR or LF,
 * a closed connection or repeated timeouts. It then strips an HTTP GET line down to its path, so
 * both a raw "!test" and "GET /!test HTTP/1.1" reach the same command. GuardCheckDefinitionHandler
 * maps the command to a reply, with empty input giving help, and the reply is sent as UTF-8 before
 * disconnecting. Derived classes override GetTest, GetHelp or the dispatcher to change replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;

using RALRIZA.BrimeNex.Priority.Common;
using RALRIZA.Common.Logger;
using Logging = RALRIZA.Common.Logger.Logging;

namespace RALRIZA.AcceptorSupport
{
    public class TestAcceptor : AcceptorBase
    {
        private const string cTest = "!test";
        private const string cHelp = "!help";

        public TestAcceptor(string address, int port, int timeout) :
            base(address, port, timeout)
        {
            UseName = "TestPortAcceptor";
            LogHelper.SetClassDerived(this);
        }

        protected override void SocketHandler(object cln)
        {
            Socket socket = (Socket)cln;

            #region logger
            LogHelper lh = new LogHelper(this);
            lh.CoIPAddress = socket.RemoteEndPoint.ToString();
            #endregion

            // With the 100 ms receive timeout, 49 timed-out reads are retried, about five seconds
            // in total before giving up on a silent client.
            int attempts_read = 50;
            socket.Blocking = true;
            byte[] bytes_recieved = new byte[1024];

            string input_recieved = "";
            List<byte> buffer = new List<byte>();

            socket.ReceiveTimeout = 100;
            SocketError sr = SocketError.SocketError;
            int bytesRec = 0;
            bool isReceiving = true;
            while (isReceiving)
            {
                socket.Blocking = true;
                bytesRec = socket.Receive(bytes_recieved, 0, bytes_recieved.Length, SocketFlags.None, out sr);
                // A timeout or would-block retries while attempts remain. Any other error, or
                // running out of attempts, ends reading with whatever is buffered.
                if (bytesRec <= 0 && sr != SocketError.Success)
                {
                    if (sr == SocketError.TimedOut || sr == SocketError.WouldBlock)
                    {
                        if (--attempts_read > 0)
                        {
                            Thread.Sleep(1);
                            continue;
                        }
                    }
                    isReceiving = false;
                    break;
                }
                else if (bytesRec <= 0 && sr == SocketError.Success)
                {
                    // Zero bytes with Success means the peer closed the connection.
                    break;
                }

                for (int i = 0; i < bytesRec; ++i)
                {
                    // Only the first line is kept; bytes after the line break are discarded.
                    if (bytes_recieved[i] == '\r' || bytes_recieved[i] == '\n')
                    {
                        isReceiving = false;
                        break;
                    }

                    buffer.Add(bytes_recieved[i]);
                }
            }

            input_recieved = StaticMethods.GetString(buffer.ToArray());
            var splitchs = input_recieved.Split(' ');
            string pureChars = "";

            // Skips "GET" and tokens starting with "HTTP", then takes the first other token with
            // surrounding slashes trimmed. For example, "GET /!test HTTP/1.1" gives "!test".
            for (int n = 0, cn = splitchs.Length; n < cn; ++n)
            {
                if (splitchs[n] == "GET" || splitchs[n].IndexOf("HTTP") == 0)
                    continue;

                pureChars = splitchs[n].Trim('/');
                break;
            }

            input_recieved = pureChars;

            lh.PrintLine("SocketHandler", Logging.LogStatus.LogCritical, "String Received=> " + input_recieved);
            // Send or disconnect failures are ignored.
            string responseData = GuardCheckDefinitionHandler(input_recieved);

            try
            {
                byte[] send_B = System.Text.Encoding.UTF8.GetBytes(responseData);
                socket.Send(send_B);
                socket.Disconnect(false);
            }
            catch
            {
            }
        }

        protected virtual string GuardCheckDefinitionHandler(string input)
        {
            // Matching is exact and case-sensitive, and any unrecognized command returns
            // "Fail/Undefined".
            string result = "Fail/Undefined";
            if (String.IsNullOrEmpty(input))
                input = cHelp;

            if (input == cTest)
            {
                result = GetTest();
            }
            if (input == cHelp)
            {
                result = GetHelp();
            }

            return result;
        }

        protected virtual string GetTest()
        {
            return "OK";
        }
        protected virtual string GetHelp()
        {
            return "<b>Available requests:</b><br/><br/>!help<br/>!test<br/>";
        }
    }
}
