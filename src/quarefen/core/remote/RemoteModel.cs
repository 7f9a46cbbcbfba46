/*
 * Base for remote models. It adds a serialized IsEnabled flag, false by default, that decides
 * whether RemoteModelsDatabase.LoadRemoteModels keeps the model.
 */
using UnityEngine;

namespace quarefen.core.remote
{
	public abstract class RemoteModel : ScriptableModel, IEnableable	{

		[HideInInspector]
		[SerializeField]
		private bool isEnabled = false;

		#region IEnableable implementation

		public bool IsEnabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		#endregion IEnableable implementation

		protected RemoteModel() { }
	}
}
