/*
 * Calls the file-system Dispatcher directly with request ValueSets and checks both the answer and
 * the files on disk. Each test works in its own temp folder with sources whose content is their
 * own file name, so a target's text shows which source reached it.
 */
using System.IO;
using Fensatra.Uwp.Helper.FileSystem;
using Windows.Foundation.Collections;
using Xunit;

// These tests change the environment and the Console: none runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fensatra.Uwp.Helper.Tests
{
    public class FileSystemTests
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// For example, Source("a.txt") creates folder/a.txt containing "a.txt".
        /// </summary>
        private string Source(string name)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, name);
            return path;
        }

        [Fact]
        public void MoveCreatesTheTargetFolder()
        {
            var source = Source("a.txt");
            // The "new" subfolder does not exist yet, so passing shows that move creates a missing
            // target folder.
            var target = Path.Combine(folder, "new", "b.txt");

            var result = new Dispatcher().Dispatch(new ValueSet { { "action", "move" }, { "source", source }, { "target", target } });

            Assert.Equal("succeed", result["result"]);
            Assert.False(File.Exists(source));
            Assert.Equal("a.txt", File.ReadAllText(target));
        }

        [Theory]
        [InlineData("move-all", false)]
        [InlineData("copy-all", true)]
        public void MoveAllAndCopyAllTakeEachSource(string action, bool sourcesStay)
        {
            var sources = new[] { Source("a.txt"), Source("b.txt") };
            var target = Path.Combine(folder, "out");
            // For the -all actions, source is a JSON array of paths and target is a folder in
            // which each file keeps its name, so b.txt lands at out/b.txt.
            var list = System.Text.Json.JsonSerializer.Serialize(sources);

            var result = new Dispatcher().Dispatch(new ValueSet { { "action", action }, { "source", list }, { "target", target } });

            Assert.Equal("succeed", result["result"]);
            Assert.Equal("b.txt", File.ReadAllText(Path.Combine(target, "b.txt")));
            // Copy leaves both sources in place; move removes them.
            Assert.Equal(sourcesStay, File.Exists(sources[0]));
            Assert.Equal(sourcesStay, File.Exists(sources[1]));
        }

        [Fact]
        public void MissingSourceAndUnknownActionAnswerAnError()
        {
            var missing = new ValueSet { { "action", "move" }, { "source", Path.Combine(folder, "none") }, { "target", Path.Combine(folder, "b") } };

            Assert.True(new Dispatcher().Dispatch(missing).ContainsKey("error"));
            // A request holding only the action key is enough to get this answer.
            Assert.Equal("Unknown action", new Dispatcher().Dispatch(new ValueSet { { "action", "delete" } })["error"]);
        }
    }
}
