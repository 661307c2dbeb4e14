/*
 * Checks NetworkUtil's address and URI helpers with no network, then the loopback path from a
 * ValderoTcpClient to a ValderoTcpListener. The second test reserves a free port and starts the
 * listener on it, then waits until Probe sees the port open. It sends two dictionaries from one
 * client, waiting for each on a TaskCompletionSource that OnReceive completes. Finally it sends a
 * raw serialized dictionary and checks that the listener closes the connection, and after Stop
 * both Probe forms report the port closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Valdero.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void AddressAndUriHelpers_WorkOffline()
        {
            Assert.Equal("192.168.1.0", NetworkUtil.GetSubnetIP("192.168.1.77", "255.255.255.0"));
            // A bare IPv6 host is wrapped in brackets so its colons are not read as the port
            // separator.
            Assert.Equal("tcp://[::1]:8080/V", NetworkUtil.GetIPv6CompatibleUri("tcp://::1:8080/V"));
            Assert.True(NetworkUtil.AreSameHostAndPort("tcp://Node7:9000/a", "tcp://node7:9000/b"));
            Assert.False(NetworkUtil.AreSameHostAndPort("tcp://node7:9000/a", "tcp://node7:9001/a"));
            Assert.True(NetworkUtil.AreSameHostAndPort("tcp://localhost:9000/a", "tcp://127.0.0.1:9000/a"));
            Assert.True(NetworkUtil.AreSameUri("tcp://node7:9000/V", "TCP://NODE7:9000/V"));
            Assert.False(NetworkUtil.AreSameUri("tcp://node7:9000/V", "tcp://node7:9000/v"));
        }

        [Fact]
        public void Probe_And_ValderoTcpClientToListener_OnLoopback()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var ep = (IPEndPoint)free.LocalEndpoint;
            free.Stop();
            var listener = new ValderoTcpListener(ep);
            var received = new TaskCompletionSource<IDictionary<string, string>>();
            listener.OnReceive += (s, e) => { if (e.Properties != null) received.TrySetResult(e.Properties); };  // a probe sends nothing
            listener.Start();
            try
            {
                // Polls up to 50 times, 100 ms apart (about 5 s), until the listener accepts
                // connections, then asserts that it does.
                for (int i = 0; i < 50 && !NetworkUtil.Probe("127.0.0.1", ep.Port); i++) Thread.Sleep(100);
                Assert.True(NetworkUtil.Probe("127.0.0.1", ep.Port));
                ValderoTcpClient client = new ValderoTcpClient(ep);
                client.Send(new Dictionary<string, string> { { "cmd", "start" } });
                Assert.True(received.Task.Wait(10000));
                Assert.Equal("start", received.Task.Result["cmd"]);
                // A fresh source is needed for the second message because the first one is already
                // completed, and TrySetResult on it would be ignored.
                received = new TaskCompletionSource<IDictionary<string, string>>();
                client.Send(new Dictionary<string, string> { { "cmd", "stop" } });   // the same client sends again
                Assert.True(received.Task.Wait(10000));
                Assert.Equal("stop", received.Task.Result["cmd"]);
                using (TcpClient raw = new TcpClient())
                {
                    raw.Connect(ep);
                    byte[] bytes = IOUtil.Serialize(new Dictionary<string, string> { { "cmd", "raw" } });
                    raw.GetStream().Write(bytes, 0, bytes.Length);
                    // Shutting down the send side marks the end of the payload, so a later read
                    // that returns 0 bytes shows the connection was closed from the other end.
                    raw.Client.Shutdown(SocketShutdown.Send);
                    raw.ReceiveTimeout = 10000;
                    Assert.Equal(0, raw.GetStream().Read(new byte[1], 0, 1));   // the listener closes its end
                }
            }
            finally { listener.Stop(); }
            // Once the listener has stopped, Probe on a single address returns false, and Probe on
            // an address list returns null.
            Assert.False(NetworkUtil.Probe(IPAddress.Loopback, ep.Port));
            Assert.Null(NetworkUtil.Probe(new[] { IPAddress.Loopback }, ep.Port));
        }
    }
}
