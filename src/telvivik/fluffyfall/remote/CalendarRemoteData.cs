/*
 * Remote flag for doubling the calendar reward, off by default.
 */
using quarefen.core.remote;

namespace telvivik.fluffyfall.remote
{
    public class CalendarRemoteData 
    : RemoteModel
    {
        public bool CanDoubleCalendarReward = false;
    }
}
