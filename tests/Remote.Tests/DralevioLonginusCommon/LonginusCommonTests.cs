using System;
using System.Collections.Generic;
using System.IO;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Blackboard;
using Dralevio.Longinus.Common.JobSystem;
using Dralevio.Longinus.Common.StatisticsSystem;
using Dralevio.Longinus.Common.Torrent;
using Xunit;

namespace DralevioLonginusCommon
{
    public class LonginusCommonTests
    {
        [Fact]
        public void ClassPathsNameBlackboardKeys()
        {
            Assert.Equal("CtS.MachineInfo.IPv6Address", k_ClassPath<CtS.MachineInfo.IPv6Address>.FN);
            Assert.Equal("CtS.MachineInfo.", k_ClassPath<CtS.MachineInfo>.FP);
            Assert.Equal("IPv6Address", k_ClassPath<CtS.MachineInfo.IPv6Address>.CN);
            Assert.Equal("CtS.SiteRemote.Config.Files./d/app", CtS.SiteRemote.Config.Files.GetContentKey("app"));
        }

        [Fact]
        public void SessionMonitorLiesBesideTheClient()
        {
            Assert.Equal(Path.Combine(AppContext.BaseDirectory, "SessionMonitor", "SessionMonitor.exe"), SiteRemoteClientTools.GetSessionMonitorFullPath());
        }

        [Fact] // a job's deadline from its packet; a response holds a result or an error, never both
        public void JobInfoAndResponse()
        {
            var info = new k_JobInfo(new k_JobPacket { Timeout = TimeSpan.FromMinutes(5) });
            Assert.InRange(info.TimeoutDateUtc, DateTime.UtcNow.AddMinutes(4), DateTime.UtcNow.AddMinutes(5));
            var response = new k_Response { Result = new Dictionary<string, string>() };
            Assert.Throws<InvalidOperationException>(() => response.Error = new k_Error());
        }

        [Fact]
        public void TorrentPeerStateComparesBitmapsAndCountsProgress()
        {
            var state = new k_TorrentPeerState { BitMap = new byte[] { 1, 0, 1, 1 } };
            Assert.True(state.Equals(new k_TorrentPeerState { BitMap = new byte[] { 1, 0, 1, 1 } }));
            Assert.False(state.Equals(new k_TorrentPeerState { BitMap = new byte[] { 1, 1, 1, 1 } }));
            Assert.Equal(75, state.CalculateProgress(0, 3));
        }

        [Fact]
        public void StatisticsStreamNamesPerApplication()
        {
            Assert.Equal("Application.Mail.Running.PerHour", StatisticsStreamNames.GetAppRunningPerHour("Mail"));
        }
    }
}
