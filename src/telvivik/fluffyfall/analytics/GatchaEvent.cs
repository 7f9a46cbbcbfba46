/*
 * Describes one gatcha draw as an analytics custom event. It records whether the draw was free,
 * the first fluffy drawn with its shiny and new flags, whether a reroll happened, and the second
 * fluffy with its own flags. Values copies all eight fields into a new dictionary on each read.
 */
namespace telvivik.fluffyfall.analytics
{
    using quarefen.services.analytics;
    using System.Collections.Generic;

    public class GatchaEvent : AnalyticsCustomEvent
    {
        const string FREE_GACTHA = "Free gatcha";
        const string FIRST_FLUFFY = "First fluffy";
        const string FIRST_FLUFFY_SHINY = "First fluffy is shiny";
        const string FIRST_IS_NEW = "First fluffy is new";
        const string REROLL = "Reroll";
        const string SECOND_FLUFFY = "Second fluffy";
        const string SECOND_FLUFFY_IS_NEW = "Second fluffy is new";
        const string SECOND_FLUFFY_IS_SHINY = "Second fluffy is shiny";

        public bool isFree;
        public string firstFluffy;
        public bool firstIsShiny;
        public bool firstFluffyNew;
        public bool reroll;
        public string secondFluffy;
        public bool secondFluffyNew;
        public bool secondFluffyShiny;

        public override string EventKey { get { return "Gatcha"; } }

        public override Dictionary<string, object> Values
        {
            get {
                var dict = new Dictionary<string, object>();
                dict.Add(FREE_GACTHA, isFree);
                dict.Add(FIRST_FLUFFY, firstFluffy);
                dict.Add(FIRST_FLUFFY_SHINY, firstIsShiny);
                dict.Add(FIRST_IS_NEW, firstFluffyNew);
                dict.Add(REROLL, reroll);
                // The second-fluffy entries are added whether or not reroll is true; with no
                // reroll they carry whatever was assigned, which is null and false when never set.
                dict.Add(SECOND_FLUFFY, secondFluffy);
                dict.Add(SECOND_FLUFFY_IS_SHINY, secondFluffyShiny);
                dict.Add(SECOND_FLUFFY_IS_NEW, secondFluffyNew);
                return dict;
            }
        }
    }
}
