using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using System;

namespace quarefen.saver
{
    public class BinaryFileSaver<T> : FileSaver<T> where T: new()
    {
        public BinaryFileSaver()
        {
        }

        protected override void DoLoad(MonoBehaviour sceneObject, string filepath, Action<bool, T> callback)
        {
            Kilogger.Debug("BINARY LOADER :: LOADING FROM FILE : " + filepath);
            T data = new T();
            bool success = false;
            try
            {
                using (FileStream file = File.OpenRead(filepath))
                {
                    BinaryFormatter bf = new BinaryFormatter();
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
