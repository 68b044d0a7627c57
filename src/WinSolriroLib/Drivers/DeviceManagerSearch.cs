/*
 * Finds USB-serial devices of two known models by scanning every Plug and Play entity reported by
 * WMI. Each entity's DeviceID is matched against vendor and product ID strings. Each match becomes
 * a Device with a virtual COM connection, whose ID bytes are built from the model codes and the
 * DeviceID's instance segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;
using Solriro.Devices;
using System.Collections;
using System.Text.RegularExpressions;


namespace Solriro.Drivers
{
    public class DeviceManagerSearch
    {
        const byte SFC20_PRODUCT_ID1 = 0x04;
        const byte SFC20_PRODUCT_ID2 = 0x01;
        const string SFC20_PID = "PID_4207";
        const string SFC20_VID = "VID_04DA";
        const string SFC20_PRODUCT_NAME = "SF-C20";

        const byte SF4D_PRODUCT_ID1 = 0x04;
        const byte SF4D_PRODUCT_ID2 = 0x02;
        const string SF4D_PID = "PID_4208";
        const string SF4D_VID = "VID_04DA";
        const string SF4D_PRODUCT_NAME = "SF-4D";


        public IList<Device> GetDevices()
        {
            ManagementClass mcPnP = new ManagementClass("Win32_PnPEntity");

            IList<Device> list = new List<Device>();

            foreach (ManagementObject aSerialPort in mcPnP.GetInstances())
            {
                string deviceId = (string)aSerialPort.GetPropertyValue("DeviceID");
                // Both the VID and the PID substring must appear; the first model is checked
                // before the second.
                if (deviceId.Contains(SFC20_VID) && deviceId.Contains(SFC20_PID))
                {
                    // SF-C20 USB-SERIAL
                    list.Add(this.MakeDevice(aSerialPort, deviceId, SFC20_PRODUCT_ID1, SFC20_PRODUCT_ID2, SFC20_PRODUCT_NAME));
                }
                else if (deviceId.Contains(SF4D_VID) && deviceId.Contains(SF4D_PID))
                {   
                    // SF-4D USB-SERIAL
                    list.Add(this.MakeDevice(aSerialPort, deviceId, SF4D_PRODUCT_ID1, SF4D_PRODUCT_ID2, SF4D_PRODUCT_NAME));
                }
            }
            return list;
        }

        private Device MakeDevice(ManagementObject aSerialPort, string deviceId, byte productId1, byte productId2, string productName)
        {
            string caption = (string)aSerialPort.GetPropertyValue("Caption");
            // The first parenthesised text of the caption is taken as the port name, so a caption
            // ending in "(COM3)" yields "COM3".
            Regex reg = new Regex(@"\((.*?)\)");
            MatchCollection mc = reg.Matches(caption);

            // DeviceID segments are separated by backslashes. The third segment must exist and
            // hold at least six characters, or the indexing below throws.
            string[] array = deviceId.Split('\\');

            byte[] serial = Encoding.ASCII.GetBytes(array[2]);
            // Twelve-byte ID: the two model bytes, four zero bytes, then the first six ASCII bytes
            // of that third segment.
            byte[] deviceCode = new byte[12];

            deviceCode[0] = productId1;
            deviceCode[1] = productId2;
            deviceCode[2] = 0x00;
            deviceCode[3] = 0x00;
            deviceCode[4] = 0x00;
            deviceCode[5] = 0x00;

            for (int i = 6; i < 12; i++)
            {
                deviceCode[i] = serial[i - 6];
            }

            DeviceId uniqueId = new DeviceId(deviceCode);

            // 接続情報
            ConnectionInfo connectionInfo = new ConnectionInfo();
            connectionInfo.Type = ConnectionInfo.Types.VirtualCom;
            // Left empty when the caption has no parentheses.
            connectionInfo.VirtualComName = (mc.Count > 0) ? mc[0].Groups[1].Value : string.Empty;

            return DeviceFactory.CreateDevice(uniqueId, GroupId.Empty, productName, connectionInfo, "x.xx", "PASSWORD", null, null);
        }
    }
}
