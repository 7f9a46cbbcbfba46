/*
 * Plays a gold burst. Launch sets the label, replaces any running animation and spawns up to 60
 * coin pieces, each under a rotated parent. A coroutine then eases every piece outward along its
 * parent's local x axis toward its own random target distance. GoldPieces and GoldDistance are
 * parallel lists, read together by index.
 */
using telvivik.fluffyfall.effects;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.reward
{
    public class GoldEffect : MonoBehaviour
    {
        private int goldNumber;

        [SerializeField] GameObject GoldPrefab;

        [SerializeField] Text goldText;

        [HideInInspector]
        List<GameObject> GoldPieces = new List<GameObject>();
        /// <summary>
        /// List of the desired distance of every gold piece
        /// </summary>
        [HideInInspector]
        List<float> GoldDistance = new List<float>();

        public void Launch(int goldNumber)
        {
            this.goldNumber = goldNumber;
            goldText.text = goldNumber.ToString() + " g";
            StopAllCoroutines();
            StartCoroutine(GoldEffectCoroutine());
        }

        IEnumerator GoldEffectCoroutine()
        {
            LaunchCoin();
            while (true)
            {
                for (int i = 0; i < GoldPieces.Count; i++)
                {
                    // Lerping by deltaTime times 10 each frame closes most of the remaining gap
                    // quickly, then slows as the piece nears its target.
                    GoldPieces[i].transform.localPosition = new Vector3(Mathf.Lerp(GoldPieces[i].transform.localPosition.x, GoldDistance[i], Time.deltaTime * 10), 0, 0);
                }
                yield return new WaitForEndOfFrame();
            }
        }

        private void LaunchCoin()
        {
            // erase every GoldPiece launched
            if (GoldPieces.Count > 0)
            {
                for (int i = 0; i < GoldPieces.Count; i++)
                {
                    //To destroy Rotation too
                    Destroy(GoldPieces[i].transform.parent.gameObject);
                }
            }
            GoldDistance.Clear();
            GoldPieces.Clear();

            for (int i = 0; i < Mathf.Clamp(goldNumber, 0, 60); i++)
            {
                GameObject t = Instantiate(GoldPrefab, transform.position, Quaternion.identity);
                if (i != 0)
                {
                    // Spreads the pieces around a circle. The clamp yields an int, so the step
                    // uses integer division: 7 coins give 360/7 = 51 degrees, and piece 3 lands
                    // between 3.2 and 3.8 steps. Piece 0 keeps no rotation, and a count of zero
                    // never reaches this line.
                    t.transform.localEulerAngles = new Vector3(0, 0, (i + Random.Range(0.2f, 0.8f)) * (360 / (Mathf.Clamp(goldNumber, 0, 60))));
                }
                t.transform.GetChild(0).transform.localEulerAngles = new Vector3(0, 0, Random.Range(0, 360));

                t.transform.SetParent(transform);
                GoldPieces.Add(t.transform.GetChild(0).gameObject);
                t.transform.localPosition = Vector3.zero;
                t.transform.localScale = new Vector3(1, 1, 1);
                // Screen aspect ratio doubled: on a 1080 by 1920 screen it is 1.125, so targets
                // fall between 250 and 800.
                float distanceCamera = (float)Screen.width / Screen.height * 2;

                GoldDistance.Add(Random.Range(250, 900 / distanceCamera));
            }
        }

        public void SetAmount(int reward)
        {
            goldText.text = reward.ToString() + " g";
        }
    }
}
