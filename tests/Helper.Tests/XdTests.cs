/*
 * Tests the xd Dispatcher's request and register actions against an XD app played by a
 * TcpListener. The constructor points XDG_DATA_HOME at a fresh temp folder for each test, and the
 * tests rely on that to start with no port file or config left by another test. The assembly-wide
 * ban on parallel runs keeps two tests from sharing that variable at once.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using Fensatra.Uwp.Helper.Xd;
using Windows.Foundation.Collections;
using Xunit;

namespace Fensatra.Uwp.Helper.Tests
{
    public class XdTests
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public XdTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }

        // Plays the XD app: publishes a listener's port as the app does, and lets answer serve one connection.
        private void PublishApp(Action<StreamReader, StreamWriter> answer)
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // the port file.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // CreateDirectory also makes the Release folder exist, and Connector prefers Release
            // whenever it exists.
            var localState = Directory.CreateDirectory(Path.Combine(PackageLocator.Release.FullPath, "LocalState")).FullName;
            File.WriteAllText(Path.Combine(localState, "port"), ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            Task.Run(() =>
            {
                // The writer is flushed only when this using block disposes it, so whatever answer
                // writes is sent after answer returns.
                using (var client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()))
                {
                    answer(reader, writer);
                }
                // Stopping after one connection leaves any later request with nothing listening.
                listener.Stop();
            });
        }

        private static ValueSet Request()
        {
            return new Dispatcher().Dispatch(new ValueSet { { "action", "request" }, { "message", "ping" } });
        }

        [Fact]
        public void RequestAnswersWhatTheAppAnswered()
        {
            PublishApp((reader, writer) => writer.WriteLine("answer to " + reader.ReadLine()));

            Assert.Equal("answer to ping", Request()["response"]);
        }

        [Fact]
        public void RequestWithoutTheAppOrItsAnswerIsAnError()
        {
            // No port file has been published yet, so the request fails before it connects.
            Assert.Equal("xd.closed", Request()["error"]);

            // Accepting and closing without writing a line makes Connector reach the end of the
            // stream.
            PublishApp((reader, writer) => { });

            Assert.Equal("xd.connection-closed", Request()["error"]);
        }

        [Fact]
        public void RegisterCopiesTheSourceAndWritesEachPackagesConfig()
        {
            Directory.CreateDirectory(PackageLocator.Release.FullPath);
            Directory.CreateDirectory(PackageLocator.Preview.FullPath);
            var source = Path.Combine(folder, "a.xd");
            var target = Path.Combine(folder, "b.xd");
            File.WriteAllText(source, "content");
            // The quotes in the display name check that the written config escapes them as JSON.
            var request = new ValueSet { { "action", "register" }, { "source", source }, { "target", target }, { "display-name", "Shown \"quoted\"" }, { "package-name", "Plugin" } };

            Assert.Equal("succeed", new Dispatcher().Dispatch(request)["result"]);
            Assert.Equal("content", File.ReadAllText(target));
            foreach (var package in new[] { PackageLocator.Release, PackageLocator.Preview })
            {
                // The config file name is the package name in lower case: Plugin gives
                // plugin.json.
                var config = File.ReadAllText(Path.Combine(package.FullPath, "LocalState", "contentaccess", "plugin.json"));
                var root = JsonDocument.Parse(config).RootElement;
                Assert.Equal("Shown \"quoted\"", root.GetProperty("name").GetString());
                Assert.Equal(target, root.GetProperty("filePath").GetString());
            }

            // A name containing ../ would point outside contentaccess and is refused.
            request["package-name"] = "../x";
            Assert.Equal("Invalid package name", new Dispatcher().Dispatch(request)["error"]);
        }
    }
}
