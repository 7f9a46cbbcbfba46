/*
 * Shows the lucky spin on start. After each result it shows the win-reward screen if one is found,
 * or calls Start again, so spins repeat. It logs every reward from the second callback.
 */
using telvivik.fluffyfall.luckyspin;
using telvivik.fluffyfall.reward;
using telvivik.fluffyfall.ui;
using UnityEngine;

public class LuckSpinTest : MonoBehaviour
{
    public LuckySpinScreenController luckSpin;

    // Use this for initialization
    void Start()
    {
        luckSpin.Show(reward =>
        {
            var rewardScreen = FindObjectOfType<WinRewardScreenController>();

            if (rewardScreen)
                rewardScreen.Show(reward, true, doubleReward => Start());
            else
                Start();
        }, reward => { Kilogger.Debug($"REWARDED  : {reward.ToString()}"); }, false);
    }
}
