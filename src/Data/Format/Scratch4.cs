/*
 * Loads a text export whose first line starts with "Time of Test:" into Parameters, the tare and a
 * list of samples, then finds the scratch in them and aligns the depth channel. ReadFile walks the
 * header labels in a fixed order through FindLineStartingWith and parses each tab- or
 * comma-separated row into a SensorSet. It then calls CalculateScratchStart, which sets
 * StartDataPoint, the IsTesting flags and _ScratchFound, and only after that FixDepthData, which
 * relies on both. Parameters must be assigned before ReadFile, and this code reads
 * Parameters.DataPoints without setting it. The SCoF statistics are cached once positive, and
 * Smooth keeps a copy of the samples as read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using CyvaRex.Data.Sensors;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using CyvaRex.Data.Format;

namespace CyvaRex.Data.Format
{
    [Serializable]
    public class Scratch4 : DataFile
    {

        /// <summary>
        /// Copy of the samples as read, made on the first Smooth and null until then; RestoreData
        /// copies it back into _Data.
        /// </summary>
        List<SensorSet> _PrimaryData;
        /// <summary>
        /// Cached results of CalculateScofMean and CalculateScofStdDev; 0 means not yet computed,
        /// so a result of exactly 0 is computed again on each call.
        /// </summary>
        double scofMean = 0.0;
        double scofStdDev = 0.0;

        #region Data Load Data
        string _ReadError = null;
        bool _DataLoaded = false;
        List<SensorSet> _Data = new List<SensorSet>();
        bool _ScratchFound = false;

        string _Format = "Scratch4";
        float _Version = 4.1f;
        SensorSet _Tare = new SensorSet()
        {
            Raw = new RawSensors(),
            Scaled = new AnalogSensorSet(),
            Tared = new AnalogSensorSet()
        };
        #endregion
        public Scratch4()
        { }

        /// <summary>
        /// Reads the first 13 bytes, the length of the label, as ASCII and compares them with it; a
        /// missing, shorter or unreadable file gives false. FileShare.ReadWrite allows checking a
        /// file that another process still has open for writing.
        /// </summary>
        public override bool CheckFormat(string Filename)
        {

            string TextToFind = "Time of Test:";

            try
            {
                if (!File.Exists(Filename)) return false;
                using (BinaryReader Reader = new BinaryReader(File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    if (Encoding.ASCII.GetString(Reader.ReadBytes(TextToFind.Length)) == TextToFind) return true;
                return false;
            }
            catch
            { return false; }
        }

        public override void Serialize(string FileName)
        {

            // The extension becomes sdf4 whatever was given, and an existing file is replaced; the
            // whole object goes through BinaryFormatter.
            FileName = Path.ChangeExtension(FileName, "sdf4");

            IFormatter formatter = new BinaryFormatter();
            Stream stream = new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.None);
            formatter.Serialize(stream, this);
            stream.Close();
        }
        /// <summary>
        /// Never throws for file problems: each failure sets _DataLoaded false and a message in
        /// _ReadError. Rows are appended to _Data, which is not cleared here.
        /// </summary>
        public override void ReadFile(string Filename)
        {
            if (!File.Exists(Filename))
            {
                _DataLoaded = false;
                _ReadError = "File could not be found.";
            }
            else
            {
                string OtherLines, Line;
                FileStream fs;
                try
                {
                    fs = File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
                catch
                {
                    _DataLoaded = false;
                    _ReadError = "File could not be opened.";
                    return;
                }

                StreamReader sr;
                try
                {
                    sr = new StreamReader(fs);
                }
                catch
                {
                    _DataLoaded = false;
                    _ReadError = "File could not be opened.";
                    return;
                }
                try
                {
                    // Lines before the first Time of Test label are skipped; without it the method
                    // returns with _DataLoaded and _ReadError unchanged. A date that fails to
                    // convert only records an error, and reading goes on.
                    if (!FindLineStartingWith(ref sr, "Time of Test:", out Line, out OtherLines)) return;

                    try { Parameters.Date = Convert.ToDateTime(Line.Substring("Time of Test:".Length).Trim().Trim(new char[] { ',' })); }
                    catch { _ReadError = "Time could not be read."; }

                    Line = sr.ReadLine();
                    // The line right after the time must be longer than 9 characters and start
                    // with Version: for the versioned header; otherwise the file is read as
                    // version 3, with both loads and MHC set to -1 and StartDataPoint left as it
                    // was.
                    if (Line.Length > 9 && "Version:" == Line.Substring(0, 8).Trim().Trim(new char[] { ',' }))
                    {
                        // T follows the default: the version is a float, while Mhc and StartDataPoint
                        // below parse as int.
                        _Version = TryParse(Line, 8, -1f);

                        // Only versions above 6 have a Test Type line; older files count as
                        // rising-load marks, the only type for which CalculateScratchStart can
                        // find a scratch.
                        if (_Version > 6)
                        {
                            FindLineStartingWith(ref sr, "Test Type:", out Line, out OtherLines);
                            Parameters.Type = TestParameters.StringToTestType(Line.Substring("Test Type: ".Length).Trim());
                        }
                        else
                        {
                            Parameters.Type = CyvaRex.TestType.RisingLoadMark;
                        }

                        // Each search consumes lines up to its match, so the labels must appear in
                        // this order; a missing label reads to the end of the stream, which makes
                        // every later value -1 and leaves no data rows. A label whose text will
                        // not parse also gives -1.
                        Parameters.StartLoadN = (FindLineStartingWith(ref sr, "Start Load:", out Line, out OtherLines)) ? TryParse(Line, "Start Load:".Length, (double)-1) : -1;
                        Parameters.EndLoadN = (FindLineStartingWith(ref sr, "End Load:", out Line, out OtherLines)) ? TryParse(Line, "End Load:".Length, (double)-1) : -1;

                        Parameters.Mhc = (FindLineStartingWith(ref sr, "MHC:", out Line, out OtherLines)) ? TryParse(Line, "MHC:".Length, -1) : -1;
                        Parameters.StartDataPoint = (FindLineStartingWith(ref sr, "Scratch Start:", out Line, out OtherLines)) ? TryParse(Line, "Scratch Start:".Length, -1) : -1;

                    }
                    else
                    {
                        _Version = 3.0f;
                        Parameters.StartLoadN = -1;
                        Parameters.EndLoadN = -1;
                        Parameters.Mhc = -1;
                    }
                    Parameters.VelocityMmPerS = (FindLineStartingWith(ref sr, "Scratch Rate (mm/s):", out Line, out OtherLines)) ? TryParse(Line, "Scratch Rate (mm/s):".Length, (double)-1) : -1;
                    // For versions below 4, the lines skipped while looking for the scratch rate,
                    // joined with no separator, become the comments; later versions keep the
                    // comments already in Parameters.
                    Parameters.Comments = (Version < 4) ? OtherLines : Parameters.Comments;


                    // The mark takes the header length, a nominal width of 1.0 and 300 dpi
                    // expressed in dots per mm; the length may be replaced after the rows are
                    // read.
                    Parameters.Mark = new MarkGeometry() { LengthMm = (FindLineStartingWith(ref sr, "Scratch Length (mm):", out Line, out OtherLines)) ? TryParse(Line, "Scratch Length (mm):".Length, (double)-1) : -1, NominalWidth = 1.0, SourceImageDpmm = DpiMm300 };

                    // The value labelled ms is kept unchanged in LeadInMm only for versions above
                    // 5, otherwise -1; CalculateScratchStart converts it to samples as
                    // milliseconds.
                    double LeadIn = (FindLineStartingWith(ref sr, "Lead In (ms):", out Line, out OtherLines)) ? TryParse(Line, "Lead In (ms):".Length, (double)-1) : -1;
                    Parameters.LeadInMm = (Version > 5) ? LeadIn : -1;
                    Parameters.CaptureRateHz = (FindLineStartingWith(ref sr, "Data Capture Rate (samples/s):", out Line, out OtherLines)) ? (int)TryParse(Line, "Data Capture Rate (samples/s):".Length, (double)-1) : -1;

                    // Tare values are stored in _Tare.Scaled; they are not subtracted from the
                    // samples here.
                    _Tare.Scaled.TangentionalLoad = (FindLineStartingWith(ref sr, "X Load Tare Value:", out Line, out OtherLines)) ? TryParse(Line, "X Load Tare Value:".Length, (double)-1) : -1;
                    _Tare.Scaled.NormalLoad = (FindLineStartingWith(ref sr, "Z Load Tare Value:", out Line, out OtherLines)) ? TryParse(Line, "Z Load Tare Value:".Length, (double)-1) : -1;
                    _Tare.Scaled.Depth = (FindLineStartingWith(ref sr, "Z Depth Tare Value:", out Line, out OtherLines)) ? TryParse(Line, "Z Depth Tare Value:".Length, (double)-1) : -1;
                    _Tare.Scaled.LateralPosition = (FindLineStartingWith(ref sr, "X Position Tare Value:", out Line, out OtherLines)) ? TryParse(Line, "X Position Tare Value:".Length, (double)-1) : -1;

                    // The column header line differs by version; from version 8 on it lists extra
                    // columns. Every line after it is treated as a data row.
                    if (_Version < 8) FindLineStartingWith(ref sr, "Time (s) - X Load (N) - Z Load (N) - X Pos. (mm) - Z Pos. (um)", out Line, out OtherLines);
                    else FindLineStartingWith(ref sr, "Time (s),X Load (N),Z Load (N),X Pos. (mm),Z Pos. (um),NC Z Pos. (um), Z Pos Idx, NC Z Pos Idx", out Line, out OtherLines);


                    // Get sample duration in 100 ns ticks
                    long SampleTicks = (long)(1.0e+7 * (1.0 / Parameters.CaptureRateHz));
                    // record counts every line after the header, including rows skipped for having
                    // fewer than five fields, and time advances by SampleTicks per line: at 1000
                    // Hz that is 10,000 ticks, 1 ms, per line.
                    int record = 0;
                    long time = 0;
                    double maxlength = 0;

                    while (sr.Peek() >= 0)
                    {
                        // Columns are time, tangential load, normal load, lateral position, depth
                        // and an optional contrast; loads, position and depth fall back to 0 when
                        // unparsable, and time, parsed as a whole number, to -1. SCoF is
                        // tangential over normal load, e.g. 0.3 / 1.5 = 0.2.
                        string[] Sample = sr.ReadLine().Split(new char[] { '\t', ',' });
                        if (Sample.Length >= 5)
                        {
                            _Data.Add(new SensorSet()
                            {
                                Scaled = new CyvaRex.Data.Sensors.AnalogSensorSet()
                                {
                                    TangentionalLoad = TryParse(Sample[1], 0, (double)0),
                                    NormalLoad = TryParse(Sample[2], 0, (double)0),
                                    LateralPosition = TryParse(Sample[3], 0, (double)0),
                                    Depth = TryParse<double>(Sample[4], 0, 0),

                                },
                                Raw = new RawSensors()
                                {
                                    Virtual = new VirtualSensorSet()
                                    {
                                        RecordedTime = TryParse<long>(Sample[0], 0, -1),
                                        Record = record,
                                        TestTime = time,
                                        Contrast = (Sample.Length > 5) ? TryParse<double>(Sample[5], 0, -1) : 0,
                                        SCoF = TryParse<double>(Sample[1], 0, 0) / TryParse<double>(Sample[2], 0, 0),
                                        LateralPositionMm = 0
                                    },
                                    Analog = new AnalogSensorSet(),
                                    Digital = new DigitalSensorSet()

                                },
                                Tared = new AnalogSensorSet()

                            });
                            double l = Convert.ToDouble(Sample[3]);
                            if (Math.Abs(maxlength - Math.Abs(l)) < 1)
                            {
                                if (Math.Abs(l) > maxlength) maxlength = Math.Abs(l);
                            }
                        }
                        time += SampleTicks;
                        record++;

                    }

                    // Rounds the travel to the nearest 5 mm and replaces the header length when
                    // they differ by more than 2 mm: e.g. 19.3 becomes 20, which overrides a
                    // header of 10. Math.Round sends halves to the even value, so 12.5 gives 10.
                    maxlength = Math.Round(maxlength / 5) * 5;
                    if (Math.Abs(maxlength - Parameters.Mark.LengthMm) > 2)
                        Parameters.Mark.LengthMm = (int)maxlength;

                    // Order matters: FixDepthData reads _ScratchFound and StartDataPoint, which
                    // CalculateScratchStart sets.
                    CalculateScratchStart();

                    FixDepthData();

                    for (int i = 0; i < Data.Count; i++)
                    {
                        Data[i].Raw.Virtual.LateralPositionMm = (i - Parameters.StartDataPoint) / Parameters.CaptureRateHz * Parameters.VelocityMmPerS;
                    }

                    _DataLoaded = true;
                }
                catch (Exception ex)
                {
                    _DataLoaded = false;
                    // Any exception, such as a failed number conversion or an index outside the
                    // samples, is reported with its full text.
                    _ReadError = "Error accessing the file: \n" + ex.ToString();
                    return;
                }
                finally
                {
                    // Both are assigned by now, since failures to open them return earlier;
                    // closing the reader also closes fs, and closing fs again does no harm.
                    if (sr != null) sr.Close();
                    if (fs != null) fs.Close();
                }
            }
        }
        /// <summary>
        /// The skip is DataPoints / 5 + DataPoints / 10, each divided as integers, so 1000 points
        /// skip 300 and average the remaining 700 of the test range.
        /// </summary>
        public override double CalculateScofMean()
        {
            if (scofMean > 0) return scofMean;
            double scofTotal = 0.0;
            int pointCount = 0;

            // we will take the mean and std dev after skipping the first 3/10th's of the data
            int pointsToSkip = Parameters.DataPoints / 5 + Parameters.DataPoints / 10;

            // start the calculations
            for (int i = Parameters.StartDataPoint + pointsToSkip;
                i < Parameters.StartDataPoint + Parameters.DataPoints;
                i++)
            {
                pointCount++;
                scofTotal += Data[i].Raw.Virtual.SCoF;
            }

            scofMean = scofTotal / pointCount;
            return scofMean;
        }
        /// <summary>
        /// Sample standard deviation, dividing by n - 1, over the same samples as
        /// CalculateScofMean. The parameter hides the field of the same name, and the cached result
        /// is returned whatever mean is passed later.
        /// </summary>
        public override double CalculateScofStdDev(double scofMean)
        {
            if (scofStdDev > 0) return scofStdDev;

            // we will take the mean and std dev after skipping the first 3/10th's of the data
            int pointsToSkip = Parameters.DataPoints / 5 + Parameters.DataPoints / 10;
            double tempScofTotal = 0.0;

            // start the calculations
            int pointCount = 0;
            for (int i = Parameters.StartDataPoint + pointsToSkip;
                i < Parameters.StartDataPoint + Parameters.DataPoints;
                i++)
            {
                tempScofTotal += (Data[i].Raw.Virtual.SCoF - scofMean) * (Data[i].Raw.Virtual.SCoF - scofMean);
                pointCount++;
            }

            scofStdDev = Math.Sqrt(tempScofTotal / (pointCount - 1));
            return scofStdDev;
        }

        /// <summary>
        /// Builds a running 10-sample mean of depth, then returns how far that mean moves over 10
        /// further samples. The result is 20 entries shorter than Data, and fewer than 10 samples
        /// throws.
        /// </summary>
        public List<double> ZDerivative()
        {
            List<double> differential = new List<double>();
            double accumSum = 0.0;

            // average of 0 - 9 time to average all the previous 10 data points
            int i = 0;
            while (i < 10)
            {
                accumSum += Data[i].Scaled.Depth / 10.0;
                i++;
            }

            // differential[m] becomes the mean of samples m to m + 9; e.g. differential[0]
            // averages samples 0 to 9.
            for (int j = 10; j < Data.Count; j++)
            {
                differential.Add(accumSum);

                // move to the next window of ten
                accumSum += (Data[j].Scaled.Depth - Data[j - 10].Scaled.Depth) / 10.0;
            }

            List<double> zDerivative = new List<double>();
            // now, calc the differential
            for (int k = 10; k < differential.Count; k++) // start the summing at position ten to accomodate negative points
            {
                // Entry n is the change between the 10-sample means starting at n and at n + 10;
                // it is exactly 0 only where both means are equal.
                zDerivative.Add(Math.Abs(differential[k] - differential[k - 10]));
            }
            return zDerivative;
        }
        public List<double> GenerateList(int count)
        {
            List<double> returnList = new List<double>();
            int i = 0;
            while (i < count)
            {
                i++;
                returnList.Add(0.0);
            }
            return returnList;
        }
        /// <summary>
        /// Moves the values by shift places keeping the length, filling vacated places with zeros:
        /// [1,2,3,4] with 1 gives [0,1,2,3], with -1 gives [2,3,4,0]. Shift 0 returns the same
        /// list, any other a new one; a shift larger than the count throws.
        /// </summary>
        public List<double> ShiftList(List<double> list, int shift)
        {
            if (shift == 0) return list;
            int count;
            if (shift < 0)
            {
                count = -shift;
                List<double> template = list.GetRange(count, list.Count - count);
                template.AddRange(GenerateList(-shift));
                return template;
            }
            else
            {
                count = list.Count - shift;
                List<double> template = list.GetRange(0, count);
                List<double> templateToReturn = GenerateList(shift);
                templateToReturn.AddRange(template);
                return templateToReturn;
            }
        }
        public override void FixDepthData()
        {
            // Depth is left as read for versions above 10000, and when no scratch start was
            // found to align to.
            if (Version > 10000 || !_ScratchFound) return;

            // Derive z
            List<double> zDerivative = ZDerivative();

            // The search runs from DataPoints / 5 after StartDataPoint back towards as far before
            // it. The run needed is the smaller of DataPoints / 40 and 25, e.g. 10 for 400 points;
            // below 40 points it is 0, so the first index checked ends the loop.
            int consecutiveMatches = 0;
            int i;
            // loop through the z difference set in reverse order until the first instance of zero (beginning of the settling scratch)
            for (i = Parameters.StartDataPoint + Parameters.DataPoints / 5;
                i > Math.Max(-1, Parameters.StartDataPoint - Parameters.DataPoints / 5); i--)
            {
                consecutiveMatches = zDerivative[i] == 0.0 ? consecutiveMatches + 1 : 0;
                if (consecutiveMatches >= (Parameters.DataPoints / 40)
                    || consecutiveMatches >= 25)
                {
                    // We found our zero for 1/40th of the data or 25 points depending on what comes first
                    break;
                }
            }

            // Scanning backwards leaves i at the start of the flat run, so i + run is just past
            // its end. The sample 20 places after that is moved onto StartDataPoint. If no run is
            // found, i is the lower search bound, which is never below -1.
            int shiftValue = i + consecutiveMatches + 20;
            // e.g. StartDataPoint 500 and a run of 25 starting at 440 give shiftValue 485 and
            // listShift 15, so depth moves 15 samples later and sample 485 lands on 500.
            int listShift = Parameters.StartDataPoint - shiftValue;

            List<double> tempZ = new List<double>();
            for (int j = 0; j < Data.Count; j++) tempZ.Add(Data[j].Scaled.Depth);
            // Depth is shifted as a copy and written back; samples at the vacated end become 0.
            tempZ = ShiftList(tempZ, listShift);
            for (int j = 0; j < Data.Count; j++) Data[j].Scaled.Depth = tempZ[j];

            // and normalize the z position to zero by averaging the twenty points up to the scratch start
            double zAccumulation = 0.0;
            // The loop covers the 20 samples before StartDataPoint, or as many as there are; with
            // none, the baseline is 0.
            i = Math.Max(0, Parameters.StartDataPoint - 20);
            while (i < Parameters.StartDataPoint)
            {
                zAccumulation += Data[i].Scaled.Depth;
                i++;
            }
            zAccumulation /= Math.Max(1, Math.Min(20, Parameters.StartDataPoint));

            // Subtracts the baseline and negates, so readings below the baseline become positive
            // depths.
            for (int k = 0; k < Data.Count; k++) Data[k].Scaled.Depth = -(Data[k].Scaled.Depth - zAccumulation);
        }

        public override double CalculateScratchStart()
        {

            // get a scratch start
            int scratchStart;

            // arbitrary lateral position threshold to ignore random disturbances
            double motionThreshold = (int)(Parameters.Mark.LengthMm / 4);

            // The threshold is a quarter of the mark length truncated, e.g. 10 mm gives 2 mm; the
            // first sample whose absolute lateral position reaches it is the motion onset, or
            // sample 0 if none does.
            scratchStart = 0;
            for (int i = 0; i < Data.Count; i++)
            {
                // if the lateral position is greater than the magnitude 
                if (Math.Abs(Data[i].Scaled.LateralPosition) >= motionThreshold)
                {
                    // the scratch start is the lateral position just after the threshold here
                    scratchStart = i;
                    break;
                }
            }



            // A scratch counts as found only when a full range from the onset fits in Data, the
            // mark length is positive and the test is a rising-load mark. The start goes a quarter
            // of DataPoints before the onset, clamped at 0: onset 800 with 2000 points gives 300.
            // Moving earlier keeps the range inside Data, so only the lead-in needs a second
            // check.
            if ((scratchStart + Parameters.DataPoints <= Data.Count)
                && (Parameters.Mark.LengthMm > 0)
                && (Parameters.Type == CyvaRex.TestType.RisingLoadMark))
            {
                _ScratchFound = true;
                Parameters.StartDataPoint = Math.Max(0, scratchStart - Parameters.DataPoints / 4);
                int shift = 0;
                if (Parameters.LeadInMm > 0)
                {
                    // Lead-in milliseconds become samples: 50 ms at 1000 Hz adds 50.
                    shift = (int)((Parameters.LeadInMm / 1000.0) * Parameters.CaptureRateHz);
                    Parameters.StartDataPoint += shift;
                    // A lead-in that moves the range past the last sample leaves no scratch found.
                    if (Parameters.StartDataPoint + Parameters.DataPoints > Data.Count)
                    {
                        _ScratchFound = false;
                        Parameters.StartDataPoint = 0;
                    }
                }
            }
            else
            {
                _ScratchFound = false;
                Parameters.StartDataPoint = 0;
            }

            for (int i = 0; i < Parameters.StartDataPoint; i++) Data[i].Raw.Virtual.IsTesting = false;
            for (int i = Parameters.StartDataPoint; i < Parameters.StartDataPoint + Parameters.DataPoints; i++) Data[i].Raw.Virtual.IsTesting = true;
            for (int i = Parameters.StartDataPoint + Parameters.DataPoints; i < Data.Count; i++) Data[i].Raw.Virtual.IsTesting = false;

            return Parameters.StartDataPoint;
        }

        /// <summary>
        /// Smooths the data by a <paramref name="Smoothing"/> factor using the given smoothing operation.
        /// </summary>
        /// <param name="SmoothingOperation">Type of smoothing to perform</param>
        /// <param name="Smoothing">Smoothing factor</param>
        public override List<SensorSet> Smooth(DataSmoothing SmoothingOperation, params double[] Smoothing)
        {
            // The samples as first read are kept, so that each Smooth starts from them.
            if (_PrimaryData == null) _PrimaryData = CopyData(_Data);
            // base.Smooth calls RestoreData first, which here replaces _Data with a fresh copy of
            // the samples as read, then filters that list through the Data getter; the same list
            // comes back and is stored again.
            _Data = base.Smooth(SmoothingOperation, Smoothing);
            return _Data;
        }

        public override void RestoreData()
        {
            base.RestoreData();
            // Copies rather than shares, so smoothing never alters _PrimaryData; before the first
            // Smooth this does nothing.
            if (_PrimaryData != null) _Data = CopyData(_PrimaryData);
        }
        public override List<string> Verify()
        {
            return base.Verify();
        }

        /// <summary>
        /// Reads lines until one whose first StartsWith.Length characters, trimmed, equal the
        /// label, leaving the reader just after it. Skipped lines are joined into OtherLines
        /// without separators. At the end of the stream it returns false, with Line holding the
        /// last line read, or empty if none was.
        /// </summary>
        public bool FindLineStartingWith(ref StreamReader sr, string StartsWith, out string Line, out string OtherLines)
        {
            bool Searching = true;
            Line = "";
            OtherLines = "";
            do
            {
                if (sr.Peek() < 0) return false;

                Line = sr.ReadLine();
                if (Line.Length >= StartsWith.Length && StartsWith == Line.Substring(0, StartsWith.Length).Trim())
                {
                    Searching = false;
                }
                else
                {
                    OtherLines += Line;
                }
            }
            while (Searching);
            return true;
        }

        /// <summary>
        /// Only getters are overridden; setting these properties reaches the base setters, which
        /// discard the value.
        /// </summary>
        public override string ReadError
        {
            get { return _ReadError; }
        }
        public override bool DataLoaded
        {
            get { return _DataLoaded; }
        }
        public override List<SensorSet> Data
        {
            get { return _Data; }
        }

        public override bool ScratchFound
        {
            get
            {
                return _ScratchFound;
            }
        }

        public override string Format
        {
            get { return _Format; }
        }
        public override float Version
        {
            get { return _Version; }
        }

        public override SensorSet Tare
        {
            get { return _Tare; }
        }
    }
}
