/*
 * Runs the cloud server stub as a child process for xUnit tests, waits until it answers, and
 * offers helpers that create logged-in members against it. The constructor picks a free port,
 * finds the newest built CloudServer.dll, starts it under dotnet, and captures its console. It
 * then points ConfigHelper.Host at that port and polls until the server responds. Captcha searches
 * the captured console lines. NewMember uses Captcha to register a phone number, then logs in and
 * stores the result in PubCommData.CurrentUser. The "cloud" collection lets test classes share one
 * server instance.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using Rhino.ZalriTra.Services.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Rhino.ZalriTra.Tests
{
    /// <summary>
    /// Starts the built cloud stand-in (stubs/CloudServer) on a free loopback port and points
    /// ConfigHelper.Host at it.
    /// </summary>
    public sealed class CloudServerFixture : IDisposable
    {
        /// <summary>
        /// The dotnet child process hosting the stub; it is killed in Dispose.
        /// </summary>
        readonly Process server;
        /// <summary>
        /// Every console line the server has written so far, filled from the process's output
        /// thread; read and written only under a lock on this list.
        /// </summary>
        readonly List<string> output = new List<string>();

        public CloudServerFixture()
        {
            // Port 0 makes the OS pick a free loopback port. The listener is stopped right away so
            // the server can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Walks up from the test binary's folder until a folder with stubs/CloudServer is
            // found, so the fixture works whatever the build output depth.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "CloudServer")))
            {
                dir = dir.Parent;
            }
            // Searches all configurations under bin and takes the most recently written
            // CloudServer.dll, so a stale build in another configuration is not used.
            var dll = new DirectoryInfo(Path.Combine(dir.FullName, "stubs", "CloudServer", "bin"))
                .GetFiles("CloudServer.dll", SearchOption.AllDirectories).OrderByDescending(f => f.LastWriteTime).First();
            var start = new ProcessStartInfo("dotnet", $"\"{dll.FullName}\" --urls http://127.0.0.1:{port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = dll.DirectoryName
            };
            // Raising the default log level to Warning keeps routine log lines out of the output
            // that Captcha searches.
            start.EnvironmentVariables["Logging__LogLevel__Default"] = "Warning";
            server = Process.Start(start);
            // The handler runs on a thread-pool thread, hence the lock. Data is null when the
            // stream closes, which is why Captcha guards against null lines.
            server.OutputDataReceived += (s, e) => { lock (output) output.Add(e.Data); };
            server.BeginOutputReadLine();

            // Set before polling, since the poll URL and every service under test build on this
            // host.
            ConfigHelper.Host = $"http://127.0.0.1:{port}/";
            // Retries about every 200 ms. Once i reaches 100 (about 20 s), the filter no longer
            // matches, and the WebException escapes the constructor and fails the collection.
            for (var i = 0; ; i++)
            {
                try
                {
                    new WebClient().DownloadString(ConfigHelper.Host + "NoAuth/GetNow");
                    break;
                }
                catch (WebException) when (i < 100)
                {
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// The captcha the server last "sent" to the phone: with no SMS gateway it writes it to its console.
        /// </summary>
        public string Captcha(string purpose, string phone)
        {
            // The whole line must be "captcha <purpose> <phone> <digits>". The digits group is the
            // value returned.
            var pattern = new Regex($"^captcha {purpose} {phone} (\\d+)$");
            for (var i = 0; ; i++)
            {
                lock (output)
                {
                    // Takes the last matching line, so a phone asked for a captcha twice gets the
                    // newest one.
                    var match = output.Select(line => pattern.Match(line ?? "")).LastOrDefault(m => m.Success);
                    // Gives up after 51 looks, about 5 s of 100 ms waits, and returns null instead
                    // of throwing.
                    if (match != null || i == 50) return match?.Groups[1].Value;
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Registers a new member through the captcha flow and logs in as them, as LoginViewModel does.
        /// </summary>
        public t_user NewMember(string pwd = "secret")
        {
            // "139" plus eight random digits between 10000000 and 99999999 gives an 11-digit
            // number. Each call is likely to get a fresh, unregistered phone.
            var phone = "139" + new Random().Next(10000000, 100000000);
            var users = new UserService();
            Assert.True(users.GetCaptcha(phone).Result.result);
            Assert.True(users.Register(new { NickName = "", Mobile = phone, Captcha = Captcha("reg", phone), Pwd = pwd, Area = "中国", Province = "", City = "", Email = "", Avatar = "" }).Result.result);
            // Storing the login result as the current user makes later service calls in the test
            // run as this member.
            return PubCommData.CurrentUser = users.Login(phone, pwd).Result.data;
        }

        public void Dispose()
        {
            // Kill the server process when the fixture is disposed.
            server.Kill();
        }
    }

    /// <summary>
    /// Test classes marked [Collection("cloud")] share one CloudServerFixture and are run one after
    /// another, not in parallel.
    /// </summary>
    [CollectionDefinition("cloud")]
    public class CloudCollection : ICollectionFixture<CloudServerFixture>
    {
    }
}
