using System.Collections.Generic;
using System.Linq;
using quarefen.core;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.services;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.themes;
using UnityEngine;
using Xunit;
using Attribute = telvivik.fluffyfall.skins.Attribute;

public class SkinsTests : GameTest
{
	[Fact]
	public void CatalogueFindsSkinsByGuidAndTheme()
	{
		var other = (ThemeId)1;
		var a = AddSkin("a");
		var b = AddSkin("b", other);
		var c = AddSkin("c");

		Assert.Same(b, catalogue["b"]);
		Assert.Null(catalogue["zz"]);
		Assert.Equal(new[] { a, c }, catalogue[ThemeId.Color]);
		Assert.Equal(new[] { b }, catalogue[other]);
	}

	[Fact]
	public void ARandomSkinIsNeverARandomOne()
	{
		var a = AddSkin("a");
		AddSkin("r", attributes: Attribute.random);

		for (int i = 0; i < 20; i++)
			Assert.Same(a, catalogue.GetRandomSkin());
	}

	[Fact]
	public void StoreScoreKeepsOnlyABeatenBestScoreAndReportsIt()
	{
		DataManager.Instance.AuthenticateUser((success, error, message) => { });

		DataManager.Instance.StoreScore(12.7f);
		DataManager.Instance.StoreScore(5f);

		Assert.Equal(12, Save.BestScore);
		Assert.Equal(new KeyValuePair<string, long>(SocialData.LeaderboardID, 12), Social.ReportedScores.Last());
	}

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

		for (int i = 0; i < 20; i++)
			Assert.Same(a, Draw(excluded: excluded));
	}

	[Fact]
	public void NoDuplicatesSkipsOwnedSkinsButNotTheShinyOfAPlainOne()
	{
		var a = AddSkin("a");
		var b = AddSkin("b");
		Save.AddSkin(a, false);

		for (int i = 0; i < 20; i++)
			Assert.Same(b, Draw(noDuplicates: true));
		Save.AddSkin(b, false);
		Assert.Null(Draw(noDuplicates: true));
		Assert.NotNull(Draw(noDuplicates: true, forceShiny: true));
	}
}
