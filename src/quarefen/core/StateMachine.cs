/*
 * Drives a Unity behaviour's physics, mouse, update and render callbacks from the value of a State
 * type. It does this by binding each callback to methods found by name through reflection. Each
 * callback has three delegate slots: one for the current state, a Default_ one used when the
 * current state has no method, and an AnyState_ one that runs alongside it. OnEnable binds the
 * Default and AnyState slots. Each SetState that changes the value records the previous state and
 * raises OnStateChange. OnChangeState then runs the leaving state's exit handlers, rebinds every
 * current-state slot, and runs the transition and enter handlers, while the Unity message methods
 * just forward to whatever is bound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace quarefen.core
{
    /// <summary>
    /// Each State value's ToString() becomes a method-name prefix joined to the callback name by an
    /// underscore, matched case-insensitively, so a value Idle makes the component look for
    /// Idle_Update, Idle_EnterState, Idle_OnTriggerEnter and so on.
    /// </summary>
    public class StateMachine<State> : KiloBehaviour where State : struct, IConvertible
    {
        /// <summary>
        /// These prefixes give the method names Default_Update and AnyState_Update. They are
        /// mutable statics with one copy per closed StateMachine&lt;State&gt;, and they are read
        /// only at the next OnEnable or state change.
        /// </summary>
        public static string DEFAULT_STATE = "Default";
        public static string ANY_STATE = "AnyState";
        
        /// <summary>
        /// All slots start as no-ops, so Unity messages that arrive before OnEnable or before the
        /// first state change call something harmless. Until the first change, the current-state
        /// slots stay these no-ops rather than the Default ones.
        /// </summary>
        Action FixedUpdateDelegate = delegate { };
        Action DefaultFixedUpdateDelegate = delegate { };
        Action AnyFixedUpdateDelegate = delegate { };

        Action<Collider> OnTriggerEnterDelegate = delegate { };
        Action<Collider> DefaultOnTriggerEnterDelegate = delegate { };
        Action<Collider> AnyOnTriggerEnterDelegate = delegate { };

        Action<Collider> OnTriggerStayDelegate = delegate { };
        Action<Collider> DefaultOnTriggerStayDelegate = delegate { };
        Action<Collider> AnyOnTriggerStayDelegate = delegate { };

        Action<Collider> OnTriggerExitDelegate = delegate { };
        Action<Collider> DefaultOnTriggerExitDelegate = delegate { };
        Action<Collider> AnyOnTriggerExitDelegate = delegate { };

        Action<Collision> OnCollisionEnterDelegate = delegate { };
        Action<Collision> DefaultOnCollisionEnterDelegate = delegate { };
        Action<Collision> AnyOnCollisionEnterDelegate = delegate { };

        Action<Collision> OnCollisionStayDelegate = delegate { };
        Action<Collision> DefaultOnCollisionStayDelegate = delegate { };
        Action<Collision> AnyOnCollisionStayDelegate = delegate { };

        Action<Collision> OnCollisionExitDelegate = delegate { };
        Action<Collision> DefaultOnCollisionExitDelegate = delegate { };
        Action<Collision> AnyOnCollisionExitDelegate = delegate { };

        Action OnMouseEnterDelegate = delegate { };
        Action DefaultOnMouseEnterDelegate = delegate { };
        Action AnyOnMouseEnterDelegate = delegate { };

        Action OnMouseStayDelegate = delegate { };
        Action DefaultOnMouseStayDelegate = delegate { };
        Action AnyOnMouseStayDelegate = delegate { };


        Action OnMouseExitDelegate = delegate { };
        Action DefaultOnMouseExitDelegate = delegate { };
        Action AnyOnMouseExitDelegate = delegate { };


        /// <summary>
        /// Enter and exit slots are resolved with a null fallback, so after configuration they can
        /// be null. A state's EnterState method binds to either the Action slot or the
        /// Func&lt;IEnumerator&gt; slot, depending on whether it returns void or IEnumerator, never
        /// both.
        /// </summary>
        Action EnterStateDelegate = delegate { };
        Action DefaultEnterStateDelegate = delegate { };
        Action AnyEnterStateDelegate = delegate { };

        Action ExitStateDelegate = delegate { };
        Action DefaultExitStateDelegate = delegate { };
        Action AnyExitStateDelegate = delegate { };

        Func<IEnumerator> EnterStateCoroutine = delegate { return DoNothingCoroutine(); };
        Func<IEnumerator> DefaultEnterStateCoroutine = delegate { return DoNothingCoroutine(); };
        Func<IEnumerator> AnyEnterStateCoroutine = delegate { return DoNothingCoroutine(); };

        Func<IEnumerator> ExitStateCoroutine = delegate { return DoNothingCoroutine(); };
        Func<IEnumerator> DefaultExitStateCoroutine = delegate { return DoNothingCoroutine(); };
        Func<IEnumerator> AnyExitStateCoroutine = delegate { return DoNothingCoroutine(); };

        /// <summary>
        /// On each change with a previous state, these are bound to a method named
        /// &lt;Previous&gt;_&lt;Current&gt;_Transition, e.g. Idle_Run_Transition, with
        /// Default_&lt;Current&gt;_Transition as the fallback.
        /// </summary>
        Action TransitionDelegate = delegate { };
        Func<IEnumerator> TransitionCoroutine = delegate { return DoNothingCoroutine(); };

        Action UpdateDelegate = delegate { };
        Action DefaultUpdateDelegate = delegate { };
        Action AnyUpdateDelegate = delegate { };

        Action LateUpdateDelegate = delegate { };
        Action DefaultLateUpdateDelegate = delegate { };
        Action AnyLateUpdateDelegate = delegate { };

        Action OnWillRenderObjectDelegate = delegate { };
        Action DefaultOnWillRenderObjectDelegate = delegate { };
        Action AnyOnWillRenderObjectDelegate = delegate { };

        Action OnPreCullDelegate = delegate { };
        Action DefaultOnPreCullDelegate = delegate { };
        Action AnyOnPreCullDelegate = delegate { };

        Action OnBecameVisibleDelegate = delegate { };
        Action DefaultOnBecameVisibleDelegate = delegate { };
        Action AnyOnBecameVisibleDelegate = delegate { };

        Action OnPreRenderDelegate = delegate { };
        Action DefaultOnPreRenderDelegate = delegate { };
        Action AnyOnPreRenderDelegate = delegate { };

        Action OnRenderObjectDelegate = delegate { };
        Action DefaultOnRenderObjectDelegate = delegate { };
        Action AnyOnRenderObjectDelegate = delegate { };

        Action OnPostRenderDelegate = delegate { };
        Action DefaultOnPostRenderDelegate = delegate { };
        Action AnyOnPostRenderDelegate = delegate { };

        Action<RenderTexture, RenderTexture> OnRenderImageDelegate = delegate { };
        Action<RenderTexture, RenderTexture> DefaultOnRenderImageDelegate = delegate { };
        Action<RenderTexture, RenderTexture> AnyOnRenderImageDelegate = delegate { };

        Action OnDrawGizmosDelegate = delegate { };
        Action DefaultOnDrawGizmosDelegate = delegate { };
        Action AnyOnDrawGizmosDelegate = delegate { };


        /// <summary>
        /// Nullable so the machine can have no state at all; both stay null until the first
        /// SetState.
        /// </summary>
        State? currentState;
        State? previousState;

        /// <summary>
        /// Static no-op fallbacks handed to GetDelegate, one per delegate shape, so the Default and
        /// AnyState callback slots always end up non-null.
        /// </summary>
        public static void DoNothing() { }
        public static void DoNothingCollider(Collider c) { }
        public static void DoNothingCollision(Collision c) { }
        public static void DoNothingRenderImage(RenderTexture src, RenderTexture dest) { }
        /// <summary>
        /// Yields nothing, so a coroutine started from it finishes immediately.
        /// </summary>
        public static IEnumerator DoNothingCoroutine() { yield break; }

        /// <summary>
        /// Rebinds the Default and AnyState handlers each time the component is enabled, then calls
        /// the OnEnabled hook. A subclass should override OnEnabled rather than declare its own
        /// OnEnable, which would hide this one. A state set earlier, e.g. from Awake, which Unity
        /// calls before OnEnable, gets the no-op initializers as its fallbacks instead of the
        /// Default_ methods.
        /// </summary>
        public void OnEnable()
        {
            ConfigureDefaultState();
            ConfigureAnyState();
            OnEnabled();

        }

        /// <summary>
        /// Runs after both handler sets are bound, so an initial state set here gets real Default_
        /// fallbacks.
        /// </summary>
        protected virtual void OnEnabled()
        {
        }

        public State? PreviousState { get { return previousState; } }
        /// <summary>
        /// The protected setter goes through SetState, so assigning it runs the whole change
        /// sequence.
        /// </summary>
        public State? CurrentState { get { return currentState; } protected set { SetState(value); } }

        /// <summary>
        /// Raised after both state fields are updated but before any exit, transition or enter
        /// handler runs.
        /// </summary>
        public event Action<State, State> OnStateChange;

        /// <summary>
        /// Nullable Equals treats two nulls, or two equal values, as the same, so setting the
        /// current state again returns early and runs no handlers. Because currentState already
        /// holds the new value when handlers run, the leaving state's ExitState sees itself as
        /// PreviousState. Calling SetState from inside a handler completes the nested change before
        /// the outer change's remaining handlers run.
        /// </summary>
        protected virtual void SetState(State? s)
        {
            if (s.Equals(currentState)) return;

            Kilogger.Info("STATE MACHINE " + GetType().Name + " :: CHANGED STATE FROM " + currentState.ToString().ToUpper() + " TO " + s.ToString().ToUpper());
            previousState = currentState;
            currentState = s;

            // A null old or new value is passed as default(State), so the first change from no
            // state reports default(State) as the old value.
            if (OnStateChange != null)
            {
                State oldState = default(State);
                State newState = default(State);

                if (previousState != null)
                {
                    oldState = (State)previousState;
                }
                if (currentState != null)
                {
                    newState = (State)currentState;
                }
                OnStateChange(oldState, newState);

            }
            // Called after the event, so listeners act before the old state's exit handlers run.
            OnChangeState();

        }

        /// <summary>
        /// Binds the Default_&lt;Callback&gt; methods. Callbacks without one fall back to the
        /// static no-ops, but enter and exit fall back to null, so OnChangeState can tell that no
        /// Default handler exists.
        /// </summary>
        void ConfigureDefaultState()
        {
            DefaultFixedUpdateDelegate = GetDelegate<Action>(DEFAULT_STATE, "FixedUpdate", DoNothing);
            DefaultOnTriggerEnterDelegate = GetDelegate<Action<Collider>>(DEFAULT_STATE, "OnTriggerEnter", DoNothingCollider);
            DefaultOnTriggerStayDelegate = GetDelegate<Action<Collider>>(DEFAULT_STATE, "OnTriggerStay", DoNothingCollider);
            DefaultOnTriggerExitDelegate = GetDelegate<Action<Collider>>(DEFAULT_STATE, "OnTriggerExit", DoNothingCollider);
            DefaultOnCollisionEnterDelegate = GetDelegate<Action<Collision>>(DEFAULT_STATE, "OnCollisionEnter", DoNothingCollision);
            DefaultOnCollisionStayDelegate = GetDelegate<Action<Collision>>(DEFAULT_STATE, "OnCollisionStay", DoNothingCollision);
            DefaultOnCollisionExitDelegate = GetDelegate<Action<Collision>>(DEFAULT_STATE, "OnCollisionExit", DoNothingCollision);
            DefaultOnMouseEnterDelegate = GetDelegate<Action>(DEFAULT_STATE, "OnMouseEnter", DoNothing);
            DefaultOnMouseStayDelegate = GetDelegate<Action>(DEFAULT_STATE, "OnMouseStay", DoNothing);
            DefaultOnMouseExitDelegate = GetDelegate<Action>(DEFAULT_STATE, "OnMouseExit", DoNothing);
            DefaultEnterStateDelegate = GetDelegate<Action>(DEFAULT_STATE, "EnterState", null);
            DefaultExitStateDelegate = GetDelegate<Action>(DEFAULT_STATE, "ExitState", null);
            DefaultEnterStateCoroutine = GetDelegate<Func<IEnumerator>>(DEFAULT_STATE, "EnterState", null);
            DefaultExitStateCoroutine = GetDelegate<Func<IEnumerator>>(DEFAULT_STATE, "ExitState", null);
            DefaultUpdateDelegate = GetDelegate<Action>(DEFAULT_STATE, "Update", DoNothing);
            DefaultLateUpdateDelegate = GetDelegate<Action>(DEFAULT_STATE, "LateUpdate", DoNothing);
            DefaultOnWillRenderObjectDelegate = GetDelegate<Action>(DEFAULT_STATE, "OnWillRenderObject", DoNothing);
            DefaultOnPreCullDelegate = GetDelegate<Action>(DEFAULT_STATE, "OnPreCull", DoNothing);
            DefaultOnBecameVisibleDelegate = GetDelegate<Action>(DEFAULT_STATE, "OnBecameVisible", DoNothing);
            DefaultOnPreRenderDelegate = GetDelegate<Action>(DEFAULT_STATE, "OnPreRender", DoNothing);
            DefaultOnRenderObjectDelegate = GetDelegate<Action>(DEFAULT_STATE, "OnRenderObject", DoNothing);
            DefaultOnPostRenderDelegate = GetDelegate<Action>(DEFAULT_STATE, "OnPostRender", DoNothing);
            DefaultOnRenderImageDelegate = GetDelegate<Action<RenderTexture, RenderTexture>>(DEFAULT_STATE, "OnRenderImage", DoNothingRenderImage);
            DefaultOnDrawGizmosDelegate = GetDelegate<Action>(DEFAULT_STATE, "OnDrawGizmos", DoNothing);
        }

        /// <summary>
        /// Same lookup as ConfigureDefaultState, but for AnyState_ methods, which run on every
        /// callback whatever the state is.
        /// </summary>
        void ConfigureAnyState()
        {
            AnyFixedUpdateDelegate = GetDelegate<Action>(ANY_STATE, "FixedUpdate", DoNothing);
            AnyOnTriggerEnterDelegate = GetDelegate<Action<Collider>>(ANY_STATE, "OnTriggerEnter", DoNothingCollider);
            AnyOnTriggerStayDelegate = GetDelegate<Action<Collider>>(ANY_STATE, "OnTriggerStay", DoNothingCollider);
            AnyOnTriggerExitDelegate = GetDelegate<Action<Collider>>(ANY_STATE, "OnTriggerExit", DoNothingCollider);
            AnyOnCollisionEnterDelegate = GetDelegate<Action<Collision>>(ANY_STATE, "OnCollisionEnter", DoNothingCollision);
            AnyOnCollisionStayDelegate = GetDelegate<Action<Collision>>(ANY_STATE, "OnCollisionStay", DoNothingCollision);
            AnyOnCollisionExitDelegate = GetDelegate<Action<Collision>>(ANY_STATE, "OnCollisionExit", DoNothingCollision);
            AnyOnMouseEnterDelegate = GetDelegate<Action>(ANY_STATE, "OnMouseEnter", DoNothing);
            AnyOnMouseStayDelegate = GetDelegate<Action>(ANY_STATE, "OnMouseStay", DoNothing);
            AnyOnMouseExitDelegate = GetDelegate<Action>(ANY_STATE, "OnMouseExit", DoNothing);
            AnyEnterStateDelegate = GetDelegate<Action>(ANY_STATE, "EnterState", null);
            AnyExitStateDelegate = GetDelegate<Action>(ANY_STATE, "ExitState", null);
            AnyEnterStateCoroutine = GetDelegate<Func<IEnumerator>>(ANY_STATE, "EnterState", null);
            AnyExitStateCoroutine = GetDelegate<Func<IEnumerator>>(ANY_STATE, "ExitState", null);
            AnyUpdateDelegate = GetDelegate<Action>(ANY_STATE, "Update", DoNothing);
            AnyLateUpdateDelegate = GetDelegate<Action>(ANY_STATE, "LateUpdate", DoNothing);
            AnyOnWillRenderObjectDelegate = GetDelegate<Action>(ANY_STATE, "OnWillRenderObject", DoNothing);
            AnyOnPreCullDelegate = GetDelegate<Action>(ANY_STATE, "OnPreCull", DoNothing);
            AnyOnBecameVisibleDelegate = GetDelegate<Action>(ANY_STATE, "OnBecameVisible", DoNothing);
            AnyOnPreRenderDelegate = GetDelegate<Action>(ANY_STATE, "OnPreRender", DoNothing);
            AnyOnRenderObjectDelegate = GetDelegate<Action>(ANY_STATE, "OnRenderObject", DoNothing);
            AnyOnPostRenderDelegate = GetDelegate<Action>(ANY_STATE, "OnPostRender", DoNothing);
            AnyOnRenderImageDelegate = GetDelegate<Action<RenderTexture, RenderTexture>>(ANY_STATE, "OnRenderImage", DoNothingRenderImage);
            AnyOnDrawGizmosDelegate = GetDelegate<Action>(ANY_STATE, "OnDrawGizmos", DoNothing);
        }

        /// <summary>
        /// The exit handlers run first because the exit slots still hold the leaving state's
        /// bindings until the rebinding below replaces them. Each change performs 24 reflection
        /// lookups, or 28 when there is a previous state.
        /// </summary>
        void OnChangeState()
        {
            // StartCoroutine runs a coroutine up to its first yield immediately, so on exit the
            // coroutine's first part runs before the plain delegate; on entry the order is
            // reversed. On the very first change these slots still hold the no-op initializers, so
            // no Default exit runs.
            if (ExitStateCoroutine != null) StartCoroutine(ExitStateCoroutine());
            if (ExitStateDelegate != null) ExitStateDelegate();

            // The AnyState exit handlers follow the state's own exit handlers on every change.
            if (AnyExitStateCoroutine != null) StartCoroutine(AnyExitStateCoroutine());
            if (AnyExitStateDelegate != null) AnyExitStateDelegate();



            // Each slot takes the new state's method or else the Default_ delegate bound in
            // OnEnable. Since those are never null, the callback methods below invoke the slots
            // without null checks. For example, Run with no Run_FixedUpdate gets
            // DefaultFixedUpdateDelegate.
            FixedUpdateDelegate = GetDelegate(currentState.ToString(), "FixedUpdate", DefaultFixedUpdateDelegate);
            OnTriggerEnterDelegate = GetDelegate(currentState.ToString(), "OnTriggerEnter", DefaultOnTriggerEnterDelegate);
            OnTriggerStayDelegate = GetDelegate(currentState.ToString(), "OnTriggerStay", DefaultOnTriggerStayDelegate);
            OnTriggerExitDelegate = GetDelegate(currentState.ToString(), "OnTriggerExit", DefaultOnTriggerExitDelegate);
            OnCollisionEnterDelegate = GetDelegate(currentState.ToString(), "OnCollisionEnter", DefaultOnCollisionEnterDelegate);
            OnCollisionStayDelegate = GetDelegate(currentState.ToString(), "OnCollisionStay", DefaultOnCollisionStayDelegate);
            OnCollisionExitDelegate = GetDelegate(currentState.ToString(), "OnCollisionExit", DefaultOnCollisionExitDelegate);
            OnMouseEnterDelegate = GetDelegate(currentState.ToString(), "OnMouseEnter", DefaultOnMouseEnterDelegate);
            OnMouseStayDelegate = GetDelegate(currentState.ToString(), "OnMouseStay", DefaultOnMouseStayDelegate);
            OnMouseExitDelegate = GetDelegate(currentState.ToString(), "OnMouseExit", DefaultOnMouseExitDelegate);
            // The null fallback lets the checks below see whether the new state defines EnterState
            // or ExitState in either shape.
            EnterStateDelegate = GetDelegate<Action>(currentState.ToString(), "EnterState", null);
            ExitStateDelegate = GetDelegate<Action>(currentState.ToString(), "ExitState", null);
            EnterStateCoroutine = GetDelegate<Func<IEnumerator>>(currentState.ToString(), "EnterState", null);
            ExitStateCoroutine = GetDelegate<Func<IEnumerator>>(currentState.ToString(), "ExitState", null);


            // With no previous state, this lookup is skipped and the transition slots keep what
            // they already hold, which are the no-op initializers on the first change. For
            // example, a change from Idle to Run looks for Idle_Run_Transition, then
            // Default_Run_Transition.
            if (previousState != null)
            {
                TransitionDelegate = GetDelegate<Action>(previousState.ToString() + "_" + currentState.ToString(), "Transition", null);
                TransitionCoroutine = GetDelegate<Func<IEnumerator>>(previousState.ToString() + "_" + currentState.ToString(), "Transition", null);

                Action transitionDelegateFromDefault = GetDelegate<Action>(StateMachine<State>.DEFAULT_STATE + "_" + currentState.ToString(), "Transition", null);
                Func<IEnumerator> transitionCoroutineFromDefault = GetDelegate<Func<IEnumerator>>(StateMachine<State>.DEFAULT_STATE + "_" + currentState.ToString(), "Transition", null);

                // The Default transition is used only when neither shape of the specific
                // transition exists; it may itself be null, which the invocation guards below
                // handle.
                if (TransitionDelegate == null && TransitionCoroutine == null)
                {
                    TransitionCoroutine = transitionCoroutineFromDefault;
                    TransitionDelegate = transitionDelegateFromDefault;
                }
            }

            // The Default_ EnterState is used only when the state defines neither shape. A state
            // with its own void EnterState therefore keeps the coroutine slot null rather than
            // also running a Default coroutine.
            if (EnterStateDelegate == null && EnterStateCoroutine == null)
            {
                EnterStateCoroutine = DefaultEnterStateCoroutine;
                EnterStateDelegate = DefaultEnterStateDelegate;
            }

            // Bound now but used at the next change, when this state is the one being left.
            if (ExitStateCoroutine == null && ExitStateDelegate == null)
            {
                ExitStateDelegate = DefaultExitStateDelegate;
                ExitStateCoroutine = DefaultExitStateCoroutine;
            }

            UpdateDelegate = GetDelegate(currentState.ToString(), "Update", DefaultUpdateDelegate);
            LateUpdateDelegate = GetDelegate(currentState.ToString(), "LateUpdate", DefaultLateUpdateDelegate);
            OnWillRenderObjectDelegate = GetDelegate(currentState.ToString(), "OnWillRenderObject", DefaultOnWillRenderObjectDelegate);
            OnPreCullDelegate = GetDelegate(currentState.ToString(), "OnPreCull", DefaultOnPreCullDelegate);
            OnBecameVisibleDelegate = GetDelegate(currentState.ToString(), "OnBecameVisible", DefaultOnBecameVisibleDelegate);
            OnPreRenderDelegate = GetDelegate(currentState.ToString(), "OnPreRender", DefaultOnPreRenderDelegate);
            OnRenderObjectDelegate = GetDelegate(currentState.ToString(), "OnRenderObject", DefaultOnRenderObjectDelegate);
            OnPostRenderDelegate = GetDelegate(currentState.ToString(), "OnPostRender", DefaultOnPostRenderDelegate);
            OnRenderImageDelegate = GetDelegate(currentState.ToString(), "OnRenderImage", DefaultOnRenderImageDelegate);
            OnDrawGizmosDelegate = GetDelegate(currentState.ToString(), "OnDrawGizmos", DefaultOnDrawGizmosDelegate);

            // Order on entry: the transition, then the new state's EnterState, then AnyState's,
            // with each plain delegate running before its coroutine.
            if (TransitionDelegate != null) TransitionDelegate();
            if (TransitionCoroutine != null) StartCoroutine(TransitionCoroutine());

            if (EnterStateDelegate != null) EnterStateDelegate();
            if (EnterStateCoroutine != null) StartCoroutine(EnterStateCoroutine());

            if (AnyEnterStateDelegate != null) AnyEnterStateDelegate();
            if (AnyEnterStateCoroutine != null) StartCoroutine(AnyEnterStateCoroutine());

        }

        /// <summary>
        /// Looks up &lt;prefix&gt;_&lt;suffix&gt; on the runtime type, ignoring case and accepting
        /// public or non-public instance methods, and binds it to this instance as T. If no method
        /// exists, or its signature does not fit T, CreateDelegate throws, the exception is
        /// swallowed and defaultMethod is returned. This is how the Action and
        /// Func&lt;IEnumerator&gt; lookups for the same name each succeed or fail by return type.
        /// GetMethod does not return private methods declared on a base class of the runtime type.
        /// Two methods whose names match ignoring case make GetMethod throw AmbiguousMatchException
        /// outside the try.
        /// </summary>
        T GetDelegate<T>(string methodPrefix, string methodSuffix, T defaultMethod) where T : class
        {
            string methodName = methodPrefix + "_" + methodSuffix;
            
            var methodInfo = GetType().GetMethod(methodName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);

            if (methodInfo != null)
            {
                try
                {
                    return Delegate.CreateDelegate(typeof(T), this, methodInfo) as T;
                }
                catch (Exception)
                {
                }
            }

            return defaultMethod;
        }

        /// <summary>
        /// Each Unity message handler runs the AnyState handler first, then the current state's own
        /// handler or its Default fallback.
        /// </summary>
        void FixedUpdate()
        {
            AnyFixedUpdateDelegate();
            FixedUpdateDelegate();
        }

        void OnTriggerEnter(Collider other)
        {
            AnyOnTriggerEnterDelegate(other);
            OnTriggerEnterDelegate(other);
        }

        void OnTriggerStay(Collider other)
        {
            AnyOnTriggerStayDelegate(other);
            OnTriggerStayDelegate(other);
        }

        void OnTriggerExit(Collider other)
        {
            AnyOnTriggerExitDelegate(other);
            OnTriggerExitDelegate(other);
        }

        void OnCollisionEnter(Collision other)
        {
            AnyOnCollisionEnterDelegate(other);
            OnCollisionEnterDelegate(other);
        }

        void OnCollisionStay(Collision other)
        {
            AnyOnCollisionStayDelegate(other);
            OnCollisionStayDelegate(other);

        }

        /// <summary>
        /// Here the state's handler runs before the AnyState one, the reverse of the other
        /// callbacks.
        /// </summary>
        void OnCollisionExit(Collision other)
        {
            OnCollisionExitDelegate(other);
            AnyOnCollisionExitDelegate(other);
        }

        void OnMouseEnter()
        {
            AnyOnMouseEnterDelegate();
            OnMouseEnterDelegate();
        }

        void OnMouseStay()
        {
            AnyOnMouseStayDelegate();
            OnMouseStayDelegate();
        }

        void OnMouseExit()
        {
            AnyOnMouseExitDelegate();
            OnMouseExitDelegate();
        }

        /// <summary>
        /// Before any state is set, only AnyState_Update has an effect, because UpdateDelegate
        /// still holds its no-op initializer.
        /// </summary>
        void Update()
        {
            AnyUpdateDelegate();
            UpdateDelegate();
        }

        void LateUpdate()
        {
            AnyLateUpdateDelegate();
            LateUpdateDelegate();
        }

        void OnWillRenderObject()
        {
            AnyOnWillRenderObjectDelegate();
            OnWillRenderObjectDelegate();
        }

        void OnPreCull()
        {
            AnyOnPreCullDelegate();
            OnPreCullDelegate();
        }

        void OnBecameVisible()
        {
            AnyOnBecameVisibleDelegate();
            OnBecameVisibleDelegate();
        }

        void OnPreRender()
        {
            AnyOnPreRenderDelegate();
            OnPreRenderDelegate();
        }

        void OnRenderObject()
        {
            AnyOnRenderObjectDelegate();
            OnRenderObjectDelegate();
        }

        void OnPostRender()
        {
            AnyOnPostRenderDelegate();
            OnPostRenderDelegate();
        }

        /// <summary>
        /// Both delegates receive the same src and dest, and anything written to dest is left
        /// entirely to them.
        /// </summary>
        void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            AnyOnRenderImageDelegate(src, dest);
            OnRenderImageDelegate(src, dest);
        }

        /// <summary>
        /// Current-state slots are rebound only on a state change. Re-enabling refreshes the
        /// Default and AnyState slots, but this slot keeps the delegate captured at the last
        /// change.
        /// </summary>
        void OnDrawGizmos()
        {
            AnyOnDrawGizmosDelegate();
            OnDrawGizmosDelegate();
        }


    }
}
