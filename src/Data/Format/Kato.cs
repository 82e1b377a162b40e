/*
 * Describes the Kato data format as a DataFile whose members only report fixed values and empty
 * state: format name Kato, version 3.1, an empty data list, a new empty tare set, and DataLoaded
 * false. No member of this class fills the data or tare or sets DataLoaded.
 */
using System;
using System.Collections.Generic;
using CyvaRex.Data.Sensors;
using Newtonsoft.Json;

namespace CyvaRex.Data.Format
{
    public class Kato : DataFile
    {
        #region Class Implementation
        private System.Collections.Generic.List<SensorSet> _Data = new List<SensorSet>();
        private bool _DataLoaded = false;
        private string _Format = "Kato";
        private float _Version = 3.1f;
        private SensorSet _Tare = new SensorSet();
        #endregion


        public Kato()
        {
        }

        public override bool CheckFormat(string Filename)
        {
            // Returns false for every file name, so this format never claims a file.
            return false;
        }
        
        public override List<SensorSet> Data
        {
            get
            {
                return _Data;
            }
        }
        
        public override bool DataLoaded
        {
            get
            {
                return _DataLoaded;
            }
        }

        public override string Format
        {
            get
            {
                return _Format;
            }
        }

        public override float Version
        {
            get
            {
                return _Version;
            }
        }
        public override SensorSet Tare
        {
            get
            {
                return _Tare;
            }
        }
    }
}
