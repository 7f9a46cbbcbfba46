/*
 * Implements the file read and write for FileSaver using Unity's JsonUtility and UTF-8 text,
 * reporting the outcome synchronously through the callback.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace quarefen.saver
{
	public class JsonFileSaver<T> : FileSaver<T> where T : new()
	{
		protected override void DoLoad(MonoBehaviour sceneObject, string filepath, Action<bool, T> callback)
		{
			Kilogger.Info("JSON LOADER :: LOADING FROM FILE : " + filepath);
			T data = new T();
			bool success = false;
			try
			{
				string json = File.ReadAllText(filepath, Encoding.UTF8);
				T read = JsonUtility.FromJson<T>(json);
				// A null result from FromJson is treated as a failed load, so FileSaver moves on
				// to the backup file.
				if (read == null)
				{
					throw new NullReferenceException("Read file was empty");
				}
				data = read;
				success = true;
			}
			catch (Exception e)
			{
				Kilogger.Warn(e);
				Kilogger.Warn("LOADER :: AN EXCEPTION OCCURED DURING LOADING, SKIPPING");
			}
			finally
			{
				// Runs in finally, so the callback is called once whether or not loading threw; on
				// failure it gets false and a freshly constructed T.
				callback.Invoke(success, data);
			}
		}

		protected override void DoSave(MonoBehaviour sceneObject, T data, string filepath, Action<bool> callback)
		{
			Kilogger.Info("JSON LOADER :: LOADING FROM FILE : " + filepath);
			string json = JsonUtility.ToJson(data);
			bool success = false;
			try
			{
				File.WriteAllText(filepath, json, Encoding.UTF8);
				success = true;
			}
			catch (Exception e)
			{
				Kilogger.Warn(e);
				Kilogger.Info("SAVER :: AN EXCEPTION OCCURED DURING SAVE, SKIPPING");
			}
			finally
			{
				callback.Invoke(success);
			}
		}
	}
}
