using UnityEngine;
using System;

namespace quarefen.core
{
	[Serializable]
	public abstract class Model : IModel
	{
		public event Action OnDestroyed;

		public event Action OnUpdated;

		public event Action<string[]> OnFieldsUpdated;

		public void TriggerUpdate()
		{
			OnUpdated?.Invoke();
		}

		/// <summary>
		/// OnUpdated fires before OnFieldsUpdated. Field names must match M's field names to reach
		/// ModelBehaviour handlers.
		/// </summary>
		public void TriggerUpdate(params string[] fields)
		{
			TriggerUpdate();
			OnFieldsUpdated?.Invoke(fields);
		}

		/// <summary>
		/// Override this method to add logic to do before the model is destroyed.
		/// </summary>
		protected virtual void OnDestroy()
		{
		}

		public void Destroy()
		{
			// The subclass hook runs before listeners hear of it. Subscribers are not removed, so
			// Destroy can notify again if called again.
			OnDestroy();
			OnDestroyed?.Invoke();
		}
		public static implicit operator bool(Model model)
		{
			return !(model == null);
		}
	}
}
