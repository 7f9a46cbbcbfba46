using System.Collections.Generic;
using quarefen.tools.networking;
using UnityEngine;
using Xunit;

public class InternetConnectivityCheckerTests : EngineTest
{
	public override void Dispose()
	{
		Application.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
		base.Dispose();
	}

	[Fact]
	public void RaisesTheNewStateOnceWhenTheConnectionComesOrGoes()
	{
		var changes = new List<bool>();
		var checker = InternetConnectivityChecker.Instance;
		checker.OnConnectionStatusChanged += changes.Add;
		Engine.RunFor(0.1f);
		Assert.True(checker.IsConnectedToInternet);
		Assert.Empty(changes);

		Application.SetInternetReachability(NetworkReachability.NotReachable);
		Engine.RunFor(0.1f);
		Assert.False(checker.IsConnectedToInternet);
		Application.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
		Engine.RunFor(0.1f);

		Assert.Equal(new[] { false, true }, changes);
	}
}
