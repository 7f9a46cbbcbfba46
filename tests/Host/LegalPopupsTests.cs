using Xunit;

/// <summary>The splash's legal popups, shown where the global data says they are not accepted yet.</summary>
public class LegalPopupsTests : HostTest
{
	[Fact]
	public void TheSplashWaitsForTheEulaNotAcceptedYetThenGoesOnAndKeepsItAccepted()
	{
		Launch("wait 8\n");
		SavedGlobal(global => global.isEULAAccepted = false);

		var shown = Launch("wait 8\nstate\nbuttons\npress consentPopup/acceptButton\nwait 8\nstate\n");

		Assert.Contains("  state Splash;", shown);
		Assert.Contains("[consentPopup/acceptButton]", shown);
		Assert.Contains("CHANGED STATE FROM LEGALSTEP TO INITADS", shown.Substring(shown.IndexOf("> press consentPopup/acceptButton")));
		Assert.Contains("  state Game;", shown);
		Assert.True(SavedGlobal().isEULAAccepted);
	}
}
