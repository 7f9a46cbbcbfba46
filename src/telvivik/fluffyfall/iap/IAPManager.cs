/*
 * Sells skins, bundles and extra purchases through Unity Purchasing from a single object that
 * survives scene loads. Init reads the skin and bundle catalogs, then registers every product with
 * the store either now or after the next reconnection. Each Buy method keeps its caller's callback
 * in one of three slots. It then either grants an item whose receipt the store already holds or
 * starts a store purchase. The store answers through ProcessPurchase or OnPurchaseFailed, which
 * grant and save content, report to AdsManager, and invoke then clear the pending callback. Lists
 * of items bought in this session tell paid purchases apart from replayed ones.
 */
#region
using UnityEngine;
using UnityEngine.Purchasing;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.data;
using System.Collections.Generic;
using UnityEngine.Purchasing.Security;
using UnityEngine.Analytics;
using telvivik.fluffyfall.ui;
using System;
using UnityEngine.UI;
using quarefen.core;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.ads;
using quarefen.tools.networking;
using telvivik.fluffyfall.bundles;
using telvivik.fluffyfall.intro;
#endregion

namespace telvivik.fluffyfall.iap {
    /// <summary>
    /// Implements IStoreListener, so after UnityPurchasing.Initialize the store calls
    /// OnInitialized, OnInitializeFailed, ProcessPurchase and OnPurchaseFailed on this instance.
    /// </summary>
    public class IAPManager : MonoBehaviour, IStoreListener {
        #region Private Vars
        /// <summary>
        /// Set by Awake for the first instance, or found lazily by Instance when Awake has not run
        /// yet.
        /// </summary>
        private static IAPManager instance;
        #endregion

        #region Singleton
        /// <summary>
        /// Returns the cached instance, or searches the scene for one when none is cached. When the
        /// scene has none it logs a warning and returns null, so callers can receive null.
        /// </summary>
        public static IAPManager Instance {
            get {
                if (!instance) {
                    instance = FindObjectOfType<IAPManager>();
                    if (!instance) {
                        Kilogger.Warn("There is no IAPManager but one script is trying to access it");
                    }
                }
                return instance;
            }
        }
        #endregion

        #region Configuration Vars
        /// <summary>
        /// When false, every Buy method shows the "AVAILABLE SOON" popup instead of touching the
        /// store. The popup's callback then reports failure to the waiting caller.
        /// </summary>
        [SerializeField]
        private bool isIAPActivated;
        /// <summary>
        /// Static, so the store references outlive a destroyed duplicate. Init treats a non-null
        /// controller as a finished initialization and skips registration.
        /// </summary>
        private static IStoreController m_StoreController; // The Unity Purchasing system.
        private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
        /// <summary>
        /// Filled by Init. InitializePurchasing, ProcessPurchase and the Buy methods read this and
        /// bundles, so Init must run before any of them.
        /// </summary>
        private FluffiesSkins skinsConfiguration;
        private List<Bundle> bundles;
        /// <summary>
        /// Assigned in the inspector. Its iaps list is registered alongside skins and bundles and
        /// searched by type in BuyNonFluffyIAP and GetProductPrice.
        /// </summary>
        [SerializeField]
        private NonFluffyIAPs nonFluffyIAPs;
        #endregion

        #region Callbacks
        /// <summary>
        /// Each Buy method sets its own slot and nulls the other two, so at most one purchase
        /// callback is pending. Every completion path invokes the pending one and then clears it,
        /// so a caller hears back at most once per completion.
        /// </summary>
        private Action<bool, string> OnPurchaseSkinCompleted;
        private Action<bool, Bundle> OnPurchaseBundleCompleted;
        private Action<bool, NonFluffyIAP> OnPurchaseNonFluffyCompleted;
        /// <summary>
        /// Raised on every successful store initialization, before the one-shot initCallback.
        /// </summary>
        public event Action OnIAPManagerInitialized;
        /// <summary>
        /// One-shot: each place that runs it sets it to null immediately afterwards.
        /// </summary>
        private Action initCallback;
        #endregion

        #region Check Purchases Variables
        /// <summary>
        /// Holds items whose purchase a Buy call started in this session. The Process methods look
        /// an item up here to choose between a paid purchase, reported with its price and then
        /// removed, and a replayed one, reported at zero price.
        /// </summary>
        private List<Skin> purchasedSkins = new List<Skin>();
        private List<NonFluffyIAP> purchasedNFIAP = new List<NonFluffyIAP>();
        private List<Bundle> purchasedBundles = new List<Bundle>();
        #endregion

        #region Awake
        /// <summary>
        /// Keeps the first instance and destroys the game object of any later duplicate.
        /// </summary>
        private void Awake() {
            if (instance != null) {
                if (instance != this) {
                    Destroy(gameObject);
                }
            }
            else {
                instance = this;
            }

            // Runs for duplicates too, but their objects are already scheduled for destruction.
            DontDestroyOnLoad(gameObject);
        }
        #endregion

        #region Init
        /// <summary>
        /// Catalogs are read from DataManager and BundlesService before anything else uses them.
        /// With no controller and an internet connection, registration starts and callback waits
        /// for OnInitialized or OnInitializeFailed. Otherwise callback runs at once and
        /// registration waits for a connectivity change.
        /// </summary>
        public void Init(Action callback) {
            initCallback = callback;
            skinsConfiguration = DataManager.Instance.Skins;
            bundles = Services.GetService<BundlesService>().GetAllBundles();
            // A non-null static controller means an earlier initialization succeeded. In that case
            // only the reconnect subscription and the immediate callback run.
            if (m_StoreController == null && InternetConnectivityChecker.Instance.IsConnectedToInternet) {
                InitializePurchasing();
            }
            else {
                // Removing before adding stops repeated Init calls from subscribing the handler
                // twice.
                InternetConnectivityChecker.Instance.OnConnectionStatusChanged -= InitializeAfterConnection;
                InternetConnectivityChecker.Instance.OnConnectionStatusChanged += InitializeAfterConnection;
                if (callback != null) {
                    callback();
                    initCallback = null;
                }
            }
        }

        /// <summary>
        /// Only a change to connected triggers registration; a disconnect is ignored. OnInitialized
        /// and OnInitializeFailed both unsubscribe this handler.
        /// </summary>
        private void InitializeAfterConnection(bool connected) {
            if (connected) {
                InitializePurchasing();
            }
        }

        /// <summary>
        /// If the store is already initialized, this only flushes the pending initCallback.
        /// Otherwise it registers each skin by name, each bundle by bundleId and each extra
        /// purchase by name as a non-consumable, then starts asynchronous initialization with this
        /// object as the listener.
        /// </summary>
        public void InitializePurchasing() {
            if (IsInitialized()) {
                if (initCallback != null) {
                    initCallback();
                    initCallback = null;
                }
                return;
            }

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            IDs skinProductIDs = null;
            foreach(var s in skinsConfiguration.skins) {
                // Each product maps its generic id to one store-specific id per store. For
                // example, a skin registered under its name uses androidIAPID on Google Play and
                // iosIAPID on the App Store.
                skinProductIDs = new IDs {
                    { s.androidIAPID, GooglePlay.Name },
                    { s.iosIAPID, AppleAppStore.Name }
                };
                builder.AddProduct(s.name, ProductType.NonConsumable, skinProductIDs);
            }

            IDs bundleProductIds = null;
            foreach(Bundle b in bundles) {
                bundleProductIds = new IDs {
                    { b.androidIapId, GooglePlay.Name },
                    { b.iOSIapId, AppleAppStore.Name }
                };
                builder.AddProduct(b.bundleId, ProductType.NonConsumable, bundleProductIds);
            }
            
            IDs nonFluffyIAPIds = null;
            foreach (NonFluffyIAP i in nonFluffyIAPs.iaps) {
                nonFluffyIAPIds = new IDs {
                    { i.androidIAP, GooglePlay.Name },
                    { i.iOSIAP, AppleAppStore.Name }
                };
                builder.AddProduct(i.name, ProductType.NonConsumable, nonFluffyIAPIds);
            }

            // The result arrives later through OnInitialized or OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }

        public bool IsInitialized() {
            // Only say we are initialized if both the Purchasing references are set.
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }
        #endregion

        #region Schow message popups if IAP are not activated
        /// <summary>
        /// Passed to the not-activated popup. Whichever purchase callback is pending receives
        /// false, with an empty guid for a skin or null for the other two.
        /// </summary>
        private void IAPNotActivatedPopupCallback() {
            if (OnPurchaseSkinCompleted != null) {
                OnPurchaseSkinCompleted(false, string.Empty);
                OnPurchaseSkinCompleted = null;
            }

            if (OnPurchaseBundleCompleted != null) {
                OnPurchaseBundleCompleted(false, null);
                OnPurchaseBundleCompleted = null;
            }

            if (OnPurchaseNonFluffyCompleted != null) {
                OnPurchaseNonFluffyCompleted(false, null);
                OnPurchaseNonFluffyCompleted = null;
            }
        }
        #endregion

        #region Store Listener
        /// <summary>
        /// Unsubscribes the reconnect handler so no second registration starts. It then stores the
        /// two references that IsInitialized checks, raises OnIAPManagerInitialized and only after
        /// that runs the one-shot initCallback.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
            InternetConnectivityChecker.Instance.OnConnectionStatusChanged -= InitializeAfterConnection;
            Kilogger.Info("OnInitialized: PASS");

            // Overwrite with the IUnityPurchasingInitialized implementation
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;

            // Trigger the event if someone has suscribed to it
            if(OnIAPManagerInitialized != null) {
                OnIAPManagerInitialized();
            }

            // Call the callback if someone has set it up
            if(initCallback != null) {
                initCallback();
                initCallback = null;
            }
        }


        /// <summary>
        /// On failure the controller stays null, so IsInitialized stays false. The init callback
        /// still runs, so a caller waiting in Init gets control back.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error) {
            InternetConnectivityChecker.Instance.OnConnectionStatusChanged -= InitializeAfterConnection;
            Kilogger.Error("OnInitializeFailed InitializationFailureReason:" + error);
            // Call the callback if someone has set it up
            if (initCallback != null) {
                initCallback();
                initCallback = null;
            }
        }

        /// <summary>
        /// Works only once initialized and only on iPhone or macOS players, where it asks the Apple
        /// extension to restore transactions; other cases only log. Pending purchase callbacks are
        /// cleared first, so restored products reaching ProcessPurchase grant content without
        /// answering an earlier buyer. onRestoreCompleted runs once Apple reports, whether it
        /// succeeded or not, and never on the logged early returns.
        /// </summary>
        public void RestorePurchases(Action onRestoreCompleted) {
            if (!IsInitialized()) {
                Kilogger.Error("IAPMANAGER :: RestorePurchases FAIL. Not initialized.");
                return;
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer) {
                Kilogger.Info("IAPMANAGER :: RestorePurchases started ...");
                OnPurchaseSkinCompleted = null;
                OnPurchaseNonFluffyCompleted = null;
                OnPurchaseBundleCompleted = null;
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                apple.RestoreTransactions((result) => {
                    if (result) {
                        Kilogger.Info("IAPMANAGER :: RestorePurchases completed");
                    }
                    else {
                        Kilogger.Error("IAPMANAGER :: RestorePurchases failed");
                    }
                    if(onRestoreCompleted != null) {
                        onRestoreCompleted();
                    }
                });
            }
            else {
                Kilogger.Error("IAPMANAGER :: RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }
        #endregion

        #region Buy Product
        /// <summary>
        /// Matches the skin by using its name as the product id. If the store holds a receipt, the
        /// skin is added, saved and reported as success at once with its guid. Otherwise the skin
        /// is queued and a store purchase starts. Requires an initialized store whenever
        /// isIAPActivated is set, because it reads m_StoreController.products.
        /// </summary>
        public void BuySkin(Skin skinToPurchase, Action<bool, string> callback) {
            var saveService = Services.GetService<SaveService>();
            OnPurchaseSkinCompleted = callback;
            OnPurchaseBundleCompleted = null;
            OnPurchaseNonFluffyCompleted = null;
            if (isIAPActivated) {
                bool productWasProductPurchased = false;
                // Linear scan over all store products. The receipt flag of the product whose id
                // equals the skin name decides between granting now and buying.
                foreach (Product product in m_StoreController.products.all) {
                    if (product.definition.id == skinToPurchase.name) {
                        productWasProductPurchased = product.hasReceipt;
                        break;
                    }
                }

                if (productWasProductPurchased) {
                    saveService.Save.AddSkin(skinToPurchase, true, true);
                    // The save starts with an empty completion handler; its outcome is not waited
                    // for.
                    saveService.SaveGame((b) => { });
                    OnPurchaseSkinCompleted(true, skinToPurchase.guid);
                    OnPurchaseSkinCompleted = null;
                }
                else {
                    // Queued before the purchase starts, so ProcessSkinPurchase can recognise this
                    // as a purchase made in this session.
                    purchasedSkins.Add(skinToPurchase);
                    BuyProductID(skinToPurchase.name);
                }
            }
            else {
                UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["AVAILABLE SOON"], DataManager.Instance.Translation["OK"], IAPNotActivatedPopupCallback);
            }
        }

        /// <summary>
        /// Picks the first configured extra purchase with the requested type. If none matches, the
        /// callback gets false and null immediately. Otherwise it follows the same receipt check
        /// and queueing as BuySkin.
        /// </summary>
        public void BuyNonFluffyIAP(NonFluffyIAPType nfiapTypeToPurchase, Action<bool, NonFluffyIAP> callback) {
            var saveService = Services.GetService<SaveService>();
            OnPurchaseNonFluffyCompleted = callback;
            OnPurchaseSkinCompleted = null;
            OnPurchaseBundleCompleted = null;
            if (isIAPActivated) {
                NonFluffyIAP iAP = null;
                foreach (NonFluffyIAP i in nonFluffyIAPs.iaps) {
                    if(nfiapTypeToPurchase == i.type) {
                        iAP = i;
                        break;
                    }
                }

                if (iAP != null) {
                    bool productWasProductPurchased = false;
                    foreach (Product product in m_StoreController.products.all) {
                        if (product.definition.id == iAP.name) {
                            productWasProductPurchased = product.hasReceipt;
                            break;
                        }
                    }

                    if (productWasProductPurchased) {
                        // Only NO_ADS changes the save here. Any other type is saved and reported
                        // as success with nothing granted.
                        switch (iAP.type) {
                            case NonFluffyIAPType.NO_ADS:
                                saveService.Save.SetHasNoAdsHability(true);
                                break;
                            default:
                                break;
                        }
                        
                        saveService.SaveGame((b) => { });
                        OnPurchaseNonFluffyCompleted(true, iAP);
                        OnPurchaseNonFluffyCompleted = null;
                    }
                    else {
                        purchasedNFIAP.Add(iAP);
                        BuyProductID(iAP.name);
                    }
                }
                else {
                    OnPurchaseNonFluffyCompleted(false, null);
                    OnPurchaseNonFluffyCompleted = null;
                }
            }
            else {
                UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["AVAILABLE SOON"], DataManager.Instance.Translation["OK"], IAPNotActivatedPopupCallback);
            }
        }

        /// <summary>
        /// Follows the same flow as BuySkin, keyed by bundleId. When a receipt already exists it
        /// unlocks every skin listed in skinsId but adds no gold. AddGold is only reached in
        /// ProcessBundlePurchase for a bundle queued in purchasedBundles.
        /// </summary>
        public void BuyBundle(Bundle bundleToPurchase, Action<bool, Bundle> callback) {
            var saveService = Services.GetService<SaveService>();
            OnPurchaseBundleCompleted = callback;
            OnPurchaseSkinCompleted = null;
            OnPurchaseNonFluffyCompleted = null;
            if (isIAPActivated) {
                bool productWasProductPurchased = false;
                foreach(Product product in m_StoreController.products.all) {
                    if(product.definition.id == bundleToPurchase.bundleId) {
                        productWasProductPurchased = product.hasReceipt;
                        break;
                    }
                }

                if (productWasProductPurchased) {
                    // If for any reason bundle was already purchased, unlock the skins in free mode
                    foreach (string guid in bundleToPurchase.skinsId) {
                        // Each guid is compared against every configured skin, so a guid with no
                        // match unlocks nothing.
                        foreach (Skin s in skinsConfiguration.skins) {
                            if (s.guid == guid) {
                                saveService.Save.AddSkin(s, true, true);
                            }
                        }
                    }
                    saveService.SaveGame((b) => { });
                    OnPurchaseBundleCompleted(true, bundleToPurchase);
                    OnPurchaseBundleCompleted = null;
                }
                else {
                    // Queued so that ProcessBundlePurchase grants goldAmount and reports the real
                    // price for this purchase.
                    purchasedBundles.Add(bundleToPurchase);
                    BuyProductID(bundleToPurchase.bundleId);
                }
            }
            else {
                UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["AVAILABLE SOON"], DataManager.Instance.Translation["OK"], IAPNotActivatedPopupCallback);
            }
        }

        /// <summary>
        /// Starts the store purchase for a generic product id. It only logs when the store is not
        /// initialized, or when the product is missing or unavailable. In those logged cases no
        /// callback is invoked, so the pending one stays set until a later completion path clears
        /// it.
        /// </summary>
        private void BuyProductID(string productId) {
            Kilogger.Info("IsInitialized : " + IsInitialized() + " store controller : " + m_StoreController);
            // If Purchasing has been initialized ...
            if (IsInitialized()) {
                // ... look up the Product reference with the general product identifier and the Purchasing 
                // system's products collection.
                Product product = m_StoreController.products.WithID(productId);

                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase) {
                    Kilogger.Info(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
                    m_StoreController.InitiatePurchase(product);
                }
                // Otherwise ...
                else {
                    // ... report the product look-up failure situation  
                    Kilogger.Error("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            // Otherwise ...
            else {
                // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or retrying initialization.
                Kilogger.Error("BuyProductID FAIL. Not initialized.");
            }
        }
        #endregion

        #region Purchase Process
        /// <summary>
        /// Validates the receipt locally with the tangle data and this app's identifier; an
        /// IAPSecurityException marks it invalid. A valid product is dispatched to the matching
        /// Process methods. An invalid one fails any pending callback. Complete is returned in
        /// every case, so the store treats the transaction as finished whether or not content was
        /// granted.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
            Kilogger.Info("IAP :: Process Purchase " + args.purchasedProduct.definition.id);
            // Test if the receipt is purchased correctly
            IPurchaseReceipt[] result = null;
            bool result_ok = true;
            var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
            try {
                // On Google Play, result is a Purchasereceipt[].
                result = validator.Validate(args.purchasedProduct.receipt);
            } catch (IAPSecurityException) {
                Kilogger.Error("Invalid receipt, not unlocking content");
                result_ok = false;
            }

            // Matching runs over all three catalogs with ordinal comparison, so an id used in two
            // catalogs runs both Process methods.
            if (result_ok) {
                foreach (Skin s in skinsConfiguration.skins) {
                    if (string.Equals(args.purchasedProduct.definition.id, s.name, StringComparison.Ordinal)) {
                        ProcessSkinPurchase(args.purchasedProduct);
                    }
                }

                foreach (Bundle b in bundles) {
                    if (string.Equals(args.purchasedProduct.definition.id, b.bundleId, StringComparison.Ordinal)) {
                        ProcessBundlePurchase(args.purchasedProduct);
                    }
                }

                foreach(NonFluffyIAP i in nonFluffyIAPs.iaps) {
                    if (string.Equals(args.purchasedProduct.definition.id, i.name, StringComparison.Ordinal)) {
                        ProcessNFIAPPurchase(args.purchasedProduct);
                    }
                }
            }
            else {
                if (OnPurchaseSkinCompleted != null) {
                    OnPurchaseSkinCompleted(false, null);
                    OnPurchaseSkinCompleted = null;
                }

                if (OnPurchaseBundleCompleted != null) {
                    OnPurchaseBundleCompleted(false, null);
                    OnPurchaseBundleCompleted = null;
                }

                if(OnPurchaseNonFluffyCompleted != null) {
                    OnPurchaseNonFluffyCompleted(false, null);
                    OnPurchaseNonFluffyCompleted = null;
                }
            }
            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Called by the store when a started purchase does not succeed. It fails and clears
        /// whichever purchase callback is pending, passing null data.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
            Kilogger.Error(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
            
            if (OnPurchaseSkinCompleted != null) {
                OnPurchaseSkinCompleted(false, null);
                OnPurchaseSkinCompleted = null;
            }

            if (OnPurchaseBundleCompleted != null) {
                OnPurchaseBundleCompleted(false, null);
                OnPurchaseBundleCompleted = null;
            }

            if (OnPurchaseNonFluffyCompleted != null) {
                OnPurchaseNonFluffyCompleted(false, null);
                OnPurchaseNonFluffyCompleted = null;
            }
        }

        /// <summary>
        /// Finds the skin whose name equals the product id, unlocks it, saves and reports to
        /// AdsManager. A skin queued this session is reported with its store price plus an
        /// analytics transaction. An unqueued skin that AddSkin reports as newly unlocked is
        /// reported at zero price, and any other skin is not reported. The callback gets the
        /// recognition flag and the guid, which is empty when no skin matched.
        /// </summary>
        private void ProcessSkinPurchase(Product skinProduct) {
            bool isProductRecognized = false;
            string purchasedSkinGuid = string.Empty;
            // Find the skin 
            foreach (Skin s in skinsConfiguration.skins) {
                if (string.Equals(skinProduct.definition.id, s.name, StringComparison.Ordinal)) {
                    Kilogger.Info(string.Format("ProcessPurchase: PASS. Product: '{0}'", s.name));
                    isProductRecognized = true;
                    purchasedSkinGuid = s.guid;
                    var saveService = Services.GetService<SaveService>();
                    bool skinHasBeenUnlocked = saveService.Save.AddSkin(s, true, true);
                    saveService.SaveGame((b) => { });

                    // Find a skin with the same guid (if found localy it's because the purchase has been processed by the app and not by the google play sistem like for example at a change of account
                    // If the skin is found localy purchasedSkin will have the guid of the local skin but with the purchased state and the right billing info and not the skin found in google with the 
                    // same skinIAPID field id different from the guid

                    Skin purchasedSkin = null;
                    // The loop keeps the last queued entry with this guid and removes only that
                    // one. A skin queued twice therefore leaves one entry behind for a later
                    // purchase.
                    foreach(Skin durchased in purchasedSkins) {
                        if(durchased.guid == s.guid) {
                            purchasedSkin = durchased;
                        }
                    }

                    if (purchasedSkin != null) {
                        purchasedSkins.Remove(purchasedSkin);
                        // The price comes from the store's localised metadata for the skin's
                        // product id and is cast from decimal to float.
                        AdsManager.Instance.IAPdone(s.name, (float)m_StoreController.products.WithID(s.name).metadata.localizedPrice, false, m_StoreController.products.WithID(s.name).metadata.isoCurrencyCode);
                        // Process the google play analytics
                        Analytics.Transaction(skinProduct.definition.id, 0.99m, "EUR", skinProduct.receipt, null, true);
                    }
                    else if (skinHasBeenUnlocked) {
                        // Handles a skin not started in this session but newly unlocked, such as
                        // one replayed by a restore. It is reported with price 0 and the flag set
                        // to true.
                        AdsManager.Instance.IAPdone(s.name, 0, true, m_StoreController.products.WithID(s.name).metadata.isoCurrencyCode);
                    }

                    break;
                }
            }

            if (!isProductRecognized) {
                Kilogger.Error(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", skinProduct.definition.id));
            }

            if (OnPurchaseSkinCompleted != null) {
                OnPurchaseSkinCompleted(isProductRecognized, purchasedSkinGuid);
                OnPurchaseSkinCompleted = null;
            }
        }

        /// <summary>
        /// Matches the bundle by bundleId and unlocks every listed skin on all paths. It adds
        /// goldAmount only when BuyBundle queued the bundle this session, so a replayed bundle
        /// gives skins without gold. Unlike skins, an unqueued bundle is always reported to
        /// AdsManager at zero price.
        /// </summary>
        private void ProcessBundlePurchase(Product bundleProduct) {
            bool isProductRecognized = false;
            Bundle purchasedBundle = null;
            foreach (Bundle b in bundles) {
                if (string.Equals(bundleProduct.definition.id, b.bundleId, StringComparison.Ordinal)) {
                    Kilogger.Info(string.Format("ProcessPurchase: PASS. Product: '{0}'", b.bundleId));
                    isProductRecognized = true;
                    purchasedBundle = b;
                    var saveService = Services.GetService<SaveService>();

                    foreach(string guid in b.skinsId) {
                        foreach (Skin s in skinsConfiguration.skins) {
                            if(s.guid == guid) {
                                saveService.Save.AddSkin(s, true, true);
                            }
                        }
                    }

                    // Holds the last queued entry with the same bundleId; only that entry is
                    // removed below.
                    Bundle purchasedBannudle = null;
                    foreach (Bundle durchased in purchasedBundles) {
                        if (durchased.bundleId == b.bundleId) {
                            purchasedBannudle = durchased;
                        }
                    }

                    if(purchasedBannudle != null) {
                        saveService.Save.AddGold(b.goldAmount);
                    }

                    // Unlocked skins and any gold are written by this one save call.
                    saveService.SaveGame((s) => { });

                    if (purchasedBannudle != null) {
                        purchasedBundles.Remove(purchasedBannudle);
                        AdsManager.Instance.IAPdone(b.bundleId, (float)m_StoreController.products.WithID(b.bundleId).metadata.localizedPrice, false, m_StoreController.products.WithID(b.bundleId).metadata.isoCurrencyCode);
                        // Process the analytics
                        Analytics.Transaction(bundleProduct.definition.id, 0.99m, "EUR", bundleProduct.receipt, null, true);
                    }
                    else {
                        AdsManager.Instance.IAPdone(b.bundleId, 0, true, m_StoreController.products.WithID(b.bundleId).metadata.isoCurrencyCode);
                    }

                    break;
                }
            }

            if (!isProductRecognized) {
                Kilogger.Error(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", bundleProduct.definition.id));
            }

            if (OnPurchaseBundleCompleted != null) {
                OnPurchaseBundleCompleted(isProductRecognized, purchasedBundle);
                OnPurchaseBundleCompleted = null;
            }
        }

        /// <summary>
        /// Matches the extra purchase by name, turns on the no-ads flag for NO_ADS and saves. The
        /// queue lookup and AdsManager reporting then follow the bundle path, so unqueued purchases
        /// are reported at zero price.
        /// </summary>
        private void ProcessNFIAPPurchase(Product nfiapProduct) {
            bool isProductRecognized = false;
            NonFluffyIAP purchasedItem = null;
            // Find the NFIAP 
            foreach (NonFluffyIAP i in nonFluffyIAPs.iaps) {
                if (string.Equals(nfiapProduct.definition.id, i.name, StringComparison.Ordinal)) {
                    Kilogger.Info(string.Format("ProcessPurchase: PASS. Product: '{0}'", i.name));
                    isProductRecognized = true;
                    purchasedItem = i;

                    var saveService = Services.GetService<SaveService>();
                    
                    switch (i.type) {
                        case NonFluffyIAPType.NO_ADS:
                            saveService.Save.SetHasNoAdsHability(true);
                            break;
                        default:
                            break;
                    }

                    saveService.SaveGame((s) => { });

                    NonFluffyIAP purchased = null;
                    foreach (NonFluffyIAP durchased in purchasedNFIAP) {
                        // Queued entries are matched by name here, where skins use guid and
                        // bundles use bundleId.
                        if (durchased.name == i.name) {
                            purchased = durchased;
                        }
                    }

                    if (purchased != null) {
                        purchasedNFIAP.Remove(purchased);
                        AdsManager.Instance.IAPdone(i.name, (float)m_StoreController.products.WithID(i.name).metadata.localizedPrice, false, m_StoreController.products.WithID(i.name).metadata.isoCurrencyCode);
                        // Process the google play analytics
                        Analytics.Transaction(nfiapProduct.definition.id, 0.99m, "EUR", nfiapProduct.receipt, null, true);
                    }
                    else {
                        AdsManager.Instance.IAPdone(i.name, 0, true, m_StoreController.products.WithID(i.name).metadata.isoCurrencyCode);
                    }

                    break;
                }
            }

            if (!isProductRecognized) {
                Kilogger.Error(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", nfiapProduct.definition.id));
            }

            if (OnPurchaseNonFluffyCompleted != null) {
                OnPurchaseNonFluffyCompleted(isProductRecognized, purchasedItem);
                OnPurchaseNonFluffyCompleted = null;
            }
        }
        #endregion

        #region Get Purchase Product
        /// <summary>
        /// Returns the store's localised price text for the skin's product. It returns an empty
        /// string while the controller is null or when the store has no product with that id.
        /// </summary>
        public string GetProductPrice(Skin skin) {
            if (m_StoreController != null) {
                if (m_StoreController.products.WithID(skin.name) != null) {
                    return m_StoreController.products.WithID(skin.name).metadata.localizedPriceString;
                }
                else {
                    return string.Empty;
                }
            }
            else {
                return string.Empty;
            }
        }

        /// <summary>
        /// Follows the same rules as the skin overload, keyed by bundleId.
        /// </summary>
        public string GetProductPrice(Bundle bundle) {
            if (m_StoreController != null) {
                if (m_StoreController.products.WithID(bundle.bundleId) != null) {
                    return m_StoreController.products.WithID(bundle.bundleId).metadata.localizedPriceString;
                }
                else {
                    return string.Empty;
                }
            }
            else {
                return string.Empty;
            }
        }

        /// <summary>
        /// Resolves the type through GetNonFluffyIAPByType first. A type with no configured entry
        /// also yields an empty string.
        /// </summary>
        public string GetProductPrice(NonFluffyIAPType type) {
            NonFluffyIAP nfiap = nonFluffyIAPs.GetNonFluffyIAPByType(type);
            if (m_StoreController != null && nfiap != null) {
                if (m_StoreController.products.WithID(nfiap.name) != null) {
                    return m_StoreController.products.WithID(nfiap.name).metadata.localizedPriceString;
                }
                else {
                    return string.Empty;
                }
            }
            else {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the receipt flag of the first product whose id equals bundleId. Returns false
        /// while uninitialized or when no product matches.
        /// </summary>
        public bool WasBundleAlreadyPurchased(Bundle bundle) {
            if(m_StoreController != null) {
                foreach(Product  p in m_StoreController.products.all) {
                    if(p.definition.id == bundle.bundleId) {
                        return p.hasReceipt;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns availableToPurchase of the first product whose id equals bundleId. Returns false
        /// while uninitialized or when no product matches.
        /// </summary>
        public bool IsBundleAvailableToPurchase(Bundle bundle) {
            if (m_StoreController != null) {
                foreach (Product p in m_StoreController.products.all) {
                    if (p.definition.id == bundle.bundleId) {
                        return p.availableToPurchase;
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
