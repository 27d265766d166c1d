/*
 * Runs the real program once for the whole ServiceTests class, then checks its start-up log and
 * the answers on its test port. ServiceFixture starts Main on its own thread, with Console
 * redirected into Output, and its Dispose stops it again. The tests read Output and talk to the
 * port over TCP.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using RALRIZA.AcceptorSupport;
using RALRIZA.Common;
using Xunit;

namespace RALRIZA.BrimeNex.Priority.Tests
{
    /// <summary>
    /// The program as started from Main with two operations and a test port; stopped as Ctrl+C stops it.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public readonly int Port;
        public readonly StringWriter Output = new StringWriter();
        private readonly Thread _main;

        public ServiceFixture()
        {
            // Port 0 lets the system pick a free port; the listener is closed again so the program
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // IsDebugOneTime=false keeps the program running rather than stopping after one check.
            TestSupport.SetConfig("TestPort=" + Port, "Operation1=operation=CheckData|interval=60", "Operation2=operation=Mail|interval=5",
                "IsDbReadOnly=true", "IsDebugOneTime=false", "IsDebugCurrentDateTime=false");
            Console.SetOut(Output);
            _main = new Thread(() => Program.Main(new string[0]));
            _main.Start();
            // Waits up to about ten seconds (100 tries of 100 ms) for the listening message, and
            // goes on without failing if it never appears.
            for (int i = 0; i < 100 && !Output.ToString().Contains("Waiting for a connection"); i++)
            {
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            SingletonT<StopProcessHandler>.Instance.ForceStopProcess();
            if (!_main.Join(20000))
            {
                throw new Exception("the program did not stop");
            }

            // Once the program has stopped, nothing listens on the port, so connecting must fail.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", Port));
        }
    }

    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture _service;

        public ServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        private string Ask(string request)
        {
            using (var client = new TcpClient("127.0.0.1", _service.Port))
            {
                var stream = client.GetStream();
                byte[] bytes = Encoding.UTF8.GetBytes(request + "\r\n");
                stream.Write(bytes, 0, bytes.Length);
                // ReadToEnd returns only when the program closes the connection.
                return new StreamReader(stream).ReadToEnd();
            }
        }

        [Fact]
        public void Start_AddsCheckDataTaskAndRejectsUnknownOperation()
        {
            string log = _service.Output.ToString();

            Assert.Contains("add task for CheckData operation", log);
            Assert.Contains("not supported task for Mail operation", log);
            Assert.Contains("Defined  1 tasks", log);
        }

        [Fact]
        public void TestPort_AnswersTestHelpAndUndefined()
        {
            Assert.Equal("OK", Ask("!test"));
            Assert.Equal("OK", Ask("GET /!test HTTP/1.1"));
            Assert.Equal("Fail/Undefined", Ask("!naroutes"));
            string help = Ask("!help");
            Assert.StartsWith("HTTP/1.1 200 OK\n", help);
            Assert.EndsWith("<br/>!help<br/>!test<br/><br/>!naroutes<br/>!naroutesfile<br/>!clearroutes</body></html>", help);
            string empty = Ask("");
            // An empty request gets the same body as !help; only the part after the first blank
            // line is compared.
            Assert.Equal(help.Substring(help.IndexOf("\n\n")), empty.Substring(empty.IndexOf("\n\n")));
        }

        [Fact]
        public void TestPort_AlreadyInUse_LogsAndStopsTrying()
        {
            int before = _service.Output.ToString().Length;
            // A second acceptor on the port the program already holds.
            var acceptor = new ServiceAcceptor("0.0.0.0", _service.Port, 10000, AppContext.BaseDirectory);
            acceptor.Start(null);
            Thread.Sleep(500);
            string log = _service.Output.ToString().Substring(before);
            Thread.Sleep(500);
            string later = _service.Output.ToString().Substring(before);
            acceptor.Stop();

            Assert.Contains("Port Already used Exception", log);
            // The log is unchanged half a second later, which shows the acceptor did not retry.
            Assert.Equal(log, later);
        }
    }
}
