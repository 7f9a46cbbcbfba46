using quarefen.core;
using telvivik.fluffyfall.calendar;

namespace telvivik.fluffyfall.ui
{
    /// <summary>
    /// The calendar opened from the main menu's button: it loads through the calendar service and
    /// brings the main menu back when it closes.
    /// </summary>
    public class MenuCalendarController
    {
        public void Show()
        {
            Services.GetService<RewardCalendarService>().ShowCalendar(() => UIManager.Instance.ShowMainMenu());
        }
    }
}
