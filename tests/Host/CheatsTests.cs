using Xunit;

/// <summary>The cheats of a development build, on the main menu of a later launch.</summary>
public class CheatsTests : HostTest
{
	[Fact]
	public void SpaceAndThreeFingersAddAndSaveGoldInADebugBuildOnly()
	{
		FirstLaunch();

		var debug = Launch("wait 8\ntexts\nkey space\ntap 540 960 3\n", "--debug");
		var release = Launch("wait 8\ntexts\nkey space\n");

		Assert.Contains("Gold: 20 G", debug);
		Assert.Contains("CHEAT : ADD 100 GOLDS SAVED : True", debug);
		Assert.Contains("Gold: 220 G", release);
		Assert.DoesNotContain("CHEAT", release);
		Assert.Contains("[Gold won, 0]", release);
	}
}
