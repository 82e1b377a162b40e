// Stand-in for the project model of the legacy VSA program, which can't be had here: plain data
// holders with just the members that LegacyVsaToScratchLegacy reads.
using System.Collections.Generic;
using System.Drawing;

namespace VSA
{
    public class ScratchProject
    {
        public List<Scratch> scratches = new List<Scratch>();
    }

    public class Scratch
    {
        public string scratchName;
        public ScratchData scratchData = new ScratchData();
        public Bitmap preProcessedScratchRegion;
        public Bitmap processedImage;
        public double MeanNormalLoadAtStart;
    }

    public class ScratchData
    {
        public ScratchSamples data = new ScratchSamples();
        public double rate;
        public double velocity;
        public double tipWidth;
        public double lengthmm;
    }

    public class ScratchSamples
    {
        public List<double> ZLoad = new List<double>();
        public List<double> XLoad = new List<double>();
        public List<double> ZPos = new List<double>();
        public List<double> XPos = new List<double>();
    }
}
