/*
 * Checks mivetorSocket against a UDP socket bound to the renderer port and a one-shot
 * HttpListener. Static state such as screenShape, sg and sp is shared across tests, so tests
 * restore what they change.
 */
using SolteTra.LogicUnit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SolteTra.Tests
{
    /// <summary>
    /// mivetorSocket: the renderer's messages on loopback UDP, the game list and the user info.
    /// </summary>
    public class NetworkTests
    {
        /// <summary>
        /// Serves body once on 127.0.0.1 while call runs with the URL; returns the client_id header.
        /// </summary>
        static string Serve(string body, Action<string> call)
        {
            // Binding to port 0 lets the OS choose a free port; it is read and released so
            // HttpListener can claim it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (HttpListener server = new HttpListener())
            {
                // HttpListener prefixes must end with "/".
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                string header = null;
                // Answers exactly one request and records its client_id header for the caller.
                Task serving = Task.Run(() =>
                {
                    HttpListenerContext context = server.GetContext();
                    header = context.Request.Headers["client_id"];
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Close();
                });
                // call runs synchronously, so the request has been made before the wait.
                call("http://127.0.0.1:" + port + "/api/v1/list");
                Assert.True(serving.Wait(5000));
                return header;
            }
        }

        static string Receive(UdpClient renderer)
        {
            IPEndPoint from = null;
            // Receive throws once the socket's ReceiveTimeout elapses, so a missing datagram fails
            // the test.
            return Encoding.Default.GetString(renderer.Receive(ref from));
        }

        [Fact]
        public void RendererGetsMessagesAndShapeQueryIsAnswered()
        {
            Rig.Start();
            // Binding 4161 puts the test in the renderer's place.
            using (UdpClient renderer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 4161)))
            {
                renderer.Client.ReceiveTimeout = 5000;
                // A message not starting with "1:" is forwarded without changing screenShape.
                mivetorSocket.Send("2:40");
                Assert.Equal("2:40", Receive(renderer));

                // A "4:2" query to port 4162 is answered with the current screenShape, here the
                // default "1:1".
                renderer.Send(Encoding.Default.GetBytes("4:2"), 3, "127.0.0.1", 4162);
                Assert.Equal("1:1", Receive(renderer));
                // A "1:" message is both forwarded and stored, so the next query returns "1:2".
                mivetorSocket.Send("1:2");
                Assert.Equal("1:2", Receive(renderer));
                renderer.Send(Encoding.Default.GetBytes("4:2"), 3, "127.0.0.1", 4162);
                Assert.Equal("1:2", Receive(renderer));
                // Restores the default shape for later tests.
                mivetorSocket.Send("1:1");
            }
        }

        [Fact]
        public void SetVDStartsRendererAndAnswersItsQuery()
        {
            // A unique log file per run keeps earlier output from satisfying the wait below.
            string log = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            Environment.SetEnvironmentVariable("DESKTOP_DUPLICATION_LOG", log);
            // The DX folder is placed first on PATH for processes started by setVD.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Rig.Base, "DX") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Directory.CreateDirectory(Rig.Base + "DX");
            using (new Rig.Device(Rig.Headset))
            {
                Assert.True(SetBoardInfo.setVD());
            }
            Assert.True(SetBoardInfo.isVirtualRun);
            // Reset so later tests see the virtual screen as stopped.
            SetBoardInfo.isVirtualRun = false;
            // The log must hold exactly the current shape and a newline, meaning the query was
            // answered once.
            bool answered = Rig.WaitFor(() => File.Exists(log) && File.ReadAllText(log) == mivetorSocket.screenShape + "\n");
            // Sent before asserting, so "3:0" goes out even when the first wait failed.
            mivetorSocket.Send("3:0");
            Assert.True(answered);
            Assert.True(Rig.WaitFor(() => File.ReadAllText(log).EndsWith("3:0\n")));
        }

        [Fact]
        public void GameListIsLoadedAndShownOnlyWithGames()
        {
            List<string> events = new List<string>();
            mivetorSocket.sg = flag => events.Add("gif " + flag);
            mivetorSocket.sp = flag => events.Add("pic " + flag);
            string header = Serve("[{\"thumbUrl\":\"http://127.0.0.1/1.png\",\"gameLocalPath\":\"\",\"downloadUrl\":\"http://127.0.0.1/1\"}]", mivetorSocket.GetGameList);
            Assert.Equal("YOUR_CLIENT_ID", header);
            // The wait animation is turned on and off around the download, and thumbnails are
            // shown only after a non-empty list arrives.
            Assert.Equal(new[] { "gif True", "gif False", "pic True" }, events);
            Assert.Equal("http://127.0.0.1/1.png", mivetorSocket.GameInfoList[0].thumbUrl);
            Assert.Equal("http://127.0.0.1/1", mivetorSocket.GameInfoList[0].downloadUrl);

            events.Clear();
            Serve("[]", mivetorSocket.GetGameList);
            // The delegates are cleared before asserting, so a failure does not leave them set for
            // other tests.
            mivetorSocket.sg = null;
            mivetorSocket.sp = null;
            Assert.Equal(new[] { "gif True", "gif False" }, events);
            // An empty JSON array still replaces GameInfoList, and sp is not called.
            Assert.Empty(mivetorSocket.GameInfoList);
        }

        [Fact]
        public void GetUserInfoReturnsNicknameOrEmpty()
        {
            string nickname = null;
            // Serve returns the client_id header that Download adds to every request.
            Assert.Equal("YOUR_CLIENT_ID", Serve("{\"uid\":\"7\",\"nickname\":\"Neo\"}", url => nickname = mivetorSocket.GetUserInfo(url)));
            Assert.Equal("Neo", nickname);
            Serve("{\"uid\":\"7\"}", url => nickname = mivetorSocket.GetUserInfo(url));
            // A reply without nickname gives an empty string, not null.
            Assert.Equal("", nickname);
        }
    }
}
