// Stand-in for Unity's UnityEngine.Rect: an axis-aligned rectangle (x, y = its minimum corner).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public Vector2 position => new Vector2(x, y);
		public float xMax => x + width;
	}
}
