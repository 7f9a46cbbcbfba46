// Stand-in for Unity's UnityEngine.Canvas and UnityEngine.CanvasGroup (namespace UnityEngine, as in
// Unity): they keep the values the game sets; nothing is rendered and no raycast is blocked.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}
}
