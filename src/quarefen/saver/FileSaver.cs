/*
 * Stores a value of type T as a file under Application.persistentDataPath, with a one-deep backup.
 * Each save, load or delete entry point turns a slot into two paths: a current file ending ".ff"
 * and a backup ending ".ffo". A slot is either the default, an integer id or a string name. The
 * paths then go to a shared private routine. Saving rotates the current file into the backup
 * before a subclass writes the new one through DoSave. Loading asks DoLoad for the current file
 * and falls back to the backup if that fails.
 */
using System;
using System.IO;
using UnityEngine;

namespace quarefen.saver
{
	public abstract class FileSaver<T> : Saver<T> where T : new()
	{
		//
		// Properties
		//
		private string FilePath => Path.Combine(Application.persistentDataPath, typeof(T).FullName + ".ff");
		private string OldFilePath => Path.Combine(Application.persistentDataPath, typeof(T).FullName + ".ffo");
		/// <summary>
		/// The id is appended straight after the type's full name, so for a type named
		/// Game.Progress and id 3 the file is Game.Progress3.ff.
		/// </summary>
		private string FilePathWithId(int id) => Path.Combine(Application.persistentDataPath, typeof(T).FullName + id + ".ff");
		private string OldFilePathWithId(int id) => Path.Combine(Application.persistentDataPath, typeof(T).FullName + id + ".ffo");

		//
		// Abstracts
		//
		protected abstract void DoSave(MonoBehaviour sceneObject, T data, string filepath, Action<bool> callback);
		protected abstract void DoLoad(MonoBehaviour sceneObject, string filepath, Action<bool, T> callback);

		//
		// Implements
		//

		//Save
		public override void Save(MonoBehaviour sceneObject, string saveName, T data, Action<bool> callback)
		{
			// Named slots build the path from the name alone, without the type, so savers for
			// different types given the same name share the same files.
			string filePath = Path.Combine(Application.persistentDataPath, saveName + ".ff");
			string oldFilePath = Path.Combine(Application.persistentDataPath, saveName + ".ffo");

			Save(sceneObject, data, filePath, oldFilePath, callback);
		}

		public override void Save(MonoBehaviour sceneObject, int saveId, T data, Action<bool> callback)
		{
			string filePath = FilePathWithId(saveId);
			string oldFilePath = OldFilePathWithId(saveId);

			Save(sceneObject, data, filePath, oldFilePath, callback);
		}

		public override void Save(MonoBehaviour sceneObject, T data, Action<bool> callback)
		{
			Save(sceneObject, data, FilePath, OldFilePath, callback);
		}

		private void Save(MonoBehaviour sceneObject, T data, string filePath, string oldFilePath, Action<bool> callback)
		{
			// File.Move fails if the destination exists, so the older backup is deleted first.
			// Moving rather than copying keeps the last good save in the backup while DoSave
			// writes, so Load can fall back to it if the new write fails.
			if (File.Exists(filePath))
			{
				if (File.Exists(oldFilePath))
				{
					File.Delete(oldFilePath);
				}
				File.Move(filePath, oldFilePath);
			}
			DoSave(sceneObject, data, filePath, callback);
		}


		//Load
		public override void Load(MonoBehaviour sceneObject, string saveName, Action<bool, T> callback)
		{
			string filePath = Path.Combine(Application.persistentDataPath, saveName + ".ff");
			string oldFilePath = Path.Combine(Application.persistentDataPath, saveName + ".ffo");

			Load(sceneObject, filePath, oldFilePath, callback);
		}

		public override void Load(MonoBehaviour sceneObject, int saveId, Action<bool, T> callback)
		{
			string filePath = FilePathWithId(saveId);
			string oldFilePath = OldFilePathWithId(saveId);

			Load(sceneObject, filePath, oldFilePath, callback);
		}

		public override void Load(MonoBehaviour sceneObject, Action<bool, T> callback)
		{
			Load(sceneObject, FilePath, OldFilePath, callback);
		}

		private void Load(MonoBehaviour sceneObject, string filePath, string oldFilePath, Action<bool, T> callback)
		{
			Kilogger.Info("FILE SAVER :: LOADING FROM FILE " + filePath);
			// A failed read of the current file leads to a second attempt on the backup path.
			DoLoad(sceneObject, filePath, (success, save) =>
			{
				if (success)
				{
					callback?.Invoke(success, save);
				} else
				{
					Kilogger.Info("FILE SAVER :: NOT ABLE TO LOAD, TRYING BKP EXTENSION " + oldFilePath);
					// The caller's callback goes straight to this second DoLoad, so whatever the
					// backup attempt reports, success or failure, is the final result.
					DoLoad(sceneObject, oldFilePath, callback);
				}
			});
		}

		//Delete
		public override void Delete(MonoBehaviour sceneObject, Action callback)
		{
			Kilogger.Info("FILE SAVER :: DELETING SAVES");
			// Removes both the backup and the current file for the default slot. Missing files are
			// skipped, and the callback runs either way.
			if (File.Exists(OldFilePath))
			{
				File.Delete(OldFilePath);
			}

			if (File.Exists(FilePath))
			{
				File.Delete(FilePath);
			}
			callback?.Invoke();
		}

		public override void Delete(MonoBehaviour sceneObject, int saveId, Action callback)
		{
			Kilogger.Info("FILE SAVER :: DELETING SAVES");
			string filePath = FilePathWithId(saveId);
			string oldFilePath = OldFilePathWithId(saveId);

			if (File.Exists(oldFilePath))
			{
				File.Delete(oldFilePath);
			}

			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}
			callback?.Invoke();
		}

		public override void Delete(MonoBehaviour sceneObject, string saveName, Action callback)
		{
			string filePath = Path.Combine(Application.persistentDataPath, saveName + ".ff");
			string oldFilePath = Path.Combine(Application.persistentDataPath, saveName + ".ffo");

			if (File.Exists(oldFilePath))
			{
				File.Delete(oldFilePath);
			}

			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}
			callback?.Invoke();
		}

		//
		// Constructor
		//
		protected FileSaver() { }
	}
}
