/*
 * A serializable bundle definition holding store IDs, skins and gold. It also carries a remote
 * config and a per-session shown flag, which BundlesService fills in at runtime and are not set by
 * the serialized fields.
 */
using quarefen.core;
using System.Collections.Generic;
using System;
using UnityEngine;
using quarefen.tools.editortools;

namespace telvivik.fluffyfall.bundles {

    [Serializable]
    public class Bundle : Model {

        public string name;

        [GUID]
        public string bundleId;

        public string androidIapId;
        public string iOSIapId;

        public List<string> skinsId;
        public int goldAmount;
        public int discount;

        public BundleRemoteConfig config { get; set; }

        public bool WasShownInThisSession { get; set; }

    }
}
