/*
 * Wraps one model of type M in a ScriptableObject, in its public field.
 */
using UnityEngine;

namespace quarefen.core
{
	public class ModelAsset<M> : ScriptableObject where M : Model
	{
		public M model;
	}
}
