using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CyvaRex.Data.Format;
using CyvaRex.Data.Format.Converter;
using CyvaRex.Data.Sensors;
using Xunit;

namespace CyvaRex.Data.Tests
{
    public class LegacyTests
    {
        [Fact]
        public void ConvertDataMakesAScratchLegacyOfEachVsaScratch()
        {
            VSA.ScratchProject project = new VSA.ScratchProject();
            foreach (string name in new[] { "first", "second" })
            {
                VSA.Scratch scratch = new VSA.Scratch() { scratchName = name, preProcessedScratchRegion = new Bitmap(2, 2), processedImage = new Bitmap(3, 3), MeanNormalLoadAtStart = 1.5 };
                scratch.scratchData.rate = 10;
                scratch.scratchData.velocity = 1;
                scratch.scratchData.lengthmm = 4;
                scratch.scratchData.tipWidth = 0.2;
                for (int i = 0; i < 100; i++)
                {
                    scratch.scratchData.data.ZLoad.Add(i);
                    scratch.scratchData.data.XLoad.Add(i / 2.0);
                    scratch.scratchData.data.ZPos.Add(-i);
                    scratch.scratchData.data.XPos.Add(Math.Max(i - 45, 0) * 0.2);
                }
                project.scratches.Add(scratch);
            }

            Dictionary<string, ScratchLegacy> files = LegacyVsaToScratchLegacy.ConvertData(project);

            Assert.Equal(new[] { "first", "second" }, files.Keys);
            ScratchLegacy file = files["second"];
            Assert.Equal(100, file.Data.Count);
            Assert.Equal(30, file.Data[30].Scaled.NormalLoad);
            Assert.Equal(-30, file.Data[30].Raw.Analog.Depth);
            Assert.Equal(15, file.Data[30].Raw.Analog.TangentionalLoad);
            // The position passes 1 mm at sample 50; the 40-sample mark starts 10 before it.
            Assert.True(file.ScratchFound);
            Assert.Equal(40, file.Parameters.StartDataPoint);
            Assert.Equal(1, file.Data[50].Raw.Virtual.LateralPositionMm, 9);
            Assert.Equal("second", file.Parameters.Name);
            Assert.Equal(0.2, file.Parameters.Stylus.Dimensions["radius"]);
            Assert.Equal(4, file.Parameters.Mark.LengthMm);
            Assert.Same(project.scratches[1].processedImage, file.AnalyzedRegion);
            Assert.Same(project.scratches[1].preProcessedScratchRegion, file.RawScannedRegion);
            Assert.Equal(1.5, file.NormalLoadAtVisibility);
        }

        [Fact]
        public void CalculateScratchStartKeepsTheRangeInsideTheData()
        {
            // 40 samples a mark of 4 mm, whose threshold is 1 mm.
            Func<Func<int, double>, ScratchLegacy> mark = position => new ScratchLegacy()
            {
                Parameters = new TestParameters() { CaptureRateHz = 10, VelocityMmPerS = 1, Mark = new MarkGeometry() { LengthMm = 4 } },
                Data = Enumerable.Range(0, 100).Select(i => new SensorSet() { Scaled = new AnalogSensorSet() { LateralPosition = position(i) }, Raw = new RawSensors() { Virtual = new VirtualSensorSet() } }).ToList()
            };

            // Visible from sample 5, the range starts at the first sample.
            ScratchLegacy early = mark(i => i * 0.2);
            Assert.Equal(0, early.CalculateScratchStart());
            Assert.True(early.ScratchFound);
            Assert.Equal(40, early.Data.Count(s => s.Raw.Virtual.IsTesting));

            ScratchLegacy never = mark(i => 0.5);
            Assert.Equal(0, never.CalculateScratchStart());
            Assert.False(never.ScratchFound);
        }

        [Fact]
        public void FixZPositionCentresTheDepthCurveOnTheStart()
        {
            // 40 samples a mark; the depth is flat at 3 up to sample 60 and then rises 1 a sample.
            Func<int, double> depth = i => 3 + Math.Max(i - 60, 0);
            ScratchLegacy file = new ScratchLegacy()
            {
                Parameters = new TestParameters() { CaptureRateHz = 10, VelocityMmPerS = 1, Mark = new MarkGeometry() { LengthMm = 4 } },
                Data = Enumerable.Range(0, 100).Select(i => new SensorSet() { Scaled = new AnalogSensorSet() { Depth = depth(i) } }).ToList()
            };

            file.FixZPosition(40);

            // The flat run ends at sample 41 of the slope curve, so depth moves 22 samples earlier,
            // is zeroed on the 20 samples before the start and flipped over the mark.
            for (int i = 0; i < 100; i++)
            {
                double expected = ((i < 78) ? depth(i + 22) : 0) - 3.05;
                Assert.Equal((i >= 40 && i < 80) ? -expected : expected, file.Data[i].Scaled.Depth, 9);
            }

            // A start 5 samples in zeroes the depth on those 5: the flat run ends at sample 14,
            // so depth moves 29 samples earlier.
            file.Data.ForEach(s => s.Scaled.Depth = depth(file.Data.IndexOf(s)));
            file.FixZPosition(5);
            Assert.Equal(0, file.Data[0].Scaled.Depth, 9);
            Assert.Equal(-(depth(69) - 3), file.Data[40].Scaled.Depth, 9);
        }
    }
}
