// Stand-in for the Windows app service that links the helper to the app, and for Package.Current.
// It plays the app's side through the console: each line on standard input is one request, a JSON object
// of strings; each answer goes to standard output as one JSON object on a line; the end of input closes the service.
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.ApplicationModel
{
    public class Package
    {
        public static Package Current { get; } = new Package();

        public PackageId Id { get; } = new PackageId();
    }

    public class PackageId
    {
        public string FamilyName { get; } = "Helper.StandIn";
    }
}

namespace Windows.ApplicationModel.AppService
{
    public enum AppServiceConnectionStatus
    {
        Success
    }

    public class AppServiceConnection
    {
        public string AppServiceName { get; set; }

        public string PackageFamilyName { get; set; }

        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;

        public event TypedEventHandler<AppServiceConnection, AppServiceClosedEventArgs> ServiceClosed;

        public Task<AppServiceConnectionStatus> OpenAsync()
        {
            Task.Run(Listen);
            return Task.FromResult(AppServiceConnectionStatus.Success);
        }

        private void Listen()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                var message = new ValueSet();
                foreach (var property in JsonDocument.Parse(line).RootElement.EnumerateObject())
                {
                    message.Add(property.Name, property.Value.GetString());
                }
                RequestReceived?.Invoke(this, new AppServiceRequestReceivedEventArgs { Request = new AppServiceRequest { Message = message } });
            }
            ServiceClosed?.Invoke(this, new AppServiceClosedEventArgs());
        }
    }

    public class AppServiceRequestReceivedEventArgs
    {
        public AppServiceRequest Request { get; set; }
    }

    public class AppServiceRequest
    {
        public ValueSet Message { get; set; }

        public Task SendResponseAsync(ValueSet message)
        {
            Console.Out.WriteLine(JsonSerializer.Serialize(message));
            return Task.CompletedTask;
        }
    }

    public class AppServiceClosedEventArgs
    {
    }
}
