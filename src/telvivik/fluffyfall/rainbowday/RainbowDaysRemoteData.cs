/*
 * Remote rainbow-day settings: a rate-up multiplier, a JSON list of specific days, and a cron
 * expression.
 */
using quarefen.core.remote;

namespace telvivik.fluffyfall.rainbowday
{
    public class RainbowDaysRemoteData : RemoteModel
    {
        public float RateUpValue = 2f;
        public string SpecificRainbowDays = "{}";
        public string RainbowCrontab = string.Empty;
    }
}
