/*
 * Tests small helpers: one-time request and init codes, mapping between enum members and their
 * Label text, deep copies of a Device, DeviceId equality, byte sub-arrays, and the list of local
 * addresses. Each test builds its input inline and checks the helper's result directly.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Solriro.Commands;
using Solriro.Devices;
using Solriro.Utility;
using Xunit;

namespace WinSolriroLib.Tests
{
    [Collection(LibraryCollection.Name)]
    public class HelperTests
    {
        enum Fruit
        {
            [Label("りんご")] Apple,
            [Label("パイン")] Pine,
        }

        [Fact]
        public void InitCodeMadeFromRequestCodeIsValidForSameProductOnly()
        {
            var helper = new OnetimeCodeHelper();
            // The request code has the length asked for, 8, and ends with OnetimeCodeHelper.VER.
            string request = helper.GetRequestCode("secret", "SF-C20-0001", 8);
            Assert.Equal(8, request.Length);
            Assert.EndsWith(OnetimeCodeHelper.VER, request);

            // The init code is made from the request code and product id 0x0401. It is valid only
            // for those same inputs: a made-up code fails, and so does product 0x0402.
            string init = helper.GetInitCode(request, 0x0401);
            Assert.True(helper.ValidInitCode("secret", "SF-C20-0001", 8, 1, 0x0401, init));
            Assert.False(helper.ValidInitCode("secret", "SF-C20-0001", 8, 1, 0x0401, "00000000"));
            Assert.False(helper.ValidInitCode("secret", "SF-C20-0001", 8, 1, 0x0402, init));
        }

        [Fact]
        public void LabelMapsBothWaysAndUnknownLabelGivesDefault()
        {
            Assert.Equal("パイン", LabelAttribute.GetLabel(Fruit.Pine));
            Assert.Equal(Fruit.Pine, LabelAttribute.GetEnum<Fruit>("パイン"));
            // An unknown label gives default(Fruit), which is Apple, the member with value 0.
            Assert.Equal(default(Fruit), LabelAttribute.GetEnum<Fruit>("みかん"));
        }

        [Fact]
        public void DeepCopyGivesEqualDataInAnotherObject()
        {
            var connection = new ConnectionInfo { Type = ConnectionInfo.Types.VirtualCom, VirtualComName = "COM7" };
            var id = new DeviceId(new byte[] { 0x04, 0x01, 0, 0, 0, 0, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46 });
            var status = new DeviceStatus
            {
                Mode = DeviceStatus.ModeTypes.Running,
                Error = DeviceStatus.ErrorTypes.Warning,
                PushInfo = DeviceStatus.PushInfoTypes.Undefined,
                ToolCtrl = DeviceStatus.ToolCtrlTypes.Locked,
            };
            var device = new Device(id, null, "Copied", connection, "1.00", "PASSWORD", status, new LeafStatus());

            Device copy = DeepCopyHelper.DeepCopy(device);

            // Different references for the device and for its ConnectionInfo show the copy is
            // deep, not just a new outer object.
            Assert.NotSame(device, copy);
            Assert.NotSame(device.ConnectionInfo, copy.ConnectionInfo);
            Assert.Equal("Copied", copy.Name);
            Assert.Equal("COM7", copy.ConnectionInfo.VirtualComName);
            Assert.Equal(ConnectionInfo.Types.VirtualCom, copy.ConnectionInfo.Type);
            Assert.Equal(id.CodeString, copy.DeviceId.CodeString);
            Assert.Equal("1.00", copy.FirmwareVersion);
            Assert.Equal(DeviceStatus.ErrorTypes.Warning, copy.Status.Error);
            Assert.Equal(DeviceStatus.ToolCtrlTypes.Locked, copy.Status.ToolCtrl);
            // Copying null gives null rather than throwing.
            Assert.Null(DeepCopyHelper.DeepCopy<Device>(null));
        }

        [Fact]
        public void DeviceIdsWithEqualContentAreOneKeyAndNoneIsNull()
        {
            byte[] code = { 0x04, 0x01, 0, 0, 0, 0, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46 };
            // The second id is built from a cloned array, so it equals the first by content only.
            // Four ids collapse into two keys, which means Equals and GetHashCode compare content.
            var ids = new HashSet<DeviceId>
            {
                new DeviceId(code), new DeviceId((byte[])code.Clone()), new DeviceId(0x21, Units.MacA), new DeviceId(0x21, Units.MacA),
            };
            Assert.Equal(2, ids.Count);
            // Comparing an id with null using == must give false, not throw.
            Assert.False(new DeviceId(0x21, Units.MacA) == null);
        }

        [Fact]
        public void SubArraysCopyTheRangeAndStopAtZero()
        {
            byte[] src = { 1, 2, 3, 0, 5, 6 };
            // GetSubArray keeps zeros: from index 1, three bytes gives 2, 3, 0.
            Assert.Equal(new byte[] { 2, 3, 0 }, ByteHelper.GetSubArray(src, 1, 3));
            // The truncating version stops before the first zero. From index 1 with count 5 it
            // covers 2, 3, 0, 5, 6 but returns only 2, 3.
            Assert.Equal(new byte[] { 2, 3 }, ByteHelper.GetSubArrayTruncateZero(src, 1, 5));
            // A range with no zero, 5 and 6 from index 4, comes back whole.
            Assert.Equal(new byte[] { 5, 6 }, ByteHelper.GetSubArrayTruncateZero(src, 4, 2));
        }

        [Fact]
        public void ValidIpsAreIpv4WithoutLoopback()
        {
            // Every address returned must be IPv4 and not loopback. An empty list also passes.
            foreach (string ip in EthernetSearchOptions.GetVaildIp())
            {
                IPAddress address = IPAddress.Parse(ip);
                Assert.Equal(AddressFamily.InterNetwork, address.AddressFamily);
                Assert.False(IPAddress.IsLoopback(address));
            }
        }
    }
}
