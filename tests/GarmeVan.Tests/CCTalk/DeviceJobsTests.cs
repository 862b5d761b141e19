using System.Linq;
using CCTalk;
using CCTalkDevice;
using Xunit;

namespace GarmeVan.Tests.CCTalk
{
    public class DeviceJobsTests
    {
        // 015-J1: without an address the port is address-polled; the category filter picks the hopper.
        [Fact]
        public void DetectsDevicesOnPort()
        {
            using (new Bus(21, new Peripheral(2, "Coin Acceptor"), new Peripheral(3, "Payout")))
            using (var detector = new DeviceDetector())
            {
                var all = detector.Detect(new DeviceDetectionSettings { ComPort = 21 });
                Assert.Equal(new byte[] { 2, 3 }, all.Devices.Select(d => d.Address).OrderBy(a => a));
                var hoppers = detector.Detect(new DeviceDetectionSettings { ComPort = 21, EquipmentCategory = "Payout" });
                Assert.Equal(3, Assert.Single(hoppers.Devices).Address);
            }
        }
    }
}
