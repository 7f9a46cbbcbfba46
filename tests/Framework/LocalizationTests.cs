/*
 * Tests of the localization service's language loading and the game's Arabic plural rule. Texts
 * pre-fills the "eng" catalog, so LoadLanguage finds that language already loaded.
 */
using System.Globalization;
using System.Linq;
using NGettext;
using NGettext.Plural;
using quarefen.localization;
using Xunit;

public class LocalizationTests : EngineTest
{
	public enum Language { eng }

	public class Texts : LocalizationServiceGeneric<Language>
	{
		public Texts() { catalogs["eng"] = new Catalog(); }
	}

	[Fact]
	public void LoadingALoadedLanguageStillAnswers()
	{
		int answers = 0;
		// Even with the catalog present, the callback must run exactly once.
		new Texts().LoadLanguage(Language.eng, () => answers++);

		Assert.Equal(1, answers);
	}

	[Fact]
	public void ArabicPluralFormsFollowTheLastTwoDigits()
	{
		// The game's own copy of the rule generator, beside the package's.
		var type = typeof(LocalizationServiceBase).Assembly.GetType("NGettext.Plural.DefaultPluralRuleGenerator");
		var rule = ((IPluralRuleGenerator)System.Activator.CreateInstance(type)).CreateRule(new CultureInfo("ar"));

		// The form follows n mod 100: 2 gives 2, 105 gives 5 (3–10, form 3), 111 gives 11 (11–99,
		// form 4), 200 gives 0 (form 5).
		Assert.Equal(new[] { 2, 3, 4, 5 }, new long[] { 2, 105, 111, 200 }.Select(n => rule.Evaluate(n)));
	}
}
