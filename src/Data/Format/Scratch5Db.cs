using System;
using System.Collections.Generic;
using System.Linq;

using CyvaRex.Data.Sensors;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;
using System.Data.SQLite;

namespace CyvaRex.Data.Format
{
    // "Scratch v5.0"

    public class Scratch5Db : DataFile
    {
        private bool _DataLoaded = false;

        private List<SensorSet> _Data = new List<SensorSet>();

        private String _Format = "Scratch5.Sqlite3";

        private float _Version = 5.1f;

        private SensorSet _Tare = new SensorSet();

        private String _ReadError = null;

        public SQLiteConnection Database;

        public bool ScratchFoundCache = false;
        public bool _ScratchFound = false;

        public Scratch5Db(int MarkId = 1)
        {
        }

        /// <summary>
        /// Checks the given file checks if it can be read as a Scratch5
        /// </summary>
        /// <param name="Filename">Filename to test</param>
        /// <returns></returns>
        public override bool CheckFormat(string Filename)
        {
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
           
        }

        /// <summary>
        /// Unload file and data from memory
        /// </summary>
        public override void UnLoad()
        {
            _Data.Clear();
            _Data = null;
        }

        /// <summary>
        /// Convert data to string for disk save
        /// </summary>
        /// <param name="FileName">Path to save</param>
        public override void Serialize(string FileName)
        {
            
        }

        public bool DataLoaded { get => _DataLoaded; set => _DataLoaded = value; }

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
                    ScratchFoundCache = true;
                    _ScratchFound = false;
                    foreach (var record in Data)
                    {
                        if (record.Raw.Virtual.IsTesting)
                        {
                            Parameters.StartDataPoint = (int)record.Raw.Virtual.Record;
                            _ScratchFound = true;
                        }
                    }
                    return _ScratchFound;
                }
            }
        }
    }
}
