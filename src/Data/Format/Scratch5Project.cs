/*
 * Saves and loads a whole TestProject as one SQLite .sp5 file. Serialize creates the file and its
 * tables when missing, then in one transaction empties every table and writes the version, one
 * testsystems row per system name, and for each sample a samples row whose new id becomes the
 * mark_id that Scratch5Db.WriteMark writes under. Deserialize opens the file, reads the version
 * and system names, then joins samples, testsystems and marks to build one Scratch5Db per mark,
 * loaded through the project's shared connection. The marks are grouped by system name and keyed
 * by mark name. After a successful call of either method the connection stays open.
 */
using CyvaRex.Data.Sensors;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CyvaRex.Data.Format
{
    public class Scratch5Project : TestProject
    {

        /// <summary>
        /// Opened by Serialize or Deserialize and left open; Deserialize hands it to each
        /// Scratch5Db so their Load calls reuse it instead of reopening the file.
        /// </summary>
        public System.Data.SQLite.SQLiteConnection Database;
        public bool FileOpened = false;

        public Scratch5Project()
        {

        }

        /// <summary>
        /// Each CREATE TABLE throws if the table already exists, which is why Serialize calls this
        /// only for a file it has just created.
        /// </summary>
        private void CreateSchema()
        {
            // Key/value pairs; key is UNIQUE, so Insert's INSERT OR REPLACE keeps one value per
            // key.
            string projectSql = @"CREATE TABLE project (
                    [key] CHAR (20)  UNIQUE,
                    value CHAR (200) 
                );";

            // system_name is UNIQUE, and AUTOINCREMENT ids are tracked in sqlite_sequence, which
            // Serialize clears so that numbering restarts at 1.
            string systemSql = @"CREATE TABLE testsystems (
                    system_name   VARCHAR (200) UNIQUE,
                    testsystem_id INTEGER       PRIMARY KEY AUTOINCREMENT
                );";

            string sampleSql = @"CREATE TABLE samples (
                    sample_id     INTEGER PRIMARY KEY AUTOINCREMENT,
                    testsystem_id INTEGER REFERENCES testsystems (testsystem_id),
                    image_data    BLOB
                );";

            // mark_id takes the id of the sample's row rather than an id of its own. mark_name is
            // UNIQUE across the whole file, not per system, so a repeated name replaces the
            // earlier marks row.
            string markSql = @"CREATE TABLE marks (
                    mark_id                             INTEGER        PRIMARY KEY AUTOINCREMENT,
                    mark_name                           VARCHAR (100)  UNIQUE,
                    geometry_start_x                    DOUBLE,
                    geometry_start_y                    DOUBLE,
                    geometry_end_x                      DOUBLE,
                    geometry_end_y                      DOUBLE,
                    geometry_length_mm                  DOUBLE,
                    geometry_nominal_width_mm           DOUBLE,
                    geometry_analysis_region_image_data BLOB,
                    geometry_source_dpmm                INTEGER,
                    start_data_point                    INTEGER,
                    date_time                           DATETIME,
                    velocity_mm_per_s                   DOUBLE,
                    start_load_n                        DOUBLE,
                    end_load_n                          DOUBLE,
                    lead_in_mm                          DOUBLE,
                    reciprocations                      INTEGER,
                    reciprocations_hz                   DOUBLE,
                    mhc                                 INTEGER,
                    capture_rate_hz                     DOUBLE,
                    comments                            VARCHAR (1000),
                    stylus_name                         VARCHAR (50),
                    stylus_part_number                  VARCHAR (50),
                    stylus_type                         VARCHAR (50),
                    stylus_material                     VARCHAR (50),
                    stylus_dimensions                   VARCHAR (500),
                    test_type                           VARCHAR (30) 
                );";

            // One row per sample plus one tare row per mark. Column names are a prefix plus a
            // suffix from Scratch5Db's column maps, and a name missing here makes WriteMark fail.
            string markDataSql = @"CREATE TABLE mark_data (
                    mark_data_id                           INTEGER        PRIMARY KEY AUTOINCREMENT,
                    mark_id                                INTEGER,
                    tare_value                             BOOLEAN,
                    raw_virtual_port_open                  BOOLEAN,
                    raw_virtual_port_name                  VARCHAR (20),
                    raw_virtual_script_running             BOOLEAN,
                    raw_virtual_script_name                VARCHAR (50),
                    raw_virtual_script_step                VARCHAR (50),
                    raw_virtual_is_testing                 BOOLEAN,
                    raw_virtual_capture_data               BOOLEAN,
                    raw_virtual_data_capture_ready         BOOLEAN,
                    raw_virtual_machine_status             VARCHAR (20),
                    raw_virtual_machine_error              BOOLEAN,
                    raw_virtual_machine_halted             BOOLEAN,
                    raw_virtual_machine_halt_code          VARCHAR (50),
                    raw_virtual_machine_halt_message       VARCHAR (200),
                    raw_virtual_machine_error_code         VARCHAR (30),
                    raw_virtual_machine_error_message      VARCHAR (200),
                    raw_virtual_record                     INTEGER,
                    raw_virtual_test_time                  INTEGER,
                    raw_virtual_recorded_time              INTEGER,
                    raw_virtual_lateral_position_mm        DOUBLE,
                    raw_virtual_contrast                   DOUBLE,
                    raw_virtual_scof                       DOUBLE,
                    raw_virtual_application                VARCHAR (1000),
                    raw_analog_tangential_load             DOUBLE,
                    raw_analog_normal_load                 DOUBLE,
                    raw_analog_lateral_position            DOUBLE,
                    raw_analog_depth                       DOUBLE,
                    raw_analog_field_position              DOUBLE,
                    raw_analog_aux1                        DOUBLE,
                    raw_analog_aux2                        DOUBLE,
                    raw_digital_fastinput                  INTEGER,
                    raw_digital_head_left_bump_sensor      BOOLEAN,
                    raw_digital_head_right_bump_sensor     BOOLEAN,
                    raw_digital_generator_low_bump_sensor  BOOLEAN,
                    raw_digital_generator_high_bump_sensor BOOLEAN,
                    raw_digital_head_index_out_bump_sensor BOOLEAN,
                    raw_digital_head_index_in_bump_sensor  BOOLEAN,
                    raw_digital_puncture                   BOOLEAN,
                    raw_digital_load_generator_solenoid    BOOLEAN,
                    raw_digital_interlock_enclosure        BOOLEAN,
                    raw_digital_air_pressure               BOOLEAN,
                    raw_digital_aux1                       BOOLEAN,
                    raw_digital_aux2                       BOOLEAN,
                    raw_digital_power_on_state             BOOLEAN,
                    raw_digital_power_available_state      BOOLEAN,
                    raw_digital_energize_machine           BOOLEAN,
                    tared_tangential_load                  DOUBLE,
                    tared_normal_load                      DOUBLE,
                    tared_lateral_position                 DOUBLE,
                    tared_depth                            DOUBLE,
                    tared_field_position                   DOUBLE,
                    tared_aux1                             DOUBLE,
                    tared_aux2                             DOUBLE,
                    scaled_tangential_load                 DOUBLE,
                    scaled_normal_load                     DOUBLE,
                    scaled_lateral_position                DOUBLE,
                    scaled_depth                           DOUBLE,
                    scaled_field_position                  DOUBLE,
                    scaled_aux1                            DOUBLE,
                    scaled_aux2                            DOUBLE
                );";

            // Tables are created in dependency order, so testsystems exists before samples refers
            // to it.
            SQLiteCommand command = new SQLiteCommand(projectSql, Database);
            command.ExecuteNonQuery();
            command = new SQLiteCommand(systemSql, Database);
            command.ExecuteNonQuery();
            command = new SQLiteCommand(sampleSql, Database);
            command.ExecuteNonQuery();
            command = new SQLiteCommand(markSql, Database);
            command.ExecuteNonQuery();
            command = new SQLiteCommand(markDataSql, Database);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Serialize the project into a file
        /// </summary>
        /// <param name="fileName">Where to save the project.</param>
        public void Serialize(string fileName = null)
        {
            // fileName is given without the .sp5 extension, which is appended below. For example,
            // after Deserialize of projects\run.sp5, LastDiskPath is projects and FileName is run,
            // so Serialize() writes projects\run.sp5 again.
            if (fileName == null) fileName = Path.Combine(LastDiskPath, FileName);
            LastDiskPath = Path.GetDirectoryName(fileName);
            FileName = Path.GetFileName(fileName);

            // Only a file that did not exist gets the schema; an existing file is expected to hold
            // the tables already.
            bool newFile = !File.Exists(fileName + ".sp5");
            if (newFile)
            {
                System.Data.SQLite.SQLiteConnection.CreateFile(fileName + ".sp5");
            }

            // This connection has no FailIfMissing, but the file exists by now because CreateFile
            // has just made it when it was absent.
            Database = new System.Data.SQLite.SQLiteConnection("Data Source=" + fileName + ".sp5;Version=3;");
            Database.Open();

            if (newFile) CreateSchema();

            try
            {
                using (SQLiteTransaction transaction = Database.BeginTransaction())
                {
                    // Saving over a file replaces its content, and its ids start again from 1.
                    new SQLiteCommand("DELETE FROM mark_data; DELETE FROM marks; DELETE FROM samples; DELETE FROM testsystems; DELETE FROM project; DELETE FROM sqlite_sequence;", Database).ExecuteNonQuery();
                    // The version goes into a text column, and Deserialize reads it back with the
                    // invariant culture.
                    Scratch5Db.Insert(Database, "project", new Dictionary<string, object> { { "key", "version" }, { "value", Version } });

                    // Maps each system name to its new testsystem_id, which the samples rows refer
                    // to.
                    Dictionary<string, long> systemIds = new Dictionary<string, long>();
                    // A null TestSystems counts as empty. Union adds every system that holds
                    // samples and keeps one row per name. For example, TestSystems A, B with
                    // sample groups B, C give rows A=1, B=2, C=3.
                    foreach (string system in (TestSystems ?? new List<string>()).Union(Samples.Keys))
                    {
                        systemIds[system] = Scratch5Db.Insert(Database, "testsystems", new Dictionary<string, object> { { "system_name", system } });
                    }

                    // A mark takes the id of its samples row.
                    foreach (var system in Samples)
                    {
                        // Samples are written in the order the dictionaries enumerate them.
                        foreach (var sample in system.Value)
                        {
                            // The id sequence was cleared, so sample ids run 1, 2, 3 in loop
                            // order. Continuing the example, two marks in B and one in C get ids 1
                            // and 2 under system 2 and id 3 under system 3.
                            long sampleId = Scratch5Db.Insert(Database, "samples", new Dictionary<string, object> { { "testsystem_id", systemIds[system.Key] } });
                            // The mark is named by its dictionary key here, not by its own
                            // Parameters.Name.
                            Scratch5Db.WriteMark(Database, sampleId, sample.Key, sample.Value);
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception)
            {
                // The transaction is rolled back, so the file keeps what it held before.
                Database.Close();
                // The connection is closed before rethrowing, so no open handle is left on the
                // file.
                throw;
            }
        }


        /// <summary>
        /// Read a project from a file
        /// </summary>
        /// <param name="fileName">File to read</param>
        /// <returns>Project.</returns>
        public static Scratch5Project Deserialize(string fileName)
        {
            Scratch5Project project = new Scratch5Project();
            project.LastDiskPath = Path.GetDirectoryName(fileName);
            // The extension is dropped because Serialize appends .sp5 itself.
            project.FileName = Path.GetFileNameWithoutExtension(fileName);
            // Open throws if the file does not exist.
            project.Database = Scratch5Db.Open(fileName);

            SQLiteCommand command = new SQLiteCommand("SELECT value FROM project WHERE [key] = @key", project.Database);
            command.Parameters.AddWithValue("@key", "version");
            // ExecuteScalar gives null when there is no version row, and Convert.ToSingle turns
            // null into 0.
            project.Version = Convert.ToSingle(command.ExecuteScalar(), CultureInfo.InvariantCulture);

            project.TestSystems = new List<string>();
            // Ordering by id restores the order in which Serialize inserted the systems.
            command = new SQLiteCommand("SELECT system_name FROM testsystems ORDER BY testsystem_id", project.Database);
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read()) project.TestSystems.Add(reader.GetString(0));
            }

            // Inner joins keep only samples that have both a system and a mark with the same id;
            // ordering by sample_id keeps the saved order within each system.
            command = new SQLiteCommand("SELECT system_name, mark_name, mark_id FROM samples JOIN testsystems USING (testsystem_id) JOIN marks ON mark_id = sample_id ORDER BY sample_id", project.Database);
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The shared connection means Load neither opens nor closes the file. An
                    // exception from Load ends Deserialize with the connection still open.
                    Scratch5Db file = new Scratch5Db(reader.GetInt32(2)) { Database = project.Database };
                    file.Load();
                    // A system's group is created when its first mark is read.
                    if (!project.Samples.ContainsKey(reader.GetString(0))) project.Samples[reader.GetString(0)] = new Dictionary<string, DataFile>();
                    // Marks are keyed by mark_name within their system's group.
                    project.Samples[reader.GetString(0)][reader.GetString(1)] = file;
                }
            }

            return project;
        }

    }
}
