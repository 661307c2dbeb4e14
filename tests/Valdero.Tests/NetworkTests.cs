using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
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
            Assert.Equal("tcp://[::1]:8080/V", NetworkUtil.GetIPv6CompatibleUri("tcp://::1:8080/V"));
            Assert.True(NetworkUtil.AreSameHostAndPort("tcp://Node7:9000/a", "tcp://node7:9000/b"));
            Assert.False(NetworkUtil.AreSameHostAndPort("tcp://node7:9000/a", "tcp://node7:9001/a"));
            Assert.True(NetworkUtil.AreSameHostAndPort("tcp://localhost:9000/a", "tcp://127.0.0.1:9000/a"));
            Assert.True(NetworkUtil.AreSameUri("tcp://node7:9000/V", "TCP://NODE7:9000/V"));
            Assert.False(NetworkUtil.AreSameUri("tcp://node7:9000/V", "tcp://node7:9000/v"));
        }

        [Fact]
        public async Task Probe_And_ValderoTcpClient_OnLoopback()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var ep = (IPEndPoint)listener.LocalEndpoint;
            try
            {
                Assert.True(NetworkUtil.Probe("127.0.0.1", ep.Port));
                listener.AcceptTcpClient().Close();
                Task<byte[]> receive = Task.Run(() =>
                {
                    using (TcpClient c = listener.AcceptTcpClient())
                    using (var ms = new MemoryStream())
                    {
                        c.GetStream().CopyTo(ms);          // client closes after sending
                        return ms.ToArray();
                    }
                });
                new ValderoTcpClient(ep).Send(new Dictionary<string, string> { { "cmd", "stop" } });
                Assert.Same(receive, await Task.WhenAny(receive, Task.Delay(10000)));
                Assert.Equal("stop", ((IDictionary<string, string>)IOUtil.Deserialize(await receive))["cmd"]);
            }
            finally { listener.Stop(); }
            Assert.False(NetworkUtil.Probe(IPAddress.Loopback, ep.Port));
            Assert.Null(NetworkUtil.Probe(new[] { IPAddress.Loopback }, ep.Port));
        }
    }
}
