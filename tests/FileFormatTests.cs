/*
 * Checks that marks and projects survive a save and a load. The cases are a Scratch5 copy of a
 * read Scratch4, a Scratch3 written as binary beside the given path, and a TestProject. The
 * TestProject keeps its samples and images, refuses unknown types, and logs failed writes before
 * rethrowing.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using CyvaRex.Data.Format;
using Xunit;

namespace CyvaRex.Data.Tests
{
    public class FileFormatTests
    {
        [Fact]
        public void Scratch5SavesAndLoadsCompressedJson()
        {
            Scratch4 read = TestFiles.ReadScratch4();
            string path = Path.Combine(TestFiles.NewFolder(), "mark.s5");
            new Scratch5() { Parameters = read.Parameters, Data = read.Data, Tare = read.Tare }.Serialize(path);

            Scratch5 loaded = new Scratch5();
            // CheckFormat both accepts the file and loads it, since DataLoaded and Data are
            // checked without another load call.
            Assert.True(loaded.CheckFormat(path));
            DataFile file = loaded;
            Assert.True(file.DataLoaded);
            Assert.Equal(300, file.Data.Count);
            Assert.Equal(read.Data.Select(s => s.Scaled.NormalLoad), file.Data.Select(s => s.Scaled.NormalLoad));
            Assert.Equal(0.2, file.Tare.Scaled.NormalLoad);

            // ScratchFound takes the start from the first sample of the test range.
            file.Parameters.StartDataPoint = 0;
            Assert.True(file.ScratchFound);
            Assert.Equal(75, file.Parameters.StartDataPoint);

            // A Scratch4 text file is not taken for this format.
            Assert.False(new Scratch5().CheckFormat(TestFiles.WriteScratch4()));
        }

        [Fact]
        public void Scratch3SerializesToSdf()
        {
            string path = Path.Combine(TestFiles.NewFolder(), "mark.txt");
            Scratch3 file = new Scratch3();
            // Serialize swaps the given extension for sdf, so mark.txt becomes mark.sdf; an empty
            // Scratch3 still records version 3.
            file.Serialize(path);

            using (FileStream stream = File.OpenRead(Path.ChangeExtension(path, "sdf")))
            {
                Assert.Equal(3f, ((Scratch3)new BinaryFormatter().Deserialize(stream)).Version);
            }
        }

        [Fact]
        public void TestProjectKeepsItsSamplesOnDisk()
        {
            TestProject project = new TestProject();
            project.Samples["System A"] = new System.Collections.Generic.Dictionary<string, DataFile> { { "Mark 1", TestFiles.ReadScratch4() } };
            // A bitmap on the mark checks that images are kept with the project.
            project.Samples["System A"]["Mark 1"].RawScannedRegion = new System.Drawing.Bitmap(4, 2);
            string path = Path.Combine(TestFiles.NewFolder(), "project.tp");
            project.Serialize(path);

            TestProject read = TestProject.Deserialize(path);
            // LastDiskPath is the folder and FileName the bare name of the file read.
            Assert.Equal(Path.GetDirectoryName(path), read.LastDiskPath);
            Assert.Equal("project.tp", read.FileName);
            DataFile mark = read.Samples["System A"]["Mark 1"];
            Assert.True(mark.DataLoaded);
            Assert.Equal(TestFiles.ZLoad(160), mark.Data[160].Scaled.NormalLoad);
            Assert.Equal(4, mark.RawScannedRegion.Width);

            // A file that holds a type no project has is refused before that type is built.
            using (FileStream stream = File.Create(path))
            {
                new BinaryFormatter().Serialize(stream, new System.Text.StringBuilder("text"));
            }
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => TestProject.Deserialize(path));
        }

        [Fact]
        public void TestProjectLogsAndRethrowsAFailedWrite()
        {
            // MachineLog writes to the console, so Console.Out is redirected to a StringWriter and
            // restored in finally even when an assertion fails.
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                string path = Path.Combine(TestFiles.NewFolder(), "missing", "project.tp");
                // The missing folder is never created, so the write fails; ThrowsAny also accepts
                // subclasses of IOException.
                Assert.ThrowsAny<IOException>(() => new TestProject().Serialize(path));
                // The log line joins the entry type, the Errors value and the message with colons.
                Assert.Equal("Error: Communication: Could not write file to disk: " + path, log.ToString().Trim());
            }
            finally
            {
                Console.SetOut(console);
            }
        }
    }
}
