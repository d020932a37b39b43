using ServiceChecker;
using Xunit;

namespace MarcoPoll.Tests
{
    public class TargetTests
    {
        [Fact]
        public void ActivatedPingableIsCheckedWhileItsHostAnswers()
        {
            var answering = new Pingable { HostNameOrAddress = "127.0.0.1", Interval = 60000d };
            var unknown = new Pingable { HostNameOrAddress = "unknown-host.invalid", Interval = 60000d };
            answering.OnActivate(true);
            unknown.OnActivate(true);
            Assert.True(answering.IsChecked);
            Assert.False(unknown.IsChecked);
            answering.OnActivate(false);
            unknown.OnActivate(false);
        }

        [Fact]
        public void SendWOLNeedsSixHexBytes()
        {
            var pingable = new Pingable();
            Assert.False(pingable.SendWOL.CanExecute(null));

            pingable.MACAddress = "00:1A:2B";
            Assert.False(pingable.SendWOL.CanExecute(null));

            pingable.MACAddress = "00:1A:2B:3C:4D:5E";
            Assert.True(pingable.SendWOL.CanExecute(null));

            pingable.MACAddress = "00:1A:2B:3C:4D:5E:";
            Assert.False(pingable.SendWOL.CanExecute(null));

            pingable.MACAddress = "00-1A-2B-3C-4D-5E";
            Assert.True(pingable.SendWOL.CanExecute(null));
        }
    }
}
