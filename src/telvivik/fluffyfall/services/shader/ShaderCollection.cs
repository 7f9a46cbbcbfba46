namespace telvivik.fluffyfall.services.shader
{
    /// <summary>
    /// The shader variant collections ShadersService warms up: one per part of the application.
    /// </summary>
    public enum ShaderCollection
    {
        game,
        menu,
        gatcha
    }
}
