/*
 * Computes when one reward next becomes available, using its configured delay list and its saved
 * progress. The saved iteration picks which delay, in minutes, applies after the last use. A skin
 * attribute can cap that delay. Use advances the iteration, clamping it at the last delay, and
 * stamps the current UTC time into the save object, which the caller then writes back through the
 * save service.
 */
using System;
using quarefen.core;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.services.save.v1_0_13;

namespace telvivik.fluffyfall.reward
{
    public class Reward
    {
        private Rewards.RewardData data;
        private RewardSave save;

		private DateTime lastDate;

        public Reward(Rewards.RewardData data, RewardSave save)
        {
            this.data = data;
            this.save = save;

            // The stored binary date is converted to UTC so it can be compared with
            // DateTime.UtcNow.
            lastDate = DateTime.FromBinary(this.save.lastDateBinary).ToUniversalTime();
        }

        public Rewards.RewardData Data {
            get {
                return data;
            }
        }

        public RewardSave Save {
            get {
                return save;
            }
        }

        public TimeSpan RemainingTime {
            get {
                return AvailabilityTime - DateTime.UtcNow;
            }
        }

        public DateTime AvailabilityTime {
            get {
                // Clamping inside the getter also rewrites the save, so an iteration left beyond a
                // shortened delay list is corrected on first read.
                if (save.iteration >= data.delays.Count) {
                    save.iteration = data.delays.Count - 1;
                }
                SaveService saveService = Services.GetService<SaveService>();
                if (saveService.Save.HasSkinAttribute(telvivik.fluffyfall.skins.Attribute.timeBetweenDailyRewardDown))
                {
                    // Delays are minutes, capped by the skin maximum. For example, a 1440-minute
                    // delay with a 720 maximum gives 720 minutes.
                    int minutesDelay = Math.Min(data.delays[save.iteration], DataManager.Instance.Skins.maxTimeBetweenDailyRewards);
                    return lastDate + TimeSpan.FromMinutes(minutesDelay);
                }
                return lastDate + new TimeSpan(0, data.delays[save.iteration], 0);
            }
        }

        public bool IsAvailable {
            get {
                Kilogger.Debug("REWARD IS AVAILABLE : " + (DateTime.UtcNow > AvailabilityTime));
                // Strictly later than the availability time; the exact instant does not count.
                return DateTime.UtcNow > AvailabilityTime;
            }
        }

        public void Use()
        {
            // Using an unavailable reward changes nothing.
            if (IsAvailable) {
                // With three delays, iteration goes 0, 1, 2 and then stays at 2, so the last delay
                // repeats.
                save.iteration++;
                if (save.iteration >= data.delays.Count) {
                    save.iteration = data.delays.Count - 1;
                }
                save.lastDateBinary = DateTime.UtcNow.ToBinary();
                lastDate = DateTime.UtcNow;
            }
        }
    }
}
