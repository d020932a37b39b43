using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using ServiceChecker;
using Xunit;

namespace MarcoPoll.Tests
{
    public class MainViewModelTests
    {
        private const string TargetsXml = @"<?xml version=""1.0""?>
<Configuration xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
  <Checkables>
    <Target xsi:type=""Pingable""><Title>Boucle</Title><IsActivable>true</IsActivable><HostNameOrAddress>127.0.0.1</HostNameOrAddress><Interval>60000</Interval></Target>
    <Target xsi:type=""Pingable""><Title>Absent</Title><IsActivable>true</IsActivable><HostNameOrAddress>unknown-host.invalid</HostNameOrAddress><Interval>60000</Interval></Target>
  </Checkables>
</Configuration>";

        [Fact]
        public void TargetsAreLoadedPolledAndSavedInTargetsXml()
        {
            var dataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            var targetsFolder = Directory.CreateDirectory(Path.Combine(dataFolder, "Valterex\\MarcoPoll")).FullName;
            var targetsFile = Path.Combine(targetsFolder, "Targets.xml");
            File.WriteAllText(targetsFile, TargetsXml);

            var viewModel = new MainViewModel();
            Assert.Equal(new[] { "Boucle", "Absent" }, viewModel.Targets.Select(t => t.Title));
            Assert.Equal(0.5, viewModel.CheckRatio);

            var removed = viewModel.Targets[1];
            viewModel.RemoveCheckable.Execute(removed);
            Assert.DoesNotContain("Absent", File.ReadAllText(targetsFile));
            var timer = (Timer)typeof(Pingable).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(removed);
            Assert.False(timer.Enabled);

            viewModel.Targets[0].Title = "Renommée";
            Assert.Contains("<Title>Renommée</Title>", File.ReadAllText(targetsFile));
            viewModel.Targets[0].OnActivate(false);
            Directory.Delete(dataFolder, true);
        }
    }
}
