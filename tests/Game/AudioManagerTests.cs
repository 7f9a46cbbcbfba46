/*
 * Tests that the save's sound settings reach the mixer groups as volume parameters, and that a
 * rewarded ad silences music only while it is displayed. Fresh AudioMixerGroups are given to the
 * manager. Level fails the test if a parameter was never set.
 */
using quarefen.core;
using telvivik.fluffyfall.ads;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.services.save;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class AudioManagerTests : AdsSceneTest
{
	static float Level(AudioMixerGroup group, string parameter)
	{
		Assert.True(group.audioMixer.GetFloat(parameter, out float value), parameter + " never set");
		return value;
	}

	[Fact]
	public void TheSettingsLevelsReachTheMixersAndAnAdSilencesThemWhileItShows()
	{
		var settings = Services.GetService<SaveService>().Global.content.settings;
		// The settings belong to the process-wide save, so the originals are put back in finally.
		var (music, fx) = (settings.MusicLevel, settings.FxLevel);
		var audio = AudioManager.Instance;
		audio.MusicAudioMixerGroup = new AudioMixerGroup();
		audio.FxAudioMixerGroup = new AudioMixerGroup();
		audio.inGameFxAudioMixerGroup = new AudioMixerGroup();
		try
		{
			settings.MusicLevel = Settings.SoundLevel.low;
			audio.Init();
			Assert.Equal(-40f, Level(audio.MusicAudioMixerGroup, "MusicVolume"));
			settings.FxLevel = Settings.SoundLevel.off;
			// Changing FxLevel to off after Init already gives -80, without another Init.
			Assert.Equal(-80f, Level(audio.FxAudioMixerGroup, "FxVolume"));

			float musicDuringAd = 0;
			AdsManager.Instance.OnAdDisplayed += () => musicDuringAd = Level(audio.MusicAudioMixerGroup, "MusicVolume");
			AdsManager.Instance.ShowRewardedAd(r => { }, AdsVideoEnum.endgame_earn_gold);
			Engine.Step();
			// Music reads -80 while the ad is displayed and is back at the low level, -40, once
			// the ad is over.
			Assert.Equal(-80f, musicDuringAd);
			Assert.Equal(-40f, Level(audio.MusicAudioMixerGroup, "MusicVolume"));
		}
		finally { settings.MusicLevel = music; settings.FxLevel = fx; }
	}
}
