// Stand-in for the XD app, a host program that this machine lacks: it listens on a free loopback port,
// publishes that port in LocalState/port of the Release package folder, prints each message and answers it with the same line.
#:project ../src/Helper.csproj
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Fensatra.Uwp.Helper.Xd;

var listener = new TcpListener(IPAddress.Loopback, 0);
listener.Start();
var localState = Path.Combine(PackageLocator.Release.FullPath, "LocalState");
Directory.CreateDirectory(localState);
File.WriteAllText(Path.Combine(localState, "port"), ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
Console.WriteLine("Listening on " + listener.LocalEndpoint);
while (true)
{
    using (var client = listener.AcceptTcpClient())
    using (var stream = client.GetStream())
    using (var reader = new StreamReader(stream))
    using (var writer = new StreamWriter(stream))
    {
        var message = reader.ReadLine();
        Console.WriteLine(message);
        writer.WriteLine(message);
    }
}
