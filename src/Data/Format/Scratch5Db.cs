/*
 * Stores one mark in an SQLite .sp5 file as a marks row of test parameters plus mark_data rows,
 * one for the tare and one per sample, with a column for each sensor value. The three static maps
 * tie column-name suffixes to sensor enums, so WriteMark and Load walk the same lists in opposite
 * directions. Use runs work on the shared Database connection when one is set, as Scratch5Project
 * does when loading. Otherwise it opens the file at the given path for that call alone.
 * Scratch5Project also calls the static Open, Insert and WriteMark directly to save and read whole
 * projects.
 */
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

        /// <summary>
        /// Defaults that describe this format; nothing in this class changes them after
        /// construction.
        /// </summary>
        private String _Format = "Scratch5.Sqlite3";

        private float _Version = 5.1f;

        private SensorSet _Tare = new SensorSet();

        private String _ReadError = null;

        /// <summary>
        /// When set, Load and Serialize work through this connection and leave it open. When null,
        /// each call opens the file named by its path and closes it afterwards.
        /// </summary>
        public SQLiteConnection Database;

        /// <summary>
        /// The id of this file's mark in the .sp5 database.
        /// </summary>
        public int MarkId;

        /// <summary>
        /// Once true, ScratchFound returns _ScratchFound without rescanning Data; set it back to
        /// false to force a new scan.
        /// </summary>
        public bool ScratchFoundCache = false;
        public bool _ScratchFound = false;

        /// <summary>
        /// mark_data columns, less their raw_virtual_ prefix, with the virtual sensor behind each.
        /// </summary>
        static readonly Dictionary<string, VirtualSensors> VirtualColumns = new Dictionary<string, VirtualSensors>
        {
            { "port_open", VirtualSensors.PortOpen },
            { "port_name", VirtualSensors.PortName },
            { "script_running", VirtualSensors.ScriptRunning },
            { "script_name", VirtualSensors.ScriptName },
            { "script_step", VirtualSensors.ScriptStep },
            { "is_testing", VirtualSensors.IsTesting },
            { "capture_data", VirtualSensors.CaptureData },
            { "data_capture_ready", VirtualSensors.DataCaptureReady },
            { "machine_status", VirtualSensors.Status },
            { "machine_error", VirtualSensors.MachineError },
            { "machine_halted", VirtualSensors.MachineHalted },
            { "machine_halt_code", VirtualSensors.MachineHaltCode },
            { "machine_halt_message", VirtualSensors.MachineHaltMessage },
            { "machine_error_code", VirtualSensors.MachineErrorCode },
            { "machine_error_message", VirtualSensors.MachineErrorMessage },
            { "record", VirtualSensors.Record },
            { "test_time", VirtualSensors.TestTime },
            { "recorded_time", VirtualSensors.RecordedTime },
            { "lateral_position_mm", VirtualSensors.LateralPositionMm },
            { "contrast", VirtualSensors.Contrast },
            { "scof", VirtualSensors.SCoF },
            { "application", VirtualSensors.Application },
        };

        /// <summary>
        /// mark_data columns, less their raw_analog_, tared_ or scaled_ prefix, with the analog
        /// sensor behind each.
        /// </summary>
        static readonly Dictionary<string, AnalogSensors> AnalogColumns = new Dictionary<string, AnalogSensors>
        {
            { "tangential_load", AnalogSensors.TangentionalLoad },
            { "normal_load", AnalogSensors.NormalLoad },
            { "lateral_position", AnalogSensors.LateralPosition },
            { "depth", AnalogSensors.Depth },
            { "field_position", AnalogSensors.FieldPosition },
            { "aux1", AnalogSensors.Aux1 },
            { "aux2", AnalogSensors.Aux2 },
        };

        /// <summary>
        /// mark_data columns, less their raw_digital_ prefix, with the digital sensor behind each.
        /// </summary>
        static readonly Dictionary<string, DigitalSensors> DigitalColumns = new Dictionary<string, DigitalSensors>
        {
            { "head_left_bump_sensor", DigitalSensors.BumpHeadLeft },
            { "head_right_bump_sensor", DigitalSensors.BumpHeadRight },
            { "generator_low_bump_sensor", DigitalSensors.BumpGeneratorLow },
            { "generator_high_bump_sensor", DigitalSensors.BumpGeneratorHigh },
            { "head_index_out_bump_sensor", DigitalSensors.BumpFieldOut },
            { "head_index_in_bump_sensor", DigitalSensors.BumpFieldIn },
            { "puncture", DigitalSensors.Puncture },
            { "load_generator_solenoid", DigitalSensors.LoadGeneratorSolenoid },
            { "interlock_enclosure", DigitalSensors.SafetyInterlock },
            { "air_pressure", DigitalSensors.AirPressure },
            { "aux1", DigitalSensors.Aux1 },
            { "aux2", DigitalSensors.Aux2 },
            { "power_on_state", DigitalSensors.PowerOnState },
            { "power_available_state", DigitalSensors.PowerAvailableState },
            { "energize_machine", DigitalSensors.EnergizeMachine },
        };

        /// <summary>
        /// The default of 1 reads the first mark of a project file. Scratch5Project resets the id
        /// sequence on every save, so the first sample it writes gets mark id 1.
        /// </summary>
        public Scratch5Db(int MarkId = 1)
        {
            this.MarkId = MarkId;
        }

        /// <summary>
        /// Opens the .sp5 at Path, which must exist.
        /// </summary>
        internal static SQLiteConnection Open(string Path)
        {
            // FailIfMissing makes Open throw when the file is absent instead of creating an empty
            // database, so a path must point at an existing .sp5 with its tables.
            SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path + ";Version=3;FailIfMissing=True;");
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs Work on Database or, when that is null, on the .sp5 at Path, opened for it alone.
        /// </summary>
        void Use(string Path, Action<SQLiteConnection> Work)
        {
            // The shared connection is preferred; a connection is opened from Path only when
            // Database is null.
            SQLiteConnection connection = Database ?? Open(Path);
            try
            {
                Work(connection);
            }
            finally
            {
                // Only a connection opened here is closed, and it is closed even when Work throws;
                // the shared Database stays open for its owner.
                if (Database == null) connection.Close();
            }
        }

        /// <summary>
        /// Inserts a row of column values, replacing a row whose key or unique column it repeats.
        /// </summary>
        internal static long Insert(SQLiteConnection Database, string Table, Dictionary<string, object> Row)
        {
            // The row's keys become both the column list and the parameter names. For example,
            // keys mark_id and mark_name give INSERT OR REPLACE INTO marks (mark_id, mark_name)
            // VALUES (@mark_id, @mark_name). Table and keys are placed into the text as given, so
            // they must be valid column and table names.
            SQLiteCommand command = new SQLiteCommand("INSERT OR REPLACE INTO " + Table + " (" + String.Join(", ", Row.Keys) + ") VALUES (@" + String.Join(", @", Row.Keys) + ")", Database);
            // Null values are sent as DBNull, so those columns are stored as NULL.
            foreach (var column in Row) command.Parameters.AddWithValue("@" + column.Key, column.Value ?? DBNull.Value);
            command.ExecuteNonQuery();
            // The rowid of the row just written. For tables with an INTEGER PRIMARY KEY this is
            // the row's id, which Scratch5Project uses for new testsystems and samples rows.
            return Database.LastInsertRowId;
        }

        /// <summary>
        /// Writes File as the mark MarkId named MarkName: its marks row, then its Tare and its
        /// samples, in order, as mark_data rows that replace the mark's earlier ones.
        /// </summary>
        internal static void WriteMark(SQLiteConnection Database, long MarkId, string MarkName, DataFile File)
        {
            // The mark's old samples are removed first. INSERT OR REPLACE only replaces rows on a
            // key conflict, and each mark_data row gets a fresh mark_data_id, so without this
            // delete a second save would append a second copy of every sample.
            SQLiteCommand command = new SQLiteCommand("DELETE FROM mark_data WHERE mark_id = @mark_id", Database);
            command.Parameters.AddWithValue("@mark_id", MarkId);
            command.ExecuteNonQuery();

            TestParameters parameters = File.Parameters;
            // The marks row is replaced when its mark_id already exists. Because mark_name is
            // UNIQUE, a different row that already holds the same name is replaced too. A null
            // Mark stores NULL geometry, and the enums are stored by name for Load's Enum.Parse.
            Insert(Database, "marks", new Dictionary<string, object>
            {
                { "mark_id", MarkId },
                { "mark_name", MarkName },
                { "geometry_length_mm", parameters.Mark?.LengthMm },
                { "geometry_nominal_width_mm", parameters.Mark?.NominalWidth },
                { "geometry_source_dpmm", parameters.Mark?.SourceImageDpmm },
                { "start_data_point", parameters.StartDataPoint },
                { "date_time", parameters.Date },
                { "velocity_mm_per_s", parameters.VelocityMmPerS },
                { "start_load_n", parameters.StartLoadN },
                { "end_load_n", parameters.EndLoadN },
                { "lead_in_mm", parameters.LeadInMm },
                { "reciprocations", parameters.Reciprocations },
                { "reciprocations_hz", parameters.ReciprocationHz },
                { "mhc", parameters.Mhc },
                { "capture_rate_hz", parameters.CaptureRateHz },
                { "comments", parameters.Comments },
                { "stylus_name", parameters.Stylus.Name },
                { "stylus_part_number", parameters.Stylus.PartNumber },
                { "stylus_type", parameters.Stylus.Type.ToString() },
                { "stylus_material", parameters.Stylus.Material.ToString() },
                { "stylus_dimensions", JsonConvert.SerializeObject(parameters.Stylus.Dimensions) },
                { "test_type", parameters.Type.ToString() },
            });

            // Only the first row written, the tare, is flagged.
            bool tare = true;
            // The tare goes in first and the samples follow in list order, so ascending
            // mark_data_id reproduces that order; Load separates the tare by its flag, not by its
            // position.
            foreach (SensorSet set in new[] { File.Tare }.Concat(File.Data))
            {
                // Every row carries its mark id and the tare flag; the sensor columns are added
                // below by name.
                Dictionary<string, object> row = new Dictionary<string, object> { { "mark_id", MarkId }, { "tare_value", tare } };
                foreach (var column in VirtualColumns)
                {
                    // Enums are stored by name and Application as JSON.
                    object value = set.Raw?.Virtual?[column.Value];
                    // A set without Raw or Virtual gives null here, which is stored as NULL and
                    // skipped by Load. Strings and primitive values go to the provider unchanged.
                    row.Add("raw_virtual_" + column.Key, (value == null || value is string || value.GetType().IsPrimitive) ? value : (value is Enum) ? value.ToString() : JsonConvert.SerializeObject(value));
                }
                foreach (var column in AnalogColumns)
                {
                    // Each analog sensor fills three columns that share a suffix, raw_analog_,
                    // tared_ and scaled_. A missing group stores NULL, which Load reads back as 0.
                    row.Add("raw_analog_" + column.Key, set.Raw?.Analog?[column.Value]);
                    row.Add("tared_" + column.Key, set.Tared?[column.Value]);
                    row.Add("scaled_" + column.Key, set.Scaled?[column.Value]);
                }
                // Digital sensors are stored only as raw values.
                foreach (var column in DigitalColumns) row.Add("raw_digital_" + column.Key, set.Raw?.Digital?[column.Value]);
                Insert(Database, "mark_data", row);
                // Every row after the first is a sample.
                tare = false;
            }
        }

        /// <summary>
        /// A number column's value, 0 where it is NULL.
        /// </summary>
        static double Number(SQLiteDataReader Reader, string Column)
        {
            // NULL and 0 load the same way, so a mark saved with a null Mark comes back as a
            // MarkGeometry whose three values are 0.
            return (Reader[Column] is DBNull) ? 0 : Reader.GetDouble(Reader.GetOrdinal(Column));
        }

        /// <summary>
        /// Checks the given file checks if it can be read as a Scratch5
        /// </summary>
        /// <param name="Filename">Filename to test</param>
        /// <returns></returns>
        public override bool CheckFormat(string Filename)
        {
            // With Database null, a missing file fails in Open, and a file without mark MarkId
            // fails in Load; either case returns false. DiskPath keeps Filename in both cases.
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
        /// Load the mark MarkId from Database, or from the .sp5 at DiskPath when Database is null
        /// </summary>
        public override void Load()
        {
            // All reads share one connection: the shared Database if it is set, otherwise the file
            // at DiskPath.
            Use(DiskPath, connection =>
            {
                SQLiteCommand command = new SQLiteCommand("SELECT * FROM marks WHERE mark_id = @mark_id", connection);
                command.Parameters.AddWithValue("@mark_id", MarkId);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // mark_id is the primary key, so at most one row matches. A missing mark
                    // throws before anything in this instance changes.
                    if (!reader.Read()) throw new InvalidDataException("The file holds no mark " + MarkId + ".");
                    // test_type, stylus_type, stylus_material and stylus_dimensions are cast
                    // straight to string, so these must be non-NULL, as WriteMark always writes
                    // them. The (int) casts drop any fraction from the stored numbers.
                    Parameters = new TestParameters()
                    {
                        Name = reader["mark_name"] as string,
                        Date = Convert.ToDateTime(reader["date_time"]),
                        Comments = reader["comments"] as string,
                        Type = (TestType)Enum.Parse(typeof(TestType), (string)reader["test_type"]),
                        StartLoadN = Number(reader, "start_load_n"),
                        EndLoadN = Number(reader, "end_load_n"),
                        Mhc = (int)Number(reader, "mhc"),
                        StartDataPoint = (int)Number(reader, "start_data_point"),
                        VelocityMmPerS = Number(reader, "velocity_mm_per_s"),
                        LeadInMm = Number(reader, "lead_in_mm"),
                        CaptureRateHz = Number(reader, "capture_rate_hz"),
                        Reciprocations = (int)Number(reader, "reciprocations"),
                        ReciprocationHz = Number(reader, "reciprocations_hz"),
                        Mark = new MarkGeometry() { LengthMm = Number(reader, "geometry_length_mm"), NominalWidth = Number(reader, "geometry_nominal_width_mm"), SourceImageDpmm = Number(reader, "geometry_source_dpmm") },
                        Stylus = new Styli()
                        {
                            Name = reader["stylus_name"] as string,
                            PartNumber = reader["stylus_part_number"] as string,
                            Type = (StyliType)Enum.Parse(typeof(StyliType), (string)reader["stylus_type"]),
                            Material = (StyliMaterial)Enum.Parse(typeof(StyliMaterial), (string)reader["stylus_material"]),
                            Dimensions = JsonConvert.DeserializeObject<Dictionary<string, double>>((string)reader["stylus_dimensions"])
                        }
                    };
                }

                // Samples are gathered in a local list and assigned to _Data only after every row
                // has been read, so an exception partway leaves the earlier list in place.
                List<SensorSet> data = new List<SensorSet>();
                // Ordering by mark_data_id restores the order in which WriteMark inserted the
                // samples.
                command = new SQLiteCommand("SELECT * FROM mark_data WHERE mark_id = @mark_id ORDER BY mark_data_id", connection);
                command.Parameters.AddWithValue("@mark_id", MarkId);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        SensorSet set = new SensorSet() { Raw = new RawSensors(), Tared = new AnalogSensorSet(), Scaled = new AnalogSensorSet() };
                        foreach (var column in VirtualColumns)
                        {
                            object value = reader["raw_virtual_" + column.Key];
                            // The sensor's declared type decides how the stored value is decoded,
                            // reversing WriteMark's encoding.
                            Type type = set.Raw.Virtual.SensorType(column.Value);
                            // NULL columns are skipped, so those sensors keep the value they had
                            // on a new set.
                            if (value is DBNull) continue;
                            // Enums are parsed from their names, primitives and strings are
                            // converted to the declared type from the provider's value, and every
                            // other type is read back from JSON.
                            set.Raw.Virtual[column.Value] = type.IsEnum ? Enum.Parse(type, (string)value) : (type.IsPrimitive || type == typeof(string)) ? Convert.ChangeType(value, type) : JsonConvert.DeserializeObject((string)value, type);
                        }
                        foreach (var column in AnalogColumns)
                        {
                            set.Raw.Analog[column.Value] = Number(reader, "raw_analog_" + column.Key);
                            set.Tared[column.Value] = Number(reader, "tared_" + column.Key);
                            set.Scaled[column.Value] = Number(reader, "scaled_" + column.Key);
                        }
                        // Any nonzero value is true; NULL goes through Number as 0 and becomes
                        // false.
                        foreach (var column in DigitalColumns) set.Raw.Digital[column.Value] = Number(reader, "raw_digital_" + column.Key) != 0;

                        // The flagged row becomes Tare. If several rows were flagged, the last one
                        // read would win; WriteMark writes exactly one.
                        if (Convert.ToBoolean(reader["tare_value"])) _Tare = set;
                        else data.Add(set);
                    }
                }
                _Data = data;
                _DataLoaded = true;
            });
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
        /// Write this mark, named by Parameters.Name, under MarkId into Database, or into the .sp5 at
        /// FileName when Database is null
        /// </summary>
        /// <param name="FileName">Path to save</param>
        public override void Serialize(string FileName)
        {
            // Use opens FileName with FailIfMissing, so when Database is null the .sp5 and its
            // tables must already exist.
            Use(FileName, connection =>
            {
                // The delete and all inserts of WriteMark commit together. If any step throws, the
                // transaction is disposed without Commit and rolled back, so the file keeps the
                // mark's earlier rows.
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    // Parameters.Name becomes mark_name, which is UNIQUE across the file.
                    WriteMark(connection, MarkId, Parameters.Name, this);
                    transaction.Commit();
                }
            });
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
                    ScratchFoundCache = true;
                    _ScratchFound = false;
                    foreach (var record in Data)
                    {
                        if (record.Raw.Virtual.IsTesting)
                        {
                            // This overwrites the StartDataPoint that Load read from the
                            // start_data_point column.
                            Parameters.StartDataPoint = (int)record.Raw.Virtual.Record;
                            _ScratchFound = true;
                            break;
                        }
                    }
                    return _ScratchFound;
                }
            }
        }
    }
}
