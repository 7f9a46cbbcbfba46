/*
 * Remote coin amounts for four lucky cards, defaulting to 20, 30, 40 and 50.
 */
using quarefen.core.remote;

namespace telvivik.fluffyfall.remote
{
    public class LuckyCardsRemoteData: RemoteModel
    {
        public int Card1Reward = 20;
        public int Card2Reward = 30;
        public int Card3Reward = 40;
        public int Card4Reward = 50;
    }
}
