/*
 * Remote settings for the rate prompt: an on/off flag and the number of games between prompts.
 */
using quarefen.core.remote;

namespace telvivik.fluffyfall
{
    public class RateMeRemoteData : RemoteModel
    {
        public bool RateMeActivated;
        public int GamesBetweenTwoRateMe = 10;
    }
}
