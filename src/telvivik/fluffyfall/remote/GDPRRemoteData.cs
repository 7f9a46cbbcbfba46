/*
 * Remote model carrying a single flag, activateGDPRPopup.
 */
using quarefen.core.remote;

namespace telvivik.fluffyfall.remote
{
    public class GDPRRemoteData : RemoteModel
    {
        public bool activateGDPRPopup;
    }
}
