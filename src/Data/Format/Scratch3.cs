/*
 * Format for version 3 data, tagged "Scratch3": it keeps its own sample list and tare behind the
 * base properties and can write itself to disk, while CheckFormat always returns false and
 * ReadFile does nothing, so it never takes data from a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CyvaRex.Data.Sensors;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using CyvaRex.Data.Format;

namespace CyvaRex.Data.Format
{
    [Serializable]
    public class Scratch3 : DataFile
    {
        string _Format = "Scratch3";
        bool _DataLoaded = false;

        List<SensorSet> _Data = new List<SensorSet>();
        float _Version = 3;
        SensorSet _Tare = new SensorSet();


        public Scratch3()
        { }

        public override bool CheckFormat(string Filename)
        {

            return false;
        }

        public override void ReadFile(string Filename)
        {
        }

        public override void Serialize(string FileName)
        {
            // The extension becomes sdf whatever was given, and an existing file is replaced; the
            // whole object, base fields included, goes through BinaryFormatter, so every field
            // type must be serializable.
            FileName = Path.ChangeExtension(FileName, "sdf");
            IFormatter formatter = new BinaryFormatter();
            using (Stream stream = new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                formatter.Serialize(stream, this);
            }
        }
        /// <summary>
        /// Only getters are overridden; setting these properties reaches the base setters, which
        /// discard the value.
        /// </summary>
        public override bool DataLoaded
        {
            get { return _DataLoaded; }
        }

        public override List<SensorSet> Data
        {
            get { return _Data; }
        }

        public override string Format
        {
            get { return _Format; }
        }

        public override float Version
        {
            get { return _Version; }
        }

        public override SensorSet Tare
        {
            get { return _Tare; }
        }

    }
}
