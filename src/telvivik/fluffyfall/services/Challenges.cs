/*
 * Keeps a list model of Challenge items plus a separately set firstChallenge.
 */
using quarefen.core;
using UnityEngine;

namespace telvivik.fluffyfall.services
{
    public class Challenges: ListModel<Challenge>
    {
        public Challenge firstChallenge;
    }
}
