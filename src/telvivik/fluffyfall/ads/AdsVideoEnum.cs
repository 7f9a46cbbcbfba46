namespace telvivik.fluffyfall.ads
{
	/// <summary>
	/// The places an ad is shown from. Each name is sent as is to the ad network as the ad's
	/// location, and locations coming back are parsed by name.
	/// </summary>
	public enum AdsVideoEnum
	{
		interstitial_game_lost,
		ingame_revive,
		endgame_earn_gold,
		endgame_new_mission,
		endgame_replace_mission,
		mission_double_reward,
		lucky_wheel_double_reward,
		calendar_double_reward,
		mainmenu_gold_to_gatcha,
		gatcha_replace_fluffy,
		challenge_retry,
		double_challenge_reward
	}
}
