/*
 * Remote revive settings: whether revive is allowed and a minimum score, defaulting to 9.
 */
using quarefen.core.remote;

namespace telvivik.fluffyfall.game
{
    public class ReviveRemoteData : RemoteModel
    {
        public bool isReviveAllowed = true;
        public float minScoreToRevive = 9;
    }
}
