using DG.Tweening;
using telvivik.fluffyfall;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.luckyspin;
using telvivik.fluffyfall.ui;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Empty placeholder that only reserves this class name.
/// </summary>
public class DailyRewardScreenController : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
