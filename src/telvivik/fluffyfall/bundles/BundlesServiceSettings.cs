/*
 * Inspector-editable list of bundles that BundlesService reads and returns directly.
 */
using quarefen.core;
using UnityEngine;

namespace telvivik.fluffyfall.bundles {
    public class BundlesServiceSettings : ServiceSettings {

        [Header("Bundles")]
        public System.Collections.Generic.List<Bundle> bundles;
    }
}
