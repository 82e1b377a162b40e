/*
 * Exercises Scratch4 against a generated text file of 16 header lines and 300 samples at 100 Hz.
 * It covers reading the header, samples, tare and scratch start, and reporting unreadable files.
 * It also covers keeping the test range inside the data, format detection, SCoF statistics, depth
 * zeroing, binary saving, smoothing and CSV export. Several tests edit the file's lines first
 * through ReadChanged. The expected numbers follow from a 10 mm mark at 10 mm/s, which gives 100
 * samples per mark and 10 samples per mm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using CyvaRex.Data.Format;
using CyvaRex.Data.Sensors;
using Microsoft.VisualBasic.FileIO;
using Xunit;

namespace CyvaRex.Data.Tests
{
    public class Scratch4Tests
    {
        [Fact]
        public void ReadFileTakesHeaderSamplesTareAndScratchStart()
        {
            Scratch4 file = TestFiles.ReadScratch4();

            Assert.True(file.DataLoaded, file.ReadError);
            Assert.Equal(7.5f, file.Version);
            Assert.Equal(new DateTime(2026, 5, 1, 10, 30, 0), file.Parameters.Date);
            Assert.Equal(TestType.RisingLoadMark, file.Parameters.Type);
            Assert.Equal(new double[] { 1, 20, 3, 10, 10, 100 }, new double[] { file.Parameters.StartLoadN, file.Parameters.EndLoadN, file.Parameters.Mhc, file.Parameters.VelocityMmPerS, file.Parameters.Mark.LengthMm, file.Parameters.CaptureRateHz });
            Assert.Equal(300, file.Data.Count);
            // DataPoints is 10 mm / 10 mm/s × 100 Hz = 100.
            Assert.Equal(100, file.Parameters.DataPoints);
            Assert.Equal(new double[] { 0.1, 0.2, 3, 0.05 }, new double[] { file.Tare.Scaled.TangentionalLoad, file.Tare.Scaled.NormalLoad, file.Tare.Scaled.Depth, file.Tare.Scaled.LateralPosition });
            Assert.Equal(TestFiles.ZLoad(150), file.Data[150].Scaled.NormalLoad);

            // The position reaches a quarter of the mark at sample 100; the test range starts a
            // quarter of DataPoints before it.
            Assert.True(file.ScratchFound);
            Assert.Equal(75, file.Parameters.StartDataPoint);
            // The range covers samples 75 to 174, exactly DataPoints of them.
            Assert.True(file.Data[75].Raw.Virtual.IsTesting && file.Data[174].Raw.Virtual.IsTesting);
            Assert.False(file.Data[74].Raw.Virtual.IsTesting || file.Data[175].Raw.Virtual.IsTesting);
            // The virtual position is zero at the start sample and grows 0.1 mm a sample. Sample 0
            // is 75 × 0.1 = 7.5 mm before it, and sample 85 is 1.0 mm past it.
            Assert.Equal(-7.5, file.Data[0].Raw.Virtual.LateralPositionMm, 9);
            Assert.Equal(1.0, file.Data[85].Raw.Virtual.LateralPositionMm, 9);
        }

        [Fact]
        public void ReadFileReportsWhatItCannotRead()
        {
            // A missing file gives a fixed message rather than an exception.
            Scratch4 missing = TestFiles.ReadScratch4(Path.Combine(TestFiles.NewFolder(), "none.txt"));
            Assert.False(missing.DataLoaded);
            Assert.Equal("File could not be found.", missing.ReadError);

            // A type name that matches no TestType leaves DataLoaded false with a ReadError
            // instead of throwing.
            Scratch4 unknownType = TestFiles.ReadScratch4(TestFiles.WriteScratch4("Sideways Mark"));
            Assert.False(unknownType.DataLoaded);
            Assert.StartsWith("Error accessing the file", unknownType.ReadError);

            // Case and spaces are ignored when the name is matched.
            Scratch4 spelledOtherwise = TestFiles.ReadScratch4(TestFiles.WriteScratch4("rising loadMARK"));
            Assert.True(spelledOtherwise.DataLoaded);
            Assert.Equal(TestType.RisingLoadMark, spelledOtherwise.Parameters.Type);
        }

        [Fact]
        public void ReadFileTakesAConstantLoadMarkWithNoScratchStart()
        {
            Scratch4 file = TestFiles.ReadScratch4(TestFiles.WriteScratch4("Constant Load Mark"));

            Assert.True(file.DataLoaded, file.ReadError);
            Assert.Equal(TestType.ConstantLoadMark, file.Parameters.Type);
            // A constant load mark has no scratch start.
            Assert.False(file.ScratchFound);
            Assert.Equal(0, file.Parameters.StartDataPoint);
            // Its depth equals TestFiles.Depth for every sample, in order, so it is left as read.
            Assert.Equal(Enumerable.Range(0, 300).Select(TestFiles.Depth), file.Data.Select(s => s.Scaled.Depth));
        }

        /// <summary>
        /// A Scratch4 file whose 16 header lines and 300 sample lines pass through Change.
        /// </summary>
        static Scratch4 ReadChanged(Func<IEnumerable<string>, IEnumerable<string>> Change)
        {
            string path = TestFiles.WriteScratch4();
            File.WriteAllLines(path, Change(File.ReadAllLines(path)).ToArray());
            return TestFiles.ReadScratch4(path);
        }

        [Fact]
        public void ReadFileKeepsTheTestRangeInsideTheData()
        {
            // Without the first 89 samples the stylus moves from sample 0 and passes the
            // threshold at sample 11, so the range starts at 0 with no samples before it.
            Scratch4 early = ReadChanged(lines => lines.Where((line, n) => n < 16 || n >= 105));
            Assert.True(early.DataLoaded, early.ReadError);
            Assert.True(early.ScratchFound);
            Assert.Equal(0, early.Parameters.StartDataPoint);
            // The depth read for sample 0 comes back negated.
            Assert.Equal(-TestFiles.Depth(108), early.Data[0].Scaled.Depth);

            // A 1.5 s lead-in would move the range to samples 225 to 324 of 300.
            Scratch4 leadIn = ReadChanged(lines => lines.Select(line => line.Replace("Lead In (ms): 0", "Lead In (ms): 1500")));
            Assert.True(leadIn.DataLoaded, leadIn.ReadError);
            // A range that would end past the last sample counts as not found, and the start is
            // left at 0.
            Assert.False(leadIn.ScratchFound);
            Assert.Equal(0, leadIn.Parameters.StartDataPoint);
        }

        [Fact]
        public void CheckFormatKnowsTheTextFormat()
        {
            string other = Path.Combine(TestFiles.NewFolder(), "other.txt");
            // A file with only a version line is not taken for Scratch4.
            File.WriteAllText(other, "Version: 7.5\n");

            Assert.True(new Scratch4().CheckFormat(TestFiles.WriteScratch4()));
            Assert.False(new Scratch4().CheckFormat(other));
        }

        [Fact]
        public void ScofMeanAndDeviationSkipTheFirstTenthsOfTheRange()
        {
            Scratch4 file = TestFiles.ReadScratch4();
            // The range is samples 75 to 174. Skipping its first 30, three tenths, leaves the 70
            // samples 105 to 174, each SCoF being tangential over normal load.
            double[] scof = Enumerable.Range(105, 70).Select(i => TestFiles.XLoad(i) / TestFiles.ZLoad(i)).ToArray();
            double mean = scof.Average();

            Assert.Equal(mean, file.CalculateScofMean(), 12);
            // The deviation divides by n − 1, here 69.
            Assert.Equal(Math.Sqrt(scof.Sum(s => (s - mean) * (s - mean)) / 69), file.CalculateScofStdDev(mean), 12);
        }

        [Fact]
        public void FixDepthDataZeroesTheTwentySamplesBeforeTheStart()
        {
            Scratch4 file = TestFiles.ReadScratch4();

            // Samples 55 to 74 are the 20 just before the start at 75, and their depth averages
            // zero after reading.
            Assert.Equal(0, Enumerable.Range(55, 20).Average(i => file.Data[i].Scaled.Depth), 12);
            Scratch4 tenSamples = new Scratch4();
            tenSamples.Data.AddRange(Enumerable.Range(0, 10).Select(i => new SensorSet() { Scaled = new AnalogSensorSet() }));
            // Ten samples are too few for ZDerivative, which then returns an empty result rather
            // than throwing.
            Assert.Empty(tenSamples.ZDerivative());
        }

        [Fact]
        public void SerializeWritesABinarySdf4()
        {
            string path = Path.Combine(TestFiles.NewFolder(), "mark.txt");
            // The sdf4 file is written beside the given path with its extension swapped.
            TestFiles.ReadScratch4().Serialize(path);

            Scratch4 read;
            using (FileStream stream = File.OpenRead(Path.ChangeExtension(path, "sdf4")))
            {
                read = (Scratch4)new BinaryFormatter().Deserialize(stream);
            }
            Assert.Equal(300, read.Data.Count);
            Assert.Equal(75, read.Parameters.StartDataPoint);
            Assert.Equal(TestFiles.XLoad(120), read.Data[120].Scaled.TangentionalLoad);
        }

        [Fact]
        public void SmoothAveragesTheTestRangeFromTheSamplesAsRead()
        {
            Scratch4 file = TestFiles.ReadScratch4();
            double[] load = file.Data.Select(s => s.Scaled.NormalLoad).ToArray();
            double[] scof = file.Data.Select(s => s.Raw.Virtual.SCoF).ToArray();

            // 0.2 mm on each side at 10 points per mm is a window of 5 samples.
            List<SensorSet> smoothed = file.Smooth(DataSmoothing.WindowAverage, 0.2);
            for (int i = 0; i < 300; i++)
            {
                // Samples 77 to 172 are those whose whole window lies in the range 75 to 174;
                // samples outside keep their read values.
                bool inRange = i >= 77 && i < 173;
                Assert.Equal(inRange ? Enumerable.Range(i - 2, 5).Average(j => load[j]) : load[i], smoothed[i].Scaled.NormalLoad, 12);
                Assert.Equal(inRange ? Enumerable.Range(i - 2, 5).Average(j => scof[j]) : scof[i], smoothed[i].Raw.Virtual.SCoF, 12);
            }
            // Smoothing again gives the same values, so Smooth leaves file.Data unchanged.
            Assert.Equal(smoothed.Select(s => s.Scaled.NormalLoad), file.Smooth(DataSmoothing.WindowAverage, 0.2).Select(s => s.Scaled.NormalLoad));

            smoothed = file.Smooth(DataSmoothing.Exponential, 0.3);
            double expected = load[75];
            for (int i = 0; i < 300; i++)
            {
                // The exponential average starts from sample 75 and weighs each new sample 0.3
                // against 0.7 of the running value, up to sample 174.
                if (i > 75 && i < 175) expected = 0.3 * load[i] + 0.7 * expected;
                Assert.Equal((i > 75 && i < 175) ? expected : load[i], smoothed[i].Scaled.NormalLoad, 12);
            }
        }

        [Fact]
        public void DumpCsvKeepsEachValueUnderItsHeader()
        {
            Scratch4 file = TestFiles.ReadScratch4();
            // A comma and quotes in a value check that the CSV field is quoted so it stays one
            // column.
            file.Data[3].Raw.Virtual.PortName = "COM3, \"fast\"";
            string path = Path.Combine(TestFiles.NewFolder(), "mark.csv");
            file.DumpCsv(path);

            List<string[]> rows = new List<string[]>();
            using (TextFieldParser parser = new TextFieldParser(path) { Delimiters = new[] { "," } })
            {
                while (!parser.EndOfData) rows.Add(parser.ReadFields());
            }
            // There is one header row plus one row per sample, so row n + 1 holds sample n.
            Assert.Equal(301, rows.Count);
            Assert.All(rows, row => Assert.Equal(rows[0].Length, row.Length));
            Assert.Equal(file.Data[3].Raw.Virtual.PortName, rows[4][Array.IndexOf(rows[0], "Virtual_PortName")]);
            Assert.Equal(file.Data[150].Scaled.NormalLoad.ToString(), rows[151][Array.IndexOf(rows[0], "Scaled_NormalLoad")]);

            // Samples with no raw analog set leave out those columns.
            file.Data.ForEach(s => s.Raw.Analog = null);
            file.DumpCsv(path);
            Assert.DoesNotContain("Raw_", File.ReadLines(path).First());
        }
    }
}
