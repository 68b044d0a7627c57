// Stand-in for a WD unit (an embedded Ethernet-serial unit), a device these machines lack. It answers the
// WD setting commands on UDP port 9090 from and into its own settings, and on TCP Port1 sends each command
// ending in "\r" back, in place of the serial line behind the unit. Run it with stubs/WdUnit/start, in the
// network namespace that script makes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WdUnit
{
    /// <summary>
    /// WDユニットのスタンドイン
    /// </summary>
    class Program
    {
        const int WdPort = 9090;
        const byte Head = 0x88;
        const byte UserPasswordError = 0x02;

        static readonly Encoding Sjis = Encoding.GetEncoding("shift-jis");

        static byte[] mac;
        static string unitName;
        static string userName;
        static string password;
        static byte dhcp;
        static byte[] ipAddress;
        static byte[] subnetMask;
        static byte[] gateway;
        static ushort port1;
        static ushort port2;
        static byte wdCode;
        static byte[] version;
        static byte mode;
        static byte[] lotNumber = new byte[8];

        // 0x50/0x51 の com1, com2 (26 byte ずつ)
        static byte[] com1 = new byte[26];
        static byte[] com2 = new byte[26];

        // 0x52/0x53 の com1 (最後の byte が cmdVer) と、cmdVer が 0 でない時の com2
        static byte[] netBase = new byte[20];
        static byte[] netMode = new byte[9];

        static void Main(string[] args)
        {
            Dictionary<string, string> o = new Dictionary<string, string>
            {
                { "mac", "00:80:4C:00:00:01" }, { "name", "WD-UNIT" }, { "ip", "10.77.0.2" },
                { "mask", "255.255.255.0" }, { "gateway", "10.77.0.1" }, { "port1", "10001" },
                { "port2", "10002" }, { "dhcp", "2" }, { "wdcode", "21" }, { "version", "0123" },
                { "mode", "1" }, { "user", "admin" }, { "password", "password" },
            };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                o[args[i].TrimStart('-')] = args[i + 1];
            }

            mac = ParseMac(o["mac"]);
            unitName = o["name"];
            ipAddress = IPAddress.Parse(o["ip"]).GetAddressBytes();
            subnetMask = IPAddress.Parse(o["mask"]).GetAddressBytes();
            gateway = IPAddress.Parse(o["gateway"]).GetAddressBytes();
            port1 = ushort.Parse(o["port1"]);
            port2 = ushort.Parse(o["port2"]);
            dhcp = byte.Parse(o["dhcp"]);
            wdCode = Convert.ToByte(o["wdcode"], 16);
            version = BitConverter.GetBytes(Convert.ToUInt16(o["version"], 16)).Reverse().ToArray();
            mode = byte.Parse(o["mode"]);
            userName = o["user"];
            password = o["password"];
            netBase[19] = 1;

            UdpClient udp = new UdpClient();
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.EnableBroadcast = true;
            udp.Client.Bind(new IPEndPoint(IPAddress.Any, WdPort));

            TcpListener listener = new TcpListener(IPAddress.Any, port1);
            listener.Start();
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();

            Console.WriteLine("WD unit {0} {1} ready: UDP {2}, TCP {3}", unitName, o["mac"], WdPort, port1);
            while (true)
            {
                IPEndPoint sender = null;
                byte[] command = udp.Receive(ref sender);
                byte[] answer = Answer(command);
                if (answer != null)
                {
                    udp.Send(answer, answer.Length, sender);
                }
            }
        }

        /// <summary>
        /// コマンドへの応答を作る。自分宛てでなければ null
        /// </summary>
        static byte[] Answer(byte[] command)
        {
            if (command.Length < 3 || command[0] != Head)
            {
                return null;
            }
            byte code = command[1];
            if (code == 0x40)
            {
                return Search();
            }
            if (code == 0x50)
            {
                return Read();
            }
            if (command.Length < 9 || !command.Skip(3).Take(6).SequenceEqual(mac))
            {
                return null;
            }

            Reader r = new Reader(command, 9);
            List<byte> answer = new List<byte> { Head, (byte)(code | 0x80), 0x00 };
            switch (code)
            {
                case 0x41:
                case 0x42:
                case 0x43:
                    if (r.String() != userName || r.String() != password)
                    {
                        answer[2] = UserPasswordError;
                        break;
                    }
                    if (code == 0x41)
                    {
                        dhcp = r.Byte();
                        ipAddress = r.Bytes(4);
                        subnetMask = r.Bytes(4);
                        gateway = r.Bytes(4);
                        port1 = r.UShort();
                        port2 = r.UShort();
                    }
                    else if (code == 0x42)
                    {
                        mac = r.Bytes(6);
                        lotNumber = r.Bytes(8);
                    }
                    else
                    {
                        Console.WriteLine("firmware file: {0}", r.String());
                    }
                    break;
                case 0x51:
                    WriteCommon(r);
                    com1 = r.Bytes(26);
                    com2 = r.Bytes(26);
                    break;
                case 0x52:
                    answer.AddRange(mac);
                    AddCommon(answer, false);
                    answer.AddRange(netBase);
                    if (netBase[19] != 0)
                    {
                        answer.AddRange(netMode);
                    }
                    break;
                case 0x53:
                    WriteCommon(r);
                    netBase = r.Bytes(20);
                    if (netBase[19] != 0)
                    {
                        int start = r.Position;
                        r.Bytes(7);
                        r.Bytes(r.Byte() + 1);
                        netMode = command.Skip(start).Take(r.Position - start).ToArray();
                    }
                    break;
                default:
                    return null;
            }
            return answer.ToArray();
        }

        /// <summary>
        /// 検索 (0x40) への応答: WdSearchCommand.SetResponse の形
        /// </summary>
        static byte[] Search()
        {
            List<byte> answer = new List<byte> { Head, 0xC0, 0x00, dhcp };
            answer.AddRange(ipAddress);
            answer.AddRange(subnetMask);
            answer.AddRange(gateway);
            answer.AddRange(mac);
            answer.AddRange(version);
            answer.AddRange(BigEndian(port1));
            answer.AddRange(new byte[] { mode, wdCode, 0x00, 0x00, 0x00 });
            byte[] name = Sjis.GetBytes(unitName);
            answer.Add((byte)name.Length);
            answer.AddRange(name);
            answer.AddRange(BigEndian(port2));
            return answer.ToArray();
        }

        /// <summary>
        /// 設定読み出し (0x50) への応答: WdCommReadCommand.SetResponse の形
        /// </summary>
        static byte[] Read()
        {
            List<byte> answer = new List<byte> { Head, 0xD0, 0x00 };
            answer.AddRange(mac);
            AddCommon(answer, true);
            answer.AddRange(com1);
            answer.AddRange(com2);
            answer.Add(0x00); // delay: どのコマンドも設定しない
            return answer.ToArray();
        }

        /// <summary>
        /// ユニット名、パスワード、DHCP、IP設定を応答に加える
        /// </summary>
        static void AddCommon(List<byte> answer, bool zeroAfterName)
        {
            byte[] name = Sjis.GetBytes(unitName);
            answer.Add((byte)name.Length);
            answer.AddRange(name);
            if (zeroAfterName)
            {
                answer.Add(0x00);
            }
            byte[] pass = Sjis.GetBytes(password);
            answer.Add((byte)pass.Length);
            answer.AddRange(pass);
            answer.Add(dhcp);
            answer.AddRange(ipAddress);
            answer.AddRange(subnetMask);
            answer.AddRange(gateway);
        }

        /// <summary>
        /// ユニット名、パスワード、DHCP、IP設定をコマンドから取り込む
        /// </summary>
        static void WriteCommon(Reader r)
        {
            unitName = r.String();
            password = r.String();
            dhcp = r.Byte();
            ipAddress = r.Bytes(4);
            subnetMask = r.Bytes(4);
            gateway = r.Bytes(4);
        }

        static byte[] BigEndian(ushort value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        static byte[] ParseMac(string text)
        {
            return text.Split(':', '-').Select(part => Convert.ToByte(part, 16)).ToArray();
        }

        /// <summary>
        /// TCP: "\r" で終わるコマンドをそのまま送り返す
        /// </summary>
        static void Serve(TcpListener listener)
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Echo(client)) { IsBackground = true }.Start();
            }
        }

        static void Echo(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                List<byte> line = new List<byte>();
                int c;
                while ((c = stream.ReadByte()) >= 0)
                {
                    line.Add((byte)c);
                    if (c == '\r')
                    {
                        stream.Write(line.ToArray(), 0, line.Count);
                        line.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// コマンドを先頭から読む
        /// </summary>
        class Reader
        {
            private readonly byte[] data;

            public Reader(byte[] data, int position)
            {
                this.data = data;
                Position = position;
            }

            public int Position { get; private set; }

            public byte Byte()
            {
                return data[Position++];
            }

            public byte[] Bytes(int count)
            {
                byte[] bytes = new byte[count];
                Array.Copy(data, Position, bytes, 0, count);
                Position += count;
                return bytes;
            }

            public ushort UShort()
            {
                byte[] bytes = Bytes(2);
                return (ushort)(bytes[0] << 8 | bytes[1]);
            }

            public string String()
            {
                return Sjis.GetString(Bytes(Byte()));
            }
        }
    }
}
