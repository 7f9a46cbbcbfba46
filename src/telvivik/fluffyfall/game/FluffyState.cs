namespace telvivik.fluffyfall.game
{
    /// <summary>
    /// FluffyManager's states: Idle (no control) and Controlled (the player steers the fall).
    /// </summary>
    public enum FluffyState
    {
        Idle,
        Controlled
    }
}
