/*
 * Stores a T as JSON text from Unity's JsonUtility, wrapped in a JsonContainer that
 * BinaryFormatter writes to the file. Loading reads the container back and parses its string into
 * a T. The binder admits only JsonContainer, so a file is accepted only if it holds that one
 * container.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using System;

namespace quarefen.saver
{
    public class BinaryJsonFileSaver<T> : FileSaver<T> where T : new()
    {
        /// <summary>
        /// BinaryFormatter can only write the container because it carries the Serializable
        /// attribute.
        /// </summary>
        [Serializable]
        public class JsonContainer
        {
            public string jsonString;

            public JsonContainer()
            {
            }
        }

        private sealed class JsonContainerBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type expected = typeof(JsonContainer);
                // Only the full type name is compared, and the assembly name is ignored.
                // JsonContainer is nested in a generic class, so its full name includes T, and a
                // file written for one T is refused when loading another.
                if (typeName == expected.FullName)
                {
                    return expected;
                }
                throw new SerializationException("Unexpected type in save file: " + typeName);
            }
        }

        public BinaryJsonFileSaver()
        {
        }

        protected override void DoLoad(MonoBehaviour sceneObject, string filepath, Action<bool, T> callback)
        {
            Kilogger.Debug("BINARY LOADER :: LOADING FROM FILE : " + filepath);
            JsonContainer containter = new JsonContainer();
            T data = new T();
            bool success = false;

            try
            {
                using (FileStream file = File.OpenRead(filepath))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new JsonContainerBinder();
                    containter = (JsonContainer)bf.Deserialize(file);

                    // Parsing happens inside the using block while the file is still open, and any
                    // parse exception reaches the catch below.
                    data = JsonUtility.FromJson<T>(containter.jsonString);

                }

                if (data == null)
                {
                    throw new Exception("BINARY LOADER :: FILESAVE WAS EMPTY");
                }

                success = true;
            }
            catch (Exception e)
            {
                Kilogger.Warn(e);
                Kilogger.Warn("BINARY LOADER :: FAILED TO LOAD FILE");
            }
            finally
            {
                // Runs once on every path. On failure, data is the fresh T, or null if parsing
                // returned null.
                callback(success, data);
            }
        }

        protected override void DoSave(MonoBehaviour sceneObject, T data, string filepath, Action<bool> callback)
        {
            Kilogger.Debug("BINARY SAVER :: SAVING TO FILE : " + filepath);
            // The JSON is built before the try, so an exception from ToJson reaches the caller and
            // the callback is not invoked.
            var containter = new JsonContainer { jsonString = JsonUtility.ToJson(data) };
            bool success = false;
            try
            {
                using (FileStream file = File.Create(filepath))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(file, containter);
                }
                success = true;
            }
            catch (Exception e)
            {
                Kilogger.Warn(e);
                Kilogger.Warn("BINARY SAVER :: FAILED TO SAVE FILE");
            }
            finally
            {
                callback(success);
            }
        }
    }
}
