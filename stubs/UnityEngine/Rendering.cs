// Stand-in for Unity's rendering types: Camera, Material, Texture, RenderTexture, Sprite, Font, Mesh,
// the Renderers, ShaderVariantCollection, RenderSettings and Gizmos. They keep the values the game reads
// back; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
	}

	public class Material : Object
	{
		// A list of plain structs, so that Instantiate (a serialized-field copy) copies the values.
		[Serializable] struct Property { public string name; public float number; }
		List<Property> properties = new List<Property>();

		public Material() { }
		int Index(string name) { int i = properties.FindIndex(p => p.name == name); if (i < 0) { properties.Add(new Property { name = name }); i = properties.Count - 1; } return i; }
		Property Get(string name) { return properties.Find(p => p.name == name); }
		public void SetFloat(string name, float value) { int i = Index(name); var p = properties[i]; p.number = value; properties[i] = p; }
		public float GetFloat(string name) { return Get(name).number; }
		/// <summary>
		/// SetColor and SetTexture ignore their values in this stub, unlike Unity, which stores
		/// them on the material for GetColor and GetTexture to read back.
		/// </summary>
		public void SetColor(string name, Color value) { }
		public void SetTexture(string name, Texture value) { }
	}

	public class Texture : Object { }
	public class RenderTexture : Texture { }
	public sealed class Sprite : Object { }
	public sealed class Font : Object { }
	public sealed class Mesh : Object { }

	public class Renderer : Component
	{
		Material[] slots = new Material[1];
		public bool enabled { get; set; } = true;
		public Material[] materials { get { return (Material[])slots.Clone(); } set { slots = (Material[])value.Clone(); } }
		public Material sharedMaterial { get { return slots.Length > 0 ? slots[0] : null; } set { if (slots.Length == 0) slots = new Material[1]; slots[0] = value; } }
		/// <summary>
		/// In this stub this reads and writes the shared material itself, unlike Unity, whose
		/// material getter first gives the renderer its own copy; so here a change reaches every
		/// renderer sharing it.
		/// </summary>
		public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
	}

	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }
	public sealed class SpriteRenderer : Renderer { public Sprite sprite { get; set; } }

	public sealed class ShaderVariantCollection : Object
	{
		public bool isWarmedUp { get; private set; }
		public void WarmUp() { isWarmedUp = true; }
	}

	public static class RenderSettings
	{
		public static float fogEndDistance { get; set; } = 300f;
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawSphere(Vector3 center, float radius) { }
	}
}
