/*
 * Lazily creates one shared logger that either streams log records over TCP or stays in
 * debug-print mode, chosen once when the instance is built. Print takes a lock, finds the caller's
 * method and line from a stack frame at a given depth, and in network mode serializes a
 * SolriroLogObject and frames it for the socket. The counter methods keep named Stopwatches in a
 * static dictionary and report elapsed time through Print.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Collections.Generic;

namespace Solriro
{
	public class SolriroLog
	{
		private static SolriroLog instance = null;

		private TcpClient tcp = null;
		private NetworkStream ns = null;

		private DataContractSerializer serializer = new DataContractSerializer(typeof(SolriroLogObject));
		private static Dictionary<string, Stopwatch> counterDic = new Dictionary<string, Stopwatch>();
		private static object lockObj = new object();

		public enum OutputType
		{
			DebugPrint,
			Network
		}
		public enum Level
		{
			Critical = 0,
			Error,
			Warning,
			Infomation,
			Undefined
		};

		//========================================
		#region コンストラクタ
		//========================================
		private SolriroLog()
		{
			// Network output is switched on only by NetworkDebug.ini existing beside the assembly;
			// its contents are not read, and the target is fixed at localhost:2222.
			string settingPath = Path.Combine(
					Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
					"NetworkDebug.ini");

			try
			{
				if (File.Exists(settingPath))
				{
					string strIP = "localhost";
					int nPort = 2222;
					Type = OutputType.Network;

					tcp = new TcpClient(strIP, nPort);
					ns = tcp.GetStream();
				}
				else
				{
					Type = OutputType.DebugPrint;
				}
			}
			catch (Exception)
			{
				// A failed connection falls back to debug-print mode instead of failing the
				// creation of the logger.
				Type = OutputType.DebugPrint;
			}
		}
		#endregion

		public OutputType Type
		{
			get;
			set;
		}

		public static void Print(Level level, object msg)
		{
			// Depth 2 skips this overload and the four-argument Print, so the frame found belongs
			// to this method's caller.
			Print(level, "Solriro", msg, 2);
		}

		public static void Print(Level level, string category, object msg, int stackDepth)
		{
			lock (lockObj)
			{
				if (instance == null)
				{
					instance = new SolriroLog();
				}

				// スタックトレースにプロジェクト内の本ソースがあるように調整する
				System.Diagnostics.StackFrame sf = new StackFrame(stackDepth, true);
				string callerName = sf.GetMethod().Name;
				int lineNumber = sf.GetFileLineNumber();

				switch (instance.Type)
				{
					case OutputType.Network:
						instance.NetworkPrint(new SolriroLogObject(level, category, callerName, lineNumber, msg.ToString()));
						break;
					case OutputType.DebugPrint:
						break;
				}
			}
		}

		public static void CounterStart(string name)
		{
			if (instance == null)
			{
				instance = new SolriroLog();
			}

			if (!counterDic.ContainsKey(name))
			{
				counterDic.Add(name, Stopwatch.StartNew());
			}
			else
			{
				// A duplicate name leaves the first Stopwatch running and only logs an error.
				Print(SolriroLog.Level.Error, "PerformanceCounter", "同じラベルのカウンタが呼ばれました。", 2);
			}
		}

		public static void CounterStop(string name)
		{
			if (instance == null)
			{
				instance = new SolriroLog();
			}

			if (counterDic.ContainsKey(name))
			{
				// Elapsed is read before the entry is removed; the Stopwatch is not stopped, only
				// dropped.
				TimeSpan ts = counterDic[name].Elapsed;
				counterDic.Remove(name);

				// Frame 1 is the caller of CounterStop, so the reported file and line are where
				// the timing ended.
				System.Diagnostics.StackFrame sf = new StackFrame(1, true);
				string sourceFile = System.IO.Path.GetFileName(sf.GetFileName());
				int lineNumber = sf.GetFileLineNumber();

				// Depth 2 again takes Print past itself and CounterStop to that same caller.
				Print(Level.Infomation, "PerformanceCounter",
					sourceFile + "(Line:" + lineNumber + " ,Name:" + name + "): " + ts.ToString(), 2);
			}
			else
			{
				Print(SolriroLog.Level.Error, "PerformanceCounter", "カウンタが開始されていません。", 2);
			}
		}

		public static void CounterClear()
		{
			if (instance == null)
			{
				instance = new SolriroLog();
			}


			string names = string.Empty;
			foreach (string key in counterDic.Keys)
			{
				names += key + ", ";
			}
			// For example, counters named a and b give "2 counters are cleared ->a, b, ".
			string o = counterDic.Count.ToString() + " counters are cleared ->" + names;
			counterDic.Clear();
			Print(SolriroLog.Level.Infomation, "PerformanceCounter", o, 2);
		}

		private void NetworkPrint(SolriroLogObject o)
		{
			MemoryStream ms = new MemoryStream();
			// Serialization and socket errors are swallowed, so logging never throws into the
			// caller.
			try
			{
				serializer.WriteObject(ms, o);
				// The frame is two 0x88 marker bytes, a two-byte length in machine byte order,
				// then the payload; for example, a 300-byte payload on a little-endian machine
				// sends 0x2C 0x01 as the length.
				byte[] size = BitConverter.GetBytes((Int16)ms.Length);
				byte[] header = new byte[2] { 0x88, 0x88 };
				instance.ns.Write(header, 0, 2);
				instance.ns.Write(size, 0, 2);
				// GetBuffer can be larger than the data, so ms.Length limits the write.
				instance.ns.Write(ms.GetBuffer(), 0, (int)ms.Length);
			}
			catch (Exception)
			{
			}
			ms.Close();
		}
	}
}
