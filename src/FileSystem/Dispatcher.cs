/*
 * Routes a ValueSet request by its "action" entry to one of three file operations and replies with
 * a new ValueSet holding either "result" set to "succeed" or "error" with the exception message.
 * "move" relocates one file from "source" to the full path in "target", creating the destination's
 * parent folder first. "move-all" and "copy-all" read "source" as a JSON array of file paths and
 * place each file, under its own file name, inside the "target" folder. Each handler builds its
 * own reply, and no state is kept between calls.
 */
using System;
using Windows.Data.Json;
using Windows.Foundation.Collections;
using System.Linq;
using System.IO;

namespace Fensatra.Uwp.Helper.FileSystem
{
    public class Dispatcher
    {
        /// <summary>
        /// A non-string action value becomes null through the as cast, which matches no case and
        /// falls to default, so the caller gets the unknown-action error entry.
        /// </summary>
        public ValueSet Dispatch(ValueSet request)
        {
            var action = request["action"] as string;
            switch (action)
            {
                case "move":
                    return ProcessMoveSingleAction(request);

                case "move-all":
                    return ProcessMoveAllAction(request);

                case "copy-all":
                    return ProcessCopyAllAction(request);

                default:
                    var error = new ValueSet();
                    error.Add("error", "Unknown action");
                    return error;
            }
        }

        private ValueSet ProcessMoveSingleAction(ValueSet request)
        {
            var result = new ValueSet();
            var source = request["source"] as string;
            var target = request["target"] as string;
            try
            {
                // CreateDirectory does nothing when the folder already exists, so this only
                // guarantees a destination folder; File.Move without an overwrite flag throws if
                // target already exists, and that ends up in the error entry.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                System.IO.File.Move(source, target);
            }
            catch (Exception e)
            {
                // Only the message goes back to the caller, while the console gets the full
                // exception with its stack trace.
                result.Add("error", e.Message);
                Console.WriteLine("ProcessMoveSingleAction failed: " + e);
                return result;
            }

            result.Add("result", "succeed");
            return result;

        }

        private ValueSet ProcessCopyAllAction(ValueSet request)
        {
            var result = new ValueSet();
            // Parsing sits outside the try, so a malformed JSON string or a non-string array
            // element throws out of Dispatch instead of producing an error entry. Example: a
            // source array of C:\a\x.txt and D:\y.txt with target E:\out copies to E:\out\x.txt
            // and E:\out\y.txt.
            var sources = JsonValue.Parse(request["source"] as string).GetArray().Select(v => v.GetString()).ToArray();
            var target = request["target"] as string;
            try
            {
                System.IO.Directory.CreateDirectory(target);
                foreach (var file in sources)
                {
                    var fileName = Path.GetFileName(file);
                    // File.Copy here does not overwrite, so an existing file of the same name, or
                    // two sources sharing a file name, throws and ends the loop; files copied
                    // before that point stay in place.
                    System.IO.File.Copy(file, Path.Combine(target, fileName));
                }
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("All files copied to " + target);
            }
            catch (Exception e)
            {
                result.Add("error", e.Message);
                Console.WriteLine("ProcessCopyAllAction failed: " + e);
                return result;
            }

            result.Add("result", "succeed");
            return result;
        }

        private ValueSet ProcessMoveAllAction(ValueSet request)
        {
            var result = new ValueSet();
            var sources = JsonValue.Parse(request["source"] as string).GetArray().Select(v => v.GetString()).ToArray();
            var target = request["target"] as string;
            try
            {
                System.IO.Directory.CreateDirectory(target);

                foreach (var file in sources)
                {
                    var fileName = Path.GetFileName(file);
                    // Moves run one at a time; if one fails, files already moved remain in target,
                    // the rest stay at their sources, and the reply carries only the error.
                    System.IO.File.Move(file, Path.Combine(target, fileName));
                }
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("All files moved to " + target);
            }
            catch (Exception e)
            {
                result.Add("error", e.Message);
                Console.WriteLine("ProcessMoveAllAction failed: " + e);
                return result;
            }

            result.Add("result", "succeed");
            return result;
        }
    }
}
