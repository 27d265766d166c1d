/*
 * Listening TCP server thread. It lazily binds a socket to the configured address and port and
 * keeps it in _serverSocket. Each Process call accepts one connection and passes the client to a
 * new background thread running the abstract SocketHandler. Shutdown sets the stop flag and then
 * opens a loopback connection to the listening port so a blocked Accept returns. After that, the
 * socket is closed. The receive timeout is normalized in the constructor and stored in a static
 * field.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;

using RALRIZA.Common;
using RALRIZA.Common.Logger;
using RALRIZA.Common.Logger.Logging;

namespace RALRIZA.AcceptorSupport
{
    public abstract class AcceptorBase : ThreadBase, ILogInstance
    {
        private const string cGETconst = "GET /";
        /// <summary>
        /// Passed as the listen backlog; the operating system may cap it.
        /// </summary>
        private const int cMaxConnections = Int32.MaxValue;


        #region ILogInstance
        public LogHelper logHelper { get; set; }
        #endregion

        protected string _listenAddress = "0.0.0.0";
        protected int _listenPort = 0;

        #region Server utilities
        protected Socket _serverSocket;

        protected abstract void SocketHandler(object cln);

        private AcceptorBase()
        {
            LogHelper.SetClassDerived(this);
        }

        public AcceptorBase(string address, int port, int timeout)
            : this()
        {
            _listenAddress = address;
            _listenPort = port;
            // Zero becomes 10000, and positive values under 1000 are treated as seconds, so 5
            // becomes 5000. Negative values are kept. Because the field is static, each
            // construction overwrites it for every acceptor.
            _receiveTimeout = timeout;
            if (_receiveTimeout == 0)
                _receiveTimeout = 10000;

            if ((_receiveTimeout > 0) && (_receiveTimeout < 1000))
                _receiveTimeout = _receiveTimeout * 1000;
        }

        /// <summary>
        /// Binds and listens, returning the socket through the ref parameter. Any failure is
        /// rethrown as a new exception reporting the port as in use. The loop body runs once.
        /// </summary>
        private bool StartServer(ref Socket ServerSocket)
        {
            bool isStarted = false;

            while (true)
            {
                #region catch
                try
                {
                    IPEndPoint localEP = new IPEndPoint(IPAddress.Parse(_listenAddress), _listenPort);

                    ServerSocket = new Socket(localEP.Address.AddressFamily,
                        SocketType.Stream, ProtocolType.Tcp);

                    ServerSocket.Bind(localEP);
                    ServerSocket.Listen(cMaxConnections);

                    isStarted = true;
                }
                catch (Exception)
                {
                    throw new Exception("Port Already Used Exception"); // already in use
                }
                #endregion

                break;
            }

            return isStarted;
        }

        /// <summary>
        /// Returns the existing server socket with IsCreated left false. Otherwise it creates,
        /// binds and listens, setting IsCreated to true, and a bind failure throws with a
        /// port-in-use message.
        /// </summary>
        private Socket StartServer(out bool IsCreated)
        {
            IsCreated = false;
            Socket result = null;

            if (!(null == _serverSocket))
            {
                result = _serverSocket;
            }
            else
            {
                while (true)
                {
                    #region catch
                    try
                    {
                        IPEndPoint localEP = new IPEndPoint(IPAddress.Parse(_listenAddress), _listenPort);

                        result = new Socket(localEP.Address.AddressFamily,
                            SocketType.Stream, ProtocolType.Tcp);

                        result.Bind(localEP);
                        result.Listen(cMaxConnections);
                        IsCreated = true;
                    }
                    catch (Exception)
                    {
                        throw new Exception("Port Already used Exception"); // already in use
                    }
                    #endregion

                    break;
                }
            }
            return result;
        }

        protected override bool Process(object param)
        {
            return ProcessNormal(param);
        }

        /// <summary>
        /// Every path through the loop reaches break, so each call accepts at most one client. It
        /// returns false on a null client, on a non-socket error, or on a socket error after a
        /// stop. Otherwise it returns true.
        /// </summary>
        protected bool ProcessNormal(object param)
        {
            bool bresult = true;
            Console.WriteLine("Waiting for a connection.....");

            while (true)
            {
                #region catch
                try
                {
                    bool isCreated = false;
                    if (null == _serverSocket)
                    {
                        _serverSocket = StartServer(out isCreated);
                    }

                    // Program is suspended while waiting for an incoming connection.
                    Socket client = _serverSocket.Accept();

                    // Checked after Accept returns because Epilogue's loopback connection is what
                    // wakes Accept during shutdown. That connection is not passed to a handler.
                    if (this.IsStoped())
                    {
                        break;
                    }

                    // While suspended, each incoming client is closed immediately.
                    if (this.IsSuspend())
                    {
                        client.Close();
                        break;
                    }

                    if (null == client)
                    {
                        bresult = false;
                        break;
                    }

                    Thread fnc = new Thread(new ParameterizedThreadStart(SocketHandler));
                    fnc.IsBackground = true;

                    fnc.Start(client);
                }
                catch (SocketException)
                {
                    // A socket error that is not caused by stopping is swallowed and the call
                    // returns true.
                    if (this.IsStoped())
                        bresult = false;
                }
                catch (Exception ex)
                {
                    if (!this.IsStoped())
                        logHelper.PrintLine("ProcessNormal", LogStatus.LOGERROR, ex.Message);
                    bresult = false;
                }
                #endregion

                break;
            }

            return bresult;
        }

        /// <summary>
        /// The order matters. The stop flag is set first, so that when Epilogue's loopback
        /// connection wakes Accept, ProcessNormal sees the stop and exits. Only then is the
        /// listening socket closed.
        /// </summary>
        public override void Stop()
        {
            ForceStop();
            Epilogue();

            try
            {
                _serverSocket.Close();
            }
            catch { }

            base.Stop();
        }

        protected override void Epilogue()
        {
            if (!(null == _serverSocket))
            {
                try
                {
                    Socket s = new Socket(AddressFamily.InterNetwork,
                               SocketType.Stream, ProtocolType.Tcp);
                    // Uses IPv4 loopback and the port actually bound, which matters when port 0
                    // was configured. If this fails, the server socket is closed instead.
                    s.Connect("127.0.0.1", ((IPEndPoint)(_serverSocket.LocalEndPoint)).Port);
                    IsStoped(10);
                    s.Close();
                }
                catch (Exception)
                {
                    #region catch
                    try
                    {
                        _serverSocket.Close();
                    }
                    catch { }
                    #endregion
                }
            }

        }

        #endregion

        /// <summary>
        /// Shared by every acceptor instance; the most recent constructor call sets it.
        /// </summary>
        protected static int _receiveTimeout = 10000;

        protected string UseName { get; set; }



    }
}
