using System;

namespace quarefen.core
{
	/// <summary>
	/// An observable model: listeners hear of updates, of updated fields and of its destruction.
	/// </summary>
	public interface IModel
	{
		event Action OnDestroyed;

		event Action OnUpdated;

		event Action<string[]> OnFieldsUpdated;

		void TriggerUpdate();

		void TriggerUpdate(params string[] fields);

		void Destroy();
	}
}
