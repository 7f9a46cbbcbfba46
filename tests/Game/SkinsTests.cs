/*
 * Draws from RandomSkinService over the catalogue GameTest starts empty, so a test controls
 * exactly which skins can come out. Repeated draws check that filtered skins never appear, and
 * that noDuplicates skips owned skins but still allows a shiny draw.
 */
using System.Collections.Generic;
using quarefen.core;
using telvivik.fluffyfall.services;
using telvivik.fluffyfall.skins;
using Xunit;

public class SkinsTests : GameTest
{
	/// <summary>
	/// forceShiny is passed as given, and its negation as the next argument.
	/// </summary>
	static Skin Draw(bool noDuplicates = false, bool forceShiny = false, List<Skin> excluded = null)
	{
		return Services.GetService<RandomSkinService>().PickRandomSkin(out _, noDuplicates, forceShiny, !forceShiny, excluded);
	}

	[Fact]
	public void GatchaNeverDrawsSpecialHiddenExcludedOrShinyOnlySkins()
	{
		var a = AddSkin("a");
		AddSkin("special", rarity: Rarity.Special);
		AddSkin("hidden").availableInGatcha = false;
		AddSkin("shinyOnly").onlyShinyInGatcha = true;
		var excluded = new List<Skin> { AddSkin("excluded") };

		// Only a passes every filter, so twenty draws must all return a.
		for (int i = 0; i < 20; i++)
			Assert.Same(a, Draw(excluded: excluded));
	}

	[Fact]
	public void NoDuplicatesSkipsOwnedSkinsButNotTheShinyOfAPlainOne()
	{
		var a = AddSkin("a");
		var b = AddSkin("b");
		// With a owned, noDuplicates leaves only b.
		Save.AddSkin(a, false);

		for (int i = 0; i < 20; i++)
			Assert.Same(b, Draw(noDuplicates: true));
		Save.AddSkin(b, false);
		// With both owned, a plain draw without duplicates returns null, but a forced shiny one
		// still finds a skin.
		Assert.Null(Draw(noDuplicates: true));
		Assert.NotNull(Draw(noDuplicates: true, forceShiny: true));
	}
}
