/*
 * Remotely delivered per-bundle settings, looked up by bundleId. Each entry has an on/off switch,
 * a games-played range, a fatigue threshold and a start and end date parsed from dd/MM/yyyy
 * strings.
 */
using quarefen.core.remote;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace telvivik.fluffyfall.bundles {

    [Serializable]
    public class BundlesRemoteConfig : RemoteModel {

        [Header("Bundles")]
        public List<BundleRemoteConfig> bundles;

        /// <summary>
        /// Returns the first entry whose bundleId matches, or null when none matches.
        /// BundlesService treats null as a bundle with no config.
        /// </summary>
        public BundleRemoteConfig this[string bundleId] {
            get {
                return bundles.Find(b => b.bundleId == bundleId);
            }
        }
    }

    [Serializable]
    public class BundleRemoteConfig {
        [Tooltip("Name")]
        public string n;

        public string bundleId;

        [Tooltip("Enabled")]
        public bool act;

        [Tooltip("showOncePerSession")]
        public bool sOPS;

        [Tooltip("minNumberOfGamesToDisplay")]
        public int minNGD = 3;
        [Tooltip("maxNumberOfGamesToDisplay")]
        public int maxNGD = int.MaxValue;

        [Tooltip("fatigue")]
        public float f = 300f;

        [Tooltip("bundleStartDate")]
        [SerializeField]
        string bSD = "01/10/2018";

        [Tooltip("bundleEndDate")]
        [SerializeField]
        string bED = "31/12/2025";

        public DateTime BundleStartDate {
            get {
                if (DateTime.TryParseExact(bSD, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d)) {
                    return d;
                } else {
                    Kilogger.Warn("BUNDLES REMOTE CONFIG :: COULD NOT PARSE START DATE");
                    // If parsing fails, today's date is returned instead. Because IsAvailableToday
                    // compares strictly, this makes the bundle unavailable rather than always
                    // available.
                    return DateTime.Now.Date;
                }
            }
        }

        public DateTime BundleEndDate {
            get {
                if (DateTime.TryParseExact(bED, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d)) {
                    return d;
                } else {
                    Kilogger.Warn("BUNDLES REMOTE CONFIG :: COULD NOT PARSE END DATE");
                    return DateTime.Now.Date;
                }
            }
        }

        public bool IsAvailableToday {
            get {
                var time = System.DateTime.Now;
                // Both ends are exclusive: the bundle is hidden on its start day and on its end
                // day. For example, with start day D, it first shows on D+1. If either date fails
                // to parse, the matching bound becomes today and the check is false.
                return (time.Date > BundleStartDate) && (DateTime.Now.Date < BundleEndDate);
            }
        }
    }

}
