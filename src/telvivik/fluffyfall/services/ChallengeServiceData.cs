/*
 * Settings for the challenge service: the challenge config asset, the minimum games before
 * challenges appear, and debug overrides. It also exposes properties that read lives and delay
 * values from ChallengesRemoteData.
 */
using quarefen.core;

using telvivik.fluffyfall.challenges;
using quarefen.core.remote;
using UnityEngine;

namespace telvivik.fluffyfall.services
{
    [CreateAssetMenu(menuName = "Services/Challenge Service Data")]
    public class ChallengeServiceData : ServiceSettings
    {

        public ChallengesConfig challengesConfig;

        [Header("Challenge Display")]
        public int minTotalGamesToStartChallenges;

        [Header("Debug")]
        [SerializeField]
        private bool forceChallengeAvailable;

        /// <summary>
        /// Replaces the real days-since-start count in every debug build.
        /// </summary>
        public int debugNumberOfDaysSinceStart;



        /// <summary>
        /// Read from remote data on each access, so a remote update affects the next call.
        /// </summary>
        public int StartNumberOfLifeForChallenge
        {
            get
            {
                ChallengesRemoteData remote = RemoteModels.GetRemoteModel<ChallengesRemoteData>();
                return remote.ChallengeStartNumberOfLife;
            }
        }

        public int RestoreLifesDelay
        {
            get
            {
                ChallengesRemoteData challengesRemote = RemoteModels.GetRemoteModel<ChallengesRemoteData>();
                return challengesRemote.ChallengeRestoreLifeDelay;
            }
        }

        /// <summary>
        /// Always false outside debug builds, whatever the serialized flag holds.
        /// </summary>
        public bool ForceChallengeAvailable
        {
            get
            {
                return Debug.isDebugBuild && forceChallengeAvailable;
            }
        }

    }
}
