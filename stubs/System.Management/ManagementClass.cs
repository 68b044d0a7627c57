// Stand-in for Windows WMI (System.Management), which these machines lack and whose Mono build only
// throws NotImplementedException. It holds just what DeviceManagerSearch calls. The instances of a WMI
// class are read from a plain text file named after the class (for example Win32_PnPEntity.txt) in the
// running program's base directory: one instance a line, its properties as Name=Value pairs separated
// by tabs. No file, no instances.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    /// <summary>
    /// WMI クラス（スタンドイン）
    /// </summary>
    public class ManagementClass
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// クラスのインスタンスをファイルから読み込む
        /// </summary>
        public IEnumerable<ManagementObject> GetInstances()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path + ".txt");
            List<ManagementObject> instances = new List<ManagementObject>();
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    if (line.Trim().Length > 0)
                    {
                        instances.Add(new ManagementObject(line));
                    }
                }
            }
            return instances;
        }
    }

    /// <summary>
    /// WMI インスタンス（スタンドイン）: 1 行の Name=Value の組
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        internal ManagementObject(string line)
        {
            foreach (string pair in line.Split('\t'))
            {
                int equal = pair.IndexOf('=');
                if (equal > 0)
                {
                    properties[pair.Substring(0, equal)] = pair.Substring(equal + 1);
                }
            }
        }

        public object GetPropertyValue(string propertyName)
        {
            string value;
            return properties.TryGetValue(propertyName, out value) ? value : null;
        }
    }
}
