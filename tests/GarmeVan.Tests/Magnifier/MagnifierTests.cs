using System;
using System.Threading;
using GarmeVan.Common.Module;
using GarmeVan.Magnifier;
using JsonRPC.Windows.NetPipes;
using Xunit;

namespace GarmeVan.Tests.Magnifier
{
    public class MagnifierTests
    {
        // enabling the magnifier reaches the Windows magnification API (absent here: the host's edge).
        [Fact]
        public void EnablingReachesMagnificationApi()
        {
            var magnification = new MagnificationSystem { ShowWindow = false };
            Assert.Throws<DllNotFoundException>(() => magnification.Enabled = true);
        }
    }
}
