/*
 * Reads one Scratch4 text file named on the command line and prints its header values, sample
 * count, scratch start and SCoF statistics. Exit code 2 means a wrong argument count, 1 a file
 * that could not be read, and 0 success.
 */
using System;
using CyvaRex.Data.Format;

namespace CyvaRex.Example
{
    /// <summary>
    /// Reads the Scratch4 text file named on the command line and prints its test parameters,
    /// where the scratch starts and its SCoF.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono Example.exe SCRATCH4_TEXT_FILE");
                return 2;
            }

            // ReadFile reports failure through DataLoaded and ReadError rather than by throwing,
            // so both are checked before any value is printed.
            Scratch4 file = new Scratch4() { Parameters = new TestParameters() };
            file.ReadFile(args[0]);
            if (!file.DataLoaded)
            {
                Console.Error.WriteLine(file.ReadError);
                return 1;
            }

            TestParameters parameters = file.Parameters;
            Console.WriteLine("Date:             " + parameters.Date);
            Console.WriteLine("Format:           " + file.Format + " version " + file.Version);
            Console.WriteLine("Test type:        " + parameters.Type);
            Console.WriteLine("Load:             " + parameters.StartLoadN + " N to " + parameters.EndLoadN + " N");
            Console.WriteLine("Mark:             " + parameters.Mark.LengthMm + " mm at " + parameters.VelocityMmPerS + " mm/s");
            Console.WriteLine("Capture rate:     " + parameters.CaptureRateHz + " Hz, " + file.Data.Count + " samples");
            Console.WriteLine("Scratch found:    " + file.ScratchFound);
            // StartDataPoint and DataPoints give the test range; a 10 mm mark at 10 mm/s captured
            // at 100 Hz spans 100 samples.
            Console.WriteLine("Scratch start:    sample " + parameters.StartDataPoint + ", " + parameters.DataPoints + " samples long");
            // The mean is computed once and handed to CalculateScofStdDev, which measures the
            // spread about that value.
            double scofMean = file.CalculateScofMean();
            Console.WriteLine("SCoF mean:        " + scofMean.ToString("0.0000"));
            Console.WriteLine("SCoF deviation:   " + file.CalculateScofStdDev(scofMean).ToString("0.0000"));
            return 0;
        }
    }
}
