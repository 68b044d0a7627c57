/*
 * Tests the WD unit search and TcpConnector. The search tests expect exactly two units, WD-A and
 * WD-B, each with its own network settings, and expect no devices when the local address is
 * loopback or cannot be parsed. The first TCP test talks to the found WD-A, which writes back each
 * command through its "\r". The other TCP tests open a loopback TcpListener on a free port and
 * reach it through a Device built by LoopbackDevice. With that listener they control how the peer
 * answers: it closes at once, or it replies in two parts.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Solriro.Devices;
using Solriro.Drivers;
using Xunit;

namespace WinSolriroLib.Tests
{
    [Collection(LibraryCollection.Name)]
    public class EthernetSearchTests
    {
        [Fact]
        public void SearchFindsBothUnitsWithTheirSettings()
        {
            // Sorting by name makes devices[0] WD-A and devices[1] WD-B for the checks below.
            var devices = Units.Search().OrderBy(d => d.Name).ToList();

            Assert.Equal(new[] { "WD-A", "WD-B" }, devices.Select(d => d.Name));
            AssertUnit(devices[0], "10.77.0.2", "255.255.255.0", "10.77.0.1", Units.MacA, EthernetOptions.DhcpMode.Disabled, 10001, 10002, "01.234");
            AssertUnit(devices[1], "10.77.0.3", "255.255.0.0", "10.77.0.254", Units.MacB, EthernetOptions.DhcpMode.Enabled, 10011, 10012, "01.230");
            Assert.Equal("WD Unit", devices[0].Product.Name);
        }

        private static void AssertUnit(Device device, string ip, string mask, string gateway, string mac, EthernetOptions.DhcpMode dhcp, ushort port1, ushort port2, string version)
        {
            EthernetOptions ether = device.ConnectionInfo.Ethernet;
            Assert.Equal(ConnectionInfo.Types.Ether, device.ConnectionInfo.Type);
            Assert.Equal(DeviceId.Types.Wd, device.DeviceId.Type);
            Assert.Equal(ip, ether.IpAddress);
            Assert.Equal(mask, ether.SubnetMask);
            Assert.Equal(gateway, ether.Gateway);
            Assert.Equal(mac, ether.MacAddress);
            Assert.Equal(dhcp, ether.Dhcp);
            Assert.Equal(port1, ether.Port1);
            Assert.Equal(port2, ether.Port2);
            Assert.Equal(version, device.FirmwareVersion);
        }

        [Theory]
        [InlineData("127.0.0.1")]
        [InlineData("not an address")]
        public void SearchFromLoopbackOrNoAddressFindsNothing(string localIp)
        {
            // Both a loopback address and text that is no address must give an empty list, not an
            // exception.
            Assert.Empty(Units.Manager(localIp).GetDevices());
        }

        [Fact]
        public void TcpConnectorTalksToAFoundUnit()
        {
            Device unit = Units.Search().First(d => d.Name == "WD-A");
            var connector = new TcpConnector();
            Assert.True(connector.Open(unit));
            try
            {
                connector.BlockSendCommand("PING");
                // BlockSendCommand returns only after the reply, so the status is already
                // Recieved.
                Assert.Equal(TcpConnector.ResponseStatus.Recieved, connector.GetResponseStatus());
                // The echo holds bytes until a "\r", so the "\r" in this reply shows that the
                // connector appended it to "PING".
                Assert.Equal("PING\r", connector.GetResponse());

                var received = new ManualResetEventSlim();
                connector.ResponseReceivedEvent += (sender, e) => received.Set();
                // SendCommand does not wait. The reply is signalled through ResponseReceivedEvent,
                // and the test gives it up to five seconds.
                connector.SendCommand("STATUS");
                Assert.True(received.Wait(5000));
                Assert.Equal("STATUS\r", connector.GetResponse());

                // A connector that is already open refuses a second Open.
                Assert.False(connector.Open(unit));

                connector.Close();
                // After Close the same connector can open the unit again.
                Assert.True(connector.Open(unit));
                connector.BlockSendCommand("AGAIN");
                Assert.Equal("AGAIN\r", connector.GetResponse());

                // Without its "\r" the unit sends nothing back: the status says receiving until the read times out.
                received.Reset();
                connector.NewLine = string.Empty;
                connector.SendCommand("NO END");
                // The 300 ms pause only lets the send go out. The status must still be Recieving,
                // so the read timeout has to be longer than this.
                Thread.Sleep(300);
                Assert.Equal(TcpConnector.ResponseStatus.Recieving, connector.GetResponseStatus());
                // The event is raised on the timeout as well as on a reply, and the timeout must
                // come within these five seconds.
                Assert.True(received.Wait(5000));
                Assert.Equal(TcpConnector.ResponseStatus.ReadTimeout, connector.GetResponseStatus());
                Assert.Equal(string.Empty, connector.GetResponse());
            }
            finally
            {
                connector.Close();
            }
        }

        [Fact]
        public void TcpConnectorReportsAClosedConnectionAsFailed()
        {
            // Port 0 lets the system pick a free port, and LoopbackDevice reads it back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var connector = new TcpConnector();
            try
            {
                Assert.True(connector.Open(LoopbackDevice(listener)));
                // The connection is accepted and closed at once. Each of the three sends that
                // follow must then end with the status ReadTimeout rather than throwing.
                listener.AcceptTcpClient().Close();
                for (int send = 0; send < 3; send++)
                {
                    connector.BlockSendCommand("READ");
                    Assert.Equal(TcpConnector.ResponseStatus.ReadTimeout, connector.GetResponseStatus());
                }
            }
            finally
            {
                connector.Close();
                listener.Stop();
            }
        }

        private static Device LoopbackDevice(TcpListener listener)
        {
            var ether = new EthernetOptions { IpAddress = "127.0.0.1", Port1 = (ushort)((IPEndPoint)listener.LocalEndpoint).Port };
            // Only the address and Port1 are set in the options. The id uses WD code 0x21 and
            // MacA, and group, status and leaf status are null.
            return new Device(new DeviceId(0x21, Units.MacA), null, "Loopback", new ConnectionInfo { Type = ConnectionInfo.Types.Ether, Ethernet = ether }, "1.00", "PASSWORD", null, null);
        }

        [Fact]
        public void TcpConnectorWaitsForAReplySentInParts()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task server = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    // NoDelay sends "OK," at once instead of holding it for the next write. With
                    // the 30 ms pause, the reply can reach the connector in two reads.
                    client.NoDelay = true;
                    NetworkStream stream = client.GetStream();
                    stream.Read(new byte[64], 0, 64);
                    stream.Write(Encoding.ASCII.GetBytes("OK,"), 0, 3);
                    Thread.Sleep(30);
                    stream.Write(Encoding.ASCII.GetBytes("12\r"), 0, 3);
                }
            });
            var connector = new TcpConnector();
            try
            {
                Assert.True(connector.Open(LoopbackDevice(listener)));
                connector.BlockSendCommand("READ");
                Assert.Equal(TcpConnector.ResponseStatus.Recieved, connector.GetResponseStatus());
                // The connector must keep reading until the "\r" and join both parts into one
                // reply.
                Assert.Equal("OK,12\r", connector.GetResponse());
                // The server task must also have finished, having read the command and written
                // both parts.
                Assert.True(server.Wait(5000));
            }
            finally
            {
                connector.Close();
                listener.Stop();
            }
        }
    }
}
