using UnityEngine;

namespace quarefen.core
{
	/// <summary>
	/// Base for views bound to a list model. Subclasses handle add, remove, clear and destroy.
	/// </summary>
	public abstract class ListModelBehaviour<LM, M> : KiloBehaviour where LM : IListModel<M>
	{
		LM listModel;
		public LM ListModel { get => listModel; set => SetListModel(value); }
		
		public void SetListModel(LM listModel)
		{
			// Unwiring the old list first stops it from calling into this view. Setting the same
			// list again unwires it and then rewires it, so handlers are never subscribed twice.
			if (this.listModel != null)
				UnwireListModel();
			this.listModel = listModel;
			if (this.listModel != null)
				WireListModel();
			// Runs after wiring, and also when null is set.
			OnListModelSet();
		}

		/// <summary>
		/// Called when a list model is set, regardless whether non null model or if null model is set
		/// </summary>
		protected virtual void OnListModelSet() { }

		/// <summary>
		/// When list model is wired, listen to model update events or any extra logic can be added
		/// </summary>
		protected virtual void OnWireListModel() { }

		/// <summary>
		/// When list model is unwired, remove listeners or any extra logic can be added
		/// </summary>
		protected virtual void OnUnwireListModel() { }

		protected virtual void WireListModel()
		{
			ListModel.OnClear += OnListCleared;
			ListModel.OnDestroyed += OnListDestroyed;
			ListModel.OnElementAdded += OnElementAdded;
			ListModel.OnElementRemoved += OnElementRemoved;
			// Runs after the base subscriptions, so overrides can rely on them.
			OnWireListModel();
		}

		protected virtual void UnwireListModel()
		{
			ListModel.OnClear -= OnListCleared;
			ListModel.OnDestroyed -= OnListDestroyed;
			ListModel.OnElementAdded -= OnElementAdded;
			ListModel.OnElementRemoved -= OnElementRemoved;
			OnUnwireListModel();
		}

		protected virtual void OnDestroy()
		{
			// Unsubscribing stops a list that outlives this component from calling into the
			// destroyed view.
			if (this.listModel != null)
				UnwireListModel();
		}

		protected abstract void OnElementRemoved(M model);
		protected abstract void OnElementAdded(M model);
		protected abstract void OnListDestroyed();
		protected abstract void OnListCleared();
	}
}
