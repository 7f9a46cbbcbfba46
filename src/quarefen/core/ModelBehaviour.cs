using System.Collections.Generic;

using UnityEngine;

using System.Linq;
using System.Reflection;
using System;
using Object = UnityEngine.Object;

namespace quarefen.core
{
	/// <summary>
	/// Any behaviour that displays model info should derive from this class
	/// Automaticallly supports fine grained field update notification
	/// All you need to do is add method like 
	/// OnFieldUpdated_ModelFieldName ( with no return type and no parameters),
	/// The method will be called only when the specified field name is updated
	/// </summary>
	/// <typeparam name="M">model being asociated</typeparam>
	public abstract class ModelBehaviour<M> : KiloBehaviour where M : IModel
	{
		/// <summary>
		/// A handler is named prefix plus the field name, for example OnFieldUpdated_health for a
		/// field called health.
		/// </summary>
		private const string UPDATE_METHOD_PREFIX = "OnFieldUpdated_";
		private M model;
		private Dictionary<string, Action> OnUpdatedMethods = new Dictionary<string, Action>();

		#region INSTANCIATE HELPER METHODS
		/// <summary>
		/// helper method to instanciate from prefab and bind model,
		/// A model behaviour and a model is required
		/// </summary>
		public static MB Instanciate<MB>(MB original, M model) where MB : ModelBehaviour<M>
		{
			// If the prefab is active, Instantiate runs Awake before returning, so the handlers
			// exist before SetModel.
			var mbh = Object.Instantiate(original);
			mbh.SetModel(model);
			return mbh;
		}

		/// <summary>
		/// helper method to instanciate from prefab and bind model,
		/// A model behaviour and a model is required
		/// </summary>
		public static MB Instanciate<MB>(MB original, M model, Transform parent) where MB : ModelBehaviour<M>
		{
			var mbh = Object.Instantiate(original, parent);
			mbh.SetModel(model);
			return mbh;
		}

		/// <summary>
		/// helper method to instanciate from prefab and bind model,
		/// A model behaviour and a model is required
		/// </summary>
		public static MB Instanciate<MB>(MB original, M model, Transform parent, bool worldPositionStays) where MB : ModelBehaviour<M>
		{
			var mbh = Object.Instantiate(original, parent, worldPositionStays);
			mbh.SetModel(model);
			return mbh;
		}

		/// <summary>
		/// helper method to instanciate from prefab and bind model,
		/// A model behaviour and a model is required
		/// </summary>
		public static MB Instanciate<MB>(MB original, M model, Vector3 position, Quaternion rotation) where MB : ModelBehaviour<M>
		{
			var mbh = Object.Instantiate(original, position, rotation);
			mbh.SetModel(model);
			return mbh;
		}

		/// <summary>
		/// helper method to instanciate from prefab and bind model,
		/// A model behaviour and a model is required
		/// </summary>
		public static MB Instanciate<MB>(MB original, M model, Vector3 position, Quaternion rotation, Transform parent) where MB : ModelBehaviour<M>
		{
			var mbh = Object.Instantiate(original, position, rotation, parent);
			mbh.SetModel(model);
			return mbh;
		}
		#endregion

		public M Model { get => model; set => SetModel(value); }

		public void SetModel(M model)
		{
			// The old model is unwired first so it stops notifying this view. OnModelSet runs
			// after wiring, also for null.
			if (this.Model != null)
				UnwireModel();
			this.model = model;
			if (this.model != null)
				WireModel();
			OnModelSet();
		}

		/// <summary>
		/// Subclasses should put their setup in OnAwake. If a subclass declares its own Awake, this
		/// one is not called and no field handlers are built.
		/// </summary>
		private void Awake()
		{
			CreateFieldUpdateDelegates();
			OnAwake();
		}

		protected virtual void OnAwake() { }

		private void CreateFieldUpdateDelegates()
		{
			var handlerType = GetType();
			var modelType = typeof(M);
			// Only fields declared on M are read. Private fields of M's base classes and
			// properties are not included.
			FieldInfo[] fields = modelType.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			// Methods come from the runtime type. Private methods of base classes are not found.
			List<MethodInfo> methods = new List<MethodInfo>(handlerType.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance));

			foreach (FieldInfo field in fields)
			{
				// The name must match exactly, including case. The handler must return void and
				// take no parameters, or CreateDelegate throws.
				MethodInfo method = methods.Find(m => m.Name == UPDATE_METHOD_PREFIX + field.Name); // Finds the methodinfo with same field name

				if (method != null)
				{
					Action methodDelegate = Delegate.CreateDelegate(typeof(Action), this, method) as Action;
					OnUpdatedMethods[field.Name] = methodDelegate;
				}
			}
		}

		/// <summary>
		/// Override this method to add logic to do after a model has been set.
		/// It is called every time a model is set, including a null model
		/// </summary>
		protected virtual void OnModelSet() { }

		/// <summary>
		/// Called when the the model has been destroyed, no longer a valid model
		/// </summary>
		protected virtual void OnModelDestroyed() { }

		/// <summary>
		/// Override this method to add logic for model updates
		/// </summary>
		protected virtual void OnModelUpdated() { }

		/// <summary>
		/// Called when model is unwired, remove listeners or any extra logic can be added
		/// Also called when OnDestroy() is called
		/// </summary>
		protected virtual void OnUnwireModel() { }

		/// <summary>
		/// Called when model is wired, listen to model update events or any extra logic can be added
		/// </summary>
		protected virtual void OnWireModel() { }

		/// <summary>
		/// Names with no handler are ignored. A name listed twice calls its handler twice.
		/// </summary>
		void OnFieldsUpdated(string[] fields)
		{
			foreach (string field in fields)
			{
				if (OnUpdatedMethods.ContainsKey(field))
				{
					OnUpdatedMethods[field]();
				}
			}
		}

		void UnwireModel()
		{
			Model.OnDestroyed -= OnModelDestroyed;
			Model.OnUpdated -= OnModelUpdated;
			Model.OnFieldsUpdated -= OnFieldsUpdated;
			OnUnwireModel();
		}

		void WireModel()
		{
			Model.OnDestroyed += OnModelDestroyed;
			Model.OnUpdated += OnModelUpdated;
			Model.OnFieldsUpdated += OnFieldsUpdated;
			OnWireModel();
		}

		protected virtual void OnDestroy()
		{
			// Unsubscribing stops a model that outlives this component from calling into the
			// destroyed view.
			if (this.Model != null)
				UnwireModel();
		}
	}
}
