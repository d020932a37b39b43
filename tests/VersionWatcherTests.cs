using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ServiceChecker;
using Xunit;

namespace MarcoPoll.Tests
{
    public class VersionWatcherTests
    {
        private const string VersionsXml = "<ArrayOfVersionUri>"
            + "<VersionUri><Uri>MarcoPoll-1.5.0-x64.msi</Uri><Platform>x64</Platform><Version>1.5.0</Version></VersionUri>"
            + "<VersionUri><Uri>MarcoPoll-2.1.0-x64.msi</Uri><Platform>x64</Platform><Version>2.1.0</Version></VersionUri>"
            + "<VersionUri><Uri>MarcoPoll-2.0.0-x64.msi</Uri><Platform>x64</Platform><Version>2.0.0</Version></VersionUri>"
            + "<VersionUri><Uri>MarcoPoll-3.0.0-x86.msi</Uri><Platform>x86</Platform><Version>3.0.0</Version></VersionUri>"
            + "</ArrayOfVersionUri>";

        [Fact]
        public void CheckForUpdateReadsTheServedVersions()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    var body = Encoding.UTF8.GetBytes(VersionsXml);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            var watcher = new VersionWatcher
            {
                Platform = "x64",
                VersionProvider = new WebClientVersionsProvider { Uri = new Uri($"http://127.0.0.1:{port}/versions.xml") }
            };

            var newest = watcher.CheckForUpdate(new Version(1, 0, 0));
            Assert.Equal(new Version(2, 1, 0), newest.Version);
            Assert.Equal("MarcoPoll-2.1.0-x64.msi", newest.Uri.ToString());
            Assert.Null(watcher.CheckForUpdate(new Version(2, 1, 0)));
            watcher.CheckOnlySameMajorVersion = true;
            Assert.Equal(new Version(1, 5, 0), watcher.CheckForUpdate(new Version(1, 0, 0)).Version);

            listener.Close();
            Assert.Null(watcher.CheckForUpdate(new Version(1, 0, 0)));
        }
    }
}
