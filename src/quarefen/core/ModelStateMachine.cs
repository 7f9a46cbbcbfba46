/*
 * Binds a Unity state machine component to a model of type M and turns the model's events into
 * overridable hooks. Instanciate clones a prefab and hands the model to SetModel. SetModel drops
 * the old model's event subscriptions, subscribes to the new model's destroyed, updated and
 * fields-updated events, then calls OnModelSet. At Awake, reflection pairs each model field with a
 * handler method named OnFieldUpdated_ plus the field name, and OnFieldsUpdated later calls only
 * the handlers for the names it receives.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using UnityEngine;

using DG.Tweening;

namespace quarefen.core
{
    public class ModelStateMachine<State, M> : StateMachine<State> where State : struct, IConvertible where M : IModel
    {
        /// <summary>
        /// Joined to a field name to make its handler name: a field health is handled by a method
        /// named OnFieldUpdated_health.
        /// </summary>
        const string UPDATE_METHOD_PREFIX = "OnFieldUpdated_";

        M model;
        /// <summary>
        /// Keyed by model field name; filled once in Awake and read on every fields-updated event.
        /// </summary>
        Dictionary<string, Action> OnUpdatedMethods = new Dictionary<string, Action>();

        /// <summary>
        /// On an active clone Unity runs Awake inside Instantiate, so the handler table exists
        /// before SetModel wires the events.
        /// </summary>
        public static MSM Instanciate<MSM>(MSM original, M model) where MSM : ModelStateMachine<State, M>
        {
            var instance = Instantiate<MSM>(original);
            instance.SetModel(model);

            return instance;
        }

        public static MSM Instanciate<MSM>(MSM original, M model, Transform parent) where MSM : ModelStateMachine<State, M>
        {
            var instance = Instantiate<MSM>(original, parent);
            instance.SetModel(model);

            return instance;
        }

        public static MSM Instanciate<MSM>(MSM original, M model, Transform parent, bool worldPositionStays) where MSM : ModelStateMachine<State, M>
        {
            var instance = Instantiate<MSM>(original, parent, worldPositionStays);
            instance.SetModel(model);

            return instance;
        }

        public static MSM Instanciate<MSM>(MSM original, M model, Vector3 position, Quaternion rotation) where MSM : ModelStateMachine<State, M>
        {
            var instance = Instantiate<MSM>(original, position, rotation);
            instance.SetModel(model);

            return instance;
        }

        public static MSM Instanciate<MSM>(MSM original, M model, Vector3 position, Quaternion rotation, Transform parent) where MSM : ModelStateMachine<State, M>
        {
            var instance = Instantiate<MSM>(original, position, rotation, parent);
            instance.SetModel(model);

            return instance;
        }

        public M Model
        {
            get
            {
                return model;
            }
            set
            {
                SetModel(value);
            }
        }

        /// <summary>
        /// The old model is unwired first so it stops calling this component; setting the same
        /// model again unwires and rewires it, leaving a single subscription per event. Null leaves
        /// the component unwired, but OnModelSet still runs.
        /// </summary>
        void SetModel(M model)
        {
            if (Model != null)
                UnwireModel();

            this.model = model;

            if (Model != null)
                WireModel();

            OnModelSet();
        }

        void Awake()
        {
            CreateFieldUpdateDelegates();
            OnAwake();
        }

        protected virtual void OnAwake()
        {
            //Nothing
        }

        void CreateFieldUpdateDelegates()
        {
            var HandlerType = GetType();
            var ModelType = typeof(M);

            var fields = ModelType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Returns instance methods, public and nonpublic, of the runtime subclass; private
            // methods declared in base classes are not included.
            var methods = new List<MethodInfo>(HandlerType.GetMethods(BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance));

            foreach (var field in fields)
            {
                // If several methods share the matching name, only the first found is used.
                var method = methods.Find((m) => { return m.Name == (UPDATE_METHOD_PREFIX + field.Name); });

                if (method != null)
                {
                    // The handler must take no parameters and return void, otherwise
                    // CreateDelegate throws and Awake ends there.
                    var dlg = Delegate.CreateDelegate(typeof(Action), this, method) as Action;
                    OnUpdatedMethods[field.Name] = dlg;
                }
            }
        }

        protected virtual void OnModelSet()
        {
            //Nothing
        }

        protected virtual void OnModelDestroyed()
        {
            //Nothing
        }

        protected virtual void OnModelUpdated()
        {
            //Nothing
        }

        /// <summary>
        /// Names with no handler are skipped; a name repeated in the array runs its handler once
        /// per occurrence.
        /// </summary>
        void OnFieldsUpdated(string[] fields)
        {
            foreach (var field in fields)
            {
                if (OnUpdatedMethods.ContainsKey(field))
                    OnUpdatedMethods[field]();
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

        protected virtual void OnWireModel()
        {
            //Nothing
        }

        protected virtual void OnUnwireModel()
        {
            //Nothing
        }

        /// <summary>
        /// Without this, a model that outlives the component would keep calling into it through its
        /// event delegates.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (Model != null)
                UnwireModel();
        }
    }
}
