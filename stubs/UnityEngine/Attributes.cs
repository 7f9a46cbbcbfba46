// Stand-in for Unity's serialization and inspector attributes put on the game's fields and classes.
// They only mark code; RequireComponent names the component the engine adds alongside.
using System;

namespace UnityEngine
{
	public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public abstract class PropertyAttribute : Attribute { }
	public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	public sealed class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
	public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
	public sealed class SpaceAttribute : PropertyAttribute { }
	public sealed class MultilineAttribute : PropertyAttribute { }
	public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }
	public sealed class ExecuteInEditMode : Attribute { }
	/// <summary>
	/// Takes a single type, unlike Unity's RequireComponent, which also has constructors taking two
	/// or three types.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public readonly Type type; public RequireComponent(Type requiredComponent) { type = requiredComponent; } }
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class FormerlySerializedAsAttribute : Attribute { public readonly string oldName; public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; } }
}
