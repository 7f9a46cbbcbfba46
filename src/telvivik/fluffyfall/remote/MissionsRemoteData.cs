/*
 * Remote flag for whether a mission reward can be doubled. It defaults to false.
 */
using quarefen.core.remote;

namespace telvivik.fluffyfall.remote
{
    public class MissionsRemoteData : RemoteModel
    {
        public bool CanDoubleMissionReward;
    }
}
