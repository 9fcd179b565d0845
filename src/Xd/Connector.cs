/*
 * Each call opens a new loopback connection and reads the port file again, so a port the app
 * republishes is picked up on the next send. Nothing is kept between calls.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Fensatra.Uwp.Helper.Xd
{
    public class Connector
    {
        // Sends the message as one UTF-8 line to the port that the running XD app publishes, and returns the line it answers.
        public async Task<string> Send(string message)
        {
            // Release wins whenever it exists; otherwise Preview is used even if it is absent, and
            // the port read below then fails.
            var package = PackageLocator.Release.Exists ? PackageLocator.Release : PackageLocator.Preview;
            // Trim drops a trailing newline; text that is not an integer makes int.Parse throw
            // FormatException.
            var port = int.Parse(File.ReadAllText(Path.Combine(package.FullPath, "LocalState", "port")).Trim());
            using (var client = new TcpClient())
            {
                await client.ConnectAsync(IPAddress.Loopback, port);
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, new UTF8Encoding(false)))
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                {
                    await writer.WriteLineAsync(message);
                    // StreamWriter buffers, so without this flush the app would not get the line
                    // and ReadLineAsync would wait.
                    await writer.FlushAsync();
                    var response = await reader.ReadLineAsync();
                    // Null means the stream ended before any line came, as when the app accepts
                    // and closes.
                    if (response == null)
                    {
                        throw new IOException("The XD app closed the connection before it answered");
                    }
                    return response;
                }
            }
        }
    }
}
