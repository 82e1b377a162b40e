/*
 * Base type for the test data formats: it holds the test parameters, disk path and scan images,
 * and declares virtual hooks for reading, writing, locating the scratch, fixing depth and SCoF
 * statistics, which do nothing or return neutral values here and are overridden by the concrete
 * formats. Static helpers store a string in a file as UTF-16 bytes behind a 4-byte length prefix
 * and GZip data, and read it back. Smooth first calls RestoreData, then filters the samples of the
 * test range (Parameters.StartDataPoint for Parameters.DataPoints samples) in place, working on
 * whatever list the Data property returns. DumpCsv writes the samples under a header built from
 * the sensor enum names, and TryParse calls a type's own TryParse through reflection.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using CyvaRex.Data.Sensors;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace CyvaRex.Data.Format
{
    [Serializable]
    public class DataFile
    {
        /// <summary>
        /// Millimetres per inch; the two constants below are 300 and 600 dots per inch divided by
        /// it, e.g. 300 / 25.4 = 11.8110236 dots per millimetre.
        /// </summary>
        public const float MmInch = 25.4f;

        public const double DpiMm300 = 11.8110236;
        public const double DpiMm600 = 23.6220472;

        /// <summary>
        /// The disk path of the selected data file.
        /// </summary>
        public string DiskPath;

        /// <summary>
        /// Smooth reads StartDataPoint, DataPoints and PointsPerMm from this, so it must be
        /// assigned before smoothing.
        /// </summary>
        public TestParameters Parameters;

        public string TestType = "Scratch";

        public double? NormalLoadAtVisibility = null;

        /// <summary>
        /// Reverses Compress: reads the 4-byte length prefix with BitConverter, so in the machine's
        /// byte order, allocates a buffer of exactly that length and fills it from the GZip data
        /// that follows.
        /// </summary>
        public static byte[] Decompress(byte[] input)
        {
            using (var source = new MemoryStream(input))
            {
                byte[] lengthBytes = new byte[4];
                source.Read(lengthBytes, 0, 4);

                var length = BitConverter.ToInt32(lengthBytes, 0);
                using (var decompressionStream = new GZipStream(source,
                  CompressionMode.Decompress))
                {
                    var result = new byte[length];
                    int offset = 0;
                    // A single Read may return fewer bytes than asked, so reading repeats until
                    // the buffer is full; if the data ends first, the rest of the buffer stays
                    // zero.
                    while (offset < length)
                    {
                        int read = decompressionStream.Read(result, offset, length - offset);
                        if (read == 0) break;
                        offset += read;
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Output is the input length as 4 bytes in machine byte order followed by the
        /// GZip-compressed input, the layout Decompress expects.
        /// </summary>
        public static byte[] Compress(byte[] input)
        {
            using (var result = new MemoryStream())
            {
                var lengthBytes = BitConverter.GetBytes(input.Length);
                result.Write(lengthBytes, 0, 4);

                using (var compressionStream = new GZipStream(result,
                    CompressionMode.Compress))
                {
                    compressionStream.Write(input, 0, input.Length);
                    // Flush does not finish the GZip data; its footer is written when the stream
                    // is disposed at the end of this block, so ToArray must come after it, which
                    // still works although the disposal also closed result.
                    compressionStream.Flush();
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// Encodes the string as UTF-16 little-endian without a byte-order mark, compresses it and
        /// writes it, replacing any existing file.
        /// </summary>
        public static void CompressStringToFile(string fileName, string value)
        {
            UnicodeEncoding unicode = new UnicodeEncoding();

            byte[] input = unicode.GetBytes(value);
            byte[] result = DataFile.Compress(input);

            File.WriteAllBytes(fileName, result);
        }

        /// <summary>
        /// Reverses CompressStringToFile: reads the whole file, decompresses it and decodes the
        /// bytes as UTF-16, so an empty string written out comes back empty.
        /// </summary>
        public static String DecompressStringFromFile(string fileName)
        {
            String value = "";

            byte[] input = File.ReadAllBytes(fileName);

            UnicodeEncoding unicode = new UnicodeEncoding();
            value = unicode.GetString(DataFile.Decompress(input));

            return value;
        }

        public System.Drawing.Bitmap RawScannedRegion = null;
        public System.Drawing.Bitmap AnalyzedRegion = null;

        /// <summary>
        /// These hooks do nothing or return 0.0 here; the format classes override the ones they
        /// support.
        /// </summary>
        public virtual void FixDepthData()
        {


        }
        public virtual double CalculateScratchStart()
        {

            return 0.0;

        }


        public virtual double CalculateScofMean()
        {

            return 0.0;

        }

        public virtual double CalculateScofStdDev(double scofMean)
        {

            return 0.0;

        }

        public virtual void Load()
        {
        }

        public virtual void UnLoad()
        { }

        /// <summary>
        /// Smooths the data by a <paramref name="Smoothing"/> factor using the given smoothing operation.
        /// </summary>
        /// <param name="SmoothingOperation">Type of smoothing to perform</param>
        /// <param name="Smoothing">Smoothing factor</param>
        public virtual List<SensorSet> Smooth(DataSmoothing SmoothingOperation, params double[] Smoothing)
        {
            // Lets a subclass put back the unsmoothed samples first, so repeated calls start from
            // the same data instead of smoothing already smoothed values; here it does nothing.
            RestoreData();
            switch (SmoothingOperation)
            {

                case DataSmoothing.WindowAverage:
                    // Smoothing[0] is a half-width in mm turned into a sample count: e.g. 0.5 mm
                    // at 20 points per mm gives (int)(0.5 * 2 * 20) + 1 = 21 samples, so Window /
                    // 2 = 10 samples on each side.
                    int Window = (int)(Smoothing[0] * 2 * Parameters.PointsPerMm) + 1; // In mm
                    // Used only as an accumulator holding the running sums of the six smoothed
                    // channels.
                    SensorSet CurrentSet = new SensorSet()
                    {
                        Raw = new RawSensors()
                        {
                            Analog = new AnalogSensorSet(),
                            Virtual = new VirtualSensorSet()
                        },
                        Scaled = new AnalogSensorSet()
                    };
                    // Seed the running sum with the first Window - 1 samples of the test range; the
                    // first step adds the last sample of the window centred on StartDataPoint +
                    // Window / 2.
                    for (int i = Parameters.StartDataPoint; i < Parameters.StartDataPoint + Window - 1; i++)
                    {
                        CurrentSet.Scaled.TangentionalLoad += Data[(i)].Scaled.TangentionalLoad;
                        CurrentSet.Scaled.NormalLoad += Data[(i)].Scaled.NormalLoad;
                        CurrentSet.Scaled.Depth += Data[(i)].Scaled.Depth;
                        CurrentSet.Scaled.LateralPosition += Data[(i)].Scaled.LateralPosition;
                        CurrentSet.Raw.Virtual.SCoF += Data[(i)].Raw.Virtual.SCoF;
                        CurrentSet.Raw.Virtual.Contrast += Data[(i)].Raw.Virtual.Contrast;
                    }

                    // The sums slide over the samples as they stood before this smoothing.
                    List<SensorSet> Original = CopyData(Data);

                    // Samples within Window / 2 of either end of the test range keep their values.
                    // Each step adds the sample entering at i + Window / 2, writes the mean of the
                    // Window samples centred on i into sample i, and drops the sample leaving at
                    // i - Window / 2, so Data is changed in place.
                    for (int i = Parameters.StartDataPoint + (Window / 2); i < Parameters.StartDataPoint + Parameters.DataPoints - (Window / 2); i++)
                    {
                        // With Window - 1 samples already summed, this add makes Window: for
                        // Window 21 the first step, at StartDataPoint + 10, adds StartDataPoint +
                        // 20.
                        CurrentSet.Scaled.TangentionalLoad += Original[(i + (Window / 2))].Scaled.TangentionalLoad;
                        CurrentSet.Scaled.NormalLoad += Original[(i + (Window / 2))].Scaled.NormalLoad;
                        CurrentSet.Scaled.Depth += Original[(i + (Window / 2))].Scaled.Depth;
                        CurrentSet.Scaled.LateralPosition += Original[(i + (Window / 2))].Scaled.LateralPosition;
                        CurrentSet.Raw.Virtual.SCoF += Original[(i + (Window / 2))].Raw.Virtual.SCoF;
                        CurrentSet.Raw.Virtual.Contrast += Original[(i + (Window / 2))].Raw.Virtual.Contrast;

                        Data[(i)].Scaled.TangentionalLoad = CurrentSet.Scaled.TangentionalLoad / Window;
                        Data[(i)].Scaled.NormalLoad = CurrentSet.Scaled.NormalLoad / Window;
                        Data[(i)].Scaled.Depth = CurrentSet.Scaled.Depth / Window;
                        Data[(i)].Scaled.LateralPosition = CurrentSet.Scaled.LateralPosition / Window;
                        Data[(i)].Raw.Virtual.SCoF = CurrentSet.Raw.Virtual.SCoF / Window;
                        Data[(i)].Raw.Virtual.Contrast = CurrentSet.Raw.Virtual.Contrast / Window;

                        // Removing the oldest sample brings the sum back to Window - 1, so the
                        // next step's add completes the next window. The test range must lie
                        // inside Data or these indexes throw.
                        CurrentSet.Scaled.TangentionalLoad -= Original[(i - (Window / 2))].Scaled.TangentionalLoad;
                        CurrentSet.Scaled.NormalLoad -= Original[(i - (Window / 2))].Scaled.NormalLoad;
                        CurrentSet.Scaled.Depth -= Original[(i - (Window / 2))].Scaled.Depth;
                        CurrentSet.Scaled.LateralPosition -= Original[(i - (Window / 2))].Scaled.LateralPosition;
                        CurrentSet.Raw.Virtual.SCoF -= Original[(i - (Window / 2))].Raw.Virtual.SCoF;
                        CurrentSet.Raw.Virtual.Contrast -= Original[(i - (Window / 2))].Raw.Virtual.Contrast;
                    }
                    break;
                case DataSmoothing.Exponential:
                    // From the second sample of the test range on, each sample becomes Smoothing[0]
                    // times its value plus (1 - Smoothing[0]) times the smoothed sample before it.
                    double Factor = Smoothing[0];
                    // Each step uses sample i - 1 after it has already been replaced, so the
                    // filter is recursive: with Factor 0.3 and values 10 then 20, the second
                    // becomes 0.3 * 20 + 0.7 * 10 = 13. Factor 1 leaves the data as it is.
                    for (int i = Parameters.StartDataPoint + 1; i < Parameters.StartDataPoint + Parameters.DataPoints; i++)
                    {
                        Data[(i)].Scaled.TangentionalLoad = Factor * Data[(i)].Scaled.TangentionalLoad + (1 - Factor) * Data[(i - 1)].Scaled.TangentionalLoad;
                        Data[(i)].Scaled.NormalLoad = Factor * Data[(i)].Scaled.NormalLoad + (1 - Factor) * Data[(i - 1)].Scaled.NormalLoad;
                        Data[(i)].Scaled.Depth = Factor * Data[(i)].Scaled.Depth + (1 - Factor) * Data[(i - 1)].Scaled.Depth;
                        Data[(i)].Scaled.LateralPosition = Factor * Data[(i)].Scaled.LateralPosition + (1 - Factor) * Data[(i - 1)].Scaled.LateralPosition;
                        Data[(i)].Raw.Virtual.SCoF = Factor * Data[(i)].Raw.Virtual.SCoF + (1 - Factor) * Data[(i - 1)].Raw.Virtual.SCoF;
                        Data[(i)].Raw.Virtual.Contrast = Factor * Data[(i)].Raw.Virtual.Contrast + (1 - Factor) * Data[(i - 1)].Raw.Virtual.Contrast;
                    }
                    break;
                // Any other operation leaves the samples untouched.
                default:
                    break;
            }
            // Returns the list that was changed in place, as given by the Data property.
            return Data;
        }



        public virtual void RestoreData() { }

        /// <summary>
        /// A deep copy of the samples, made through BinaryFormatter.
        /// </summary>
        protected static List<SensorSet> CopyData(List<SensorSet> Samples)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Serializing and deserializing the list gives copies that share nothing with the
                // input, so every type reachable from SensorSet must be marked serializable.
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, Samples);
                stream.Position = 0;
                return (List<SensorSet>)formatter.Deserialize(stream);
            }
        }

        public virtual bool CheckFormat(string Filename)
        { return false; }
        public virtual void ReadFile(string Filename) { }
        public virtual void Serialize(string FileName) { }

        /// <summary>
        /// Writes nothing, not even a file, when there are no samples. Data[0] alone decides which
        /// column groups appear, and every later sample is written with the same groups.
        /// </summary>
        public void DumpCsv(string FileName)
        {
            if (Data.Count == 0) return;
            List<string> ListOfLines = new List<string>();
            using (StreamWriter Writer = new StreamWriter(FileName))
            {
                // Each present group adds its enum names with a prefix, e.g. names A and B under
                // Raw_ give Raw_A,Raw_B.
                ListOfLines.Add(Data[0].Raw.Analog != null ? "Raw_" + string.Join(",Raw_", Enum.GetNames(typeof(AnalogSensors))) : null);
                ListOfLines.Add(Data[0].Raw.Virtual != null ? "Virtual_" + string.Join(",Virtual_", Enum.GetNames(typeof(VirtualSensors))) : null);
                ListOfLines.Add(Data[0].Raw.Digital != null ? "Digital_" + string.Join(",Digital_", Enum.GetNames(typeof(DigitalSensors))) : null);

                ListOfLines.Add(Data[0].Tared != null ? "Tared_" + string.Join(",Tared_", Enum.GetNames(typeof(AnalogSensors))) : null);
                ListOfLines.Add(Data[0].Scaled != null ? "Scaled_" + string.Join(",Scaled_", Enum.GetNames(typeof(AnalogSensors))) : null);
                // Absent groups were added as null and are dropped here, so they leave no empty
                // columns.
                ListOfLines.RemoveAll((item) => item == null);

                Writer.WriteLine(String.Join(",", ListOfLines));
                foreach (SensorSet Set in Data)
                {
                    ListOfLines.Clear();
                    ListOfLines.Add(Data[0].Raw.Analog != null ? CsvJoin(Set.Raw.Analog.GetValues()) : null);
                    ListOfLines.Add(Data[0].Raw.Virtual != null ? CsvJoin(Set.Raw.Virtual.GetValues()) : null);
                    ListOfLines.Add(Data[0].Raw.Digital != null ? CsvJoin(Set.Raw.Digital.GetValues()) : null);

                    ListOfLines.Add(Data[0].Tared != null ? CsvJoin(Set.Tared.GetValues()) : null);
                    ListOfLines.Add(Data[0].Scaled != null ? CsvJoin(Set.Scaled.GetValues()) : null);
                    ListOfLines.RemoveAll((item) => item == null);

                    Writer.WriteLine(String.Join(",", ListOfLines));
                }
            }
        }

        /// <summary>
        /// Joins values with commas, quoting a value that holds a comma or a quote, as CSV does.
        /// </summary>
        static string CsvJoin(string[] Values)
        {
            // e.g. the value a,b is written inside double quotes, and a quote inside a value is
            // doubled within the quotes; other values are written as they are.
            return String.Join(",", Values.Select(v => (v.Contains(",") || v.Contains("\"")) ? "\"" + v.Replace("\"", "\"\"") + "\"" : v));
        }

        public virtual void Deserialize(string Filename) { }

        /// <summary>
        /// The base getter returns a new empty list on each call, and every setter from here down
        /// discards its value; subclasses override these with stored state.
        /// </summary>
        public virtual List<SensorSet> Data
        { get { return new List<SensorSet>(); } set { } }

        public virtual bool ScratchFound
        { get { return false; } set { } }

        public virtual string Format
        {
            get { return "Scratch5"; }
            set { }
        }

        public virtual float Version
        {
            get { return 0; }
            set { }
        }

        public virtual SensorSet Tare
        {
            get { return new SensorSet(); }
            set { }
        }

        public virtual bool DataLoaded
        {
            get { return false; }
            set { }
        }

        public virtual string ReadError
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Looks up a public method named TryParse with two parameters on T, such as
        /// double.TryParse(string, out double), and calls it on input with the first ignore
        /// characters removed, then whitespace and commas trimmed from both ends. e.g.
        /// TryParse("MHC: 5,", 4, -1) parses "5" and returns 5; on failure, or for a type without
        /// such a method, defvalue is returned. Parsing follows the current culture, and ignore
        /// must not exceed the input's length.
        /// </summary>
        public T TryParse<T>(string input, int ignore, T defvalue)
        {
            T res = defvalue;
            System.Reflection.MethodInfo[] Methods = typeof(T).GetMethods();
            if (Methods.Length > 0)
            {
                foreach (System.Reflection.MethodInfo method in Methods)

                    if (method.GetParameters().Length == 2 && method.Name == "TryParse")
                    {
                        object[] parameters = new object[] { input.Substring(ignore, input.Length - ignore).Trim().Trim(new char[] { ',' }), res };
                        // TryParse is static, so it is invoked without a target; reflection writes
                        // the out value back into parameters[1].
                        if ((bool)method.Invoke(null, parameters))
                            return (T)parameters[1];
                    }
            }
            return res;
        }


        public virtual List<string> Verify() => new List<string>();

    }
}
