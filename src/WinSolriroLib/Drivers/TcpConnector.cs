/*
 * Runs a text request/response exchange with a device over TCP. Open connects to the device's
 * IpAddress and Port1. SendCommand runs the exchange on a new thread, and BlockSendCommand runs it
 * on the caller's thread. Either way, the outcome is left in shared volatile fields read through
 * GetResponse and GetResponseStatus, and ResponseReceivedEvent fires on the thread that did the
 * work, on success and failure alike.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using Solriro.Devices;
using System.Threading;
using System.IO;
using System.Runtime.CompilerServices;

namespace Solriro.Drivers
{
    public class TcpConnector
    {
        public TcpConnector()
        {
            this.NewLine = "\r";
        }

        /// <summary>
        /// The finalizer closes the stream if Close was never called.
        /// </summary>
        ~TcpConnector()
        {
            if (networkStream != null)
            {
                networkStream.Close();
            }
        }
        
        /// <summary>
        /// ネットワーク状態監視用のストリーム
        /// </summary>
        private volatile NetworkStream networkStream;

        private TcpClient tcp;

        public enum ResponseStatus
        {
            /// <summary>
            /// 受け取り済み
            /// </summary>
            Recieved,

            /// <summary>
            /// タイムアウト
            /// </summary>
            ReadTimeout,

            /// <summary>
            /// 読み込み中のデータを渡しています
            /// </summary>
            Recieving,
        }


        public event EventHandler ResponseReceivedEvent;



        /// <summary>
        /// 受け取ったデータ
        /// </summary>
        private volatile string response = string.Empty;
        private volatile ResponseStatus responseStatus = ResponseStatus.Recieving;

        public string NewLine { get; set; } //コマンドごとに違う採用

        public bool Open(Device dev)
        {
            // Refuses a second Open while a stream exists; after Close, the connector can be
            // opened again.
            if (networkStream != null)
            {
                return false;
            }

            try
            {
                tcp = new TcpClient(dev.EthernetOptions.IpAddress, dev.EthernetOptions.Port1);
                networkStream = tcp.GetStream();
            }
            catch (Exception)
            {
                // Any connection failure is reported only as false.
                return false;
            }
            return true;
        }

        public void Close()
        {
            if (networkStream != null)
            {
                networkStream.Close();
                networkStream = null;
            }
        }

        
        public void SendCommand(string command)
        {
            ParameterizedThreadStart pts = new ParameterizedThreadStart(this.DoSendCommand);
            Thread thread = new Thread(pts);
            thread.Start(command);
        }

        public void BlockSendCommand(string command)
        {
            this.DoSendCommand(command);
        }

        /// <summary>
        /// Synchronized locks on this instance, so overlapping sends wait and run one after another
        /// instead of interleaving on the stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DoSendCommand(object command)
        {
            // Status stays Recieving until this run ends. Open must have succeeded first, since
            // the stream is used without a check.
            responseStatus = ResponseStatus.Recieving;
            string s = (string)command;
            
            // Each command is terminated with NewLine, a carriage return unless changed, and sent
            // as ASCII.
            s += this.NewLine;

            try
            {
                networkStream.Write(Encoding.ASCII.GetBytes(s), 0, Encoding.ASCII.GetBytes(s).Length);
            }
            catch (System.IO.IOException)
            {
                responseStatus = ResponseStatus.ReadTimeout;
                response = string.Empty;
                OnResponseReceivedEvent(EventArgs.Empty);
                return;
            }

            // A read that gets no data for one second throws IOException, which is handled below
            // as a timeout.
            networkStream.ReadTimeout = 1000;

            MemoryStream memoryStream = new MemoryStream();

            
            byte[] buffer = new byte[256];
            
            int length = 0;
            // Reads 256-byte chunks until nothing is buffered and no further data arrives within
            // 100 ms, so a reply split across packets is joined.
            do
            {
                try
                {
                    length = networkStream.Read(buffer, 0, buffer.Length);
                }
                catch (System.IO.IOException)
                {
                    responseStatus = ResponseStatus.ReadTimeout;
                    response = string.Empty;
                    OnResponseReceivedEvent(EventArgs.Empty);
                    return;
                }

                // Zero bytes means the peer closed the connection; this is reported like a
                // timeout.
                if (length == 0)
                {
                    Console.WriteLine("サーバーが切断しました。");
                    responseStatus = ResponseStatus.ReadTimeout;
                    response = string.Empty;
                    OnResponseReceivedEvent(EventArgs.Empty);
                    return;
                }

                memoryStream.Write(buffer, 0, length);
            }
            while (networkStream.DataAvailable || (tcp.Client.Poll(100 * 1000, SelectMode.SelectRead) && tcp.Available > 0)); // 続きが100ms以内に届けば読む

            // The whole reply, including any line ending, becomes the response string.
            response = Encoding.ASCII.GetString(memoryStream.ToArray());
            responseStatus = ResponseStatus.Recieved;


            OnResponseReceivedEvent(EventArgs.Empty);

            memoryStream.Close();
        }

        public string GetResponse()
        {
            return this.response;
        }

        public ResponseStatus GetResponseStatus()
        {
            return this.responseStatus;
        }

        protected virtual void OnResponseReceivedEvent(EventArgs e)
        {
            if (this.ResponseReceivedEvent != null)
            {
                ResponseReceivedEvent(this, e);
            }
        }

    }



}
