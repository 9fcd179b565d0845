/*
 * Handles two kinds of ValueSet request, "register" and "request". Registering copies a file from
 * "source" to "target" and, for each of the two package folders located by PackageLocator that
 * exists, writes a small JSON config naming that file into the package's LocalState\contentaccess
 * folder. "request" forwards a message string to the one Connector held by this dispatcher, waits
 * for its reply and maps failures to short error codes or full exception text. Every reply is a
 * new ValueSet carrying a "result", "response" or "error" entry.
 */
using System;
using System.Text.Json;
using Windows.Foundation.Collections;

namespace Fensatra.Uwp.Helper.Xd
{
    public class Dispatcher
    {
        public ValueSet Dispatch(ValueSet request)
        {
            var action = request["action"] as string;
            switch (action)
            {
                case "request":
                    return ProcessRequestAction(request);

                case "register":
                    return ProcessRegisterAction(request);

                default:
                    var error = new ValueSet();
                    error.Add("error", "Unknown action");
                    return error;
            }
        }

        private ValueSet ProcessRegisterAction(ValueSet request)
        {
            var result = new ValueSet();
            var source = request["source"] as string;
            var target = request["target"] as string;
            var displayName = request["display-name"] as string;
            // The package name is lowercased before it becomes the config file name, so names
            // differing only in case write the same file.
            var packageName = (request["package-name"] as string).ToLowerInvariant();
            // Both values pass through JsonEncodedText so quotes or backslashes in them are
            // escaped inside the string literals; the result has the shape {"name": "...",
            // "filePath": "..."}.
            var configContent =
@"{""name"": """ + JsonEncodedText.Encode(displayName) + @""", ""filePath"": """ + JsonEncodedText.Encode(target) + @"""}";

            try
            {
                // The copy overwrites an existing target and runs before any config is written, so
                // a later failure leaves the copied file in place while the reply reports the
                // error.
                System.IO.File.Copy(source, target, true);

                // The preview location is written first; an exception there also skips the release
                // location, since both sit in one try.
                if(PackageLocator.Preview.Exists)
                {
                    var directoryPath = System.IO.Path.Combine(
                        PackageLocator.Preview.FullPath, "LocalState", "contentaccess"
                    );
                    System.IO.Directory.CreateDirectory(directoryPath);
                    System.IO.File.WriteAllText(
                        ConfigFilePath(directoryPath, packageName),
                        configContent
                    );
                }

                if (PackageLocator.Release.Exists)
                {
                    var directoryPath = System.IO.Path.Combine(
                        PackageLocator.Release.FullPath, "LocalState", "contentaccess"
                    );
                    System.IO.Directory.CreateDirectory(directoryPath);
                    System.IO.File.WriteAllText(
                            ConfigFilePath(directoryPath, packageName),
                            configContent
                    );
                }

                result.Add("result", "succeed");
            }
            catch (Exception e)
            {
                result.Add("error", e.Message);
                Console.WriteLine("ProcessRegisterAction failed: " + e);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Builds the config path and rejects package names that would land outside the folder.
        /// Example: directory C:\p\LocalState\contentaccess with name app gives
        /// ...\contentaccess\app.json, whose parent equals the directory; a name like ..\app
        /// resolves to C:\p\LocalState\app.json, whose parent differs, so ArgumentException is
        /// thrown and ProcessRegisterAction returns it as an error.
        /// </summary>
        private static string ConfigFilePath(string directoryPath, string packageName)
        {
            // Trailing separators are trimmed so the comparison below can match GetDirectoryName,
            // which returns the parent without a trailing separator.
            var fullDirectory = System.IO.Path.GetFullPath(directoryPath)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            var fullPath = System.IO.Path.GetFullPath(
                System.IO.Path.Combine(fullDirectory, packageName + ".json")
            );
            if (!string.Equals(System.IO.Path.GetDirectoryName(fullPath), fullDirectory, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid package name");
            }
            return fullPath;
        }

        private ValueSet ProcessRequestAction(ValueSet request)
        {
            var result = new ValueSet();
            var message = request["message"] as string;

            try
            {
                // .Result blocks until Send completes and wraps any fault of the task in an
                // AggregateException, handled by the first catch.
                var response = connector.Send(message).Result;
                result.Add("response", response);
                Console.WriteLine("Succeed");
            }
            catch(AggregateException ex)
            {
                // Only the first inner exception is examined. FileNotFoundException and
                // DirectoryNotFoundException derive from IOException, so they must be tested
                // before the general IOException branch or they would map to connection-closed
                // instead of closed.
                if(ex.InnerException is System.IO.FileNotFoundException ||
                    ex.InnerException is System.IO.DirectoryNotFoundException || 
                    ex.InnerException is System.Net.Sockets.SocketException)
                {
                    result.Add("error", "xd.closed");
                }
                else if(ex.InnerException is System.IO.IOException)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Error: " + ex.ToString());
                    result.Add("error", "xd.connection-closed");
                }
                else
                {
                    Console.ForegroundColor = ConsoleColor.DarkRed;
                    result.Add("error", ex.ToString());
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Error: " + ex.ToString());
                }
                return result;
            }
            catch (Exception e)
            {
                // Reached only by exceptions not wrapped in an AggregateException; the caller then
                // gets the full exception text rather than a short code.
                result.Add("error", e.ToString());
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Error: " + e.ToString());
                return result;
            }
            return result;
        }


        /// <summary>
        /// One Connector per dispatcher instance, shared by every request action it handles.
        /// </summary>
        private readonly Connector connector = new Connector();
    }
}
