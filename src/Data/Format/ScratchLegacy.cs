using CyvaRex.Data.Sensors;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

namespace CyvaRex.Data.Format
{
    /// <summary>
    /// A mark converted from a legacy VSA project. ScratchFound is stored directly or set by
    /// CalculateScratchStart, not derived from Data.
    /// </summary>
    [Serializable]
    public class ScratchLegacy : DataFile
    {
        List<SensorSet> _Data = new List<SensorSet>();

        bool _ScratchFound;

        /// <summary>
        /// This stays null until it is assigned.
        /// </summary>
        SensorSet _Tare;

        public override List<SensorSet> Data
        {
            get
            {
                return _Data;
            }

            set
            {
                _Data = value;
            }
        }

        public override bool ScratchFound
        {
            get
            {
                return _ScratchFound;
            }

            set
            {
                _ScratchFound = value;
            }
        }

        public override SensorSet Tare
        {
            get
            {
                return _Tare;
            }

            set
            {
                _Tare = value;
            }
        }

        public override string Format
        {
            get
            {
                return "ScratchLegacy";
            }
            // Values written here are ignored, so Format always reads ScratchLegacy.
            set
            {
            }
        }

        /// <summary>
        /// Takes a 10-sample moving average of Scaled.Depth, then the absolute change of that
        /// average over 10 steps. Entry k compares the averages starting at k + 10 and at k. Needs
        /// at least 10 samples. For example, 100 samples give 80 entries.
        /// </summary>
        public List<double> ZDerivative()
        {
            List<double> zPos = new List<double>();
            List<double> zPosShifted = new List<double>();
            // Calculate a moving average for every point
            double sum = 0;
            for(int i = 0; i < 10; i += 1)
            {
                sum += Data[i].Scaled.Depth / 10;
            }
            for (int i = 10; i < Data.Count(); i +=1)
            {
                zPos.Add(sum);
                sum += (Data[i].Scaled.Depth - Data[i-10].Scaled.Depth) / 10;
            }
          for(int i = 10; i < zPos.Count(); i+= 1)
          {
            zPosShifted.Add(System.Math.Abs(zPos[i] - zPos[i - 10]));
          }


            return zPosShifted;
        }


        /// <summary>
        /// Generate a list of zeros
        /// </summary>
        /// <param name="count">Size of the list</param>
        /// <returns></returns>
        public List<double> GenerateList(int count)
        {
            List<double> list = new List<double>();
            for(int i = 0; i < count; i += 1)
            {
                list.Add(0.0);
            }
            return list;
        }

        /// <summary>
        /// Shift a list in either direction
        /// </summary>
        /// <param name="list">The list to be shifted</param>
        /// <param name="shift">How much to shift the list by</param>
        /// <returns></returns>
        public List<double> ShiftList(List<double> list, int shift)
        {
            // If the shift is 0 just return the list
            if (shift == 0) return list;
            // If we are shifting to the left
            else if (shift < 0)
            {
                // Grab the half that wont be shifted out of bounds
                List <double> list2 = list.GetRange(-shift, list.Count() + shift);
                
                // Add our new records to it
                list2.AddRange(GenerateList(-shift));
                // Left shift by -shift: the front values drop off and zeros fill the end. For
                // example, [1,2,3] shifted by -1 gives [2,3,0].
                return list2;
            }
            else
            {
                // Right shift: zeros fill the front and the length stays the same, so [1,2,3]
                // shifted by 1 gives [0,1,2]. A shift larger than Count makes GetRange throw.
                List<double> list1 = list.GetRange(0, list.Count() - shift);
                List<double> list2 = GenerateList(shift);
                list2.AddRange(list1);
                return list2;
            }
        }

        /// <summary>
        /// Ensure that the safety coefficent curve in the z axis is around 0, move it if it isnt
        /// </summary>
        public void FixZPosition(int ScratchStart)
        {
            // If its a version of Scratch we calculated the z pos correctly for, don't do anything
            if (Version > 10000)
            {
                return;
            }
            // Needs ScratchStart + DataPoints / 5 to be below Data.Count - 20, the length of this
            // curve.
            List<double> currentCurve = ZDerivative();
            int zeroCount = 0;
            int step;
            // Walks backwards from ScratchStart + DataPoints / 5 toward ScratchStart - DataPoints
            // / 5, stopping at 0. For example, start 500 with 1000 points checks steps 700 down to
            // 301.
            for (step = ScratchStart + (Parameters.DataPoints / 5); step > Math.Max(-1, ScratchStart - Parameters.DataPoints/5); step -= 1)
            {
                // If the slope is 0
                if (currentCurve[step] == 0)
                {
                    zeroCount += 1;
                }
                // If the slope is not 0, reset the zeroCount
                else
                {
                    zeroCount = 0;
                }
                // If the length of time that the z pos has been in constant contact is
                // longer than 1/40 of the scratch goto that point
                if(zeroCount >= Parameters.DataPoints / 40 || zeroCount >= 25)
                {
                    // The lower limit wins. With 400 data points, 10 zeros end the search; with
                    // 2000 points, 25 zeros do.
                    break;
                }
            }
            // Re-add the amount of 0 that we cut out 
            int dataPointShift = step + zeroCount + 20;
            // Without a break, step ends at the loop's lower bound. For example, step 480 and 25
            // zeros give a shift of 525, so with a start of 500 the depths move 25 samples left.
            int dataPointMove = ScratchStart - dataPointShift;
            // Get a list of all the Z positions
            List<double> zPos = new List<double>();
            for(int i = 0; i < Data.Count(); i += 1) zPos.Add(Data[i].Scaled.Depth);

            // Shift them left or right X data points so that the abs diff between cf[i] and cf[i+1] is centered at scratch start
            zPos = ShiftList(zPos, dataPointMove);
            // Set all of the positions back
            for (int i = 0; i < Data.Count(); i += 1) Data[i].Scaled.Depth = zPos[i];
            // Zero out the left side, from the 20 samples before the start or as many as there are
            double average = 0;

            // Averages up to 20 samples before ScratchStart, and the divisor matches that count.
            // When ScratchStart is 0 the divisor is 1 and the average stays 0.
            for (int i = Math.Max(0, ScratchStart - 20); i < ScratchStart; i += 1)
            {
                average += Data[i].Scaled.Depth;
            }
            average /= Math.Max(1, Math.Min(20, ScratchStart));
            // Move it back to the zero position
            for (int i =0; i < Data.Count(); i+=1) Data[i].Scaled.Depth = (Data[i].Scaled.Depth - average);
            // Flip it so that its a positive peak
            for (int i = ScratchStart; i < (ScratchStart + Parameters.DataPoints); i+=1)
            {
                // Only DataPoints samples from ScratchStart are negated, so ScratchStart +
                // DataPoints must not exceed Data.Count.
                Data[i].Scaled.Depth = -Data[i].Scaled.Depth;
            }
        }
        
        /// <summary>
        /// Calculate the moment the mark is first visible in the recording
        /// </summary>
        /// <returns></returns>
        public override double CalculateScratchStart()
        {
            int firstVisibility;
            // A quarter of the mark length, cut to a whole number. For example, 10 mm gives 2, and
            // under 4 mm gives 0, which the first sample always meets.
            double threshold = (int) (Parameters.Mark.LengthMm / 4);
            // -1 until a sample reaches the threshold; if none does, no scratch is found
            firstVisibility = -1;
            for(int i = 0; i < Data.Count; i += 1)
            {
                if(System.Math.Abs(Data[i].Scaled.LateralPosition) >= threshold)
                {
                    firstVisibility = i;
                    break;
                }
            }
            if (firstVisibility < 0 || firstVisibility + Parameters.DataPoints > Data.Count)
            {
                _ScratchFound = false;
                Parameters.StartDataPoint = 0;
            }
            else
            {
                _ScratchFound = true;
                // Starts a quarter of DataPoints before first visibility, but not below 0. For
                // example, visibility at 900 with 400 points starts at 800.
                Parameters.StartDataPoint = Math.Max(0, firstVisibility - Parameters.DataPoints/4);
                int shift = 0;
                if(Parameters.LeadInMm > 0)
                {
                    // Truncated to whole samples. For example, a 500 mm lead-in at 1000 Hz adds
                    // 500 samples.
                    shift = (int) ((Parameters.LeadInMm / 1000) * Parameters.CaptureRateHz);
                    Parameters.StartDataPoint = Parameters.StartDataPoint + shift;
                    // A lead-in that moves the range past the last sample leaves no scratch found
                    if (Parameters.StartDataPoint + Parameters.DataPoints > Data.Count)
                    {
                        _ScratchFound = false;
                        Parameters.StartDataPoint = 0;
                    }
                }
            }
            // Set it so that its only visible in the points we care about
             // Don't capture anything before the scratch starts
            for (int i = 0; i < Parameters.StartDataPoint; i += 1)
            {
                Data[i].Raw.Virtual.IsTesting = false;
            }
            // Capture until we are done with the visible point
            for (int i = Parameters.StartDataPoint; i < Parameters.StartDataPoint + Parameters.DataPoints; i += 1)
            {
                // This runs even when no scratch is found, marking the first DataPoints samples,
                // so Data must hold at least DataPoints samples.
                Data[i].Raw.Virtual.IsTesting = true;
            }
            // Don't capture anything after the scratch ends
            for (int i = Parameters.StartDataPoint + Parameters.DataPoints; i < Data.Count; i += 1)
            {
               Data[i].Raw.Virtual.IsTesting = false;
            }
            
            // Return the start
            return Parameters.StartDataPoint;
        }


    }
}
