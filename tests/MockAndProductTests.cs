/*
 * Tests mock devices and the product catalogue. Mocks are kept as ".bin" files named by the id's
 * CodeString in a MockDevs folder beside the assembly that holds DeviceMockManager. The tests
 * write, read, load and save these files, and check that a file which is no device is skipped. The
 * constructor deletes that folder, so each test starts with no mock files. The last test looks up
 * products by id, WD code and Uid.
 */
using System.IO;
using System.Linq;
using Solriro;
using Solriro.Devices;
using Xunit;

namespace WinSolriroLib.Tests
{
    [Collection(LibraryCollection.Name)]
    public class MockAndProductTests
    {
        private static readonly string MockDir = Path.Combine(Path.GetDirectoryName(typeof(DeviceMockManager).Assembly.Location), "MockDevs");

        /// <summary>
        /// xUnit makes a new instance for each test, so the folder is deleted before every test.
        /// </summary>
        public MockAndProductTests()
        {
            if (Directory.Exists(MockDir))
            {
                Directory.Delete(MockDir, true);
            }
        }

        private static SolriroManager Manager()
        {
            var manager = new SolriroManager { UseMock = true };
            manager.EtherOptions.UseConfigWDSearch = false;
            return manager;
        }

        [Fact]
        public void CreatedMockIsLoadedAndSearched()
        {
            // CreateMockDevs writes mock files and LoadMocks reads them in. The test expects
            // exactly one mock from this: "My SF-C20" on COM1.
            DeviceMockManager.CreateMockDevs();
            SolriroManager manager = Manager();
            manager.LoadMocks();

            Device mock = Assert.Single(manager.GetDevices());
            Assert.Equal("My SF-C20", mock.Name);
            Assert.Equal("COM1", mock.ConnectionInfo.VirtualComName);
            Assert.Equal(DeviceId.Types.Solriro, mock.DeviceId.Type);
            Assert.Equal("SF-C20", mock.Product.Name);
        }

        [Fact]
        public void WrittenMockReadsBackAndSaveMocksWritesEveryMock()
        {
            var id = new DeviceId(new byte[] { 0x04, 0x02, 0, 0, 0, 0, 0x53, 0x46, 0x34, 0x44, 0x30, 0x31 });
            var connection = new ConnectionInfo { Type = ConnectionInfo.Types.VirtualCom, VirtualComName = "COM9" };
            DeviceMockManager.WriteMockDevice(new Device(id, GroupId.Empty, "My SF-4D", connection, "1.02", "PASSWORD", null, null));

            // The written file is read back from the path made from the id's CodeString. The
            // product SF-4D comes back with it.
            string file = Path.Combine(MockDir, id.CodeString + ".bin");
            Device read = DeviceMockManager.ReadMockDevice(file);
            Assert.Equal("My SF-4D", read.Name);
            Assert.Equal("COM9", read.ConnectionInfo.VirtualComName);
            Assert.Equal("SF-4D", read.Product.Name);

            DeviceMockManager.CreateMockDevs();
            DeviceMockManager.LoadMocks();
            // The folder is deleted after loading. SaveMocks must therefore write out the two
            // mocks held in memory, and loading them again gives both names.
            Directory.Delete(MockDir, true);
            DeviceMockManager.SaveMocks();
            Assert.Equal(2, Directory.GetFiles(MockDir, "*.bin").Length);
            DeviceMockManager.LoadMocks();
            Assert.Equal(new[] { "My SF-4D", "My SF-C20" }, DeviceMockManager.GetMockDevices().Select(d => d.Name).OrderBy(n => n));
        }

        [Fact]
        public void BinFileThatIsNoDeviceIsSkipped()
        {
            DeviceMockManager.CreateMockDevs();
            // A ".bin" file whose content is no serialized device must be passed over by
            // LoadMocks, leaving only the created mock.
            File.WriteAllText(Path.Combine(MockDir, "broken.bin"), "not a serialized device");

            DeviceMockManager.LoadMocks();

            Assert.Equal("My SF-C20", Assert.Single(DeviceMockManager.GetMockDevices()).Name);
        }

        [Fact]
        public void ProductsComeFromTheCatalogue()
        {
            Product product = ProductManager.GetProductFrom(0x0402);
            Assert.Equal("SF-4D", product.Name);
            Assert.Equal(0x01, product.CategoryId);
            Assert.Equal(0x01, product.SeriesId);
            // An id not in the catalogue gives null. WD code 0x21 and Uid 0x0401 are known, while
            // 0x22 and 0x0403 are not.
            Assert.Null(ProductManager.GetProductFrom(0x7777));

            Assert.True(ProductManager.ContainsWdCode(0x21));
            Assert.False(ProductManager.ContainsWdCode(0x22));
            Assert.True(ProductManager.ContainsUid(0x0401));
            Assert.False(ProductManager.ContainsUid(0x0403));
        }
    }
}
