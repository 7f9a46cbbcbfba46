/*
 * Settings asset, loaded from Resources under INSTANCE_NAME, that selects the remote source and
 * whether received values may overwrite models. It also loads the RemoteModel assets stored under
 * that same path.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace quarefen.core.remote
{
	public class RemoteModelsDatabase : ScriptableObject {
		
		public const string INSTANCE_NAME = "Remote Models Database";

		public const string USE_UNITY_REMOTES = "UNITY_REMOTE";
		public const string USE_FIREBASE_REMOTES = "FIREBASE_REMOTE";

		[HideInInspector]
		[SerializeField]
		private bool useUnityRemote;
		
		[HideInInspector]
		[SerializeField]
		private bool useFirebaseRemote;
		
		[HideInInspector]
		[SerializeField]
		private bool canBeOverridenInEditor = true;

		public bool CanBenOverridenInEditor {
			// Outside debug builds this is always true; in debug builds it follows the stored
			// flag.
			get { return !Debug.isDebugBuild || canBeOverridenInEditor; }
			set { canBeOverridenInEditor = value; }
		}
		public bool UseUnityRemote {
			get { return useUnityRemote; }
			set {}
		}
		public bool UseFirebaseRemote {
			get { return useFirebaseRemote; }
			set {}
		}

		public static RemoteModelsDatabase LoadAsset() {
			return Resources.Load<RemoteModelsDatabase>(INSTANCE_NAME);
		}

		public static List<RemoteModel> LoadRemoteModels() {
			var allRemoteModels = Resources.LoadAll<RemoteModel>(INSTANCE_NAME).ToList();
			
			List<RemoteModel> finalListToUse = new List<RemoteModel>();
			
			foreach (var remoteModel in allRemoteModels) {
				if (remoteModel.IsEnabled) {
					// The model is cloned so remote overwrites change runtime copies, not the
					// asset. The name is restored because Instantiate appends "(Clone)", and
					// RemoteModels matches keys by name.
					var rmClone = Instantiate(remoteModel);
					rmClone.name = remoteModel.name;
					finalListToUse.Add(rmClone);
				}
			}

			return finalListToUse;
		}

		public static List<RemoteModel> LoadRemoteModelsEdit() {
			// Returns the assets themselves, including disabled ones, rather than clones.
			return Resources.LoadAll<RemoteModel>(INSTANCE_NAME).ToList();
		}
	}
}
