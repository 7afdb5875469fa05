// Stand-in for the rider-position game server behind ConfigHelper.TcpAddress (port 11001), which
// can't be had here. Written from the app's channel (CefGis/SocketService/MapUDPService.cs and
// MsgModel/ReceiveMsgModel in the models): each connected rider sends its position as MsgModel
// JSON, one object after another; every one is relayed at once to all connected riders, the
// sender too (the app picks itself out by IsSelf), in the receive format
// "RouteId,MemberId,lat:lon,IsCompleted,Speed,PreDistance,EndDistance,WeightKg,Competitionid,Saved|".
// A rider's exit message is not relayed.
// Start: PositionServer.exe [address:port]   (default 127.0.0.1:11001; `mono PositionServer.exe` off Windows)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PositionServer
{
    public class Relay : IDisposable
    {
        readonly TcpListener _listener;
        readonly List<TcpClient> _riders = new List<TcpClient>();

        public Relay(IPEndPoint endpoint)
        {
            _listener = new TcpListener(endpoint);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Accept);
        }

        async Task Accept()
        {
            while (true)
            {
                TcpClient rider;
                try
                {
                    rider = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                lock (_riders)
                {
                    _riders.Add(rider);
                }
                _ = Task.Run(() => Read(rider));
            }
        }

        void Read(TcpClient rider)
        {
            try
            {
                var reader = new JsonTextReader(new StreamReader(rider.GetStream(), Encoding.ASCII)) { SupportMultipleContent = true };
                while (reader.Read())
                {
                    var message = JObject.Load(reader);
                    if (!(bool)message["exit"])
                    {
                        Send(Format(message));
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
            lock (_riders)
            {
                _riders.Remove(rider);
            }
            rider.Close();
        }

        static string Format(JObject m)
        {
            string Number(string name) => ((double)m[name]).ToString(CultureInfo.InvariantCulture);
            string Flag(string name) => (bool)m[name] ? "1" : "0";
            var point = (JArray)m["Point"];
            return string.Join(",", (int)m["RouteId"], (int)m["MemberId"],
                ((double)point[0]).ToString(CultureInfo.InvariantCulture) + ":" + ((double)point[1]).ToString(CultureInfo.InvariantCulture),
                Flag("IsCompleted"), Number("Speed"), Number("PreDistance"), Number("EndDistance"), Number("WeightKg"), (int)m["Competitionid"], Flag("Saved")) + "|";
        }

        void Send(string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            lock (_riders)
            {
                foreach (var rider in _riders)
                {
                    try
                    {
                        rider.GetStream().Write(bytes, 0, bytes.Length);
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                    {
                    }
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_riders)
            {
                _riders.ForEach(r => r.Close());
                _riders.Clear();
            }
        }

        static void Main(string[] args)
        {
            var address = (args.Length > 0 ? args[0] : "127.0.0.1:11001").Split(':');
            var endpoint = new IPEndPoint(IPAddress.Parse(address[0]), int.Parse(address[1]));
            using (var relay = new Relay(endpoint))
            {
                relay.Start();
                Console.WriteLine("Relaying rider positions on " + endpoint);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
