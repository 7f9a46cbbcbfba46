namespace telvivik.fluffyfall.game
{
    /// <summary>
    /// What the fluffy hit. The names are also the obstacles' tag names, and the numbers match
    /// MissionsAndAchievementsManager.DeathType, which GameManager casts this to (Ice has no death).
    /// </summary>
    public enum ObstacleType
    {
        Obstacle = 0,
        Laser = 1,
        Fire = 2,
        Ice = 3,
        Saw = 4,
        Lava = 5,
        Resistance = 6
    }
}
