/*
 * Stand-in for the publisher's native ads library "PublishingSDK" (libPublishingSDK.so), which the
 * game's C# binding (src/PublishingSDK/PublishingSDK.cs and Listener.cs) calls through [DllImport].
 * It exports the same 25 entry points with the same C shapes (strings as UTF-8 char*, C# bool as a
 * 4-byte int, callbacks as plain function pointers). No ad network stands behind it: it keeps the
 * callbacks it is given and answers at once, on the calling thread:
 *   Init returns true and raises SDKReady, then MoreFreeGamesStatusChanged(AVAILABLE); an availability
 *   check answers AVAILABLE; a rewarded (incentivized) ad raises AdWillDisplay, AdReward, AdWasClosed;
 *   an interstitial raises AdWillDisplay, AdWasClosed; ShowMoreFreeGames prints
 *   "PublishingSDK: ShowMoreFreeGames" on standard output. The other calls are accepted and return.
 * The ints it sends are the values of the C# enums in src/PublishingSDK/Enums.cs.
 */

#include <stdio.h>

#define AD_TYPE_INTERSTITIAL 0 /* AdType.INTERSTITIAL */
#define AD_TYPE_INCENTIVIZED 1 /* AdType.INCENTIVIZED */
#define AD_STATUS_AVAILABLE 1  /* AdAvailableStatus.AVAILABLE */
#define MORE_FREE_GAMES_AVAILABLE 1 /* MoreFreeGamesStatus.AVAILABLE */

typedef void (*cb_void)(void);
typedef void (*cb_string)(const char *);
typedef void (*cb_int)(int);
typedef void (*cb_string_int)(const char *, int);
typedef void (*cb_string_int_int)(const char *, int, int);
typedef void (*cb_int_string)(int, const char *);

static cb_void sdk_ready, banner_will_expand, banner_was_minimized, restore_orientation;
static cb_string_int ad_will_display, ad_was_closed, received_ad_available_status;
static cb_string_int_int ad_will_not_display;
static cb_string ad_reward;
static cb_int more_free_games_status_changed, lock_orientation;
static cb_int_string on_error;

void PublishingSDK_Unity_Set_Callback_SDKReady(cb_void cb) { sdk_ready = cb; }
void PublishingSDK_Unity_Set_Callback_AdWillDisplay(cb_string_int cb) { ad_will_display = cb; }
void PublishingSDK_Unity_Set_Callback_AdWillNotDisplay(cb_string_int_int cb) { ad_will_not_display = cb; }
void PublishingSDK_Unity_Set_Callback_AdWasClosed(cb_string_int cb) { ad_was_closed = cb; }
void PublishingSDK_Unity_Set_Callback_AdReward(cb_string cb) { ad_reward = cb; }
void PublishingSDK_Unity_Set_Callback_BannerWillExpand(cb_void cb) { banner_will_expand = cb; }
void PublishingSDK_Unity_Set_Callback_BannerWasMinimized(cb_void cb) { banner_was_minimized = cb; }
void PublishingSDK_Unity_Set_Callback_ReceivedAdAvailableStatus(cb_string_int cb) { received_ad_available_status = cb; }
void PublishingSDK_Unity_Set_Callback_MoreFreeGamesStatusChanged(cb_int cb) { more_free_games_status_changed = cb; }
void PublishingSDK_Unity_Set_Callback_OnError(cb_int_string cb) { on_error = cb; }
void GLAds_Unity_Set_Callback_LockOrientation(cb_int cb) { lock_orientation = cb; }
void GLAds_Unity_Set_Callback_RestoreOrientation(cb_void cb) { restore_orientation = cb; }

int PublishingSDK_Unity_Init(const char *gameKey, const char *gameVersion, int gameLanguage, int enableTestMode)
{
    if (sdk_ready) sdk_ready();
    if (more_free_games_status_changed) more_free_games_status_changed(MORE_FREE_GAMES_AVAILABLE);
    return 1;
}

void PublishingSDK_Unity_ShowIncentivizedAd(const char *location)
{
    if (ad_will_display) ad_will_display(location, AD_TYPE_INCENTIVIZED);
    if (ad_reward) ad_reward(location);
    if (ad_was_closed) ad_was_closed(location, AD_TYPE_INCENTIVIZED);
}

void PublishingSDK_Unity_ShowInterstitial(const char *location)
{
    if (ad_will_display) ad_will_display(location, AD_TYPE_INTERSTITIAL);
    if (ad_was_closed) ad_was_closed(location, AD_TYPE_INTERSTITIAL);
}

void PublishingSDK_Unity_CheckIncentivizedAdAvailable(const char *location)
{
    if (received_ad_available_status) received_ad_available_status(location, AD_STATUS_AVAILABLE);
}

void PublishingSDK_Unity_ShowBanner(const char *location, int xOffset, int yOffset, int align) {}
void PublishingSDK_Unity_HideBanner(void) {}
void PublishingSDK_Unity_Pause(void) {}
void PublishingSDK_Unity_Resume(void) {}
int PublishingSDK_Unity_OnBackPressed(void) { return 0; }
void PublishingSDK_Unity_SetGameLanguage(int gameLanguage) {}
void PublishingSDK_Unity_SendPurchaseEvent(const char *contentID, int purchaseAction, float pricePaid, const char *currency) {}
void PublishingSDK_Unity_ShowMoreFreeGames(void)
{
    printf("PublishingSDK: ShowMoreFreeGames\n");
    fflush(stdout);
}
void PublishingSDK_Unity_Close(void) {}
