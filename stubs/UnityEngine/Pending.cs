// Stand-in for Unity's Collider, until the physics components land.
namespace UnityEngine { public class Collider : Component { } }
namespace UnityEngine { public class Collision { } public class Texture : Object { } public class RenderTexture : Texture { } }
