/*
 * Keeps a live roster of other riders from a socket feed and sends the local rider's state back to
 * it. Init starts a TcpService whose receive callback passes each parsed batch to
 * OnlineUserHelper, which fetches details for newcomers, updates known users and drops lost ones.
 * A one-second timer applies an empty batch when nothing has arrived and sends a heartbeat. Send
 * serializes a MsgModel to JSON for the service, and Dispose sends exit messages and closes it, so
 * Init can run again afterwards. Readers get copies of the roster taken under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using System.Diagnostics;
using System.Text;
using Rhino.ZalriTra.CefGis.Model;
using Rhino.ZalriTra.CefGis.Units;
using System.Timers;

namespace Rhino.ZalriTra.CefGis.SocketService
{
    /// <summary>
    /// All members are static, so the whole process shares one connection, one timer and one
    /// roster.
    /// </summary>
    public class MapUDPService
    {
        /// <summary>
        /// Null until Init and again after Dispose. Init creates the service only while this is
        /// null, so a second Init without Dispose only resets the flags.
        /// </summary>
        private static IService _udpService;

        private static CancellationToken ct { get; set; }

        /// <summary>
        /// Created on first use and set to null by Dispose, so after a restart the roster starts
        /// empty.
        /// </summary>
        private static OnlineUserHelper _onlineUserHelper;

        private static OnlineUserHelper onlineUserHelper
        {
            get
            {
                if (_onlineUserHelper == null)
                {
                    _onlineUserHelper = new OnlineUserHelper();
                }
                return _onlineUserHelper;
            }
        }

        public static bool Pause { get; set; } = false;

        private static System.Timers.Timer heartbeat;

        public static void Init()
        {
            try
            {
                isExit = false;
                Pause = false;
                if (_udpService == null)
                {
                    _udpService = new TcpService();
                    // The callback runs on the socket's receive thread. Any batch, even an empty
                    // one, marks the connection as active for the timer's check.
                    _udpService.Start(new Action<List<ReceiveMsgModel>>(list =>
                    {
                        LastActiveTime = DateTime.Now;
                        msgs = list;
                        onlineUserHelper.SetOnlineUser(msgs);
                    }));

                    // Elapsed is raised on a thread-pool thread, so the helper can be called from
                    // the timer and from the socket thread at the same time.
                    heartbeat = new System.Timers.Timer();
                    heartbeat.Interval = 1000;
                    heartbeat.AutoReset = true;
                    heartbeat.Enabled = true;
                    heartbeat.Elapsed += new ElapsedEventHandler(Heartbeat_Elapsed);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("UDP:" + e.Message);
            }
        }

        /// <summary>
        /// Time of the last received batch, which the timer compares against a one-second limit.
        /// </summary>
        private static DateTime LastActiveTime = DateTime.Now;

        private static void Heartbeat_Elapsed(object sender, ElapsedEventArgs e)
        {
            DateTime now = DateTime.Now;

            // When more than a second passes without a batch, an empty batch is applied. Absent
            // users then have PreDistance set to EndDistance, and users marked IsLost are removed.
            if ((now - LastActiveTime).TotalSeconds > 1)
            {
                onlineUserHelper.SetOnlineUser(new List<ReceiveMsgModel>());
            }

            // A heartbeat goes out only on ticks whose clock seconds are 0, 20 or 40, about once
            // every 20 seconds.
            if (now.Second % 20 == 0)
                SendHeartbeat();
        }

        /// <summary>
        /// Set true by Dispose before the closing messages, which pass it as their exit flag.
        /// </summary>
        private static bool isExit = false;
        private static List<ReceiveMsgModel> msgs = new List<ReceiveMsgModel>();


        private static void SendHeartbeat()
        {

            // A heartbeat is route 0, point (0, 0), command type 0 for the current user, so
            // PubCommData.CurrentUser must be set by the first tick.
            Send(0, PubCommData.CurrentUser.Id, new double[] { 0, 0 }, false, false, 0, true, 0);
        }
        /// <summary>
        /// Builds one message from the arguments with V fixed at 1, serializes it to JSON and hands
        /// the UTF-8 bytes to the active service. Failures are written to the console instead of
        /// thrown, including the null _udpService before Init or after Dispose.
        /// </summary>
        public static void Send(int RouteId, int MemberId, double[] Point, bool IsCompleted = false, bool exit = false, double endDistance = 0, bool showVirtual = false, byte commandType = 1, double speed = 0, bool isVirtual = false, double preDistance = 0, double weightKg = 0, int competitionId = 0, bool saved = false)
        {

            try
            {
                MsgModel msg = new MsgModel
                {
                    RouteId = RouteId,
                    MemberId = MemberId,
                    Point = Point,
                    IsCompleted = IsCompleted,
                    exit = exit,
                    EndDistance = endDistance,
                    CommandType = commandType,
                    Speed = speed,
                    PreDistance = preDistance,
                    WeightKg = weightKg,
                    Competitionid = competitionId,
                    Saved = saved,
                    V = 1
                };
                string json = JsonConvert.SerializeObject(msg);
                byte[] sendBytes = Encoding.UTF8.GetBytes(json);

                _udpService.Send(sendBytes, sendBytes.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine("发送失败：" + e.ToString());
            }
        }
        public static void Dispose()
        {
            try
            {
                isExit = true;
                if (_udpService == null)
                {
                    return;
                }

                // The closing message (completed, exit set, point (1, 1)) is sent three times.
                // With TcpService each send is dropped while the connection is down.
                for (int i = 0; i < 3; i++)
                {
                    Send(0, PubCommData.CurrentUser.Id, new double[] { 1, 1 }, true, isExit);
                }
                // Clearing both fields lets a later Init build a new service, timer and roster.
                _udpService.Close();
                _udpService = null;
                _onlineUserHelper = null;
            }
            catch (Exception)
            {
            }
            finally
            {
                // This runs even when Init never created the service. The timer is stopped, but
                // the field keeps the closed instance until the next Init replaces it.
                if (heartbeat != null)
                {
                    heartbeat.Stop();
                    heartbeat.Close();
                }
            }
        }
        /// <summary>
        /// Looks the id up in a copy of the roster and returns null when it is not present.
        /// </summary>
        public static OnlineUser GetOnlineUserLastDataById(int userId)
        {
            return onlineUserHelper.OnlineUsers.FirstOrDefault(u => u.Id == userId);
        }

        /// <summary>
        /// Returns users whose RouteId is one of the given ids. With no ids the result is empty.
        /// </summary>
        public static List<OnlineUser> GetOnlineUsers(params int[] routeId)
        {
            return onlineUserHelper.OnlineUsers.Where(u => routeId.Contains(u.RouteId)).ToList();
        }
        /// <summary>
        /// Returns null without a point. Otherwise it returns a boxed tuple of one page of
        /// NearRiderModel items and the total page count; pageIndex counts from 1.
        /// </summary>
        public static object GetNearRiderData(int pageIndex, int pageSize = 5, double[] point = null)
        {
            if (point == null)
            {
                return null;
            }

            List<Tuple<double, OnlineUser>> srcs = new List<Tuple<double, OnlineUser>>();
            foreach (OnlineUser user in onlineUserHelper.OnlineUsers)
            {
                // The current user is always listed at distance 0. Only an earlier user whose
                // rounded distance is also 0 can sort ahead of it.
                if (user.Id == PubCommData.CurrentUser.Id)
                {
                    srcs.Add(new Tuple<double, OnlineUser>(0, user));
                }
                else
                {
                    // Other users with either coordinate exactly 0 are left out, with no distance
                    // computed.
                    if (user.Point[0] != 0 && user.Point[1] != 0)
                    {
                        // The value from TurfHelper.GetDistances is divided by 1000 and rounded to
                        // two places, so 12345.6 becomes 12.35.
                        double dis = Math.Round(TurfHelper.GetDistances(point, user.Point) / 1000, 2);

                        srcs.Add(new Tuple<double, OnlineUser>(dis, user));
                    }
                }
            }

            IOrderedEnumerable<Tuple<double, OnlineUser>> orders = srcs.OrderBy(d => d.Item1);
            // Example: with 12 listed users, pageIndex 2 and pageSize 5 skip 5, take users 6 to 10
            // and report ceil(12 / 5) = 3 pages.
            return (
                orders.Skip((pageIndex - 1) * pageSize)
                  .Take(pageSize)
                  .ToList()
                  .Select(n => new NearRiderModel
                  {
                      Headimage = n.Item2.HeadImage,
                      Name = n.Item2.Name,
                      Near = n.Item1,
                      KGWeight = n.Item2.WeightKg.ToString(),
                      Speed = Math.Round(n.Item2.Speed, 1),
                      CountryImg = ConfigHelper.Host + $"User/GetCountryImg?userid={n.Item2.Id}",
                      IsSelf = n.Item2.IsSelf
                  }),
                (int)Math.Ceiling((double)orders.Count() / pageSize));
        }

        /// <summary>
        /// Both lock objects are static, so every instance shares them, even though Dispose
        /// replaces the instance.
        /// </summary>
        private class OnlineUserHelper
        {
            /// <summary>
            /// Returns a new list under locker, so callers can enumerate it while batches change
            /// the roster. The OnlineUser objects themselves are shared and keep being updated.
            /// </summary>
            public List<OnlineUser> OnlineUsers
            {
                get
                {
                    lock (locker)
                    {
                        return onlineUsers.ToList();
                    }
                }
            }

            private readonly MapWorkoutService apiService = new MapWorkoutService();
            private readonly List<OnlineUser> onlineUsers = new List<OnlineUser>();
            private static readonly object locker = new object();
            private static readonly object batchLocker = new object();

            public void SetOnlineUser(List<ReceiveMsgModel> mes)
            {
                // The heartbeat timer and the socket thread both apply batches: one batch is applied
                // at a time, and the list is changed under locker, which the copy above takes too.
                lock (batchLocker)
                try
                {
                    // Works on a filtered copy, so the caller's list stays as it was.
                    List<ReceiveMsgModel> received = RemoveExceptionData(mes);
                    // Members in the batch that are not yet in the roster. The query is lazy and
                    // is evaluated again when passed to GetOnlineUserInfo.
                    IEnumerable<int> newUserIds = received.Where(m => onlineUsers.All(u => u.Id != m.MemberId)).Select(m => m.MemberId);

                    if (newUserIds.Any())
                    {
                        // Newcomers' details come from MapWorkoutService. Their position fields
                        // are filled in by the loop below.
                        List<OnlineUser> userInfos = apiService.GetOnlineUserInfo(newUserIds);
                        lock (locker) onlineUsers.AddRange(userInfos);
                    }

                    // This loop reads the list without locker: batchLocker keeps other batches
                    // out, and readers only take copies.
                    foreach (OnlineUser user in onlineUsers)
                    {
                        ReceiveMsgModel m = received.FirstOrDefault(u => u.MemberId == user.Id);
                        if (m != null)
                        {
                            user.LastActiveTime = DateTime.Now;
                            user.RouteId = m.RouteId;
                            user.Point = m.Point;
                            user.IsCompleted = m.IsCompleted;
                            user.EndDistance = m.EndDistance;
                            // Negative member ids mark virtual riders.
                            user.IsVirtual = m.MemberId < 0;
                            user.Speed = m.Speed;
                            user.WeightKg = m.WeightKg;
                            user.PreDistance = m.PreDistance;
                            user.CompetitionId = m.Competitionid;
                            user.Saved = m.Saved;
                        }
                        else
                        {
                            // A user missing from this batch keeps its values, except that
                            // PreDistance is brought up to EndDistance.
                            user.PreDistance = user.EndDistance;
                        }
                    }

                    // Users whose IsLost is true are dropped in the same batch.
                    lock (locker) onlineUsers.RemoveAll(u => u.IsLost);
                }
                catch (Exception) { }
            }

            /// <summary>
            /// Drops entries at point (0, 0), where heartbeats are sent, then removes duplicates by
            /// OnlineUserComparer, keeping the first of each.
            /// </summary>
            private List<ReceiveMsgModel> RemoveExceptionData(List<ReceiveMsgModel> mes)
            {
                List<ReceiveMsgModel> retval = mes.ToList();
                retval.RemoveAll(item => item.Point[0] == 0 && item.Point[1] == 0);
                return retval.Distinct(new OnlineUserComparer()).ToList();
            }
        }
    }

    /// <summary>
    /// Implements the service contract over a reconnecting TCP client. Start connects once, Send
    /// drops messages while disconnected, and Close stops reconnection.
    /// </summary>
    public class TcpService : IService
    {
        private PfTcpClient _tcpClient;
        private IPEndPoint iPEndPoint;
        private bool isExit = false;

        public void Start(Action<List<ReceiveMsgModel>> action)
        {
            if (_tcpClient == null)
            {
                iPEndPoint = ConfigHelper.TcpAddress;
                // Only the address of ConfigHelper.TcpAddress is used; the port is the fixed
                // 11001. OptionNoDelay disables Nagle's algorithm, so small messages go out at
                // once.
                _tcpClient = new PfTcpClient(iPEndPoint.Address.ToString(), 11001, action);
                _tcpClient.OptionNoDelay = true;
                _tcpClient.ConnectAsync();
            }
        }

        public void Send(byte[] dgram, int bytes)
        {
            if (_tcpClient == null) return;
            // Messages sent before the connection is up, or during a reconnect, are dropped rather
            // than queued.
            if (!_tcpClient.IsConnected) return;
            string s = Encoding.ASCII.GetString(dgram);
            _tcpClient.Send(s);
        }

        public void Close()
        {
            isExit = true;
            // Blocks until the socket reports disconnected, then clears the field.
            _tcpClient.DisconnectAndStop();
            _tcpClient = null;
        }

        /// <summary>
        /// Keeps reconnecting until DisconnectAndStop is called. _partial carries the unparsed tail
        /// of one read into the next.
        /// </summary>
        class PfTcpClient : NetCoreServer.TcpClient
        {
            private bool _stop;
            private string _partial = "";
            private Action<List<ReceiveMsgModel>> _action;
            public PfTcpClient(string address, int port, Action<List<ReceiveMsgModel>> action) : base(address, port)
            {
                _action = action;
            }


            /// <summary>
            /// Setting _stop first keeps OnDisconnected from reconnecting. The loop then yields
            /// until the disconnect completes, so the caller blocks until then.
            /// </summary>
            public void DisconnectAndStop()
            {
                _stop = true;
                DisconnectAsync();
                while (IsConnected)
                    Thread.Yield();
            }


            protected override void OnConnected()
            {
                // A tail left from the previous connection is dropped, so it is not joined to the
                // new stream.
                _partial = "";
                base.OnConnected();
            }

            protected override void OnDisconnected()
            {
                // Sleeps 3 seconds on the library's thread before retrying.
                Thread.Sleep(3000);
                // Wait for a while...

                // Try to connect again
                if (!_stop)
                    ConnectAsync();
            }

            protected override void OnReceived(byte[] buffer, long offset, long size)
            {
                string s = _partial + Encoding.UTF8.GetString(buffer, (int)offset, (int)size);
                List<ReceiveMsgModel> msgs = new List<ReceiveMsgModel>();
                // A single read may hold several messages separated by '|'. Parts that fail to
                // parse are skipped, and the whole read is delivered as one batch. A last part
                // that does not parse is a message cut by the read: it is kept for the next read.
                string last = s.Substring(s.LastIndexOf('|') + 1);
                _partial = ReceiveMsgModel.Parse(last) == null ? last : "";
                foreach (string m in s.Split('|'))
                {
                    ReceiveMsgModel msg = ReceiveMsgModel.Parse(m);
                    if (msg != null)
                    {
                        msgs.Add(msg);
                    }
                }
                // The batch is delivered even when empty, and it still counts as activity for the
                // timer's check in MapUDPService.
                _action.Invoke(msgs);
            }

            /// <summary>
            /// Socket errors are not handled here; recovery relies on OnDisconnected.
            /// </summary>
            protected override void OnError(System.Net.Sockets.SocketError error)
            {

            }
        }
    }

    /// <summary>
    /// Implements the same contract over UDP, with a background loop that receives datagrams until
    /// Close.
    /// </summary>
    public class UdpService : IService
    {
        private UdpClient udpClient;
        private IPEndPoint iPEndPoint;
        private bool isExit = false;

        public void Start(Action<List<ReceiveMsgModel>> action)
        {
            if (udpClient == null)
            {
                iPEndPoint = ConfigHelper.UdpAddress;

                udpClient = new UdpClient();
                // With SIO_UDP_CONNRESET turned off, an ICMP port-unreachable reply to an earlier
                // send does not make later Receive calls fail on Windows.
                const uint IOC_IN = 0x80000000;  // 微软自定义的 WSAIoctl 的控制码，表示输入参数
                const uint IOC_VENDOR = 0x18000000;  // 用于微软与第三方过渡的特殊 ioctl，目前好像只在文件描述符相关的 ioctl 中用到
                const int SIO_UDP_CONNRESET = unchecked((int)(IOC_IN | IOC_VENDOR | 12));
                udpClient.Client.IOControl(SIO_UDP_CONNRESET, new byte[] { Convert.ToByte(false) }, null);
                // Receive waits at most 5 seconds. A timeout raises SocketException, which takes
                // the reconnect branch below.
                udpClient.Client.ReceiveTimeout = 5000;
                udpClient.Client.SendTimeout = 5000;
                // Connecting sets the default remote end, so Send needs no address.
                udpClient.Connect(iPEndPoint);
                _ = Task.Run(async () =>
                  {
                      while (!isExit)
                      {
                          try
                          {
                              // Each datagram arrives whole, so no tail is carried between reads.
                              byte[] buff = udpClient.Receive(ref iPEndPoint);
                              string s = Encoding.ASCII.GetString(buff);
                              List<ReceiveMsgModel> msgs = new List<ReceiveMsgModel>();
                              foreach (string m in s.Split('|'))
                              {
                                  ReceiveMsgModel msg = ReceiveMsgModel.Parse(m);
                                  if (msg != null)
                                  {
                                      msgs.Add(msg);
                                  }
                              }
                              action.Invoke(msgs);
                          }
                          catch (SocketException)
                          {
                              // After a socket error the loop waits 6 seconds, then reconnects
                              // unless Close ran in the meantime.
                              await Task.Delay(6000);

                              if (!isExit && udpClient != null)
                                  udpClient.Connect(iPEndPoint);
                          }
                          catch (Exception)
                          {

                          }
                      }
                  });

            }
        }

        public void Send(byte[] dgram, int bytes)
        {
            udpClient?.Send(dgram, bytes);
        }

        public void Close()
        {
            // Closing the client ends a blocked Receive with an exception. The loop then sees
            // isExit and stops.
            isExit = true;
            udpClient?.Close();
        }
    }
}
