using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace CyvaRex.Data.Sensors
{
    [Serializable]
    public class Scale : ISerializable
    {
        public string MachineSerialNumber;
        
        /// <summary>
        /// Scales Range
        /// </summary>
        public double Low = -10;
        public double High = 10;

        public bool Scaled = false;

        //Source Readings
        public List<double[]> Readings = new List<double[]>();
        public List<LineSegment> Segments = new List<LineSegment>();

        public AnalogSensors Sensor;

        public Scale(SerializationInfo info, StreamingContext ctxt)
        {
            // These keys must match those written in GetObjectData, or previously serialized
            // scales become unreadable. Scales written before MachineSerialNumber was kept lack
            // that key and read it as null.
            this.Low = (Double)info.GetValue("Low", typeof(Double));
            this.High = (Double)info.GetValue("High", typeof(Double));
            this.Scaled = (Boolean)info.GetValue("Scaled", typeof(Boolean));
            this.Readings = (List<double[]>)info.GetValue("Readings", typeof(List<double[]>));
            this.Sensor = (AnalogSensors)info.GetValue("Sensor", typeof(AnalogSensors));
            this.Segments = (List<LineSegment>)info.GetValue("Segments", typeof(List<LineSegment>));
            foreach (SerializationEntry entry in info)
            {
                if (entry.Name == "MachineSerialNumber") this.MachineSerialNumber = (string)entry.Value;
            }
        }

        public Scale Copy()
        {
            Scale scale = new Scale();

            scale.Low = Low;
            scale.High = High;
            // The double[] readings are shared with this scale rather than cloned, so editing an
            // element through one scale changes the other.
            scale.Readings.AddRange(Readings);
            scale.Segments.AddRange(Segments);
            scale.Sensor = Sensor;
            scale.Scaled = Scaled;
            scale.MachineSerialNumber = MachineSerialNumber;

            return scale;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("Low", this.Low);
            info.AddValue("High", this.High);
            info.AddValue("Scaled", this.Scaled);
            info.AddValue("Readings", this.Readings);
            info.AddValue("Segments", this.Segments);
            info.AddValue("Sensor", this.Sensor);
            info.AddValue("MachineSerialNumber", this.MachineSerialNumber);
        }

        public Scale() { }
        /// <summary>
        /// Creates a basic scale based upon the rate and Voltage-0-intercept of the delinations
        /// </summary>
        /// <param name="m"></param>
        /// <param name="YIntercept"></param>
        public Scale(double m, double YIntercept)
        {
            // Low and High here are the field defaults, -10 and 10, because initializers run
            // before this body. With m 2 and YIntercept 1, the readings become -19 at -10 V and 21
            // at 10 V.
            double LowValue = (Low) * m + YIntercept;
            double HighValue = (High) * m + YIntercept;
            AddReading(Low, LowValue);
            AddReading(High, HighValue);
            Process();
        }

        public void Clear()
        {
            Readings.Clear();
            Segments.Clear();
            Scaled = false;
        }
        public void AddReading(double Voltage, double Value)
        {
            // Index 0 holds the physical value and index 1 the voltage normalized against the
            // current Low and High. Changing Low or High later does not rescale readings already
            // stored.
            double[] r = new double[2];

            r[0] = Value;
            r[1] = NormalizeVoltage(Voltage);

            Readings.Add(r);
        }

        /// <summary>
        /// We normalize the scaled values which are based upon uM, kN, etc,
        /// so that the relationships of the scales can be more easily expressed mathematically.
        /// To de-normalize the value would then be to invert the process.
        /// </summary>
        /// <param name="NVoltage"></param>
        /// <returns></returns>
        public double DeNormalizeVoltage(double NVoltage)
        {
            //We rescale the range between 0.0 - 1.0 to match the range of our reading capability
            return (NVoltage * (High - Low)) + Low;
        }
        /// <summary>
        /// We normalize the scaled values which are based upon uM, kN, etc,
        /// so that the relationships of the scales can be more easily expressed mathematically.
        /// </summary>
        /// <param name="Voltage"></param>
        /// <returns></returns>
        private double NormalizeVoltage(double Voltage)
        {
            //We scale from 0 - 1.0 for processing purposes.  
            //This just lets us use numbers that are more easily manageable.
            return (Voltage - Low) / (High - Low);
        }

        /// <summary>
        /// Converts from the sensor scale to the units
        /// </summary>
        /// <param name="ScaledValue"></param>
        /// <returns></returns>
        public double DeScaleValue(double ScaledValue)
        {
            // The inverse of ScaleValue, through the segment that holds the value; NaN when none
            // does.
            foreach (LineSegment segment in Segments)
            {
                if (Math.Min(segment.X1, segment.X2) <= ScaledValue && ScaledValue <= Math.Max(segment.X1, segment.X2))
                {
                    return DeNormalizeVoltage(segment.Y1 + segment.m * (ScaledValue - segment.X1));
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// Converts from the units to the sensor scale
        /// </summary>
        /// <param name="VoltageReadingRaw"></param>
        /// <returns></returns>
        public double ScaleValue(double VoltageReadingRaw)
        {
            double nv = NormalizeVoltage(VoltageReadingRaw);
            double UpperLimit = 10000;
            double LowerLimit = -10000;
            double ret = VoltageReadingRaw;

            // Each segment maps a normalized voltage (Y) to a value (X). Every segment is
            // extrapolated at nv before its bounds test, so the two limits hold results from
            // segments, up to the first match, whose Y2 is exactly 1.0 or whose Y1 is exactly 0.0.
            for (int i = 0; i < Segments.Count; i++)
            {
                ret = Segments[i].FindX(nv);
                if (Segments[i].Y2 == 1.0)
                {
                    LowerLimit = ret;
                }
                if (Segments[i].Y1 == 0.0)
                {
                    UpperLimit = ret;
                }
                if (Segments[i].Bounds(nv))
                {
                    return ret;
                }
            }

            //IN CASE WE DON"T MATCH ANYTHING
            if (Low >= VoltageReadingRaw)
            {
                ret = UpperLimit;
            }
            if (High <= VoltageReadingRaw)
            {
                ret = LowerLimit;
            }

            return ret;
        }

        #region
        public bool ProcessDepthCalibration()
        {
            // Segments are cleared before the checks below, so a false return leaves Readings
            // unchanged but no segments.
            Segments.Clear();

            //Uncalibrated, this is a 3-point scale, we need two readings, and
            //we need one of them to be 0.  We also need to know the physical range of the depth sensor

            if (3 != Readings.Count)
            {
                return false;
            }

            int ZeroIndex = -1;

            //First, find the zero depth reading.
            for (int i = 0; i < 3; i++)
            {
                // The zero reading's value must be exactly 0.0, and the first such reading is
                // taken.
                if (0.0 == Readings[i][0])
                {
                    ZeroIndex = i;
                    break;
                }
            }
            if (0 > ZeroIndex)
            {
                return false;
            }

            //Then, find the remaining 2 readings and get the source voltage difference
            double[] ZeroPoint;

            ZeroPoint = Readings[ZeroIndex];
            Readings.RemoveAt(ZeroIndex);

            //Get the distance from one reading to another.
            double Distance = (Readings[0][0] - Readings[1][0]) * 25400.0;

            //Get the amount of voltage from one reading to another
            double VDist = (Readings[0][1] - Readings[1][1]) * (High - Low);

            //We're going to equate the two
            double DistanceMM = Distance / VDist;
            // With the default range, remaining values 0.1 and -0.1 at normalized voltages 0.75
            // and 0.25 give Distance 5080, VDist 10 and DistanceMM 508. A zero reading at 0 V then
            // gives Offset 0. The two remaining voltages must differ, or the division yields
            // infinity or NaN.
            double Offset = DistanceMM * -1 * DeNormalizeVoltage(ZeroPoint[1]);

            // The measured non-zero readings are discarded. The rebuilt set is the zero reading
            // plus two readings a quarter of the range in from Low and from High, which is -5 V
            // and 5 V with the defaults.
            Readings.Clear();

            double Point1 = (Low + ((High - Low) / 4)) * DistanceMM + Offset;
            double Point2 = (High - ((High - Low) / 4)) * DistanceMM + Offset;
            Readings.Add(ZeroPoint);
            AddReading(Low + ((High - Low) / 4), Point1);
            AddReading(High - ((High - Low) / 4), Point2);

            Process();

            return true;
        }
        #endregion
        public void Process()
        {
            Segments.Clear();

            //First sort by Y1 Raw value
            Readings.Sort((d1, d2) => d1[0].CompareTo(d2[0]));

            // At least two readings are needed. With fewer, Segments stays empty and the
            // Segments[0] access below throws ArgumentOutOfRangeException.
            for (int i = 0; i < Readings.Count - 1; i++)
            {
                //We found the range, what we need to do is add a new lineSegment for every ADC count between these two.
                Segments.Add(new LineSegment(Readings[i][0], Readings[i][1], Readings[i + 1][0], Readings[i + 1][1]));
            }

            //Add segment to make continuous
            if (Segments[0].m > 0)
            {
                //If we're below Zero
                if (Segments[0].Y1 > 0)
                {
                    //Just set it equal
                    Segments.Insert(0, Segments[0].Extend(0));
                }
            }
            else
            {
                //If we're above the top
                if (Segments[0].Y2 < 1)
                {
                    Segments.Insert(0, Segments[0].Extend(1));
                }
            }

            //Do the same again for the last segment;
            if (Segments[Segments.Count - 1].m > 0)
            {
                //Extend it to the top
                if (Segments[Segments.Count - 1].Y2 < 1)
                {
                    // The last segment is read after any insert at the front, so with a single
                    // source segment both ends are extended from that same segment.
                    Segments.Add(Segments[Segments.Count - 1].Extend(1.0));
                }
            }
            else
            {
                //Just extend it down.
                if (Segments[Segments.Count - 1].Y1 > 0)
                {
                    Segments.Add(Segments[Segments.Count - 1].Extend(0));
                }
            }

            Scaled = true;
        }
    }
}
