/*
 * Marks this object's RectTransform and each active descendant's for a layout rebuild at the end
 * of the frame it is enabled in, in edit mode as well as play mode.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ForceUpdateUI : MonoBehaviour {
    void OnEnable() {
        StartCoroutine("ResetRect");
    }

    IEnumerator ResetRect() {
        yield return new WaitForEndOfFrame();
        RectTransform[] layouts = gameObject.GetComponentsInChildren<RectTransform>();
        for (int i = 0; i < layouts.Length; i++) {
            RectTransform rect = layouts[i];
            LayoutRebuilder.MarkLayoutForRebuild(rect);
        }
    }
}
