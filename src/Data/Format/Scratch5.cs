/*
 * Keeps one recorded mark as JSON compressed into a single file, through DataFile's
 * CompressStringToFile and DecompressStringFromFile. Serialize writes this whole object with
 * Json.NET. Load deserializes a separate Scratch5 from DiskPath and copies its parameters,
 * samples, tare, format and version into this instance, so DiskPath must be set before Load runs.
 * CheckFormat is a trial Load that turns any exception into false. ScratchFound scans the samples
 * once for the first one marked as testing, records that sample as the start and caches the
 * answer.
 */
using Newtonsoft.Json;
using CyvaRex.Data.Sensors;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace CyvaRex.Data.Format
{
    // "Scratch v5.0"

    [Serializable]
    public class Scratch5 : DataFile
    {
        /// <summary>
        /// Becomes true once Load has copied a file's samples in.
        /// </summary>
        private bool _DataLoaded = false;

        private List<SensorSet> _Data = new List<SensorSet>();

        /// <summary>
        /// Defaults that Load replaces with the values stored in the file; Format and Version have
        /// no setters, so Load is the only path here that changes them.
        /// </summary>
        private String _Format = "Scratch5";

        private float _Version = 5.0f;

        private SensorSet _Tare = new SensorSet();

        private String _ReadError = null;

        /// <summary>
        /// Once true, ScratchFound returns _ScratchFound without scanning; setting it back to false
        /// makes the next read scan Data again.
        /// </summary>
        public bool ScratchFoundCache = false;
        public bool _ScratchFound = false;

        public Scratch5()
        {

        }

        /// <summary>
        /// Checks the given file checks if it can be read as a Scratch5
        /// </summary>
        /// <param name="Filename">Filename to test</param>
        /// <returns></returns>
        public override bool CheckFormat(string Filename)
        {
            // A successful trial leaves the file fully loaded into this instance, and DiskPath
            // keeps Filename whether or not the load succeeds.
            try
            {
                DiskPath = Filename;
                Load();
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Read raw data from the sources file and convert it to Data
        /// </summary>
        /// <param name="Filename"></param>
        public override void ReadFile(String Filename)
        {
           
        }

        /// <summary>
        /// Load a Scratch5 from disk
        /// </summary>
        public override void Load()
        {
            // DecompressStringFromFile turns the file back into the JSON text that Serialize
            // wrote.
            string compressed = DecompressStringFromFile(DiskPath);
            // An instance cannot replace itself, so a second Scratch5 is built from the JSON and
            // its values are copied across below.
            Scratch5 loaded = Newtonsoft.Json.JsonConvert.DeserializeObject<Scratch5>(compressed);
            // A fresh TestParameters takes these twelve fields from the loaded one, so the
            // parameters object itself is not shared with the loaded instance.
            Parameters = new TestParameters()
            {
                CaptureRateHz = loaded.Parameters.CaptureRateHz,
                Comments = loaded.Parameters.Comments,
                Date = loaded.Parameters.Date,
                Mark = loaded.Parameters.Mark,
                EndLoadN = loaded.Parameters.EndLoadN,
                LeadInMm = loaded.Parameters.LeadInMm,
                Mhc = loaded.Parameters.Mhc,
                ReciprocationHz = loaded.Parameters.ReciprocationHz,
                Reciprocations = loaded.Parameters.Reciprocations,
                StartDataPoint = loaded.Parameters.StartDataPoint,
                StartLoadN = loaded.Parameters.StartLoadN,
                VelocityMmPerS = loaded.Parameters.VelocityMmPerS
            };
            // The sample list and the tare are taken over as the loaded objects, not copied
            // element by element.
            _Data = loaded.Data;
            _DataLoaded = true;
            // Format and Version come from the file, so a file written with other values reports
            // those values instead of the defaults.
            _Format = loaded.Format;
            _Tare = loaded.Tare;
            _Version = loaded.Version;
        }

        /// <summary>
        /// Unload file and data from memory
        /// </summary>
        public override void UnLoad()
        {
            // Data is null after this until it is assigned again or Load runs.
            _Data.Clear();
            _Data = null;
        }

        /// <summary>
        /// Convert data to string for disk save
        /// </summary>
        /// <param name="FileName">Path to save</param>
        public override void Serialize(string FileName)
        {
             // Json.NET writes this object's public members, Data and Tare among them, so Load can
             // read them back. The text is only compressed by CompressStringToFile.
             string compressed = Newtonsoft.Json.JsonConvert.SerializeObject(this);

            DataFile.CompressStringToFile(FileName, compressed);
        }


        public override bool DataLoaded { get => _DataLoaded; set => _DataLoaded = value; }

        public override List<SensorSet> Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        public override string Format { get => _Format; }
        public override float Version { get => _Version; }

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

        public override string ReadError { get => _ReadError; }

        public override bool ScratchFound
        {
            get
            {
                if (ScratchFoundCache) return _ScratchFound;
                else
                {
                    // The flag is set before the scan, so a result of false is cached as well, and
                    // later reads return it without scanning.
                    ScratchFoundCache = true;
                    _ScratchFound = false;
                    foreach (var record in Data)
                    {
                        if (record.Raw.Virtual.IsTesting)
                        {
                            // StartDataPoint is overwritten with the sample's own Record number,
                            // which equals its list position only when records were numbered from
                            // 0 without gaps. For example, samples 0 to 49 not testing and sample
                            // 50 testing with Record 50 give StartDataPoint 50.
                            Parameters.StartDataPoint = (int)record.Raw.Virtual.Record;
                            _ScratchFound = true;
                            // Only the first testing sample counts.
                            break;
                        }
                    }
                    return _ScratchFound;
                }
            }
        }
    }
}
