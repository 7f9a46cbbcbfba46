using UnityEngine;
using UnityEngine.Serialization;

namespace quarefen.core
{
	/// <summary>
	/// All components should derive from this class
	/// </summary>
	public class KiloBehaviour : MonoBehaviour
	{

		#region DISABLE FLAG

		/// <summary>
		/// This flag can be used in game object finding methods, to keep certain object disabled.
		/// For example:
		/// ItemView base class awakes and adds itself to object pool, but the flag is true, then it will be disabled at start
		/// This is a more neat thing to do then deactivating all game object that we dont want to see
		/// </summary>
		[FormerlySerializedAs("disableOnLoad")]
		[SerializeField]
		bool setGOInactiveOnLoad;
		
		
		/// <summary>
		/// Read only. The value comes from the serialized field, and FormerlySerializedAs keeps
		/// values saved under the old field name.
		/// </summary>
		public bool IsDisabledOnLoad
		{
			get { return setGOInactiveOnLoad; }
		}

		#endregion
	}
}
