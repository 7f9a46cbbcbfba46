/*
 * Keeps a stack of inactive copies of a template component for reuse. Awake fills the stack with
 * initialCount copies. GetItem pops one, or instantiates a fresh copy when the stack is empty,
 * then places it and sets it active or inactive. ReleaseItem deactivates an item and pushes it
 * back. Copies are parented to the pool's own transform when instanciateAsChild is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace quarefen.core
{
	public class Pool<MBH> : MonoBehaviour
		where MBH : Component
	{
		[SerializeField]
		private MBH template;

		[SerializeField]
		private int initialCount;

		[SerializeField]
		private bool instanciateAsChild = true;

		private Stack<MBH> pool = new Stack<MBH>();

		public Pool() {}

		public void SetTemplate(MBH template) {
			this.template = template;
		}

		private MBH DoGetItem(Transform parent, Vector3 position, Quaternion rotation, bool activate, bool changeParent) {
			MBH item = null;

			if (pool.Count > 0) {
				item = pool.Pop();
			} else {
				item = InstanciateTemplate();
			}

			// This is null when no template is set. Unity's bool conversion also treats a
			// destroyed pooled object as missing, so that case returns null too.
			if (!item) return null;

			if (changeParent) {
				item.transform.parent = parent;
			}
			
			// These are local values. Without a new parent they are relative to the item's current
			// parent, which is the pool's transform for copies made as children.
			item.transform.localPosition = position;
			item.transform.localRotation = rotation;

			item.gameObject.SetActive(activate);

			return item;
		}

		public MBH GetItem(bool activateItem = true) {
			return DoGetItem(null, Vector3.zero, Quaternion.identity, activateItem, false);
		}

		public MBH GetItem(Vector3 position, bool activateItem = true) {
			return DoGetItem(null, position, Quaternion.identity, activateItem, false);
		}

		public MBH GetItem(Vector3 position, Quaternion rotation, bool activateItem = true) {
			return DoGetItem(null, position, rotation, activateItem, false);
		}

		public MBH GetItem(Transform parent, Vector3 position, Quaternion rotation, bool activateItem = true) {
			return DoGetItem(parent, position, rotation, activateItem, true);
			
		}

		public void ReleaseItem(MBH item) {
			item.gameObject.SetActive(false);
			pool.Push(item);
		}

		public void FillPool() {
			if (!template) return;
			for (int i = 0; i < initialCount; i++) {
				pool.Push(InstanciateTemplate());
			}
		}

		public void ClearPool() {
			while (pool.Count > 0) {
				MBH item = pool.Pop();
				GameObject.Destroy(item.gameObject);
			}
		}

		void Awake() {
			FillPool();
		}

		private MBH InstanciateTemplate() {
			if (!template) return null;

			var obj =  GameObject.Instantiate(template, instanciateAsChild ? transform : null);
			obj.gameObject.SetActive(false);
			return obj;
		}

	}
}
