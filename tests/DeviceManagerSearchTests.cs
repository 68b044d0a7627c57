/*
 * Tests the device manager search from the Win32_PnPEntity instance file. Each test writes the
 * file at the path that ManagementClass.GetInstances builds, with one entity a line, runs
 * GetDevices on a manager set up by Manager(), and asserts the devices it reports. The file is
 * deleted in finally, so the next test, run one at a time in the shared collection, starts without
 * it. A test that finds the file missing expects no devices at all.
 */
using System;
using System.IO;
using System.Linq;
using Solriro;
using Solriro.Devices;
using Xunit;

namespace WinSolriroLib.Tests
{
    [Collection(LibraryCollection.Name)]
    public class DeviceManagerSearchTests
    {
        /// <summary>
        /// GetInstances combines the base directory with the class name and ".txt", so for the
        /// class Win32_PnPEntity this is the file it reads.
        /// </summary>
        private static readonly string PnPFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Win32_PnPEntity.txt");

        private static SolriroManager Manager()
        {
            // Mocks are off and the device manager search is on. WD search from the configuration
            // is off too, so the exact device lists asserted below can only come from the PnP
            // entities.
            var manager = new SolriroManager { UseMock = false, UseDeviceManagerSearch = true };
            manager.EtherOptions.UseConfigWDSearch = false;
            return manager;
        }

        [Fact]
        public void VirtualComDevicesAreFoundAmongPnPEntities()
        {
            // ManagementObject splits each line on tabs and each pair at its first '='. The third
            // line gives its pairs in the other order, and the hub with vendor 8087 is expected
            // not to appear in the result.
            File.WriteAllLines(PnPFile, new[]
            {
                "DeviceID=USB\\VID_04DA&PID_4207\\A1B2C3D4\tCaption=SF-C20 USB Serial Port (COM3)",
                "DeviceID=USB\\VID_8087&PID_0024\\5&2A3B\tCaption=USB Root Hub",
                "Caption=SF-4D USB Serial Port (COM12)\tDeviceID=USB\\VID_04DA&PID_4208\\XY9876ZZ",
            });
            try
            {
                // Sorting by name fixes the order of every list below: "SF-4D" sorts before
                // "SF-C20" because '4' comes before 'C'.
                var devices = Manager().GetDevices().OrderBy(d => d.Name).ToList();

                Assert.Equal(new[] { "SF-4D", "SF-C20" }, devices.Select(d => d.Name));
                Assert.All(devices, d => Assert.Equal(ConnectionInfo.Types.VirtualCom, d.ConnectionInfo.Type));
                // The port name is the one in brackets at the end of the caption; the two-digit
                // COM12 must come through whole.
                Assert.Equal(new[] { "COM12", "COM3" }, devices.Select(d => d.ConnectionInfo.VirtualComName));
                // The asserted product ids are not the USB PIDs: PID_4208 gives 0x0402 and
                // PID_4207 gives 0x0401.
                Assert.Equal(new[] { 0x0402, 0x0401 }, devices.Select(d => (int)d.DeviceId.ProductId));
                // Only the first six characters of the serial part of DeviceID are kept:
                // "A1B2C3D4" gives "A1B2C3" and "XY9876ZZ" gives "XY9876".
                Assert.Equal(new[] { "XY9876", "A1B2C3" }, devices.Select(d => d.DeviceId.SerialNumber));
                Assert.Equal(new[] { "SF-4D", "SF-C20" }, devices.Select(d => d.Product.Name));
            }
            finally
            {
                File.Delete(PnPFile);
            }
        }

        [Fact]
        public void EntityWithoutPortNameDoesNotStopTheSearch()
        {
            // The first caption has no "(COMn)". It is still expected as a device, with an empty
            // port name, and the entity after it must still be found.
            File.WriteAllLines(PnPFile, new[]
            {
                "DeviceID=USB\\VID_04DA&PID_4208\\NODRV123\tCaption=SF-4D",
                "DeviceID=USB\\VID_04DA&PID_4207\\A1B2C3D4\tCaption=SF-C20 USB Serial Port (COM3)",
            });
            try
            {
                var devices = Manager().GetDevices().OrderBy(d => d.Name).ToList();

                Assert.Equal(new[] { "SF-4D", "SF-C20" }, devices.Select(d => d.Name));
                Assert.Equal(new[] { string.Empty, "COM3" }, devices.Select(d => d.ConnectionInfo.VirtualComName));
            }
            finally
            {
                File.Delete(PnPFile);
            }
        }

        [Fact]
        public void NoPnPFileGivesNoDevices()
        {
            // Deleting first keeps a file left by an earlier run from counting. With no file,
            // GetInstances returns an empty list.
            File.Delete(PnPFile);
            Assert.Empty(Manager().GetDevices());
        }
    }
}
