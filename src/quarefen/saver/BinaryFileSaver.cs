/*
 * Saves and loads a T as a file with BinaryFormatter and reports the outcome through a callback
 * instead of throwing. Loading installs SaveContentBinder, which collects T and every type
 * reachable through its serialized fields before any bytes are read. It rejects any other type the
 * stream names.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using System;

namespace quarefen.saver
{
    public class BinaryFileSaver<T> : FileSaver<T> where T: new()
    {
        /// <summary>
        /// Lets through only T and the types its serialized fields hold, their elements and type
        /// arguments, so a save file cannot name any other type.
        /// </summary>
        private sealed class SaveContentBinder : SerializationBinder
        {
            private readonly HashSet<Type> allowed = new HashSet<Type>();

            public SaveContentBinder()
            {
                Allow(typeof(T));
            }

            private void Allow(Type type)
            {
                // HashSet.Add returns false for a type already seen, which ends the recursion on
                // self-referencing or cyclic field types.
                if (type == null || !allowed.Add(type))
                {
                    return;
                }
                // GetElementType is null for non-array types, and the null check above stops
                // there.
                Allow(type.GetElementType());
                foreach (Type argument in type.GetGenericArguments())
                {
                    Allow(argument);
                }
                // DeclaredOnly returns only each type's own fields, and a derived type does not
                // expose its bases' private fields, so each base type is walked in turn.
                for (Type declaring = type; declaring != null; declaring = declaring.BaseType)
                {
                    foreach (FieldInfo field in declaring.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsNotSerialized)
                        {
                            Allow(field.FieldType);
                        }
                    }
                }
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError set to false, an unknown name yields null, which then falls
                // through to the exception.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null && allowed.Contains(type))
                {
                    return type;
                }
                // This is thrown inside Deserialize, so DoLoad catches it and reports failure.
                throw new SerializationException("Unexpected type in save file: " + typeName);
            }
        }

        public BinaryFileSaver()
        {
        }

        protected override void DoLoad(MonoBehaviour sceneObject, string filepath, Action<bool, T> callback)
        {
            Kilogger.Debug("BINARY LOADER :: LOADING FROM FILE : " + filepath);
            // On failure the callback receives this fresh T, or null when Deserialize itself
            // returned null.
            T data = new T();
            bool success = false;
            try
            {
                using (FileStream file = File.OpenRead(filepath))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new SaveContentBinder();
                    data = (T)bf.Deserialize(file);
                }

                if (data == null)
                {
                    throw new Exception("Filesave was empty");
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
                // Runs once on every path, whether or not the load succeeded.
                callback(success, data);
            }
        }

        protected override void DoSave(MonoBehaviour sceneObject, T data, string filepath, Action<bool> callback)
        {
            Kilogger.Debug("BINARY SAVER :: SAVING TO FILE : " + filepath);
            bool success = false;
            try
            {
                using (FileStream file = File.Create(filepath))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    // No binder is set here, because a binder only affects reading.
                    bf.Serialize(file, data);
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
