/*
 * Runs Program.Main end to end through the console-backed app service. Two request lines go in
 * through Console.In, the answers are collected from Console.Out, and both streams are restored in
 * finally even if Main throws. Main returns because the end of the input closes the service.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Fensatra.Uwp.Helper.Tests
{
    public class ProgramTests
    {
        [Fact]
        public async Task AnswersEachRequestLineThroughItsDispatcher()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var source = Path.Combine(folder, "a.txt");
            File.WriteAllText(source, "a");
            var target = Path.Combine(folder, "b.txt");
            var output = new StringWriter();
            var (consoleIn, consoleOut) = (Console.In, Console.Out);
            Console.SetIn(new StringReader(
                $"{{\"dispatcher\": \"file-system\", \"action\": \"move\", \"source\": \"{source}\", \"target\": \"{target}\"}}\n" +
                "{\"dispatcher\": \"printer\", \"action\": \"move\"}\n"));
            Console.SetOut(output);
            try
            {
                await Program.Main();
            }
            finally
            {
                Console.SetIn(consoleIn);
                Console.SetOut(consoleOut);
            }

            // Only lines starting with { are answers. They arrive in input order because each
            // dispatch and response write completes synchronously inside the handler.
            var answers = output.ToString().Split('\n').Where(line => line.StartsWith("{"));
            Assert.Equal(new[] { "{\"result\":\"succeed\"}", "{\"error\":\"Unknown dispatcher\"}" }, answers);
            Assert.True(File.Exists(target));
        }
    }
}
