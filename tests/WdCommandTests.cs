using Solriro;
using Solriro.Commands;
using Xunit;
using Com = Solriro.Commands.WdCommSettingCommand;
using Com5 = Solriro.Commands.WdCommReadCommandCom5;

namespace WinSolriroLib.Tests
{
    [Collection(LibraryCollection.Name)]
    public class WdCommandTests
    {
        /// <summary>
        /// Commands go out from the host-side address of the unit namespace.
        /// </summary>
        private readonly SolriroManager manager = Units.Manager(LibraryFixture.HostIp);

        private WdIpSettingCommand IpOfA(string password, string ip, ushort port1, ushort port2)
        {
            // Only the IP and the two ports vary. The mask and gateway equal unit A's starting
            // values, so a restore needs nothing else.
            return new WdIpSettingCommand(Units.MacA, Units.User, password, 2, ip, "255.255.255.0", "10.77.0.1", port1, port2);
        }

        [Fact]
        public void IpChangeIsReportedBySearch()
        {
            WdIpSettingCommand change = IpOfA(Units.PasswordA, "10.77.0.20", 10101, 10102);
            // True only says an answer came back. Whether the unit accepted the change is in
            // WdErrorCode.
            Assert.True(manager.SendCommand(change));
            try
            {
                Assert.Equal(WdCommand.WdError.Success, change.WdErrorCode);
                var ether = Units.Find(Units.MacA);
                Assert.Equal("10.77.0.20", ether.IpAddress);
                Assert.Equal(10101, ether.Port1);
                Assert.Equal(10102, ether.Port2);
            }
            finally
            {
                // Puts back unit A's starting address and ports 10001/10002.
                // WrongPasswordIsRefusedAndChangesNothing expects them, and test order is not
                // fixed.
                Assert.True(manager.SendCommand(IpOfA(Units.PasswordA, "10.77.0.2", 10001, 10002)));
            }
        }

        [Fact]
        public void WrongPasswordIsRefusedAndChangesNothing()
        {
            WdIpSettingCommand change = IpOfA("wrong", "10.77.0.30", 10201, 10202);
            // A refused command still answers, so SendCommand is true and the refusal shows only
            // in WdErrorCode.
            Assert.True(manager.SendCommand(change));
            Assert.Equal(WdCommand.WdError.UserPassword, change.WdErrorCode);
            var ether = Units.Find(Units.MacA);
            Assert.Equal("10.77.0.2", ether.IpAddress);
            Assert.Equal(10001, ether.Port1);
        }

        [Fact]
        public void MacChangeIsReportedBySearchAndFirmwareNoticeSucceeds()
        {
            const string newMac = "00:80:4C:00:00:AA";
            var change = new WdMacSettingCommand(Units.MacA, Units.User, Units.PasswordA, newMac, "LOT42");
            Assert.True(manager.SendCommand(change));
            try
            {
                Assert.Equal(WdCommand.WdError.Success, change.WdErrorCode);
                Assert.NotNull(Units.Find(newMac));
                Assert.Null(Units.Find(Units.MacA));
            }
            finally
            {
                // Restores MacA and a lot string. Every other test finds unit A by MacA.
                Assert.True(manager.SendCommand(new WdMacSettingCommand(newMac, Units.User, Units.PasswordA, Units.MacA, "LOT00001")));
            }

            // Sent after the restore, so it addresses the unit by its starting MAC.
            var notice = new WdFirmupNotifyCommand(Units.MacA, Units.User, Units.PasswordA, "wd-firmware.bin");
            Assert.True(manager.SendCommand(notice));
            Assert.Equal(WdCommand.WdError.Success, notice.WdErrorCode);
        }

        [Fact]
        public void CommandForUnknownMacGetsNoAnswer()
        {
            var notice = new WdFirmupNotifyCommand("00:11:22:33:44:55", Units.User, Units.PasswordA, "wd-firmware.bin");
            // No unit has this MAC, so none answers and SendCommand returns false.
            Assert.False(manager.SendCommand(notice));
        }

        [Fact]
        public void PortSettingsReadBackInFirstLayout()
        {
            // The two ports differ in mode, speed, codes, flow control and timeout, so reading one
            // port's values back as the other's fails the asserts.
            var com1 = new Com.TWdCom(Com.ComMode.UDP, 1, 20001, 30, 0x0A4D0009, 20002, 20003, 40, 5, Com.ComSpeed.br9600, 0, 1,
                Com.BiginningCode.NoneSTX, Com.TerminationCode.CR_LF, Com.FlowControl.Hardware, 500);
            var com2 = new Com.TWdCom(Com.ComMode.TCP, 0, 20011, 31, 0x0A4D000A, 20012, 20013, 41, 6, Com.ComSpeed.br57600, 0, 0,
                Com.BiginningCode.STX, Com.TerminationCode.None, Com.FlowControl.Xon_Xoff, 600);
            // 0x50 carries no MAC and every unit answers it: both units get the same settings.
            WriteFirstLayout(Units.MacA, "名前A", "pass-1", com1, com2);
            WriteFirstLayout(Units.MacB, "名前A", "pass-1", com1, com2);
            try
            {
                // The read names no unit, so whichever answers first must carry the settings
                // written to both.
                var read = new WdCommReadCommand();
                Assert.True(manager.SendCommand(read));
                Assert.Equal(0, read.WdErrorCode);
                Assert.Equal("名前A", read.UnitName);
                Assert.Equal("pass-1", read.Password);
                Assert.Equal(WdCommReadCommand.ComMode.UDP, read.Com1.comMode);
                Assert.Equal(20001, read.Com1.listenPort);
                Assert.Equal(0x0A4D0009u, read.Com1.ipAddressForDevice);
                Assert.Equal(20003, read.Com1.sourcePort);
                Assert.Equal(WdCommReadCommand.ComSpeed.br9600, read.Com1.comSpeed);
                Assert.Equal(WdCommReadCommand.FlowControl.Hardware, read.Com1.flowControl);
                Assert.Equal(500, read.Com1.receiveTimeout);
                Assert.Equal(20011, read.Com2.listenPort);
                Assert.Equal(WdCommReadCommand.BiginningCode.STX, read.Com2.biginningCode);
                Assert.Equal(WdCommReadCommand.TerminationCode.None, read.Com2.terminationCode);
                Assert.Equal(600, read.Com2.receiveTimeout);
            }
            finally
            {
                // Restores each unit's own starting name, password, DHCP value, address, mask and
                // gateway, with both ports set to default.
                WriteFirstLayout(Units.MacA, "WD-A", Units.PasswordA, default(Com.TWdCom), default(Com.TWdCom), 2, "10.77.0.2", "255.255.255.0", "10.77.0.1");
                WriteFirstLayout(Units.MacB, "WD-B", "secret-b", default(Com.TWdCom), default(Com.TWdCom), 1, "10.77.0.3", "255.255.0.0", "10.77.0.254");
            }
        }

        private void WriteFirstLayout(string mac, string name, string password, Com.TWdCom com1, Com.TWdCom com2,
            byte dhcp = 2, string ip = "10.77.0.40", string mask = "255.255.255.0", string gateway = "10.77.0.1")
        {
            // Unless given, the address fields take the defaults, which are not either unit's
            // starting values.
            var write = new WdCommSettingCommand(mac, name, password, dhcp, ip, mask, gateway, com1, com2);
            Assert.True(manager.SendCommand(write));
            Assert.Equal(0, write.WdErrorCode);
        }

        [Fact]
        public void PortSettingsReadBackInV101Layout()
        {
            var com1 = new Com5.TWdNetBase
            {
                comMode = Com5.ComMode.GeneCom_Udp,
                clientConnection = Com5.ConnectionType.Multicast,
                listenPort = 21001,
                ipAddressForDevice = 0x0A4D000B,
                retryInterval = 7,
                comSpeed = WdCommReadCommand.ComSpeed.br38400,
                cmdVer = 1,
            };
            var com2 = new Com5.TWdNetMode
            {
                recvTimeout = 700,
                termCheckTime = 80,
                genTermCode = WdCommReadCommand.TerminationCode.CR_LF,
                doAnswerRcvTmo = Com5.ReceiveTimeoutAnswer.Respond,
                answerRcvTmoData = new byte[] { 0x54, 0x4F, 0x0D },
                telnet = 1,
            };
            // This layout addresses one MAC, so only unit A is written and read back.
            WriteV101(new WdCommSettingCommandCom5(Units.MacA, "WD-A5", "pass-5", 2, "10.77.0.2", "255.255.255.0", "10.77.0.1", com1, com2));
            try
            {
                // The answer echoes the MAC, which shows it came from unit A.
                var read = new WdCommReadCommandCom5(Units.MacA);
                Assert.True(manager.SendCommand(read));
                Assert.Equal(Units.MacA, read.MacAddress);
                Assert.Equal("WD-A5", read.UnitName);
                Assert.Equal("pass-5", read.Password);
                Assert.Equal(Com5.ComMode.GeneCom_Udp, read.Com1.comMode);
                Assert.Equal(Com5.ConnectionType.Multicast, read.Com1.clientConnection);
                Assert.Equal(21001, read.Com1.listenPort);
                Assert.Equal(0x0A4D000Bu, read.Com1.ipAddressForDevice);
                Assert.Equal(WdCommReadCommand.ComSpeed.br38400, read.Com1.comSpeed);
                Assert.Equal(700, read.Com2.recvTimeout);
                Assert.Equal(WdCommReadCommand.TerminationCode.CR_LF, read.Com2.genTermCode);
                Assert.Equal(Com5.ReceiveTimeoutAnswer.Respond, read.Com2.doAnswerRcvTmo);
                Assert.Equal(new byte[] { 0x54, 0x4F, 0x0D }, read.Com2.answerRcvTmoData);
                Assert.Equal(1, read.Com2.telnet);
            }
            finally
            {
                // Port settings are reset to defaults except cmdVer 1 and an empty answer-data
                // array.
                WriteV101(new WdCommSettingCommandCom5(Units.MacA, "WD-A", Units.PasswordA, 2, "10.77.0.2", "255.255.255.0", "10.77.0.1",
                    new Com5.TWdNetBase { cmdVer = 1 }, new Com5.TWdNetMode { answerRcvTmoData = new byte[0] }));
            }
        }

        private void WriteV101(WdCommSettingCommandCom5 write)
        {
            // Only checks that an answer came back. WdErrorCode is not checked for this layout.
            Assert.True(manager.SendCommand(write));
        }
    }
}
