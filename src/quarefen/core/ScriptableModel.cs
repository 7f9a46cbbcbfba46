/*
 * Base for ScriptableObject models that announce changes through events. TriggerUpdate with fields
 * raises OnUpdated before OnFieldsUpdated. Destroy runs the OnDestroy hook before OnDestroyed,
 * without destroying the object itself.
 */
using System;
using UnityEngine;

namespace quarefen.core
{
	public abstract class ScriptableModel : ScriptableObject, IModel {
		public event Action OnDestroyed;
		public event Action OnUpdated;
		public event Action<string[]> OnFieldsUpdated;
		
		public void TriggerUpdate() {
			OnUpdated?.Invoke();
		}

		public void TriggerUpdate(params string[] fields) {
			TriggerUpdate();
			OnFieldsUpdated?.Invoke(fields);
		}

		protected virtual void OnDestroy() {}

		public void Destroy() {
			OnDestroy();
			OnDestroyed?.Invoke();
		}
		
		
	}
}
