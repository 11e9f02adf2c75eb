using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace DL500.Utilities
{
    /// <summary>
    /// Provides handling functions for serialization and deserialization of data.
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// Deserialization of data.
        /// </summary>
        /// <param name="fullPath">Full path of the serialized filename.</param>
        /// <returns>The deserialized object, or null when reading fails.</returns>
        public static object DeserializeData(string fullPath)
        {
            try
            {
                // FileMode.Open throws when the file does not exist. The catch below turns that
                // into a null result.
                using (Stream reader = File.Open(fullPath, FileMode.Open))
                {
                    BinaryFormatter bFormatter = new BinaryFormatter();
                    return bFormatter.Deserialize(reader);
                }

            }
            catch (Exception)
            {
                
                // A missing file, an unreadable file and content that does not deserialize all
                // give null. Callers cannot tell these cases apart.
                return null;
            }
        }

        /// <summary>
        /// Serialization of object.
        /// </summary>
        /// <param name="deviceDataList">Object that will be serialized.</param>
        /// <param name="fileName">Full path of the destination filename</param>
        public static void SerializeData(object deviceDataList, string fileName)
        {
            // Exceptions from opening or serializing are caught and discarded, so the method
            // returns normally whether or not the file was written.
            try
            {
                // FileMode.Create replaces any existing file at this path, truncating it before
                // anything is written.
                using (Stream writer = File.Open(fileName, FileMode.Create))
                {
                    BinaryFormatter bFormatter = new BinaryFormatter();
                    bFormatter.Serialize(writer, deviceDataList);
                }
            }
            catch (Exception)
            {
                
            }
            
        }
    }
}
