using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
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
        /// <returns>The deserialized object, or null when reading fails or the file holds a type
        /// that the saved settings are not made of.</returns>
        public static object DeserializeData(string fullPath)
        {
            try
            {
                using (Stream reader = File.Open(fullPath, FileMode.Open))
                {
                    BinaryFormatter bFormatter = new BinaryFormatter();
                    bFormatter.Binder = new SettingsBinder();
                    return bFormatter.Deserialize(reader);
                }

            }
            catch (Exception)
            {
                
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
            try
            {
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

        /// <summary>
        /// Lets the formatter create only the types the saved settings are made of: the generic
        /// collections, primitives, strings and column orders; any other type fails the read.
        /// </summary>
        private sealed class SettingsBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, true);
                if (!IsAllowed(type))
                    throw new SerializationException(typeName);
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsGenericType)
                    return type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic"
                        && type.GetGenericArguments().All(IsAllowed);
                return type.IsPrimitive || type == typeof(string) || type == typeof(ColumnOrder);
            }
        }
    }
}
