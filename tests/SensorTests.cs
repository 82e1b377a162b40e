/*
 * Checks the sensor layer with hand-worked numbers: SensorData scales appended raw samples, tares
 * on a mean and decimates captures, and Scale maps volts to values by a line, by interpolated
 * readings or by a depth calibration, while the limit and sensor-set types check, clamp and index
 * values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using CyvaRex.Data.Sensors;
using Xunit;

namespace CyvaRex.Data.Tests
{
    public class SensorTests
    {
        /// <summary>
        /// One raw sample per volt value, with only NormalLoad set.
        /// </summary>
        static List<RawSensors> NormalLoadVolts(params double[] volts)
        {
            return volts.Select(v => new RawSensors() { Analog = new AnalogSensorSet() { NormalLoad = v } }).ToList();
        }

        [Fact]
        public void SensorDataScalesTaresAndCaptures()
        {
            // Normal load reads 2 N per volt plus 1 N; the other sensors pass through.
            SensorData data = new SensorData(8, 1, 100, 4, new Dictionary<AnalogSensors, Scale> { { AnalogSensors.NormalLoad, new Scale(2, 1) } });
            List<double> tares = new List<double>();
            data.TareComplete += tare => tares.Add(tare.NormalLoad);
            data.DataAcquisition(true);

            data.Append(NormalLoadVolts(0, 1, 2));
            Assert.False(data.Validate());
            // The fourth sample, 7 N, completes the tare: the mean of 1, 3, 5 and 7 is 4.
            data.Append(NormalLoadVolts(3));
            Assert.Equal(4, tares.Single(), 9);
            Assert.True(data.Validate());

            // Tare() makes the data invalid until four fresh 5 V samples, 11 N each, give the
            // second tare.
            data.Tare();
            Assert.False(data.Validate());
            data.Append(NormalLoadVolts(5, 5, 5, 5));
            Assert.Equal(2, tares.Count);
            Assert.Equal(11, tares[1], 9);

            // 100 Hz captured at 50 Hz keeps every second sample.
            data.StartDataCapture(50);
            // These scale to 13, 15, 17 and 19 N; the first and third are kept, and 17 less the 11
            // N tare is 6.
            data.Append(NormalLoadVolts(6, 7, 8, 9));
            Assert.Equal(2, data.Captured.Count);
            Assert.Equal(13, data.Captured[0].Scaled.NormalLoad, 9);
            Assert.Equal(17, data.Captured[1].Scaled.NormalLoad, 9);
            Assert.Equal(6, data.Captured[1].Tared.NormalLoad, 9);
        }

        [Fact]
        public void ScaleMapsVoltsToValuesAndBack()
        {
            Scale linear = new Scale(2, 1);
            Assert.Equal(1, linear.ScaleValue(0), 9);
            Assert.Equal(11, linear.ScaleValue(5), 9);
            Assert.Equal(5, linear.DeScaleValue(11), 9);

            // Readings go in out of volt order, yet the asserts hold for straight lines between
            // neighbours: -5 V is halfway from (-10, 0) to (0, 10), giving 5, and 5 V is halfway
            // from (0, 10) to (10, 30), giving 20.
            Scale threePoints = new Scale();
            threePoints.AddReading(10, 30);
            threePoints.AddReading(-10, 0);
            threePoints.AddReading(0, 10);
            threePoints.Process();
            // Set after Process; the round trip checks that it, the readings and the mapping all
            // survive serialization.
            threePoints.MachineSerialNumber = "SN 1042";
            Assert.Equal(5, threePoints.ScaleValue(-5), 9);
            Assert.Equal(20, threePoints.ScaleValue(5), 9);
            Assert.Equal(5, threePoints.DeScaleValue(20), 9);

            Scale read;
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, threePoints);
                stream.Position = 0;
                read = (Scale)new BinaryFormatter().Deserialize(stream);
            }
            Assert.Equal(3, read.Readings.Count);
            Assert.Equal("SN 1042", read.MachineSerialNumber);
            Assert.Equal(20, read.ScaleValue(5), 9);
        }

        [Fact]
        public void ProcessDepthCalibrationNeedsThreeReadingsOneOfThemZero()
        {
            // Depths in inches: 0.1 in at 5 V and -0.1 in at -5 V is 508 um a volt.
            Scale depth = new Scale();
            depth.AddReading(0, 0);
            depth.AddReading(5, 0.1);
            // Two readings are not enough.
            Assert.False(depth.ProcessDepthCalibration());
            depth.AddReading(-5, -0.1);
            Assert.True(depth.ProcessDepthCalibration());
            Assert.Equal(0, depth.ScaleValue(0), 9);
            // 5 V times 508 is 2540 um; -2.5 V gives -1270.
            Assert.Equal(2540, depth.ScaleValue(5), 9);
            Assert.Equal(-1270, depth.ScaleValue(-2.5), 9);

            Scale noZero = new Scale();
            foreach (double volts in new[] { -5.0, 1, 5 }) noZero.AddReading(volts, volts);
            // Three readings with none at zero still fail.
            Assert.False(noZero.ProcessDepthCalibration());
        }

        [Fact]
        public void AnalogSensorLimitHoldsValuesInItsBand()
        {
            // The asserts fit a band of 0.5 around 5: 4.4 lies below 4.5, 7.0 clamps to 5.5, 4.0
            // clamps to 4.5, and 5.2 stays.
            AnalogSensorLimit limit = new AnalogSensorLimit(5, ConditionCheck.Greater, 0.5);
            Assert.True(limit.Valid(5.5));
            Assert.False(limit.Valid(4.4));
            Assert.Equal(5.5, limit.TruncateValue(7.0));
            Assert.Equal(4.5, limit.TruncateValue(4.0));
            Assert.Equal(5.2, limit.TruncateValue(5.2));
        }

        [Fact]
        public void SensorSetsAreReadAndWrittenByTheirIds()
        {
            AnalogSensorSet analog = new AnalogSensorSet();
            analog[AnalogSensors.Aux4] = 2.5;
            // Writes to None are dropped and it reads 0, yet GetValues keeps a slot per enum name,
            // None included.
            analog[AnalogSensors.None] = 9;
            Assert.Equal(2.5, analog.Aux4);
            Assert.Equal(0, analog[AnalogSensors.None]);
            Assert.Equal(Enum.GetNames(typeof(AnalogSensors)).Length, analog.GetValues().Length);

            DigitalSensorSet digital = new DigitalSensorSet();
            digital[DigitalSensors.PowerButtonOff] = true;
            Assert.True(digital.PowerButtonOff);
            // Digital values come back as strings at their enum index.
            Assert.Equal("True", digital.GetValues()[(int)DigitalSensors.PowerButtonOff]);
            Assert.Equal(Enum.GetNames(typeof(DigitalSensors)).Length, digital.GetValues().Length);

            VirtualSensorSet virtualSet = new VirtualSensorSet();
            Assert.Equal(typeof(bool), virtualSet.SensorType(VirtualSensors.PortOpen));
            Assert.Equal(typeof(MachineStatus), virtualSet.SensorType(VirtualSensors.Status));
        }
    }
}
