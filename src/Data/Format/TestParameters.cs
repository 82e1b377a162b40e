using System;
using System.Linq;

namespace CyvaRex.Data.Format
{
    /// <summary>
    /// How a mark was made, as read from or written to a data file.
    /// </summary>
    [Serializable]
    public class TestParameters
    {
        public string Name;
        public DateTime Date;
        public string Comments;
        public TestType Type;
        public double StartLoadN;
        public double EndLoadN;
        public int Mhc;
        public int StartDataPoint;
        public double VelocityMmPerS;
        public double LeadInMm;
        public double CaptureRateHz;
        public int Reciprocations;
        public double ReciprocationHz;
        public MarkGeometry Mark;
        public Styli Stylus;

        /// <summary>
        /// The samples that the mark spans: a 10 mm mark at 10 mm/s captured at 1000 Hz spans 1000.
        /// Without a Mark it is 0.
        /// </summary>
        public int DataPoints
        {
            get { return (Mark == null) ? 0 : (int)(Mark.LengthMm / VelocityMmPerS * CaptureRateHz); }
        }

        public double PointsPerMm
        {
            get { return CaptureRateHz / VelocityMmPerS; }
        }

        /// <summary>
        /// The TestType whose name the text spells, case and spaces ignored: "Rising Load Mark"
        /// gives RisingLoadMark. Text that names none throws InvalidOperationException.
        /// </summary>
        public static TestType StringToTestType(string Text)
        {
            string Name = Text.Replace(" ", "");
            return Enum.GetValues(typeof(TestType)).Cast<TestType>().First(t => String.Equals(t.ToString(), Name, StringComparison.OrdinalIgnoreCase));
        }
    }

    [Serializable]
    public class MarkGeometry
    {
        public double LengthMm;
        public double NominalWidth;
        public double SourceImageDpmm;
    }
}
