/*
 * Holds the runtime set of RemoteModel instances and overwrites their fields from remote key/value
 * strings. The static constructor loads the enabled models from RemoteModelsDatabase.
 * GetRemoteModel<R> returns a registered instance or creates one. FetchAll hooks Unity
 * RemoteSettings when the database selects it, and each received set of strings is fed into
 * OnReceiveData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace quarefen.core.remote
{
	public static class RemoteModels {


		private static List<RemoteModel> remoteModels = new List<RemoteModel>();

		static RemoteModels() {
			remoteModels = RemoteModelsDatabase.LoadRemoteModels();
		}

		public static R GetRemoteModel<R>() 
			where R : RemoteModel, new() {
		
			R rm = remoteModels.Find(x => x is R) as R;

			if (rm == null) {
				rm = ScriptableObject.CreateInstance<R>();
				remoteModels.Add(rm);
			}

			return rm;
		}

		public static void FetchAll() {
			var rmdb = RemoteModelsDatabase.LoadAsset();
			if (rmdb.UseUnityRemote) {
				RegisterToUnityRemotes();
			} else if (rmdb.UseFirebaseRemote) {
			}
		}

		private static void OnReceiveData(Dictionary<string, string> remotes) {

			var canBenOverriden = RemoteModelsDatabase.LoadAsset().CanBenOverridenInEditor;

			Dictionary<string, Type> typesDico = new Dictionary<string, Type>();

			foreach (var rm in remoteModels) {
				typesDico[rm.name] = rm.GetType();
			}

			foreach(var received in remotes) {
				// A key matching a registered model's asset name takes precedence over a key that
				// resolves as a type name.
				var type = Type.GetType(received.Key);

				if (typesDico.ContainsKey(received.Key)) {
					type = typesDico[received.Key];
				}
				
				if (type != null) {
					// Here the type must match exactly, unlike in GetRemoteModel.
					RemoteModel rm = remoteModels.Find(x => x.GetType() == type);
					if (rm == null) {
						rm = ScriptableObject.CreateInstance(type) as RemoteModel;
						remoteModels.Add(rm);
					}
					if (canBenOverriden) {
						// Only fields present in the JSON value are overwritten. A model is still
						// created and registered even when overriding is off.
						JsonUtility.FromJsonOverwrite(received.Value, rm);
						rm.TriggerUpdate();
					}
				}
			}

		}

		private static void RegisterToUnityRemotes() {
			// If settings are already cached they are applied at once; either way the handler
			// applies each later Updated event.
			if (UnityEngine.RemoteSettings.GetKeys().Length > 0) {
				HandleUnityRemoteUpdate();
			}
			UnityEngine.RemoteSettings.Updated += HandleUnityRemoteUpdate;
		}

		private static void HandleUnityRemoteUpdate() {
			var remoteKeys = UnityEngine.RemoteSettings.GetKeys();

			var dico = new Dictionary<string, string>();

			foreach (var key in remoteKeys) {
				dico.Add(key, UnityEngine.RemoteSettings.GetString(key));
			}

			OnReceiveData(dico);
		}

	}
}
