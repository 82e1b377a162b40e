/*
 * Checks the SQLite project file written by Scratch5Project. A saved project opens with the same
 * systems, marks, parameters and samples. Saving again replaces rows rather than adding them, and
 * a failed save leaves the file as it was. Scratch5Db reads and rewrites a single mark by its id.
 * Row counts are read straight from the tables with Count.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using CyvaRex.Data.Format;
using Xunit;

namespace CyvaRex.Data.Tests
{
    public class Scratch5ProjectTests
    {
        static long Count(string path, string table)
        {
            // FailIfMissing makes a missing file an error instead of creating an empty database.
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + path + ";Version=3;FailIfMissing=True;"))
            {
                connection.Open();
                return (long)new SQLiteCommand("SELECT COUNT(*) FROM " + table, connection).ExecuteScalar();
            }
        }

        /// <summary>
        /// Saves two marks under two systems, with a stylus and an application value on the first,
        /// and returns the project together with the path of the written file.
        /// </summary>
        static Scratch5Project SavedProject(out string path)
        {
            Scratch4 first = TestFiles.ReadScratch4();
            first.Parameters.Stylus = new Styli() { Name = "Ball 1 mm", Type = StyliType.Ball, Dimensions = new Dictionary<string, double> { { "radius", 0.5 } } };
            first.Data[5].Raw.Virtual.Application = new KeyValuePair<string, List<KeyValuePair<string, double>>>("probe", new List<KeyValuePair<string, double>> { new KeyValuePair<string, double>("gain", 2) });
            // TestSystems names only Paint A, yet the opened project lists Paint B as well.
            Scratch5Project project = new Scratch5Project() { Version = 1.5f, TestSystems = new List<string> { "Paint A" } };
            project.Samples["Paint A"] = new Dictionary<string, DataFile> { { "Mark 1", first } };
            project.Samples["Paint B"] = new Dictionary<string, DataFile> { { "Mark 2", TestFiles.ReadScratch4() } };

            string folder = TestFiles.NewFolder();
            // Serialize is given the name without an extension and writes project.sp5.
            project.Serialize(Path.Combine(folder, "project"));
            path = Path.Combine(folder, "project.sp5");
            return project;
        }

        [Fact]
        public void SavedProjectOpensWithTheSameContent()
        {
            // The saved project object is kept to compare its marks with what is read.
            Scratch5Project saved = SavedProject(out string path);
            Assert.True(File.Exists(path));

            Scratch5Project opened = Scratch5Project.Deserialize(path);

            Assert.Equal(1.5f, opened.Version);
            Assert.Equal(new[] { "Paint A", "Paint B" }, opened.TestSystems);
            Assert.Equal(new[] { "Mark 1" }, opened.Samples["Paint A"].Keys);
            Assert.Equal(new[] { "Mark 2" }, opened.Samples["Paint B"].Keys);
            DataFile original = saved.Samples["Paint A"]["Mark 1"];
            DataFile mark = opened.Samples["Paint A"]["Mark 1"];
            Assert.True(mark.DataLoaded);
            // The name read back is the mark's key in Samples.
            Assert.Equal("Mark 1", mark.Parameters.Name);
            Assert.Equal(original.Parameters.Date, mark.Parameters.Date);
            Assert.Equal(TestType.RisingLoadMark, mark.Parameters.Type);
            // SourceImageDpmm comes back as DataFile.DpiMm300 though the test never sets it.
            Assert.Equal(new double[] { 1, 20, 3, 75, 10, 10, 100, DataFile.DpiMm300 }, new double[] { mark.Parameters.StartLoadN, mark.Parameters.EndLoadN, mark.Parameters.Mhc, mark.Parameters.StartDataPoint, mark.Parameters.VelocityMmPerS, mark.Parameters.Mark.LengthMm, mark.Parameters.CaptureRateHz, mark.Parameters.Mark.SourceImageDpmm });
            Assert.Equal("Ball 1 mm", mark.Parameters.Stylus.Name);
            Assert.Equal(0.5, mark.Parameters.Stylus.Dimensions["radius"]);
            Assert.Equal(new double[] { 0.1, 0.2, 3, 0.05 }, new double[] { mark.Tare.Scaled.TangentionalLoad, mark.Tare.Scaled.NormalLoad, mark.Tare.Scaled.Depth, mark.Tare.Scaled.LateralPosition });
            Assert.Equal(300, mark.Data.Count);
            Assert.Equal(original.Data.Select(s => s.Scaled.NormalLoad), mark.Data.Select(s => s.Scaled.NormalLoad));
            Assert.Equal(original.Data.Select(s => s.Scaled.Depth), mark.Data.Select(s => s.Scaled.Depth));
            Assert.Equal(original.Data.Select(s => s.Raw.Virtual.SCoF), mark.Data.Select(s => s.Raw.Virtual.SCoF));
            Assert.Equal(original.Data.Select(s => s.Raw.Virtual.IsTesting), mark.Data.Select(s => s.Raw.Virtual.IsTesting));
            Assert.Equal(original.Data.Select(s => s.Raw.Virtual.Record), mark.Data.Select(s => s.Raw.Virtual.Record));
            // The application value set on sample 5 round-trips.
            Assert.Equal(2, mark.Data[5].Raw.Virtual.Application.Value.Single().Value);
            Assert.True(mark.ScratchFound);
            Assert.Equal(75, mark.Parameters.StartDataPoint);
        }

        [Fact]
        public void SavingAgainReplacesTheRows()
        {
            SavedProject(out string path);
            Scratch5Project opened = Scratch5Project.Deserialize(path);
            // Serialize with no path writes back to the file the project was opened from.
            opened.Serialize();
            opened.Version = 2.5f;
            opened.Serialize();

            // The later version overwrites the earlier one.
            Assert.Equal(2.5f, Scratch5Project.Deserialize(path).Version);

            // Each save replaces rows, so two saves still leave two marks and 301 mark_data rows
            // for each 300-sample mark.
            Assert.Equal(2, Count(path, "marks"));
            Assert.Equal(2, Count(path, "samples"));
            Assert.Equal(2 * 301, Count(path, "mark_data"));
            // Reading after the repeated saves still gives 300 samples for Mark 2.
            Assert.Equal(300, Scratch5Project.Deserialize(path).Samples["Paint B"]["Mark 2"].Data.Count);

            // A mark with no parameters can't be written, so this save fails and the file keeps its
            // rows.
            opened.Samples["Paint B"]["Mark 3"] = new Scratch3();
            Assert.Throws<System.NullReferenceException>(() => opened.Serialize());
            Assert.Equal(2, Count(path, "marks"));
        }

        [Fact]
        public void Scratch5DbReadsAndWritesItsOwnMark()
        {
            SavedProject(out string path);

            // With two marks saved, id 2 is found and id 3 is not; the Scratch4 text file is not
            // taken either.
            Assert.True(new Scratch5Db(2).CheckFormat(path));
            Assert.False(new Scratch5Db(3).CheckFormat(path));
            Assert.False(new Scratch5Db(1).CheckFormat(TestFiles.WriteScratch4()));

            // Load reads from DiskPath, which is set here first.
            Scratch5Db mark = new Scratch5Db(2) { DiskPath = path };
            mark.Load();
            mark.Parameters.Name = "Mark 2 again";
            mark.Data.RemoveAt(0);
            // Writing the mark back replaces only its own rows, so the file loses exactly the one
            // removed sample.
            mark.Serialize(path);

            Scratch5Db read = new Scratch5Db(2) { DiskPath = path };
            read.Load();
            Assert.Equal("Mark 2 again", read.Parameters.Name);
            Assert.Equal(299, read.Data.Count);
            Assert.Equal(2 * 301 - 1, Count(path, "mark_data"));
        }
    }
}
