/*
 * Runs as a helper process that opens an app service connection to its own package and answers
 * each incoming request. The request's "dispatcher" value picks one of two static dispatchers to
 * build the answer ValueSet, which is sent back on the same request. Main then waits on a task
 * that completes only when the service closes, so the process lives as long as the connection.
 */
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace Fensatra.Uwp.Helper
{
    public class Program
    {
        private const string AppServiceName = "HelperService";

        private static readonly FileSystem.Dispatcher fileSystemDispatcher = new FileSystem.Dispatcher();
        private static readonly Xd.Dispatcher xdDispatcher = new Xd.Dispatcher();

        public static async Task Main()
        {
            // TrySetResult rather than SetResult keeps a second close event from throwing.
            var closed = new TaskCompletionSource<bool>();
            var connection = new AppServiceConnection();
            connection.AppServiceName = AppServiceName;
            connection.PackageFamilyName = Package.Current.Id.FamilyName;
            connection.RequestReceived += Connection_RequestReceived;
            connection.ServiceClosed += (sender, args) => closed.TrySetResult(true);

            var status = await connection.OpenAsync();
            // On failure Main returns without awaiting closed, so the process ends at once.
            if (status != AppServiceConnectionStatus.Success)
            {
                Console.WriteLine("Connection to the app service failed: " + status);
                return;
            }
            await closed.Task;
        }

        private static async void Connection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            var request = args.Request.Message;
            ValueSet response;
            // A value that is not a string becomes null through as and falls to the default error
            // answer; a message without this key throws from the ValueSet indexer before any
            // answer is sent.
            switch (request["dispatcher"] as string)
            {
                case "file-system":
                    response = fileSystemDispatcher.Dispatch(request);
                    break;

                case "xd":
                    response = xdDispatcher.Dispatch(request);
                    break;

                default:
                    response = new ValueSet();
                    response.Add("error", "Unknown dispatcher");
                    break;
            }
            await args.Request.SendResponseAsync(response);
        }
    }
}
