/*
 * Keeps a process-wide list of mock devices, saved as one binary-serialized file per device in a
 * MockDevs folder next to the executing assembly. LoadMocks refills the shared list from that
 * folder through ReadMockDevice, and SaveMocks writes every listed device back through
 * WriteMockDevice. CreateMockDevs writes one sample device straight to disk without adding it to
 * the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace Solriro.Devices
{
	public class DeviceMockManager
	{
		/// <summary>
		/// Ends with a separator so file names can be appended by plain string concatenation.
		/// </summary>
		private static string mockPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "MockDevs" + Path.DirectorySeparatorChar;
		private static Dictionary<string, Device> webMockDic = new Dictionary<string, Device>();
		private static IList<Device> mocks = new List<Device>();

		/// <summary>
		/// モックデバイスを取得します。
		/// </summary>
		/// <returns></returns>
		public static IList<Device> GetMockDevices()
		{
			// Returns the shared list itself, so additions or removals by callers are what
			// SaveMocks later writes.
			return mocks;
		}

		/// <summary>
		/// モックファイルを読み込む
		/// </summary>
		public static void LoadMocks()
		{
			// Clearing first means that a missing folder leaves the list empty rather than holding
			// old entries.
			mocks.Clear();

			if (Directory.Exists(mockPath))
			{
				string[] files = Directory.GetFiles(mockPath, "*.bin", SearchOption.TopDirectoryOnly);

				foreach (string file in files)
				{
					Device dev = ReadMockDevice(file);
					if (dev != null)
					{
						mocks.Add(dev);
					}
				}
			}
		}

		public static void SaveMocks()
		{
			foreach (Device d in mocks)
			{
				WriteMockDevice(d);
			}
		}

		/// <summary>
		/// 指定されたファイルからモックデバイスを読み込む
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static Device ReadMockDevice(string filename)
		{
			Device dev = null;
			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				BinaryFormatter bf = new BinaryFormatter();
				try
				{
					// Only SerializationException is caught and yields null; a failed cast or a
					// file error goes up to the caller.
					dev = (Device)bf.Deserialize(fs);
					dev.MockReflesh();
				}
				catch (System.Runtime.Serialization.SerializationException)
				{
				}
			}
			return dev;
		}


		/// <summary>
		/// 指定されたデバイスをファイルに書き込む
		/// </summary>
		/// <param name="dev"></param>
		public static void WriteMockDevice(Device dev)
		{
			if (!Directory.Exists(mockPath))
			{
				Directory.CreateDirectory(mockPath);
			}

			// The file is named from the device id's code string and opened with FileMode.Create,
			// so two devices with the same code string overwrite one file.
			string filename = mockPath + dev.DeviceId.CodeString + ".bin";
			using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(fs, dev);
			}
		}

		public static void CreateMockDevs()
		{
			byte[] devIdBytes = new byte[12] {
				0x04,				// デバイスグループ
				0x01,				// カテゴリ
				0x00,0x00,0x00,0x00,// ソリューション
				0x48,0x45,0x4C,0x4C,0x4F,0x21//Temp
			};
			DeviceId devId = new DeviceId(devIdBytes);
			string name = "My SF-C20";
			ConnectionInfo connection = new ConnectionInfo();
			connection.Type = ConnectionInfo.Types.VirtualCom;
			connection.VirtualComName = "COM1";

			string version = "x.xx";
			string sv = "PASSWORD";

			Device dev = DeviceFactory.CreateDevice(devId, GroupId.Empty, name, connection, version, sv, null, null);
			// The device is only written to disk; LoadMocks must run afterwards for it to show up
			// in GetMockDevices.
			WriteMockDevice(dev);
		}
	}
}
