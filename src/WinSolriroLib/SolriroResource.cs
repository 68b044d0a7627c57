/*
 * Holds process-wide paths set by Load: DataPath, chosen by boot mode, and WebPath, passed through
 * as given. GetUnitsXmlStream reads under DataPath, so Load has to run first.
 */
using System;
using System.IO;
using System.Reflection;

using Solriro.Devices;

namespace Solriro
{
	public class SolriroResource
	{
		public enum BootAppType : short
		{
			Install,// 運用ディレクトリが変わる（Windowsによって）
			Portable,//　運用ディレクトリがアプリケーションフォルダ
			UnitTest//　UnitTestの場合はC:ドライブの直下
		}

		private SolriroResource() {			
		}

		//---------------------------------------------------------------------
		#region パブリック・プロパティ
		//---------------------------------------------------------------------
		/// <summary>
		/// Conet用データパス
		/// </summary>
		public static string DataPath { get; private set; }
		/// <summary>
		/// Conet用のWeb情報を取得するURL
		/// </summary>
		public static string WebPath { get; private set; }

		private static SolriroResource instance;

		//---------------------------------------------------------------------
		#endregion

		/// <summary>
		/// Conetリソースをロードします。
		/// </summary>
		/// <param name="webPath"></param>
		public static void Load(BootAppType nBootMode,string webPath)
		{
			instance = new SolriroResource();

			// Install uses the common application data folder, Portable the assembly's own folder,
			// and UnitTest or any unrecognised value a fixed path.
			switch (nBootMode)
			{
				case BootAppType.Install:
					DataPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SOLNOTRO", "WinSolriro");
					break;
				case BootAppType.Portable:
					DataPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
					break;
				case BootAppType.UnitTest:
				default:
					DataPath = "C:\\NUnit";
					break;
			}

			WebPath = webPath;
		}

		/// <summary>
		/// 指定されたユニットのアプリケーションのソフトウェアが格納されたフルパスを取得します
		/// </summary>
		/// <param name="unit"></param>
		/// <returns></returns>
		public static string GetToolsoftExePath(Product unit)
		{
			return String.Empty;
		}

		public static Stream GetUnitsXmlStream()
		{
			FileStream fs = null;
			try
			{
				// FileShare.ReadWrite lets other processes keep the file open for writing while
				// this stream reads it; the caller owns the returned stream and must dispose it.
				fs = new FileStream(Path.Combine(SolriroResource.DataPath, "Products", "Products.xml"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			}
			catch (Exception)
			{
				// Any failure, including a missing file or a DataPath still null because Load was
				// not called, returns null rather than throwing.
				fs = null;
			}
			return fs;
		}
	}
}
