using DorroZa.Services;
using DorroZa.Tests.Models;
using Xunit;
using ConnectionProperties = DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties;

namespace DorroZa.Tests.Gui
{
    public class PhysicalNetworkViewModelTests
    {
        [Fact]
        public void ASignalReadingEqualToTheDefaultStillCountsAsAReading()
        {
            var kit = new ModelKit();
            var pair = new ConnectionProperties.PortAssociationViewModel(kit.VendorDevice("10.0.0.1").Ports[0], kit.VendorDevice("10.0.0.2").Ports[0]);

            pair.SourceSignalStrength = default(SignalStrength);
            pair.TargetSignalStrength = default(SignalStrength);

            Assert.True(pair.HasSourceSignalStrength);
            Assert.True(pair.HasTargetSignalStrength);
        }
    }
}
