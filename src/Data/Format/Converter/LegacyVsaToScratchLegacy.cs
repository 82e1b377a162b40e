using System;
using System.Collections.Generic;
using System.Linq;
using CyvaRex.Data.Sensors;

namespace CyvaRex.Data.Format.Converter
{
    /// <summary>
    /// Turns each scratch of a legacy VSA project into a ScratchLegacy mark, keyed by its scratch
    /// name.
    /// </summary>
    public class LegacyVsaToScratchLegacy
    {
        /// <summary>
        /// Dictionary.Add throws on a repeated key, so scratch names must be unique within the
        /// project.
        /// </summary>
        public static Dictionary<String, ScratchLegacy> ConvertData(VSA.ScratchProject vsaProject)
        {
            Dictionary<String, ScratchLegacy> result = new Dictionary<String, ScratchLegacy>();
            // Loop through the scratches we have now
            foreach(var scratch in vsaProject.scratches)
            {
                List<SensorSet> sensorList = new List<SensorSet>();
                // Loop through the old data and convert it into a reasonable format

                for (int i = 0; i < scratch.scratchData.data.ZLoad.Count(); i++)
                {
                    SensorSet sensorSet = new SensorSet { Raw = new RawSensors() };

                    // Make sure its all valid
                    sensorSet.Raw.Analog = new AnalogSensorSet();
                    sensorSet.Raw.Virtual = new VirtualSensorSet();


                    sensorSet.Scaled = new AnalogSensorSet();

                    // Move over all data
                    sensorSet.Raw.Virtual.Record = i;

                    // Raw and Scaled get the same legacy values, with no scaling applied.
                    sensorSet.Scaled.NormalLoad =
                        sensorSet.Raw.Analog.NormalLoad = scratch.scratchData.data.ZLoad[i];
                    sensorSet.Scaled.TangentionalLoad =
                        sensorSet.Raw.Analog.TangentionalLoad = scratch.scratchData.data.XLoad[i];
                    sensorSet.Scaled.Depth =
                        sensorSet.Raw.Analog.Depth = scratch.scratchData.data.ZPos[i];
                    sensorSet.Scaled.LateralPosition =
                        sensorSet.Raw.Analog.LateralPosition = scratch.scratchData.data.XPos[i];
                    // Add it to the list
                    sensorList.Add(sensorSet);
                }

                // Create the virgina condition scratch
                ScratchLegacy virginScratch = new ScratchLegacy();
                virginScratch.Data = sensorList;
                // Add our record specific info ( start,finsih etc)

                virginScratch.Parameters = new TestParameters();
                virginScratch.Parameters.CaptureRateHz = scratch.scratchData.rate;
                virginScratch.Parameters.Comments = ""; // Comments aren't preserved in the legacy VSA projects
                virginScratch.Parameters.Date = DateTime.Now;
                virginScratch.Parameters.Name = scratch.scratchName;
                virginScratch.ScratchFound = true; // We trust their detection
                virginScratch.Parameters.VelocityMmPerS = scratch.scratchData.velocity;
                virginScratch.Parameters.Stylus = new Styli { Dimensions = new Dictionary<string, double> { { "radius", scratch.scratchData.tipWidth } } };
                virginScratch.Parameters.Mark = new MarkGeometry { LengthMm = scratch.scratchData.lengthmm, NominalWidth = scratch.scratchData.tipWidth, SourceImageDpmm = DataFile.DpiMm300 };
                virginScratch.Tare = new SensorSet { Scaled = new AnalogSensorSet(), Raw = new RawSensors(), Tared = new AnalogSensorSet() };
                
                // CalculateScratchStart reads Data, Mark, the capture rate and DataPoints, so
                // those must be set first. It also sets IsTesting on every sample.
                virginScratch.Parameters.StartDataPoint = (int) virginScratch.CalculateScratchStart();

                // Set the lateral position of the record based on the capture rate
                for(int i = 0; i < sensorList.Count; ++i)
                {
                    // Puts position zero at StartDataPoint. For example, at 1000 Hz and 5 mm/s
                    // with the start at 1000, sample 1200 is at 200 / 1000 * 5 = 1 mm. Samples
                    // before the start get negative positions.
                    sensorList[i].Raw.Virtual.LateralPositionMm = (i - virginScratch.Parameters.StartDataPoint) / (virginScratch.Parameters.CaptureRateHz) * virginScratch.Parameters.VelocityMmPerS;
                }

                // Add the images
                virginScratch.RawScannedRegion = scratch.preProcessedScratchRegion;
                virginScratch.AnalyzedRegion = scratch.processedImage;



                // Bonus load at visibility
                virginScratch.NormalLoadAtVisibility = scratch.MeanNormalLoadAtStart;

                // Add it to the result
                result.Add(scratch.scratchName, virginScratch);
            }

            // Return the end result
            return result;
        }
    }
}
