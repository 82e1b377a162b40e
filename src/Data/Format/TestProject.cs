using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;

namespace CyvaRex.Data.Format
{
    /// <summary>
    /// Saved whole with BinaryFormatter, so every type reachable from it must be serializable and
    /// must pass ProjectBinder when loaded.
    /// </summary>
    [Serializable]
    public class TestProject
    {
        public List<string> TestSystems;
        public Dictionary<string, Dictionary<string, DataFile>> Samples;
        public MarkSampleImage MarkSampleImages;
        public string FileName;
        public string LastDiskPath;
        public float Version = 1.0f;

        public TestProject()
        {
            Samples = new Dictionary<string, Dictionary<string, DataFile>>();
            MarkSampleImages = new MarkSampleImage();
        }


        // Don't overwrite possitivley existing paths
        public void TryPath(string diskPath, string fileName)
        {
            // The directory is replaced only when it is empty or no longer exists. The file name
            // is replaced only when it is empty.
            if (LastDiskPath == null || LastDiskPath.Length == 0 || !Directory.Exists(LastDiskPath))
            {
                LastDiskPath = diskPath;
            }
            if (FileName == null || FileName.Length == 0) FileName = fileName;
        }

        /// <summary>
        /// Serialize the project into a file
        /// </summary>
        /// <param name="fileName">Where to save the project.</param>
        public void Serialize(string fileName = null)
        {
            if (fileName == null) fileName = Path.Combine(LastDiskPath, FileName);
            LastDiskPath = Path.GetDirectoryName(fileName);
            FileName = Path.GetFileName(fileName);
            try {
                IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // FileMode.Create empties an existing file before writing, so a failed write does
                // not keep the old content.
                using (Stream stream
                    = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // Serialize to binary.
                    formatter.Serialize(stream, this);
                }
            } catch (Exception)
            {
                // The error is logged and then rethrown, so the caller still sees the exception.
                MachineLog.Log.AddError(Errors.Communication, "Could not write file to disk: " + fileName);
                throw;
            }
        }


        /// <summary>
        /// Read a project from a file
        /// </summary>
        /// <param name="fileName">File to read</param>
        /// <returns>Project.</returns>
        public static TestProject Deserialize(string fileName)
        {
            FileStream stream = new FileStream(fileName, FileMode.Open);
            try
            {
                // Deserialize from binary.
                // Only the types that a project holds are built from the file.
                IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter() { Binder = new ProjectBinder() };
                TestProject result = (TestProject)formatter.Deserialize(stream);
                // The paths come from where the file was read, not from what it stored.
                result.LastDiskPath = Path.GetDirectoryName(fileName);
                result.FileName = Path.GetFileName(fileName);
                return result;
            }
            catch (Exception)
            {
                MachineLog.Log.AddError(Errors.Communication, "Could not read file from disk: " + fileName);
                throw;
            }
            finally
            {
                stream.Close();
            }
        }

        /// <summary>
        /// Binds the types of a project's object graph: this library's own types, enums, strings,
        /// numbers, dates and bitmaps, the generic lists, dictionaries and equality comparers of
        /// those, and arrays of them. Any other type named in the file throws
        /// SerializationException.
        /// </summary>
        sealed class ProjectBinder : SerializationBinder
        {
            /// <summary>
            /// Only these generic definitions and equality comparers pass, and only when every type
            /// argument passes too.
            /// </summary>
            static readonly Type[] Collections = { typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>), typeof(Nullable<>) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // A type that cannot be resolved is refused the same way as one that is not
                // allowed.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !Allowed(type)) throw new SerializationException("A project file may not hold the type " + typeName + ".");
                return type;
            }

            static bool Allowed(Type type)
            {
                if (type.IsArray) return Allowed(type.GetElementType());
                if (type.IsGenericType)
                {
                    // For example, Dictionary<string, List<double>> passes, but List<object> fails
                    // because object is none of the allowed kinds.
                    return type.GetGenericArguments().All(Allowed) && (Collections.Contains(type.GetGenericTypeDefinition())
                        || typeof(System.Collections.IEqualityComparer).IsAssignableFrom(type));
                }
                // Any type declared in this library's assembly passes.
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime)
                    || type == typeof(System.Drawing.Bitmap) || type.Assembly == typeof(TestProject).Assembly;
            }
        }
    }
}
