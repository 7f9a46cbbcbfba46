/*
 * Shows the configured reward on the win screen at start with doubling allowed, and shows it again
 * each time the screen closes.
 */
using telvivik.fluffyfall.luckyspin;
using telvivik.fluffyfall.reward;
using UnityEngine;

public class WinMoneyScreenTest : MonoBehaviour
{
    public WinRewardScreenController rewardScreenController;

    public SpinReward reward;

    void Start()
    {
        rewardScreenController.Show(reward, true, (bool b) =>
        {
            Start();
        });
    }
}
