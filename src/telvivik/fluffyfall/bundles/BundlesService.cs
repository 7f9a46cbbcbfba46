/*
 * Links each configured bundle to its remote config at startup and picks a random eligible bundle
 * when asked. DoInit gets the save service and remote model first, then InitBundles uses them.
 * GetBundleToDisplay filters with GetActiveBundles. Only when at least one bundle passes does it
 * reset the saved fatigue and request a save, then it returns one bundle at random.
 */
using quarefen.core;
using quarefen.core.remote;
using quarefen.tools.networking;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.iap;
using telvivik.fluffyfall.services.save;
using System.Collections.Generic;
using UnityEngine;

namespace telvivik.fluffyfall.bundles {
    public class BundlesService : Service<BundlesServiceSettings> {


        BundlesRemoteConfig bundlesRemoteConfig;
        SaveService saveService;

        /// <summary>
        /// The services must be read before InitBundles, because it indexes bundlesRemoteConfig.
        /// </summary>
        protected override void DoInit() {
            saveService = Services.GetService<SaveService>();
            bundlesRemoteConfig = RemoteModels.GetRemoteModel<BundlesRemoteConfig>();

            InitBundles();
        }

        void InitBundles() {
            foreach (var bundle in settings.bundles) {
                // This is null when the remote model has no entry for the ID. GetActiveBundles
                // rejects such bundles.
                bundle.config = bundlesRemoteConfig[bundle.bundleId];
                bundle.WasShownInThisSession = false;
            }
        }

        public List<Bundle> GetAllBundles() {
            return settings.bundles;
        }

        /// <summary>
        /// Returns null when nothing passes. The fatigue reset happens only on a successful pick,
        /// so later calls reject every bundle until BundleFatigue climbs back to each bundle's f.
        /// </summary>
        public Bundle GetBundleToDisplay() {
            var availableBundles = GetActiveBundles();
            if (availableBundles.Count == 0) {
                return null;
            }
            saveService.Save.ResetFatigue();
            // The save result is only logged; failure does not stop the bundle from being
            // returned.
            saveService.SaveGame(
                callback: (success) => Kilogger.Debug("BUNDLES SERVICE :: GAME SAVED AFTER FATIGUE RESET")
                );

            return availableBundles.GetRandom();
        }

        List<Bundle> GetActiveBundles() {
            // Checks run in order, and the first failing one rejects the bundle. The IAP and
            // connectivity check does not depend on the bundle, so when it fails, every bundle is
            // rejected.
            return settings.bundles.FindAll(b => {
                Kilogger.Debug($"BUNDLES SERVICE :: INSPECTING BUNDLE {b.name}");
                if (!IAPManager.Instance.IsInitialized() || !InternetConnectivityChecker.Instance.IsConnectedToInternet) {
                    Kilogger.Debug($"BUNDLES SERVICE :: REJECTING : IAP Manager not initialized or not connected to internet");
                    return false;
                }

                if (!IAPManager.Instance.IsBundleAvailableToPurchase(b)) {
                    Kilogger.Debug($"BUNDLES SERVICE :: REJECTING : BUNDLE ISN'T AVAILABLE FOR PURCHASE");
                    return false;
                }

                if (IAPManager.Instance.WasBundleAlreadyPurchased(b)) {
                    Kilogger.Debug($"BUNDLES SERVICE :: REJECTING : BUNDLE WAS ALREADY PURCHASED");
                    return false;
                }

                if (b.config == null) {
                    Kilogger.Debug($"BUNDLES SERVICE :: REJECTING : NO CONFIG");
                    return false;
                }

                if (!b.config.act) {
                    Kilogger.Debug($"BUNDLES SERVICE :: REJECTING : NOT ENABLED");
                    return false;
                }

                if (!b.config.IsAvailableToday) {
                    Kilogger.Debug($"BUNDLES SERVICE :: REJECTING : NOT AVAILABLE TODAY");
                    return false;
                }

                if (b.WasShownInThisSession && b.config.sOPS) {
                    Kilogger.Debug($"BUNDLES SERVICE :: REJECTING : ALREADY SHOWN IN THIS SESSION");
                    return false;
                }

                // The games range is inclusive. With the default minNGD of 3, a GamesCount of 2
                // rejects and 3 passes.
                if (saveService.Save.GamesCount < b.config.minNGD) {
                    Kilogger.Debug($"BUNDLES SERVICE :: REJECTING : NOT ENOUGH GAMES PLAYED");
                    return false;
                }

                if (saveService.Save.GamesCount > b.config.maxNGD) {
                    Kilogger.Debug($"BUNDLES SERVICE :: REJECTING : TOO MUCH GAMES PLAYED");
                    return false;
                }

                // A skin rejects the bundle only if it is both owned and shiny. Owned non-shiny
                // skins do not block it.
                foreach (var skinId in b.skinsId) {
                    if (DataManager.Instance.Skins[skinId].IsOwned && DataManager.Instance.Skins[skinId].IsShiny) {
                        Kilogger.Debug($"BUNDLES SERVICE :: REJECTING : A FLUFFY PRESENT IN THE BUNDLE IS ALREADY OWNED");
                        return false;
                    }
                }


                // Fatigue must reach at least f. With the default f of 300, a fatigue of 299
                // rejects and 300 passes.
                if (saveService.Save.BundleFatigue < b.config.f) {
                    Kilogger.Debug($"BUNDLES SERVICE :: REJECTING : FATIGUE IS NOT OVER");
                    return false;
                }

                Kilogger.Debug($"BUNDLES SERVICE :: BUNDLE IS AVAILABLE");
                return true;
            });
        }
    }
}
