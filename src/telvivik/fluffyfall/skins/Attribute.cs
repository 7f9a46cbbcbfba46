namespace telvivik.fluffyfall.skins
{
    /// <summary>
    /// A skin's perks. Some act on the skin being played (random, big, drunk...), the others on the
    /// whole collection as soon as one owned skin has them (Save.HasSkinAttribute).
    /// </summary>
    public enum Attribute
    {
        random,
        big,
        earlySpeedDown,
        earlySpeedUp,
        goldValueUp,
        goldProbaUp,
        goldProbaDown,
        drunk,
        bouncing,
        fragile,
        lavaResistant,
        iceResistant,
        retryChallengeForFree,
        ShinyLootProbaUp,
        freeRetryGatcha,
        timeBetweenMissionsDown,
        timeBetweenDailyRewardDown
    }
}
