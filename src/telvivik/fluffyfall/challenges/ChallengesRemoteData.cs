/*
 * Remote-configurable challenge values with local defaults. The start date is parsed as dd/MM/yyyy
 * and the delay is in minutes.
 */
using UnityEngine;
using quarefen.core.remote;

namespace telvivik.fluffyfall.challenges
{
    public class ChallengesRemoteData 
    : RemoteModel
    {
        public string ChallengeStartDate = "09/03/2018";
        public int ChallengeNumberOfLifes = 2;
        public int ChallengeStartNumberOfLife = 1;
        public int ChallengeRestoreLifeDelay = 30;

        
    }
}
