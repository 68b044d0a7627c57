using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading;
using Solriro;
using Xunit;

namespace WinSolriroLib.Tests
{
    /// <summary>
    /// Every test runs in this one collection, one at a time: the library keeps one logger and one
    /// product list per process, and only one test may hold UDP port 9090.
    /// </summary>
    [CollectionDefinition(Name)]
    public class LibraryCollection : ICollectionFixture<LibraryFixture>
    {
        public const string Name = "WinSolriroLib";
    }

    /// <summary>
    /// Loads the resources before any Device is made and listens, for the whole run, where
    /// SolriroLog sends when NetworkDebug.ini stands beside WinSolriroLib.dll.
    /// </summary>
    public class LibraryFixture : IDisposable
    {
        /// <summary>
        /// Loopback on port 2222 is where the fixture's class comment says SolriroLog sends when
        /// NetworkDebug.ini is present. Listen accepts only one client for the whole run.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 2222);
        private readonly List<SolriroLogObject> records = new List<SolriroLogObject>();

        public LibraryFixture()
        {
            // Runs once per run, before any test builds a Device, because the single collection
            // fixture is created ahead of every test in it.
            SolriroResource.Load(SolriroResource.BootAppType.Portable, "");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        /// <summary>The unit namespace's host side address, set by tests/run.</summary>
        public static string HostIp
        {
            get
            {
                string ip = Environment.GetEnvironmentVariable("WDUNIT_HOST_IP");
                Assert.False(string.IsNullOrEmpty(ip), "WDUNIT_HOST_IP is not set: run the tests with tests/run");
                return ip;
            }
        }

        /// <summary>Waits for a log record that matches, and returns it.</summary>
        public SolriroLogObject WaitForRecord(Predicate<SolriroLogObject> match)
        {
            // Polls 50 times at 100 ms, so it gives up after about five seconds and returns null.
            // Callers assert NotNull.
            for (int i = 0; i < 50; i++)
            {
                // Listen adds records on its own thread, so every access to the list takes this
                // lock.
                lock (records)
                {
                    SolriroLogObject found = records.Find(match);
                    if (found != null)
                    {
                        return found;
                    }
                }
                Thread.Sleep(100);
            }
            return null;
        }

        /// <summary>
        /// Each frame is two 0x88 bytes, a BinaryReader Int16 length, then a
        /// DataContract-serialized record. Any other header, a short read or any exception ends
        /// listening quietly, and records already read stay available.
        /// </summary>
        private void Listen()
        {
            var serializer = new DataContractSerializer(typeof(SolriroLogObject));
            try
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (var reader = new BinaryReader(client.GetStream()))
                {
                    while (true)
                    {
                        byte[] header = reader.ReadBytes(2);
                        if (header.Length < 2 || header[0] != 0x88 || header[1] != 0x88)
                        {
                            return;
                        }
                        byte[] body = reader.ReadBytes(reader.ReadInt16());
                        var record = (SolriroLogObject)serializer.ReadObject(new MemoryStream(body));
                        lock (records)
                        {
                            records.Add(record);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stopping the listener makes a pending AcceptTcpClient throw, which Listen swallows.
        /// </summary>
        public void Dispose()
        {
            listener.Stop();
        }
    }
}
