using System;

namespace quarefen.core
{
	/// <summary>
	/// A scene picked in the editor, kept by name.
	/// </summary>
	[Serializable]
	public struct SceneStruct
	{
		public string sceneName;
	}
}
