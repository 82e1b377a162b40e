/*
 * Generates Scratch4 text files whose header and 300 rows come from the public per-sample
 * functions, each in its own temp folder, so tests can compare what Scratch4 reads back against
 * those functions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CyvaRex.Data.Format;

namespace CyvaRex.Data.Tests
{
    /// <summary>
    /// Writes Scratch4 text files: 300 samples at 100 Hz of a 10 mm mark made at 10 mm/s. The
    /// stylus rests until sample 80, then crosses the mark at 0.1 mm a sample.
    /// </summary>
    static class TestFiles
    {
        /// <summary>
        /// 0 through sample 80, then 0.1 mm a sample up to 10 mm at sample 180; sample 130 gives 5.
        /// </summary>
        public static double Position(int i) => Math.Min(Math.Max(i - 80, 0), 100) / 10.0;
        /// <summary>
        /// 1 N at rest to 20 N at 10 mm, the header's start and end loads.
        /// </summary>
        public static double ZLoad(int i) => 1 + 1.9 * Position(i);
        /// <summary>
        /// Factor cycles 0.30 to 0.38 in steps of 0.02 every five samples.
        /// </summary>
        public static double XLoad(int i) => ZLoad(i) * (0.3 + 0.02 * (i % 5));
        /// <summary>
        /// 5 until sample 100, then 0.5 more a sample, reaching 104.5 at sample 299.
        /// </summary>
        public static double Depth(int i) => 5 + Math.Max(i - 100, 0) * 0.5;

        public static string NewFolder()
        {
            // A GUID keeps each call's folder distinct.
            string folder = Path.Combine(Path.GetTempPath(), "cyvarex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string WriteScratch4(string testType = "Rising Load Mark")
        {
            List<string> lines = new List<string>
            {
                "Time of Test: 2026-05-01 10:30:00",
                "Version: 7.5",
                "Test Type: " + testType,
                "Start Load: 1",
                "End Load: 20",
                "MHC: 3",
                "Scratch Start: 0",
                "Scratch Rate (mm/s): 10",
                "Scratch Length (mm): 10",
                "Lead In (ms): 0",
                "Data Capture Rate (samples/s): 100",
                "X Load Tare Value: 0.1",
                "Z Load Tare Value: 0.2",
                "Z Depth Tare Value: 3",
                "X Position Tare Value: 0.05",
                "Time (s) - X Load (N) - Z Load (N) - X Pos. (mm) - Z Pos. (um)",
            };
            // The R format with invariant culture writes values that parse back to the same
            // doubles in any locale.
            lines.AddRange(Enumerable.Range(0, 300).Select(i => string.Join("\t",
                new double[] { i * 10, XLoad(i), ZLoad(i), Position(i), Depth(i) }.Select(v => v.ToString("R", CultureInfo.InvariantCulture)))));
            string path = Path.Combine(NewFolder(), "mark.txt");
            File.WriteAllLines(path, lines);
            return path;
        }

        public static Scratch4 ReadScratch4(string path = null)
        {
            Scratch4 file = new Scratch4() { Parameters = new TestParameters() };
            file.ReadFile(path ?? WriteScratch4());
            return file;
        }
    }
}
