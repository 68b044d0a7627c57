/*
 * Wraps a UdpClient for broadcast discovery. Open binds to a local IPv4 address and port and
 * targets the broadcast address on that same port, Broadcast sends one datagram there, and Receive
 * moves every datagram already queued into ReceivedData without waiting. Open must succeed before
 * Broadcast or Receive, and packets accumulate across calls until Clear.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Solriro.Drivers
{
    /// <summary>
    /// UDPの制御を行うためのクラス
    /// </summary>
    class UdpConnector
    {
        /// <summary>
        /// 送受信を行うクライアント
        /// </summary>
        private UdpClient client = null;

        /// <summary>
        /// ブロードキャスト送信先のエンドポイント
        /// </summary>
        private IPEndPoint remoteEp = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UdpConnector()
        {
        }

        /// <summary>
        /// 取得データ列
        /// </summary>
        public List<byte[]> ReceivedData
        {
            get { return receiveData; }
        }
        /// <summary>
        /// 取得データ
        /// </summary>
        private List<byte[]> receiveData = new List<byte[]>();

        /// <summary>
        /// UDP接続を開始する
        /// </summary>
        /// <param name="port"></param>
        /// <returns>接続成功ならtrue</returns>
        public bool Open(int port, string localIp)
        {
            //接続先を作る
            IPAddress ipaddress;
            if (!IPAddress.TryParse(localIp, out ipaddress))
            {
                return false;
            }

            // Only a non-loopback IPv4 address is accepted.
            if (IPAddress.IsLoopback(ipaddress) || ipaddress.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }

            try
            {
                client = new UdpClient(new IPEndPoint(ipaddress, port));

                if ((client == null) || (client.Client == null))
                {
                    return false;
                }

                client.Client.EnableBroadcast = true;

                remoteEp = new IPEndPoint(IPAddress.Broadcast, port);
            }
            catch
            {
                // Binding failures, such as a port already in use, are reported as false rather
                // than thrown.
                return false;
            }

            return true;
        }

        /// <summary>
        /// ブロードキャスト通信を作成して送信する
        /// </summary>
        /// <param name="command"></param>
        public void Broadcast(byte[] command)
        {
            try
            {
                // Send errors are swallowed, so a failed broadcast shows up only as an absence of
                // replies.
                client.Send(command, command.Length, remoteEp);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 送信済みのブロードキャスト通信に対して受信したデータを、バッファに溜めていく
        /// </summary>
        public void Receive()
        {
            // Checking Available keeps Receive from blocking: it returns as soon as the queue is
            // empty.
            while (client.Available > 0)
            {
                IPEndPoint remoteEp = null;
                byte[] reqData = client.Receive(ref remoteEp);

                // Sender endpoints are discarded, and only the payloads are kept, in arrival
                // order.
                receiveData.Add(reqData);
            }
        }

        /// <summary>
        /// 受信用バッファをクリア
        /// </summary>
        public void Clear()
        {
            receiveData.Clear();
        }

        /// <summary>
        /// UDP接続を終了する
        /// </summary>
        public void Close()
        {
            if (client != null)
            {
                client.Close();
            }
        }
    }
}
