/*
 * Shows the saved gold total in the child Text and can count it up one unit at a time after a
 * gain. ShowAmout writes any number to the label without touching the save.
 */
using telvivik.fluffyfall.services.save;
using quarefen.core;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.ui
{
    public class GoldMainMenuManager : MonoBehaviour
    {
        [SerializeField]
        [Range(0f, 1f)]
        private float addGoldAnimationTime = 0.01f;

        void Awake()
        {
            SaveService saveService = Services.GetService<SaveService>();
            Text text = GetComponentInChildren<Text>();
            text.text = saveService.Save.Gold.ToString() + " G";
        }

        public void UpdateGold()
        {
            SaveService saveService = Services.GetService<SaveService>();
            Text text = GetComponentInChildren<Text>();
            text.text = saveService.Save.Gold.ToString() + " G";
        }

        public void AddGolds(int golds)
        {
            StartCoroutine(AddGoldsCoroutine(golds));
        }

        IEnumerator AddGoldsCoroutine(int golds)
        {
            SaveService saveService = Services.GetService<SaveService>();
            // Assumes the save already holds the new total. With Gold 150 and golds 50, the label
            // shows 101 up to 150, waiting addGoldAnimationTime between steps. Zero or negative
            // golds show nothing.
            int initial = saveService.Save.Gold - golds;
            for (int i = 1; i <= golds; i++)
            {
                ShowAmout(initial + i);
                yield return new WaitForSeconds(addGoldAnimationTime);
            }
        }

        public void ShowAmout(int gold)
        {
            Text text = GetComponentInChildren<Text>();
            text.text = gold + " G";
        }
    }
}
