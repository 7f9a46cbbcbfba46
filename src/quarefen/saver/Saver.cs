/*
 * Declares the save, load and delete contract for values of type T, each in three forms: a default
 * slot, an integer id and a string name. Results come back through callbacks rather than return
 * values. The new() constraint lets implementations build a default T.
 */
using System;
using UnityEngine;

namespace quarefen.saver
{
	public abstract class Saver<T> where T : new()
	{
		//
		// Abstracts
		//

		public abstract void Save(MonoBehaviour sceneObject, T data, Action<bool> callback);
		public abstract void Save(MonoBehaviour sceneObject, int saveId, T data, Action<bool> callback);
		public abstract void Save(MonoBehaviour sceneObject, string saveName, T data, Action<bool> callback);

		public abstract void Load(MonoBehaviour sceneObject, Action<bool, T> callback);
		public abstract void Load(MonoBehaviour sceneObject, int saveId, Action<bool, T> callback);
		public abstract void Load(MonoBehaviour sceneObject, string saveName, Action<bool, T> callback);

		public abstract void Delete(MonoBehaviour sceneObject, Action callback);
		public abstract void Delete(MonoBehaviour sceneObject, int saveId, Action callback);
		public abstract void Delete(MonoBehaviour sceneObject, string saveName, Action callback);
	}
}
