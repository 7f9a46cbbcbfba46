/*
 * Supplies the leaderboard identifier as a fixed, read-only string.
 */
using UnityEngine;

namespace telvivik.fluffyfall.data {
  public static class SocialData {
    public static string LeaderboardID {
      get => "LEADERBOARD_ID_PLACEHOLDER";
    }
  }
}
