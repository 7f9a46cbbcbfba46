/*
 * Tests of StateMachine's binding of handlers by method name. State_Event methods run for their
 * state. An AnyState_ handler runs first in every state. The Default_ handler runs only when the
 * current state has none of its own. An EnterState written as a coroutine runs up to its first
 * yield at once.
 */
using System.Collections;
using System.Collections.Generic;
using quarefen.core;
using UnityEngine;
using Xunit;

public class StateMachineTests : EngineTest
{
	public enum Phase { Idle, Run, Slow }

	public class Machine : StateMachine<Phase>
	{
		public readonly List<string> calls = new List<string>();
		public void Go(Phase p) { SetState(p); }
		void Idle_ExitState() { calls.Add("exit Idle"); }
		void Run_EnterState() { calls.Add("enter Run"); }
		void Run_Update() { calls.Add("update Run"); }
		void Run_OnCollisionStay(Collision c) { calls.Add("stay Run"); }
		void Default_OnCollisionStay(Collision c) { calls.Add("stay Default"); }
		void AnyState_OnCollisionStay(Collision c) { calls.Add("stay Any"); }
		IEnumerator Slow_EnterState()
		{
			calls.Add("enter Slow");
			yield return new WaitForSeconds(1f);
			calls.Add("entered Slow");
		}
	}

	/// <summary>
	/// Enters Idle, steps once, then clears the log, so each test sees only the calls it causes.
	/// </summary>
	Machine Create()
	{
		var m = new GameObject("machine").AddComponent<Machine>();
		m.Go(Phase.Idle);
		Engine.Step();
		m.calls.Clear();
		return m;
	}

	[Fact]
	public void HandlersAreBoundByStateNameAndExitRunsBeforeEnter()
	{
		var m = Create();
		m.Go(Phase.Run);
		Engine.Step();

		// Leaving Idle runs its exit before Run's enter, and the Step then delivers Run_Update.
		Assert.Equal(new[] { "exit Idle", "enter Run", "update Run" }, m.calls);
	}

	[Fact]
	public void CollisionStayReachesTheStateTheDefaultAndTheAnyStateHandlers()
	{
		var m = Create();
		m.gameObject.SendMessage("OnCollisionStay", new Collision(null, Vector3.zero));
		m.Go(Phase.Run);
		m.gameObject.SendMessage("OnCollisionStay", new Collision(null, Vector3.zero));

		// In Idle, which has no collision handler, Any then Default run. In Run, Any then Run's
		// own handler run, and Default does not.
		Assert.Equal(new[] { "stay Any", "stay Default", "exit Idle", "enter Run", "stay Any", "stay Run" }, m.calls);
	}

	[Fact]
	public void CoroutineFormEnterRunsUntilItsFirstYieldThenResumes()
	{
		var m = Create();
		m.Go(Phase.Slow);
		// SetState runs the coroutine up to its WaitForSeconds. Running past one second resumes
		// it.
		Assert.Contains("enter Slow", m.calls);
		Assert.DoesNotContain("entered Slow", m.calls);

		Engine.RunFor(1.1f);

		Assert.Contains("entered Slow", m.calls);
	}
}
