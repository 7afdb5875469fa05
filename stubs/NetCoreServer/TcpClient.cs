// Replacement for NetCoreServer's TcpClient over System.Net.Sockets, written from the app's
// rider-position channel (MapUDPService.PfTcpClient): asynchronous connect, a background receive
// loop that hands each chunk to OnReceived, and OnDisconnected after a failed connect or a lost
// connection so the owner can reconnect.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NetCoreServer
{
    public class TcpClient
    {
        readonly object _lock = new object();
        Socket _socket;

        /// <summary>The address must be an IP literal.</summary>
        public TcpClient(string address, int port)
        {
            Endpoint = new IPEndPoint(IPAddress.Parse(address), port);
        }

        public IPEndPoint Endpoint { get; }

        public bool OptionNoDelay { get; set; }

        public bool IsConnecting { get; private set; }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Starts connecting and returns at once; false when already connected or connecting.
        /// </summary>
        public virtual bool ConnectAsync()
        {
            Socket socket;
            lock (_lock)
            {
                if (IsConnected || IsConnecting)
                {
                    return false;
                }
                socket = new Socket(Endpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                _socket = socket;
                IsConnecting = true;
            }
            socket.BeginConnect(Endpoint, result => Connected(socket, result), null);
            return true;
        }

        void Connected(Socket socket, System.IAsyncResult result)
        {
            try
            {
                socket.EndConnect(result);
                socket.NoDelay = OptionNoDelay;
            }
            catch (SocketException ex)
            {
                if (Forget(socket))
                {
                    OnError(ex.SocketErrorCode);
                    OnDisconnected();
                }
                return;
            }
            catch (System.ObjectDisposedException)
            {
                return;
            }
            lock (_lock)
            {
                if (_socket != socket)
                {
                    return;
                }
                IsConnecting = false;
                IsConnected = true;
            }
            OnConnected();
            new Thread(() => Receive(socket)) { IsBackground = true }.Start();
        }

        void Receive(Socket socket)
        {
            var buffer = new byte[8192];
            while (true)
            {
                int size;
                try
                {
                    size = socket.Receive(buffer);
                }
                catch (SocketException ex)
                {
                    if (_socket == socket)
                    {
                        OnError(ex.SocketErrorCode);
                    }
                    size = 0;
                }
                catch (System.ObjectDisposedException)
                {
                    size = 0;
                }
                if (size <= 0)
                {
                    break;
                }
                OnReceived(buffer, 0, size);
            }
            if (Forget(socket))
            {
                OnDisconnected();
            }
        }

        /// <summary>
        /// Closes the connection (or the pending connect) and calls OnDisconnected on this thread;
        /// false when there was nothing to close.
        /// </summary>
        public virtual bool DisconnectAsync()
        {
            var socket = _socket;
            if (socket == null || !Forget(socket))
            {
                return false;
            }
            OnDisconnected();
            return true;
        }

        /// <summary>
        /// Detaches and closes socket if it is still the current one; only the first caller wins.
        /// </summary>
        bool Forget(Socket socket)
        {
            lock (_lock)
            {
                if (_socket != socket)
                {
                    return false;
                }
                _socket = null;
                IsConnecting = false;
                IsConnected = false;
            }
            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }
            socket.Close();
            return true;
        }

        /// <summary>Sends text as UTF-8; returns the bytes sent, 0 when not connected.</summary>
        public virtual long Send(string text)
        {
            var socket = _socket;
            if (!IsConnected || socket == null)
            {
                return 0;
            }
            try
            {
                return socket.Send(Encoding.UTF8.GetBytes(text));
            }
            catch (SocketException ex)
            {
                OnError(ex.SocketErrorCode);
                if (Forget(socket))
                {
                    OnDisconnected();
                }
                return 0;
            }
            catch (System.ObjectDisposedException)
            {
                return 0;
            }
        }

        protected virtual void OnConnected() { }

        protected virtual void OnDisconnected() { }

        protected virtual void OnReceived(byte[] buffer, long offset, long size) { }

        protected virtual void OnError(SocketError error) { }
    }
}
